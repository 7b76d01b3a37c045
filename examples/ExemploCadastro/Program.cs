using System;
using System.Windows.Forms;
using UCBioBSP;
using UCBioBSP.Virdi;

namespace ExemploCadastro
{
    /// <summary>
    /// Abre o leitor, cadastra os dedos pela tela de cadastro e imprime o FIR texto do handle
    /// devolvido (o texto que DIGITAIS.CAMA_PROVEU guarda).
    /// </summary>
    static class Program
    {
        [STAThread]
        static unsafe int Main()
        {
            Application.EnableVisualStyles();
            uint handle, armazenado = 0, hFIR = 0, payload = 0;
            MetodosExportados.UCBioAPI_Init(out handle);
            uint ret = MetodosExportados.UCBioAPI_OpenDevice(handle, 0);
            if (ret == 0)
                ret = MetodosExportados.UCBioAPI_Enroll(handle, ref armazenado, ref hFIR, ref payload, 10000, null, null);
            if (ret == 0)
            {
                VirdiDefinicoes.FIR_TEXTENCODE_ex texto;
                ret = MetodosExportados.UCBioAPI_GetTextFIRFromHandle(hFIR, out texto, true);
            }
            if (ret != 0)
            {
                Console.WriteLine("Erro: " + ret.ToString());
                return 1;
            }
            Console.WriteLine(new string(MetodosExportados.charTextFir));
            MetodosExportados.UCBioAPI_CloseDevice(handle, 0);
            return 0;
        }
    }
}
