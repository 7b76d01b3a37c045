/*
 * A small dialog that runs one fingerprint verification as soon as it is shown, then quits and
 * reports the outcome through Environment.ExitCode. Autenticar drives the native reader in a fixed
 * order: initialize, bind to panel1's window handle, capture, build a 498-byte template, then
 * uninitialize. ReconhecimentoRemoto then checks that template, against an open Firebird
 * connection built from ConfigBanco, one-to-one against the record id given after "/s" on the
 * command line. The exit code starts as ERROR_BAD_ARGUMENTS and changes only if that check runs,
 * so every earlier failure or exception exits with it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ini;
using Integra;
using Microsoft.Win32;
using FirebirdSql.Data.FirebirdClient;

namespace AutenticadorCama
{
    public class FrmMain : Form
    {
        /// <summary>
        /// Process exit codes read by whatever launched this program; only the verification result
        /// at 195 sets the last two.
        /// </summary>
        const int ERROR_BAD_ARGUMENTS = 160;
        const int ERROR_NAO_AUTENTICADO = 534;
        const int AUTENTICADO = 1639;

        private Label lbStatus;
        private Panel panel2;
        private Panel panel1;
        private IContainer components = null;

        #region C/C++ API
        [DllImport("SPL_ASO15.dll", EntryPoint = "SFEP_Initialize")]
        static extern UInt32 SFEP_Initialize();

        [DllImport("SPL_ASO15.dll", EntryPoint = "SFEP_Uninitialize")]
        static extern UInt32 SFEP_Uninitialize();

        [DllImport("SPL_ASO15.dll", EntryPoint = "SFEP_CaptureFingerImage")]
        static extern UInt32 SFEP_CaptureFingerImage(UInt32 dwTimeOut);

        [DllImport("SPL_ASO15.dll", EntryPoint = "SFEP_SetConfig")]
        static extern UInt32 SFEP_SetConfig(IntPtr hWnd);

        /// <summary>
        /// Laid out to match the native template buffer: no padding, and the 498 bytes marshaled
        /// inline rather than as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TSFEP_USER_FPDATA
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 498)]
            public byte[] abData;
        }

        [DllImport("SPL_ASO15.dll", EntryPoint = "SFEP_CreateTemplate")]
        static extern UInt32 SFEP_CreateTemplate(ref TSFEP_USER_FPDATA pTemplate);
        #endregion

        /// <summary>
        /// Errors show in red by default and pass false for black. Refresh repaints at once,
        /// because Autenticar runs inside the Shown handler on the UI thread and no paint messages
        /// are processed until it returns.
        /// </summary>
        public void AddLog(String msg, Boolean erro = true)
        {
            lbStatus.Text = msg;
            if (erro)
                lbStatus.ForeColor = Color.Red;
            else
                lbStatus.ForeColor = Color.Black;
            lbStatus.Refresh();
            lbStatus.Visible = true;
        }
        public bool Debug = true;

        public FrmMain()
        {
            InitializeComponent();
        }

        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        private void Autenticar()
        {
            // Set first so that any early return or caught exception leaves this code.
            Environment.ExitCode = ERROR_BAD_ARGUMENTS;
            try
            {
                uint nTimeout = 10;
                uint cap;
                ConfigBanco config = new ConfigBanco();

                //Inicializo Dispositivo
                cap = SFEP_Initialize();
                // The reader calls report success as 0.
                if (cap != 0)
                {
                    Functions.InformaErro("Erro ao inicializar dispositivo: " + cap.ToString());
                    return;
                }

                //Defino handle da imagem
                cap = SFEP_SetConfig(panel1.Handle);
                if (cap != 0)
                {
                    Functions.InformaErro("Erro ao configurar imagem: " + cap.ToString());
                    SFEP_Uninitialize();
                    return;
                }
                AddLog("Coloque o dedo no leitor", false);
                //leio template
                cap = SFEP_CaptureFingerImage(nTimeout);
                if (cap != 0)
                {
                    Functions.InformaErro("Erro ao capturar imagem: " + cap.ToString());
                    SFEP_Uninitialize();
                    return;
                }
                // Filled by the native call through the ref parameter; its bytes are copied into a
                // plain array at 189 before verification.
                TSFEP_USER_FPDATA tUserFPData = new TSFEP_USER_FPDATA();
                cap = SFEP_CreateTemplate(ref tUserFPData);
                if (cap != 0)
                {
                    Functions.InformaErro("Erro ao criar template: " + cap.ToString());
                    SFEP_Uninitialize();
                    return;
                }
                cap = SFEP_Uninitialize();



                //Autentica no Banco
                ReconhecimentoRemoto _rec;
                _rec = new ReconhecimentoRemoto(this, config.StringConnection, "CAMA");
                // A nonzero result only updates the status label; the exit code stays
                // ERROR_BAD_ARGUMENTS and the outer finally still exits.
                int ret = _rec.InicializaRRD(true);
                if (ret != 0)
                {
                    AddLog("Erro ao inicializar RRD.");
                }
                else
                {
                    byte[] userTemplate = new byte[498];
                    Array.Copy(tUserFPData.abData, userTemplate, 498);
                    FbConnection dbconn = Functions.PrepareConnF(config.StringConnection); // Passando conexão de parâmetro.
                    try
                    {
                        string[] commandLineArgs = Environment.GetCommandLineArgs();
                        // The record id is the argument right after "/s", e.g. "/s 42" gives 42. A
                        // missing or non-numeric value throws, which lands in the catch at 218.
                        int idImpressaoDigital = Convert.ToInt32(commandLineArgs[Functions.GetidxParam("/s") + 1]);                    
                        // A true result from the one-to-one check sets AUTENTICADO; false sets
                        // ERROR_NAO_AUTENTICADO.
                        if (_rec.VerifyUser_1_1(userTemplate, idImpressaoDigital, ref dbconn))
                        {
                            Environment.ExitCode = AUTENTICADO;
                        }
                        else
                        {
                            Environment.ExitCode = ERROR_NAO_AUTENTICADO;
                        }
                    }
                    finally
                    {
                        // Runs before the catch below, so the connection and the engine are
                        // released after an exception too.
                        Functions.FinalizeConn(ref dbconn);
                        _rec.FinalizeRRD();
                        cap = SFEP_Uninitialize();
                        _rec = null;
                    }
                }

            }
            catch (Exception ex)
            {
                // Reports the error without touching the exit code, so it stays
                // ERROR_BAD_ARGUMENTS unless verification had already finished.
                Functions.InformaErro("Erro durante a autenticação: " + ex.Message);
            }
            finally
            {
                // The finally runs on every path, including early returns from the try block, so
                // the form closes and the process exits with the code set above.
                Application.Exit();
            }
        }

        /// <summary>
        /// Shown is used so the dialog is already on screen when capture starts.
        /// </summary>
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            Autenticar();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panel1 sits inside the bordered panel2 and receives the reader image. lbStatus stays
        /// hidden until AddLog first shows it. The dialog is fixed-size, centered, topmost and
        /// absent from the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbStatus = new Label();
            this.panel2 = new Panel();
            this.panel1 = new Panel();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbStatus
            // 
            this.lbStatus.AutoSize = true;
            this.lbStatus.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbStatus.ForeColor = SystemColors.WindowText;
            this.lbStatus.Location = new Point(19, 15);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new Size(146, 13);
            this.lbStatus.TabIndex = 2;
            this.lbStatus.Text = "Coloque o dedo no leitor";
            this.lbStatus.Visible = false;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = BorderStyle.Fixed3D;
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Location = new Point(16, 40);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(150, 167);
            this.panel2.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Location = new Point(5, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(136, 156);
            this.panel1.TabIndex = 2;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(182, 217);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.lbStatus);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Autenicação biométrica";
            this.TopMost = true;
            this.Shown += new EventHandler(this.FrmMain_Shown);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
