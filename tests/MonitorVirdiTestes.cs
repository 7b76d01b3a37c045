/*
 * Tests MonitorVirdi.exe end to end. The Monitor fixture builds a database with one terminal and
 * pedestrians in different states, then starts the monitor. It plays the terminal by listening on
 * the terminal's port, which the monitor connects to, and connects as a station to the controller
 * port. Tests send semicolon-separated station commands and wait for "11;" status lines, send
 * PASSAGEM lines as the terminal, and check HISTORICO rows by ORIGEM ('M' station, 'C' collection,
 * 'T' terminal). xUnit shares one fixture across all MonitorVirdiTestes, so database rows and
 * unread lines carry between tests. ReconhecimentoRemotoTestes drives ReconhecimentoRemoto
 * in-process against its own database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using FirebirdSql.Data.FirebirdClient;
using MonitorVirdi;
using Xunit;

namespace Testes
{
    /// <summary>
    /// O monitor rodando com seu Termcontrol.ini, um terminal (do lado do teste) no IP e porta do
    /// TERMINAIS e uma estação conectada à porta do controlador.
    /// </summary>
    public class Monitor : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the database exists before
        /// the inserts below.
        /// </summary>
        public readonly Banco Banco = new Banco();
        public readonly Programa Programa;
        public readonly Linhas Terminal;
        public readonly Linhas Estacao;

        public Monitor()
        {
            // The controller port is stored as text in PORTACONTROLADOR and the terminal port as
            // an integer in PORTATCP.
            int portaTerminal = Apoio.PortaLivre(), portaEstacoes = Apoio.PortaLivre();
            Banco.Executa("INSERT INTO CONFIGURACOESGERAIS (CODIGO, NUMSERIE, PRODUTO, PORTACONTROLADOR, ALERTADIASVENCIMENTO, MSGALERTAVENCIMENTO) VALUES (1, '00000-00', 'iControl', @p0, 5, 'MENSALIDADE VENCE EM XX')", portaEstacoes.ToString());
            Banco.Executa("INSERT INTO TERMINAIS (CODIGO, MODELOTERMINAL, IP, PORTATCP, CONTROLA_REFEITORIO, DIGITAL_REMOTO, RRD_1_N) VALUES (1, 'AC-2000', '127.0.0.1', @p0, 'S', 'S', 'S')", portaTerminal);
            // Meal 2 covers 14:00 to 15:00. The collection test expects TABELA 2 for a passage at
            // 14:28:31 and 0 for one at 16:00.
            Banco.Executa("INSERT INTO REFEICOES (CODIGO, HORAINICIO, HORAFIM) VALUES (2, '14:00:00', '15:00:00')");
            // Each pedestrian covers one rule. ANA is plainly allowed, BETO is inactive, CAIO is
            // active but not linked to the terminal, DORA gets a message, EVA has a medical exam
            // due today, and FABIO has an unpaid fee due in three days.
            string[] pedestres = { "1, 'ANA', '0000000000000101', 'S'", "2, 'BETO', '0000000000000102', 'N'", "3, 'CAIO', '0000000000000103', 'S'", "4, 'DORA', '0000000000000104', 'S'", "5, 'EVA', '0000000000000105', 'S'", "6, 'FABIO', '0000000000000106', 'S'" };
            foreach (string p in pedestres)
                Banco.Executa("INSERT INTO PEDESTRES (CODIGO, NOME, CRACHA, ATIVO) VALUES (" + p + ")");
            // Pedestrian 3 is left out here, so badge 103 is refused as "Acesso negado ao
            // terminal".
            foreach (int p in new[] { 1, 2, 4, 5, 6 })
                Banco.Executa("INSERT INTO TERMINAIS_PEDESTRES (CODTERMINAL, CODPEDESTRE) VALUES (1, @p0)", p);
            Banco.Executa("INSERT INTO DIGITAIS (CODIGO, CODPEDESTRE, CODDEDO, DIGITAL_VIRDI) VALUES (1, 1, 0, @p0)", Apoio.TextoFir("dedo1.bmp"));
            Banco.Executa("INSERT INTO MENSAGENS (CODMENSAGEM, LINHA1, LINHA2) VALUES (1, 'PROCURE A', 'SECRETARIA')");
            // The message window runs from yesterday to tomorrow, so it is active whenever the
            // test runs.
            Banco.Executa("INSERT INTO MENSAGEM_PEDESTRE (CODMENSAGEM, CODPEDESTRE, DATAINICIO, DATAFIM) VALUES (1, 4, CURRENT_DATE - 1, CURRENT_DATE + 1)");
            Banco.Executa("UPDATE PEDESTRES SET VENCIMENTO_EXAME_MEDICO = CURRENT_DATE WHERE CODIGO = 5");
            // The fee is due in 3 days, within ALERTADIASVENCIMENTO of 5. XX becomes 03, and the
            // text is split at 16 characters into "MENSALIDADE VENC" and "E EM 03 DIAS".
            Banco.Executa("INSERT INTO MENSALIDADE (CODIGO, CODPEDESTRE, VENCIMENTO, VALOR_PAGO) VALUES (1, 6, CURRENT_DATE + 3, 0)");

            // The monitor runs with Pasta as its working directory, so it finds this
            // Termcontrol.ini.
            File.WriteAllText(Path.Combine(Apoio.Pasta, "Termcontrol.ini"), "[Config_BD]\nStringConexao=127.0.0.1/3050:" + Banco.Arquivo + "\n");
            // The listener must be up before the program starts so the monitor's outgoing
            // connection finds it. AcceptTcpClient blocks until that connection arrives, and the
            // listener is then stopped because there is only one terminal.
            TcpListener terminal = new TcpListener(IPAddress.Loopback, portaTerminal);
            terminal.Start();
            Programa = new Programa("MonitorVirdi.exe", "/debug", null);
            Terminal = new Linhas(terminal.AcceptTcpClient());
            terminal.Stop();
            string escutando;
            // Drains the monitor's output until a line starts with "Aguardando estações", or until
            // 30 seconds pass without any line. Only then does it connect as a station.
            while (Programa.Saida.TryTake(out escutando, 30000) && !escutando.StartsWith("Aguardando estações")) { }
            Estacao = new Linhas(new TcpClient("127.0.0.1", portaEstacoes));
        }

        /// <summary>
        /// Only the monitor process is killed; the database file is left in the temp folder.
        /// </summary>
        public void Dispose() => Programa.Dispose();
    }

    public class MonitorVirdiTestes : IClassFixture<Monitor>
    {
        private readonly Monitor m;

        public MonitorVirdiTestes(Monitor monitor)
        {
            m = monitor;
        }

        [Fact]
        public void EstacaoLiberaOTerminalDepoisDasRegras()
        {
            // A station command with 7 for terminal 1, badge 101 and direction E. A success must
            // produce the status line, ABRIR_PORTA on the terminal and exactly one 'L' history row
            // for pedestrian 1.
            m.Estacao.Envia("7;1;101;E;0;N");
            Assert.Equal("11;Terminal 1 liberado", m.Estacao.Espera("11;Terminal"));
            Assert.Equal("ABRIR_PORTA", m.Terminal.Espera("ABRIR_PORTA"));
            Assert.Single(m.Banco.Linhas("SELECT ACESSO FROM HISTORICO WHERE ORIGEM = 'M' AND PEDESTRE = 1 AND ESTADO = 'L'"));

            // The three refusals cover an unknown badge, a pedestrian not linked to the terminal
            // and an inactive pedestrian, in that order.
            m.Estacao.Envia("7;1;555;E;0;N");
            Assert.Equal("11;Terminal 1 não liberado: Não cadastrado", m.Estacao.Espera("11;Terminal"));
            m.Estacao.Envia("7;1;103;E;0;N");
            Assert.Equal("11;Terminal 1 não liberado: Acesso negado ao terminal", m.Estacao.Espera("11;Terminal"));
            m.Estacao.Envia("7;1;102;E;0;N");
            Assert.Equal("11;Terminal 1 não liberado: Pedestre Inativo", m.Estacao.Espera("11;Terminal"));
            // Still one 'M' row, so refused station requests are not written to HISTORICO.
            Assert.Single(m.Banco.Linhas("SELECT ACESSO FROM HISTORICO WHERE ORIGEM = 'M'"));
        }

        [Fact]
        public void ColetaGravaCrachasHorariosERefeicaoUmaVez()
        {
            // The fourth field is the badge and the second and third fields give the date and
            // time. The third line differs from the second only in its fifth field and its time,
            // and the fourth has the unknown badge 9999; neither is stored.
            string arquivo = Path.Combine(Path.GetTempPath(), "coleta_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(arquivo, new[]
            {
                "2018121514283300083925;20181215;142831;101;1;1;E;129096",
                "2018121516000000083926;20181215;160000;101;1;1;S;129096",
                "2018121516100000083927;20181215;161000;101;0;1;S;129096",
                "2018121516200000083928;20181215;162000;9999;1;1;S;129096"
            });
            // The same file is sent twice, yet only two rows are expected, so repeated collection
            // lines are not stored again.
            m.Estacao.Envia("17;1;" + arquivo);
            m.Estacao.Envia("17;1;" + arquivo);
            // The test waits for "Procedimento concluído" after command 13 before reading
            // HISTORICO.
            m.Estacao.Envia("13;1");
            Assert.NotNull(m.Estacao.Espera("11;Procedimento concluído"));

            List<object[]> coletados = m.Banco.Linhas("SELECT CRACHA, DATAHORA, SENTIDO, TABELA, ESTADO FROM HISTORICO WHERE ORIGEM = 'C' ORDER BY DATAHORA");
            Assert.Equal(2, coletados.Count);
            // DATAHORA comes from the date and time fields, so it is 14:28:31, not the 14:28:33
            // inside the first field. TABELA is 2 because that time falls within meal 2, and 0 for
            // 16:00.
            Assert.Equal(new object[] { "0000000000000101", new DateTime(2018, 12, 15, 14, 28, 31), "E", 2, "L" }, coletados[0]);
            Assert.Equal(new object[] { "0000000000000101", new DateTime(2018, 12, 15, 16, 0, 0), "S", 0, "L" }, coletados[1]);
        }

        [Fact]
        public void ArquivoBinImportaAsDigitaisDosCrachasCadastrados()
        {
            // Each record holds a 4-byte little-endian badge, a one-byte count of 1, a two-byte
            // length of 498 and the template bytes. Badge 103 belongs to CAIO and badge 777 to
            // nobody.
            string arquivo = Path.Combine(Path.GetTempPath(), "digitais_" + Guid.NewGuid().ToString("N") + ".bin");
            using (BinaryWriter w = new BinaryWriter(File.Create(arquivo)))
            {
                foreach (int cracha in new[] { 103, 777 })
                {
                    w.Write(cracha);
                    w.Write((byte)1);
                    w.Write((short)498);
                    w.Write(Apoio.Template("dedo2.bmp"));
                }
            }
            m.Estacao.Envia("11;1;" + arquivo);
            // Status lines show the badge padded to 10 digits, as in 0000000103.
            Assert.Equal("11;Cracha: 0000000103 - 1 digital(is) recebida(s)", m.Estacao.Espera("11;Cracha: 0000000103"));
            Assert.Equal("11;Crachá: 0000000777 não habilitado/cadastrado", m.Estacao.Espera("11;Crachá"));
            m.Estacao.Envia("13;1");
            Assert.NotNull(m.Estacao.Espera("11;Procedimento concluído"));

            // CAIO is not linked to terminal 1, yet his digital is still imported. It is stored as
            // text FIR with CODDEDO 6.
            List<object[]> digitais = m.Banco.Linhas("SELECT CODPEDESTRE, CODDEDO, DIGITAL_VIRDI FROM DIGITAIS WHERE CODPEDESTRE = 3");
            Assert.Single(digitais);
            Assert.Equal(6, digitais[0][1]);
            Assert.Equal(Apoio.TextoFir("dedo2.bmp"), digitais[0][2]);
        }

        [Fact]
        public void ListasDeDigitaisDoTerminal()
        {
            // CODIGO 50 stays clear of the digital with CODIGO 1 that the fixture inserts.
            // ALTERADO 'S' marks it as changed, and command 12 then reports badge 104 unpadded.
            m.Banco.Executa("INSERT INTO DIGITAIS (CODIGO, CODPEDESTRE, CODDEDO, CAMA_PROVEU, ALTERADO) VALUES (50, 4, 1, @p0, 'S')", Apoio.TextoFir("dedo2.bmp"));
            m.Estacao.Envia("12;1");
            Assert.Equal("11;Gerando lista de digitais para o Terminal 1", m.Estacao.Espera("11;Gerando"));
            Assert.Equal("11;Digitais do crachá 104 enviadas com sucesso", m.Estacao.Espera("11;Digitais"));
            Assert.NotNull(m.Estacao.Espera("11;Procedimento concluído no Terminal 1"));
            // Commands 9 and 13 for terminal 1 must each start and finish a list generation.
            foreach (string comando in new[] { "9;1;2", "13;1" })
            {
                m.Estacao.Envia(comando);
                Assert.NotNull(m.Estacao.Espera("11;Gerando lista de digitais para o Terminal 1"));
                Assert.NotNull(m.Estacao.Espera("11;Procedimento concluído no Terminal 1"));
            }
        }

        [Fact]
        public void PassagemNoTerminalRespondeEGravaHistorico()
        {
            // Sends a passage with direction E on channel 1. An empty badge or a missing image
            // leaves that field empty. The helper then returns the next RESPOSTA line.
            string Passagem(string cracha, string dedo)
            {
                string template = dedo == null ? "" : Convert.ToBase64String(Apoio.Template(dedo));
                m.Terminal.Envia("PASSAGEM;" + cracha + ";" + template + ";E;1");
                return m.Terminal.Espera("RESPOSTA");
            }

            // Each display line is 16 characters, centred with the odd space on the right. For
            // example, ANA gets 6 spaces before and 7 after.
            Assert.Equal("RESPOSTA;L;      ANA       ;ENTRADA LIBERADA", Passagem("101", null));
            Assert.Equal("RESPOSTA;L;   PROCURE A    ;   SECRETARIA   ", Passagem("104", null));
            Assert.Equal("RESPOSTA;L;SEU EXAME MEDICO;   VENCE HOJE   ", Passagem("105", null));
            Assert.Equal("RESPOSTA;L;MENSALIDADE VENC;E EM 03 DIAS    ", Passagem("106", null));
            // An unknown badge is shown padded to 16 digits on the first line.
            Assert.Equal("RESPOSTA;B;0000000000000555; NAO CADASTRADO ", Passagem("555", null));
            Assert.Equal("RESPOSTA;L;      ANA       ;ENTRADA LIBERADA", Passagem("101", "dedo1.bmp"));
            Assert.Equal("RESPOSTA;B;  DIGITAL NAO   ;    CONFERE     ", Passagem("101", "dedo2.bmp"));
            // Sem licença de reconhecimento remoto, o 1:N não acha ninguém.
            Assert.Equal("RESPOSTA;B;                ; NAO CADASTRADO ", Passagem("", "dedo1.bmp"));

            // Every passage, including the refused ones, is stored with ORIGEM 'T'. This differs
            // from the station refusals in the first test.
            List<object[]> historico = m.Banco.Linhas("SELECT CRACHA, ESTADO, MSGERRO FROM HISTORICO WHERE ORIGEM = 'T' ORDER BY ACESSO");
            // The eight rows follow the eight calls above in order, so index 6 is the wrong finger
            // on badge 101.
            Assert.Equal(new[] { "L", "L", "L", "L", "B", "L", "B", "B" }, historico.Select(h => (string)h[1]));
            Assert.Equal("Digital não confere", historico[6][2]);
        }
    }

    public class ReconhecimentoRemotoTestes
    {
        [Fact]
        public void DigitalIncluidaERemovidaMudaOQueO1NEncontra()
        {
            Banco banco = new Banco();
            banco.Executa("INSERT INTO PEDESTRES (CODIGO, NOME, CRACHA, ATIVO) VALUES (1, 'ANA', '0000000000000101', 'S')");
            banco.Executa("INSERT INTO DIGITAIS (CODIGO, CODPEDESTRE, CODDEDO, DIGITAL_VIRDI) VALUES (5, 1, 6, @p0)", Apoio.TextoFir("dedo1.bmp"));

            FrmMain frm = new FrmMain();
            // GetUninitializedObject skips ConfigBanco's constructor entirely, so StringConnection
            // is the only member set.
            frm.vConfigBanco = (ConfigBanco)FormatterServices.GetUninitializedObject(typeof(ConfigBanco));
            frm.vConfigBanco.StringConnection = banco.StringConexao;
            frm.reconhecimentoRemoto = new ReconhecimentoRemoto(frm, banco.StringConexao);
            // O teste começa depois da verificação da licença: o motor é iniciado vazio.
            Assert.Equal(0, frm.reconhecimentoRemoto.InicializaRRD(false));

            byte[] template = Apoio.Template("dedo1.bmp");
            FbConnection conn = new FbConnection(banco.StringConexao);
            conn.Open();
            string cracha;
            // Before any digital is loaded the 1:N search returns 0, meaning no match.
            Assert.Equal(0, frm.reconhecimentoRemoto.Identify_1_N(template, out cracha, conn));
            // The attachment count below works only because Banco's connection string disables
            // pooling, so each closed connection detaches at once.
            frm.AddDigitalRRD(new List<int> { 5 });
            // A carga da digital fecha a conexão que abriu: só ficam a do teste e a da consulta.
            Assert.Equal(2, Convert.ToInt32(banco.Linhas("SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$SYSTEM_FLAG = 0")[0][0]));
            // A match returns the DIGITAIS code (5) and the pedestrian's badge.
            Assert.Equal(5, frm.reconhecimentoRemoto.Identify_1_N(template, out cracha, conn));
            Assert.Equal("0000000000000101", cracha);
            // The arguments match the row's CODPEDESTRE 1 and CODDEDO 6. After removal the search
            // finds nothing again.
            frm.reconhecimentoRemoto.RemoveDigitaisRRD(1, 6);
            Assert.Equal(0, frm.reconhecimentoRemoto.Identify_1_N(template, out cracha, conn));
            conn.Close();

            // A conexão nova vai ao banco pedido, não ao das configurações do monitor.
            frm.vConfigBanco.StringConnection = banco.StringConexao.Replace(banco.Arquivo, banco.Arquivo + ".outro");
            // The ".outro" database file was never created, so a successful open shows the
            // connection string argument was used.
            Assert.Equal(System.Data.ConnectionState.Open, Funcoes.NewFBConnection(banco.StringConexao, frm).State);
        }
    }
}
