/*
 * Runs the monitor's main window: when it is first shown it reads the general settings and the
 * terminal list from the Firebird database, starts remote fingerprint recognition if the licence
 * count allows it, then opens the TCP server for the stations. Station commands arrive on socket
 * threads and are queued onto the window thread with BeginInvoke. Terminal passages come from
 * UcsAPI and are run there with Invoke. Each passage checks the fingerprint, applies the database
 * rules, builds the two-line display message, answers the terminal and writes the history row.
 * Every handler opens its own connection and releases it with FinalizeConn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using Integra;
using SocketMgr;
using UCSAPI;

namespace MonitorVirdi
{
    /// <summary>
    /// Janela principal do monitor: carrega a configuração e os terminais, mantém o reconhecimento
    /// remoto e executa os comandos das estações e as passagens dos terminais na thread da janela.
    /// </summary>
    public class FrmMain : Form
    {
        public bool Debug = false;
        public ConfigBanco vConfigBanco;
        public ConfigGerais vConfigGerais = new ConfigGerais();
        /// <summary>
        /// Created only in FrmMain_Shown. If startup throws before that point it stays null, and
        /// the fingerprint commands in ExecutaComando then fail inside its catch and are only
        /// logged.
        /// </summary>
        public ReconhecimentoRemoto reconhecimentoRemoto;
        public ServidorSocket ServidorEstacoes = new ServidorSocket();
        public UcsAPI ucsAPI = new UcsAPI();
        /// <summary>
        /// Filled once by CarregaTerminais and searched by Terminal. Each entry is reused for every
        /// passage on its terminal, which is why ProcessaPassagem clears its access data first.
        /// </summary>
        private List<Equipamento> equipamentos = new List<Equipamento>();

        private ListBox lbLog;
        private IContainer components = null;

        public FrmMain()
        {
            InitializeComponent();
            Debug = Functions.GetidxParam("/debug") > 0;
        }

        /// <summary>
        /// Safe to call from any thread. Off the window thread it re-posts itself with BeginInvoke
        /// and returns at once, so the caller does not wait. Messages appear in the order they were
        /// posted, and TopIndex keeps the newest line in view.
        /// </summary>
        public void AddLog(string msg)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AddLog), msg);
                return;
            }
            Console.WriteLine(msg);
            lbLog.Items.Add(DateTime.Now.ToString("HH:mm:ss") + " " + msg);
            lbLog.TopIndex = lbLog.Items.Count - 1;
        }

        /// <summary>
        /// Order matters here. The settings are read first because portacontrolador picks the
        /// server port. The passage handler is attached before CarregaTerminais registers terminals
        /// with ucsAPI. Any exception during loading skips the remaining steps but is only logged,
        /// so the station server below still starts.
        /// </summary>
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            vConfigBanco = new ConfigBanco();
            FbConnection conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, this);
            try
            {
                CarregaConfigGerais(ref conn);

                reconhecimentoRemoto = new ReconhecimentoRemoto(this, vConfigBanco.StringConnection);
                if (Functions.GetTotalDigitaisRRD(ref conn, true) != 0)
                    reconhecimentoRemoto.InicializaRRD(true);
                else
                    AddLog("Reconhecimento remoto de digitais desativado: sem licença");

                ucsAPI.EventoPassagem += ucsAPI_EventoPassagem;
                CarregaTerminais(ref conn);
            }
            catch (Exception ex)
            {
                AddLog("Erro ao iniciar: " + ex.Message);
            }
            Functions.FinalizeConn(ref conn);

            ServidorEstacoes.MensagemRecebida += ServidorEstacoes_MensagemRecebida;
            ServidorEstacoes.ClienteConectado += c => AddLog("Estação conectada: " + c.Client.RemoteEndPoint);
            ServidorEstacoes.ClienteDesconectado += c => AddLog("Estação desconectada");
            ServidorEstacoes.Escutando += () => AddLog("Aguardando estações na porta " + vConfigGerais.portacontrolador);
            // StrToIntDef falls back to 8388 when the configured port is not a number.
            ServidorEstacoes.Inicia(Functions.StrToIntDef(vConfigGerais.portacontrolador, 8388));
        }

        private void CarregaConfigGerais(ref FbConnection conn)
        {
            // Takes the row with the lowest CODIGO. A null reader leaves every field of
            // vConfigGerais at its initial value.
            FbDataReader r = Functions.ExecuteQuery(ref conn, "SELECT FIRST 1 * FROM CONFIGURACOESGERAIS ORDER BY CODIGO", true);
            if (r == null) return;
            vConfigGerais.linha1 = r["LINHA1"].ToString();
            vConfigGerais.linha2 = r["LINHA2"].ToString();
            vConfigGerais.msginadimplencia = r["MSGINADIMPLENCIA"].ToString();
            vConfigGerais.dtinicio = Functions.StrToDate(r["DTINICIO"].ToString());
            vConfigGerais.dtfim = Functions.StrToDate(r["DTFIM"].ToString());
            // Numeric columns fall back when empty or invalid: 0 for the expiry warning days and 5
            // for image quality.
            vConfigGerais.alertadiasvencimento = Functions.StrToIntDef(r["ALERTADIASVENCIMENTO"].ToString(), 0);
            vConfigGerais.msgalertavencimento = r["MSGALERTAVENCIMENTO"].ToString();
            vConfigGerais.alertar_data_completa = r["ALERTAR_DATA_COMPLETA"].ToString();
            vConfigGerais.hab_mensagem_geral = r["HAB_MENSAGEM_GERAL"].ToString();
            vConfigGerais.verifyimagequality = Functions.StrToIntDef(r["VERIFYIMAGEQUALITY"].ToString(), 5);
            // An empty PORTACONTROLADOR is stored as "8388", so the log line in FrmMain_Shown
            // always shows a port.
            vConfigGerais.portacontrolador = Functions.IfThen(r["PORTACONTROLADOR"].ToString() == "", "8388", r["PORTACONTROLADOR"].ToString());
            vConfigGerais.produto = r["PRODUTO"].ToString();
            // Sets the three product flags by calling comparaStr on PRODUTO against each product
            // name.
            vConfigGerais.iControl = Functions.comparaStr(vConfigGerais.produto, "iControl");
            vConfigGerais.iClube = Functions.comparaStr(vConfigGerais.produto, "iClube");
            vConfigGerais.iFitness = Functions.comparaStr(vConfigGerais.produto, "iFitness");
            Functions.CloseReader(ref r);
        }

        private void CarregaTerminais(ref FbConnection conn)
        {
            // Reads one row per terminal that matches Constantes.FiltroTerVirdi, in code order.
            // Each row becomes an Equipamento that shares this form and both config objects, and
            // is registered with ucsAPI by code, IP and port.
            FbDataReader r = Functions.ExecuteQuery(ref conn, "SELECT T.CODIGO, T.MODELOTERMINAL, T.IP, T.PORTATCP, T.SOFTWARE, T.CONTROLA_REFEITORIO, T.DIGITAL_REMOTO, T.RRD_1_N FROM TERMINAIS T WHERE " + Constantes.FiltroTerVirdi + " ORDER BY T.CODIGO", false);
            while (r != null && r.Read())
            {
                Equipamento e = new Equipamento(vConfigBanco, vConfigGerais, this);
                e.vDadosTerminal.Codigo = Functions.StrToIntDef(r["CODIGO"].ToString(), 0);
                e.vDadosTerminal.ModeloTerminal = r["MODELOTERMINAL"].ToString();
                e.vDadosTerminal.IP = r["IP"].ToString();
                // The cast to short wraps ports above 32767. For example, 40000 becomes -25536.
                e.vDadosTerminal.PortaTCP = (short)Functions.StrToIntDef(r["PORTATCP"].ToString(), 0);
                e.vDadosTerminal.Software = r["SOFTWARE"].ToString();
                e.vDadosTerminal.controla_refeitorio = r["CONTROLA_REFEITORIO"].ToString();
                // Only the exact value "S" turns these flags on. Any other value, including
                // lowercase "s", leaves them off.
                e.vDadosTerminal.digital_remoto = r["DIGITAL_REMOTO"].ToString() == "S";
                e.vDadosTerminal.RRD_1_N = r["RRD_1_N"].ToString() == "S";
                equipamentos.Add(e);
                ucsAPI.AdicionaTerminal(e.vDadosTerminal.Codigo, e.vDadosTerminal.IP, e.vDadosTerminal.PortaTCP);
                AddLog("Terminal " + e.vDadosTerminal.Codigo.ToString() + " carregado (" + e.vDadosTerminal.IP + ":" + e.vDadosTerminal.PortaTCP.ToString() + ")");
            }
            Functions.CloseReader(ref r);
        }

        /// <summary>
        /// Inclui no mecanismo 1:N cada nova digital (código de DIGITAIS).
        /// </summary>
        public void AddDigitalRRD(List<int> digitais)
        {
            foreach (int codigo in digitais)
                reconhecimentoRemoto.LoadBDTemplatesToListSearch(codigo);
        }

        /// <summary>
        /// Matches by comparing the text of the numeric code with the trimmed argument. For
        /// example, " 3" finds terminal 3 but "03" does not. Returns null after logging, and every
        /// caller then skips the command.
        /// </summary>
        private Equipamento Terminal(string codigo)
        {
            Equipamento e = equipamentos.FirstOrDefault(x => x.vDadosTerminal.Codigo.ToString() == codigo.Trim());
            if (e == null)
                AddLog("Terminal não encontrado: " + codigo);
            return e;
        }

        /// <summary>
        /// Runs on the client's reader thread. BeginInvoke queues the command on the window thread,
        /// so commands run one at a time in arrival order and the socket keeps reading without
        /// waiting.
        /// </summary>
        private void ServidorEstacoes_MensagemRecebida(string Message, TcpClient FromClient)
        {
            BeginInvoke(new Action<string>(ExecutaComando), Message);
        }

        /// <summary>
        /// Mensagem de estação: código (Constantes.skt_*) e campos separados por ";".
        /// </summary>
        private void ExecutaComando(string msg)
        {
            string[] c = msg.Split(';');
            int cod = Functions.StrToIntDef(c[0], -1);
            Equipamento e;
            try
            {
                if (cod == Constantes.skt_LIBERA_TERMINAL)
                {
                    if ((e = Terminal(c[1])) == null) return;
                    // Fields 2 to 5 go straight to LiberaTerminal, and field 4 becomes 0 if it is
                    // not a number. On failure the text includes DescreveErro of the resulting
                    // code.
                    bool ok = e.LiberaTerminal(c[2], c[3], Functions.StrToIntDef(c[4], 0), c[5]);
                    string texto = "Terminal " + c[1] + Functions.IfThen(ok, " liberado", " não liberado: " + Functions.DescreveErro(e.vDadosAcesso.resultado));
                    AddLog(texto);
                    // The result goes to every connected station, not only the one that sent the
                    // command, prefixed with "11;".
                    ServidorEstacoes.SendMessageToAllClients("11;" + texto);
                }
                else if (cod == Constantes.skt_ADD_DIGITAL)
                    AddDigitalRRD(new List<int> { Functions.StrToIntDef(c[1], 0) });
                else if (cod == Constantes.skt_REMOVE_DIGITAL)
                    Terminal(c[1])?.Envia_Remove_DigitaisProveu(Functions.StrToIntDef(c[2], 0), false);
                else if (cod == Constantes.skt_ENVIA_DIGITAIS)
                    Terminal(c[1])?.Envia_Remove_DigitaisProveu(0, false);
                else if (cod == Constantes.skt_REMOVE_DIGITAL_INATIVOS)
                    Terminal(c[1])?.Envia_Remove_DigitaisProveu(0, true);
                else if (cod == Constantes.skt_RECEBE_DIGITAIS)
                    Terminal(c[1])?.ImportaDigitaisBin(c[2]);
                else if (cod == Constantes.skt_REMOVE_FIR)
                    reconhecimentoRemoto.RemoveDigitaisRRD(Functions.StrToIntDef(c[1], 0), Functions.StrToIntDef(c[2], -1));
                else if (cod == Constantes.skt_COLETA)
                {
                    // c[2] is a file path read on this machine, one collection record per line,
                    // imported with its own connection.
                    if ((e = Terminal(c[1])) == null) return;
                    FbConnection conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, this);
                    e.ImportaColeta(File.ReadAllLines(c[2]).ToList(), true, true, conn);
                    Functions.FinalizeConn(ref conn);
                }
                else
                    AddLog("Comando desconhecido: " + msg);
            }
            catch (Exception ex)
            {
                AddLog("Erro no comando " + msg + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Invoke, unlike the BeginInvoke used for station commands, makes the calling thread wait
        /// until ProcessaPassagem has answered the terminal.
        /// </summary>
        private void ucsAPI_EventoPassagem(int terminalId, string cracha, byte[] template, string sentido, int canal)
        {
            Invoke(new Action(() => ProcessaPassagem(terminalId, cracha, template, sentido, canal)));
        }

        /// <summary>
        /// Passagem no terminal: digital (1:1 com crachá, 1:N sem), regras do banco, mensagem do
        /// display, resposta ao terminal e histórico de origem "T".
        /// </summary>
        private void ProcessaPassagem(int terminalId, string cracha, byte[] template, string sentido, int canal)
        {
            Equipamento e = Terminal(terminalId.ToString());
            if (e == null) return;
            FbConnection conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, this);
            try
            {
                e.LimpaDadosAcesso();
                e.vDadosAcesso.Sentido = sentido;
                e.vDadosAcesso.inCanalLeitor = canal;
                e.vDadosAcesso.outCanalLeitor = canal;
                e.vDadosAcesso.template = template;
                // A badge is left-padded with zeros to 16 characters. For example, "1234" becomes
                // "0000000000001234". This is the form VerifyUser_1_1 and the later lookups
                // receive.
                if (cracha != "")
                    e.vDadosAcesso.Cracha = Functions.LPad(cracha, 16, '0');

                int codigoBloqueio = 0;
                if (template != null && e.vDadosTerminal.digital_remoto)
                {
                    if (cracha != "")
                    {
                        if (!reconhecimentoRemoto.VerifyUser_1_1(template, e.vDadosAcesso.Cracha, conn))
                            codigoBloqueio = 42;
                    }
                    else if (e.vDadosTerminal.RRD_1_N)
                    {
                        // Used only when there is no badge and the terminal allows 1:N. The
                        // identified badge replaces the empty one, in the form Identify_1_N
                        // returns.
                        reconhecimentoRemoto.Identify_1_N(template, out cracha, conn);
                        e.vDadosAcesso.Cracha = cracha;
                    }
                }

                RespostaCatraca r = new RespostaCatraca();
                string descsentido;
                e.ProcessaAcesso(ref conn, ref r, out descsentido, codigoBloqueio);
                if (r.libera_acesso)
                {
                    e.vDadosAcesso.Estado = "L";
                    // The display takes the first non-empty text among the general, exam and
                    // expiry messages. Expiry is looked up by pedestrian code, not by badge.
                    string display = e.RetornaMensagem(e.vDadosAcesso.Cracha, ref conn);
                    if (display == "")
                        display = e.RetornaMensagemExame(e.vDadosAcesso.Cracha, ref conn);
                    if (display == "")
                        display = e.RetornaMensagemVencimento(e.vDadosAcesso.CodigoPedestre, ref conn);
                    if (display != "")
                    {
                        display = Functions.RPad(display, 32);
                        r.linha1 = display.Substring(0, 16);
                        r.linha2 = display.Substring(16, 16);
                    }
                }
                // The terminal is answered before the history is written, so a failure in
                // GravaHistorico is logged after the turnstile already has its answer.
                ucsAPI.RespondePassagem(terminalId, r.libera_acesso, r.linha1, r.linha2);
                e.GravaHistorico(e.vDadosAcesso, "T", ref conn);
                AddLog("Terminal " + terminalId.ToString() + ": " + r.linha1.Trim() + " / " + r.linha2.Trim());
            }
            catch (Exception ex)
            {
                AddLog("Erro na passagem do terminal " + terminalId.ToString() + ": " + ex.Message);
            }
            Functions.FinalizeConn(ref conn);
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
        /// Besides the layout, this wires the Shown event, which starts all loading and the station
        /// server.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbLog = new ListBox();
            this.SuspendLayout();
            // 
            // lbLog
            // 
            this.lbLog.Dock = DockStyle.Fill;
            this.lbLog.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbLog.IntegralHeight = false;
            this.lbLog.Name = "lbLog";
            this.lbLog.TabIndex = 0;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 400);
            this.Controls.Add(this.lbLog);
            this.Name = "FrmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Monitor Virdi";
            this.Shown += new EventHandler(this.FrmMain_Shown);
            this.ResumeLayout(false);
        }
    }
}
