/*
 * Tests the UCBioBSP layer in-process. The exported functions are exercised for init, opening the
 * device, enrolling through the Cadastro form, text FIR export and terminate. The UCBioAPI classes
 * are exercised for verify, template-to-FIR conversion and FastSearch 1:N. CamaBio captures are
 * checked on an empty sensor and a dark image. Sensor images come through SPL_ASO15_DEDO.
 * Enrolment opens a modal form, so a WinForms timer presses its buttons.
 */
using System;
using System.Windows.Forms;
using UCBioBSP;
using UCBioBSP.Cama;
using UCBioBSP.Virdi;
using UNIONCOMM.SDK.UCBioBSP;
using Xunit;

namespace Testes
{
    public class UCBioBSPTestes
    {
        /// <summary>
        /// Searches child controls recursively by name and takes the first match. It throws if the
        /// name is missing or the control is not a Button.
        /// </summary>
        private static void Clica(Form f, string botao) => ((Button)f.Controls.Find(botao, true)[0]).PerformClick();

        /// <summary>
        /// Builds a VERIFY-purpose FIR from a fresh capture of the image and matches it against the
        /// stored text FIR. The call itself must return 0, and the match flag is returned.
        /// </summary>
        private static bool Confere(string textoFir, string imagem)
        {
            UCBioAPI api = new UCBioAPI();
            UCBioAPI.Type.HFIR h;
            UCBioAPI.Type.FIR_TEXTENCODE capturado;
            new UCBioAPI.Export(api).TemplateToFIR(Apoio.Template(imagem), UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out h);
            api.GetTextFIRFromHandle(h, out capturado, true);
            bool iguais;
            Assert.Equal(0u, api.VerifyMatch(capturado, new UCBioAPI.Type.FIR_TEXTENCODE { IsWideChar = true, TextFIR = textoFir }, out iguais, null));
            return iguais;
        }

        [Fact]
        public unsafe void CadastroPelaTelaDaOFirTextoDosDedosQueConferemComNovaCaptura()
        {
            uint handle, armazenado = 0, hFIR = 0, payload = 0;
            MetodosExportados.UCBioAPI_Init(out handle);
            // A configuração foi lida: o SwitchCV.ini só com TIPO_LEITOR é reescrito com as três chaves.
            Assert.Contains("TIPO_QUALIDADE_BIO_MINIMA_CADASTRO", System.IO.File.ReadAllText(Apoio.Arquivo("SwitchCV.ini")));
            Assert.Equal(0u, MetodosExportados.UCBioAPI_OpenDevice(handle, 0));
            string recusa = null;
            // A WinForms timer ticks on the thread's message loop, so it fires while the modal
            // enrolment form pumps messages. It stops itself the first time a form named Cadastro
            // is open.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms["Cadastro"];
                if (f == null) return;
                timer.Stop();
                Apoio.Dedo("dedo1.bmp");
                // The same image is captured for finger 1 and finger 2, so the second capture is
                // refused and its status text is kept.
                Clica(f, "btnDedo1");
                Clica(f, "btnCapturar");
                Clica(f, "btnDedo2");
                Clica(f, "btnCapturar");
                recusa = f.Controls.Find("lbStatus", true)[0].Text;
                // A different image is then captured for finger 2 before the form is concluded.
                Apoio.Dedo("dedo2.bmp");
                Clica(f, "btnCapturar");
                Clica(f, "btnConcluir");
            };
            timer.Start();

            // Returns only after the timer has driven the form to Concluir, with hFIR set.
            Assert.Equal(0u, MetodosExportados.UCBioAPI_Enroll(handle, ref armazenado, ref hFIR, ref payload, 10000, null, null));
            Assert.Equal("Digital já cadastrada em outro dedo", recusa);

            VirdiDefinicoes.FIR_TEXTENCODE_ex texto;
            Assert.Equal(0u, MetodosExportados.UCBioAPI_GetTextFIRFromHandle(hFIR, out texto, true));
            // The text FIR is read from MetodosExportados.charTextFir, not from the out parameter.
            string textoFir = new string(MetodosExportados.charTextFir);
            byte[] registros = Convert.FromBase64String(textoFir);
            // Two records of 499 bytes each. That is 1 leading byte plus the 498-byte template
            // that Apoio.Template produces.
            Assert.Equal(2 * 499, registros.Length);
            // The leading bytes are 1 and 2, one per enrolled finger.
            Assert.Equal(new byte[] { 1, 2 }, new[] { registros[0], registros[499] });

            // A new capture of dedo1 verifies against the stored text FIR, while dedo2 does not.
            Assert.True(Confere(textoFir, "dedo1.bmp"));
            Assert.False(Confere(textoFir, "dedo2.bmp"));

            // Os dois dedos entram no 1:N com o índice de cada registro.
            UCBioAPI.FastSearch busca = new UCBioAPI.FastSearch(new UCBioAPI());
            UCBioAPI.FastSearch.FP_INFO[] incluidos;
            Assert.Equal(0u, busca.InitEngine());
            // The two records are added under user ID 7 and reported with finger IDs 2 and 3.
            Assert.Equal(0u, busca.AddFIR(new UCBioAPI.Type.FIR_TEXTENCODE { IsWideChar = true, TextFIR = textoFir }, 7, out incluidos));
            Assert.Equal(new byte[] { 2, 3 }, Array.ConvertAll(incluidos, i => i.FingerID));
            UCBioAPI.Type.HFIR h;
            UCBioAPI.FastSearch.FP_INFO achado;
            new UCBioAPI.Export(new UCBioAPI()).TemplateToFIR(Apoio.Template("dedo2.bmp"), UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO, UCBioAPI.Type.FIR_PURPOSE.IDENTIFY, out h);
            // Identifying a capture of dedo2 must return user 7 with finger ID 2.
            Assert.Equal(0u, busca.Identify(h, 4, out achado, null));
            Assert.Equal(7u, achado.ID);
            Assert.Equal(2, achado.FingerID);

            // Terminate com o handle que Init deu fecha o leitor.
            Assert.Equal(0u, MetodosExportados.UCBioAPI_Terminate(handle));
            // The closed state is checked on a fresh CamaBio, so it must be visible across
            // instances.
            Assert.False(new CamaBio().Iniciada);
        }

        [Fact]
        public unsafe void ComparacaoEExportacaoRecusamEntradaSemTemplate()
        {
            UCBioAPI api = new UCBioAPI();
            UCBioAPI.Type.FIR_TEXTENCODE dedo1 = new UCBioAPI.Type.FIR_TEXTENCODE { IsWideChar = true, TextFIR = Apoio.TextoFir("dedo1.bmp") };
            bool iguais;
            // A text FIR compared with itself must match.
            Assert.Equal(0u, api.VerifyMatch(dedo1, dedo1, out iguais, null));
            Assert.True(iguais);
            // O FIR texto vazio não é comparado com o template da chamada anterior.
            Assert.NotEqual(0u, api.VerifyMatch(dedo1, new UCBioAPI.Type.FIR_TEXTENCODE { IsWideChar = true, TextFIR = "" }, out iguais, null));
            Assert.False(iguais);

            // A FIR handle value that no call produced, passed by address as the handle-form
            // input. The pointer is valid only inside this method.
            uint desconhecido = 500;
            VirdiDefinicoes._UCBioAPI_INPUT_FIR entrada = new VirdiDefinicoes._UCBioAPI_INPUT_FIR { Form = VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE };
            entrada.InputFIR.FIRinBSP = &desconhecido;
            VirdiDefinicoes._UCBioAPI_EXPORT_DATA exportado;
            // The unknown handle makes FIRToTemplate return 1.
            Assert.Equal(1u, MetodosExportados.UCBioAPI_FIRToTemplate(1, &entrada, out exportado, 0));
        }

        [Fact]
        public void CapturaRecusaSensorSemDedoEDigitalEscura()
        {
            CamaBio cama = new CamaBio();
            uint id;
            int qualidade;
            Apoio.Dedo(null);
            // With the variable set to empty, no finger is on the sensor and the capture returns
            // 771.
            Assert.Equal(771u, cama.capturaTemplate(1, IntPtr.Zero, out id, out qualidade));

            string escura = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "escura.bmp");
            // A 160 by 200 bitmap filled with RGB 10,10,10 stands in for a very dark finger.
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(160, 200))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                    g.Clear(System.Drawing.Color.FromArgb(10, 10, 10));
                b.Save(escura, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            // The variable is set directly to the temp path because the file is not in the dedos
            // folder. It stays set after the test.
            Environment.SetEnvironmentVariable("SPL_ASO15_DEDO", escura);
            Assert.Equal(0u, cama.capturaTemplate(1, IntPtr.Zero, out id, out qualidade));
            Assert.Equal(0, qualidade);
            // The same dark image passes plain capture with quality 0, but registration capture
            // returns 15 and an id of VALOR_INVALIDO.
            Assert.Equal(15u, cama.capturaTemplateRegistro(1, IntPtr.Zero, out id));
            Assert.Equal(CamaBio.VALOR_INVALIDO, id);
        }
    }
}
