/*
 * Runs AutenticadorCama.exe as a separate process against a fresh database and checks its exit
 * code in four cases: a matching finger, a wrong finger, an inactive pedestrian and a pedestrian
 * without a digital. It also covers an empty sensor, where an error box must be dismissed with
 * Enter.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Testes
{
    public class AutenticadorCamaTestes
    {
        [Fact]
        public void AutenticaODedoContraAsDigitaisDoPedestre()
        {
            Banco banco = new Banco();
            // The program reads its database from iClube.ini one folder above the test folder,
            // given as host/port:file.
            File.WriteAllText(Path.Combine(Apoio.Pasta, "..", "iClube.ini"), "[Config_BD]\nStringConexao=127.0.0.1/3050:" + banco.Arquivo + "\n");
            string fir = Apoio.TextoFir("dedo1.bmp");
            banco.Executa("INSERT INTO PEDESTRES (CODIGO, NOME, CRACHA, ATIVO) VALUES (1, 'ANA', '0000000000000101', 'S')");
            banco.Executa("INSERT INTO PEDESTRES (CODIGO, NOME, CRACHA, ATIVO) VALUES (2, 'BETO', '0000000000000102', 'N')");
            banco.Executa("INSERT INTO PEDESTRES (CODIGO, NOME, CRACHA, ATIVO) VALUES (3, 'CAIO', '0000000000000103', 'S')");
            banco.Executa("INSERT INTO DIGITAIS (CODIGO, CODPEDESTRE, CODDEDO, CAMA_PROVEU) VALUES (1, 1, 0, @p0)", fir);
            banco.Executa("INSERT INTO DIGITAIS (CODIGO, CODPEDESTRE, CODDEDO, CAMA_PROVEU) VALUES (2, 2, 0, @p0)", fir);

            int Autentica(int codPedestre, string dedo)
            {
                using (Programa p = new Programa("AutenticadorCama.exe", "/s " + codPedestre.ToString(), dedo))
                    return p.Termina();
            }

            // Termina returns only the low byte, so 1639 & 0xFF is 103 and 534 & 0xFF is 22.
            // Pedestrian 2 has a matching digital but is inactive, and pedestrian 3 has no
            // digital.
            Assert.Equal(1639 & 0xFF, Autentica(1, "dedo1.bmp"));
            Assert.Equal(534 & 0xFF, Autentica(1, "dedo2.bmp"));
            Assert.Equal(534 & 0xFF, Autentica(2, "dedo1.bmp"));
            Assert.Equal(534 & 0xFF, Autentica(3, "dedo1.bmp"));

            // Sem dedo no leitor: a caixa de erro é confirmada com Enter e o programa sai com 160.
            using (Programa p = new Programa("AutenticadorCama.exe", "/s 1", null))
            {
                // Sends Enter through xdotool once per second for at most 30 tries, stopping as
                // soon as the process exits. This needs an X display.
                for (int i = 0; i < 30 && !p.Processo.WaitForExit(1000); i++)
                    Process.Start("xdotool", "key Return").WaitForExit();
                Assert.Equal(160, p.Termina());
            }
        }
    }
}
