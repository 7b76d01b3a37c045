/*
 * Connects one access terminal to the Firebird database: it resolves badges to pedestrians,
 * imports collected access lines and fingerprint template files, builds display messages, runs the
 * access-check stored procedure and records history. The shared vDadosAcesso record carries one
 * live access through the class: LiberaTerminal clears it with LimpaDadosAcesso and fills in
 * badge, time and direction, then ProcessaAcesso passes it to SP_LIBERA_ACESSO_PEDESTRE and copies
 * the outputs back before GravaHistorico stores it. ImportaColeta works on its own record and
 * writes no instance state besides numRegColetados. GravaHistorico and ProcessaAcesso may replace
 * the connection after a failure, so callers must keep using the ref-updated variable. Progress
 * and errors go to the form's log and to its station clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integra;
using UNIONCOMM.SDK.UCBioBSP;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using System.IO;
using System.Windows.Forms;

namespace MonitorVirdi
{
    public class Equipamento
    {
        /// <summary>
        /// Current access being processed; LimpaDadosAcesso resets it, LiberaTerminal fills it, and
        /// ProcessaAcesso reads its badge, direction, time and reader channel as inputs and then
        /// overwrites them with the procedure's outputs.
        /// </summary>
        public DadosAcesso vDadosAcesso;
        /// <summary>
        /// Terminal settings read here: Codigo (the terminal number in every query, procedure call
        /// and message), ModeloTerminal, Software and controla_refeitorio.
        /// </summary>
        public DadosTerminal vDadosTerminal;
        private ConfigBanco vConfigBanco;
        private FrmMain frm;
        private ConfigGerais vConfigGerais;
        public bool conectado = false;
        /// <summary>
        /// Copied from the form once in the constructor; when true, caught exceptions are written
        /// to the form log.
        /// </summary>
        bool debug = false;
        /// <summary>
        /// Count of history rows written by ImportaColeta; it is not reset in this class, so it
        /// accumulates across calls and the total is reported with the last batch.
        /// </summary>
        public int numRegColetados = 0;
        string oFolderArquivos = "";

        /// <summary>
        /// Resets the shared access record to defaults before a new access: resultado 99 matches
        /// the value ProcessaAcesso keeps when the procedure gives no answer, Estado "B" stays
        /// until a release sets "L", and DataHora becomes now.
        /// </summary>
        public void LimpaDadosAcesso()
        {
            vDadosAcesso.resultado = 99;
            vDadosAcesso.Cracha = "";
            vDadosAcesso.Nome = "";
            vDadosAcesso.outNome = "";
            vDadosAcesso.Tipo_Pedestre = "P";
            vDadosAcesso.Sentido = "";
            vDadosAcesso.Tipo_Acesso = "Acesso";
            vDadosAcesso.SentidoDedutivo = "E";
            vDadosAcesso.LiberadoMestre = "N";
            vDadosAcesso.Estado = "B";
            vDadosAcesso.CodigoPedestre = 0;
            vDadosAcesso.CodEmpresa = 0;
            vDadosAcesso.Local_Visita = 0;
            vDadosAcesso.CodVeiculo = 0;
            vDadosAcesso.outCanalLeitor = 0;
            vDadosAcesso.inCanalLeitor = 0;
            vDadosAcesso.Tabela = 0;
            vDadosAcesso.Reter = false;
            vDadosAcesso.DataHora = DateTime.Now;
        }

        public Equipamento(ConfigBanco pConfigBanco, ConfigGerais pConfigGerais, FrmMain pfr)
        {
            vDadosAcesso = new DadosAcesso();
            vDadosTerminal = new DadosTerminal();

            this.vConfigGerais = pConfigGerais;
            this.vConfigBanco = pConfigBanco;
            this.frm = pfr;
            // Read once; changing the form's Debug flag later does not affect this instance.
            debug = pfr.Debug;

            oFolderArquivos = Functions.getExePath() + @"AC_2000\";

            if (!Directory.Exists(oFolderArquivos))
            {
                Directory.CreateDirectory(oFolderArquivos);
            }
        }

        ~Equipamento()
        {

        }

        /// <summary>
        /// Looks up a pedestrian by badge and returns its CODIGO, or 0 with an empty name when no
        /// row matches or the query returns null; the name comes back through the out parameter.
        /// </summary>
        public int GetCodPedestreFromCracha(string cracha, out string nome, FbConnection conn)
        {
            // Badges are stored as 16-character zero-padded strings, so "123" becomes
            // "0000000000000123" before the comparison.
            cracha = Functions.LPad(cracha, 16, '0');
            nome = "";
            FbDataReader rs = Functions.ExecuteQuery(conn, "SELECT CODIGO, NOME FROM PEDESTRES WHERE CRACHA = '" + cracha.Replace("'", "''") + "'", true);
            // The current row is read straight after HasRows, without a Read call, as elsewhere in
            // this file after ExecuteQuery with true.
            if (rs != null && rs.HasRows)
            {
                nome = rs["nome"].ToString();
                // A non-numeric CODIGO yields 0, which callers treat the same as not found.
                int resultado = Functions.StrToIntDef(rs["codigo"].ToString(), 0);
                Functions.CloseReader(ref rs);
                return resultado;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Chooses the DIGITAIS column that holds templates for this terminal model: CAMA_PROVEU
        /// when ModeloTerminal contains "Tupã", DIGITAL_VIRDI otherwise; the check is
        /// case-sensitive.
        /// </summary>
        public string getCampoDigital()
        {
            if (vDadosTerminal.ModeloTerminal.Contains("Tupã"))
            {
                return "CAMA_PROVEU";
            }
            else
            {
                return "DIGITAL_VIRDI";
            }
        }

        public List<BasicInfo> ListaUsuarios = null;
        public List<string> ColetaRecuperada = null;
        public bool recuperandoColeta = false;
        public string localArqColeta = "";
        public FbConnection tConn = null;

        /// <summary>
        /// Reads a binary file of fingerprint records and stores each template as a new DIGITAIS
        /// row in the DIGITAL_VIRDI column, then hands the new row codes to the form through
        /// AddDigitalRRD.
        /// </summary>
        public void ImportaDigitaisBin(string binFile)
        {
            // Codes of the DIGITAIS rows inserted; passed to AddDigitalRRD even when an exception
            // stops the import partway.
            List<int> listaDigitais = new List<int>();

            // One connection for the whole file; it is finalized in the finally block.
            FbConnection conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, frm);
            FileStream fs;
            BinaryReader br = null;
            try
            {
                fs = new FileStream(binFile, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
                // Each record is a 4-byte badge number, a 1-byte template count, a 2-byte template
                // size, then count × size bytes of templates, read little-endian by BinaryReader;
                // a truncated record makes a read or the copy below throw, which ends the whole
                // import.
                while (br.BaseStream.Position != br.BaseStream.Length)
                {
                    int cracha = br.ReadInt32();
                    int qtde = br.ReadByte();
                    int tamanho = br.ReadInt16();
                    // Example: count 2 and size 400 read 800 bytes here, which are split below
                    // into two 400-byte templates.
                    byte[] templates = br.ReadBytes(qtde * tamanho);

                    frm.ServidorEstacoes.SendMessageToAllClients("11;Cracha: " + Functions.LPad(cracha.ToString(), 10, '0') + " - " + qtde.ToString() + " digital(is) recebida(s)");
                    string nome = "";
                    // The badge integer is padded to 16 digits inside GetCodPedestreFromCracha, so
                    // badge 123 matches "0000000000000123".
                    int codpedestre = GetCodPedestreFromCracha(cracha.ToString(), out nome, conn);
                    // Unknown badges are reported and skipped; their template bytes have already
                    // been consumed, so the next record still starts at the right position.
                    if (codpedestre == 0)
                    {
                        frm.ServidorEstacoes.SendMessageToAllClients("11;Crachá: " + Functions.LPad(cracha.ToString(), 10, '0') + " não habilitado/cadastrado");
                        continue;
                    }
                    List<byte[]> templates1 = new List<byte[]>();
                    // seq is first the running byte offset into templates while splitting, then
                    // reused below as the finger code being tried.
                    int seq = 0;
                    for (int r = 1; r <= qtde; r++)
                    {
                        var template1 = new byte[tamanho];
                        for (int t = 0; t < tamanho; t++)
                        {
                            template1[t] = templates[seq];
                            seq++;
                        }
                        templates1.Add(template1);
                    }

                    // The finger-code search starts after the last code used; it starts at 5 for
                    // each badge and carries over between that badge's templates, so with no
                    // existing rows two templates land on codes 6 and 7.
                    int ultimocoddedo = 5;
                    for (int t = 0; t < templates1.Count; t++)
                    {
                        // TemplateToFir converts the raw template; an empty or whitespace result
                        // is reported and that template is skipped.
                        string nova = frm.reconhecimentoRemoto.TemplateToFir(templates1[t]);
                        if (nova.Trim() == "")
                        {
                            frm.ServidorEstacoes.SendMessageToAllClients("11;Erro ao converter digital do pedestre: " + Functions.LPad(cracha.ToString(), 10, '0'));
                            continue;
                        }

                        var added = -1;
                        // The candidate code wraps from 9 to 0, giving the order 6, 7, 8, 9, 0, 1
                        // and so on for a start of 5.
                        seq = ultimocoddedo + 1;
                        if (seq > 9)
                        {
                            seq = 0;
                        }
                        do
                        {
                            // A code counts as taken when this pedestrian already has a
                            // DIGITAL_VIRDI row with that CODDEDO.
                            FbDataReader rs = Functions.ExecuteQuery(conn, "SELECT CODIGO FROM DIGITAIS WHERE CODPEDESTRE = " + codpedestre.ToString() + " AND DIGITAL_VIRDI IS NOT NULL AND CODDEDO = " + seq.ToString(), true);
                            if (rs != null && rs.HasRows)
                            {
                                seq++;
                                Functions.CloseReader(ref rs);
                            }
                            else
                            {
                                ultimocoddedo = seq;
                                added = seq;
                                FbCommand insert = new FbCommand();
                                insert.Connection = conn;
                                insert.CommandType = CommandType.Text;
                                insert.CommandText = "INSERT INTO DIGITAIS (CODIGO, CODPEDESTRE, CODDEDO, DIGITAL_VIRDI) VALUES (@CODIGO, @CODPEDESTRE, @CODDEDO, @DIGITAL_VIRDI);";
                                insert.Parameters.Add("@CODIGO", FbDbType.Integer);

                                // The new CODIGO comes from IncrementaFromMax on DIGITAIS.CODIGO,
                                // computed just before the insert on this same connection.
                                int newCod = Functions.IncrementaFromMax(conn, "DIGITAIS", "CODIGO");
                                insert.Parameters["@CODIGO"].Value = newCod;
                                insert.Parameters.Add("@CODPEDESTRE", FbDbType.Integer);
                                insert.Parameters["@CODPEDESTRE"].Value = codpedestre;
                                insert.Parameters.Add("@CODDEDO", FbDbType.Integer);
                                insert.Parameters["@CODDEDO"].Value = seq;
                                insert.Parameters.Add("@DIGITAL_VIRDI", FbDbType.Text);
                                insert.Parameters["@DIGITAL_VIRDI"].Value = nova;

                                insert.ExecuteNonQuery();
                                listaDigitais.Add(newCod);
                            }
                            // Keeps the candidate inside 0..9 after the increment above.
                            if (seq > 9)
                            {
                                seq = 0;
                            }
                            if (seq < 0)
                            {
                                seq = 0;
                            }
                            // Reaching code 5 ends the search whether or not a row was added; when
                            // every code tried was taken, the template is not stored and nothing
                            // is reported.
                            if (seq == 5)
                            {   //evitar loop infinito...
                                break;
                            }
                        } while (added == -1);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure ends processing of the remaining records; clients get only the
                // terminal number, and the exception text goes to the log in debug mode.
                frm.ServidorEstacoes.SendMessageToAllClients("11;Erro ao Importar digitais no terminal " + vDadosTerminal.Codigo.ToString());
                if (debug) frm.AddLog(ex.ToString());
            }
            finally
            {
                Functions.FinalizeConn(ref conn);
                // Closing the BinaryReader also closes the FileStream it wraps.
                if (br != null) br.Close();
            }

            frm.AddDigitalRRD(listaDigitais);
        }

        public bool ReceberDigitais(bool Apagar)
        {
            return false;
        }

        /// <summary>
        /// Imports a batch of semicolon-separated access lines collected from the terminal and
        /// writes each valid, known, non-duplicate access to history with origin "C".
        /// </summary>
        public void ImportaColeta(List<string> sFile, bool checaRepetido, bool ultimo, FbConnection conn)
        {
            // Null or empty input does nothing: no log file is opened and nothing is reported,
            // even when ultimo is true.
            if (sFile != null && sFile.Count() > 0)
            {
                // One record is reused for every line; fields not assigned for a line, such as
                // Tabela outside the refectory branch, keep the previous line's values.
                DadosAcesso vDadosAcessoAux = new DadosAcesso();
                // Every raw line, valid or not, is appended to AcessosVirdi.txt beside the
                // executable before parsing; write errors for a line are ignored.
                StreamWriter logArq = new StreamWriter(Functions.getExePath() + "AcessosVirdi.txt", true);

                foreach (string line in sFile)
                {
                    try
                    {
                        //escreve dados na coleta em um log
                        logArq.WriteLine(line);
                    }
                    catch { }

                    try
                    {
                        //LINHA EXEMPLO:
                        //2018121514283300083925;20181215;142831;2000252;1;1;E;129096
                        string[] campos = line.Split(';');

                        vDadosAcessoAux.Cracha = Functions.LPad(campos[3], 16, '0');
                        // Date and time fields are concatenated into one 14-digit value and parsed
                        // exactly; the null provider means the current culture.
                        vDadosAcessoAux.DataHora = DateTime.ParseExact(campos[1] + campos[2], "yyyyMMddHHmmss", null);
                        string Valido = campos[4];
                        vDadosAcessoAux.outCanalLeitor = Functions.StrToIntDef(campos[5], 0);
                        // Any direction other than "E" or "S" is stored as "E".
                        vDadosAcessoAux.Sentido = campos[6];
                        if (vDadosAcessoAux.Sentido != "E" && vDadosAcessoAux.Sentido != "S")
                            vDadosAcessoAux.Sentido = "E";
                        string dedo = campos[7];
                        vDadosAcessoAux.Estado = "L";
                        vDadosAcessoAux.LiberadoMestre = "N";

                        // Only lines whose validity field is exactly "1" are written to history;
                        // the others are still in the text log above.
                        if (Valido != "1") //consistir se acesso foi válido
                        {
                            continue;
                        }

                        string sql = "";
                        // With iControl the pedestrian's real type is read; otherwise every
                        // pedestrian is typed "P" and company and visit place come back as 0.
                        if (vConfigGerais.iControl)
                        {
                            sql = "SELECT CODIGO, EMPRESA, MATRICULA, LOCAL_A_VISITAR, TIPO FROM PEDESTRES WHERE CRACHA = '" + vDadosAcessoAux.Cracha.Replace("'", "''") + "'";
                        }
                        else //IFitness ou Monitor
                        {
                            sql = "SELECT CODIGO, 0 AS EMPRESA, 0 AS LOCAL_A_VISITAR, 'P' AS TIPO FROM PEDESTRES WHERE CRACHA = '" + vDadosAcessoAux.Cracha.Replace("'", "''") + "'";
                        }

                        FbDataReader rs = Functions.ExecuteQuery(conn, sql, true);
                        if (rs != null && rs.HasRows)
                        {
                            // Only the first matching pedestrian is used.
                            if (rs["CODIGO"].ToString() != "")
                            {
                                vDadosAcessoAux.CodigoPedestre = Functions.StrToIntDef(rs["CODIGO"].ToString(), 0);
                                vDadosAcessoAux.Tipo_Pedestre = rs["tipo"].ToString();

                                bool registroRepetido = false;
                                // An existing history row for the same pedestrian, timestamp and
                                // terminal with a non-empty acesso value marks the line as a
                                // duplicate, so importing the same collection again does not add
                                // or count it twice.
                                if (checaRepetido)
                                {
                                    FbDataReader rs1 = Functions.ExecuteQuery(conn, "select acesso, datahora, cracha from historico where pedestre = " + rs["codigo"].ToString() + " and datahora = " + Functions.DataHoraToSQL(vDadosAcessoAux.DataHora) + " and terminal = " + vDadosTerminal.Codigo.ToString(), true);
                                    if (rs1 != null && rs1.HasRows)
                                    {
                                        if (rs1["acesso"].ToString() != "")
                                            registroRepetido = true;
                                        Functions.CloseReader(ref rs1);
                                    }
                                }

                                if (!registroRepetido && vDadosAcessoAux.CodigoPedestre > 0)
                                {
                                    if (vConfigGerais.iControl)
                                    {
                                        // For refectory terminals the meal table for the access
                                        // time is fetched from SP_RETORNA_REFEICAO_PEDESTRE and
                                        // stored in Tabela; a non-numeric result becomes 0.
                                        if ((vDadosTerminal.Software == "RefControl") || (vDadosTerminal.controla_refeitorio == "S"))
                                        {
                                            FbCommand cmd = new FbCommand();

                                            cmd.Connection = conn;
                                            cmd.CommandType = CommandType.StoredProcedure;
                                            cmd.CommandText = "SP_RETORNA_REFEICAO_PEDESTRE";
                                            cmd.Parameters.Add("@INCODPEDESTRE", FbDbType.Integer);
                                            cmd.Parameters["@INCODPEDESTRE"].Value = vDadosAcessoAux.CodigoPedestre;
                                            cmd.Parameters.Add("@INHORARIO", FbDbType.Time);
                                            // Only the time of day is passed, formatted HH:mm:ss.
                                            cmd.Parameters["@INHORARIO"].Value = vDadosAcessoAux.DataHora.ToString("HH:mm:ss");
                                            cmd.Parameters.Add("@OUTRESULTADO", FbDbType.Integer).Direction = ParameterDirection.Output;

                                            cmd.ExecuteNonQuery();

                                            vDadosAcessoAux.Tabela = Functions.StrToIntDef(cmd.Parameters["@OUTRESULTADO"].Value.ToString(), 0);
                                            cmd.Dispose();
                                        }
                                    }

                                    // GravaHistorico may replace conn after a failure; later lines
                                    // in this call then use the replacement, but the caller's own
                                    // variable is unchanged because conn is a value parameter
                                    // here.
                                    if (GravaHistorico(vDadosAcessoAux, "C", ref conn) > 0)
                                        numRegColetados++;
                                }
                            }
                            Functions.CloseReader(ref rs);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Errors on one line are logged in debug mode and the loop moves on to the
                        // next line.
                        if (debug) frm.AddLog(ex.ToString());
                    }
                }
                logArq.Close();
                // The count is reported only with the last batch and includes every earlier batch,
                // since numRegColetados is not reset.
                if (ultimo)
                    frm.AddLog(numRegColetados.ToString() + " registro(s) gravados(s) para o terminal " + vDadosTerminal.Codigo.ToString());

            }
        }

        /// <summary>
        /// Builds the display text for a badge: the pedestrian's own message valid today, otherwise
        /// the general message from configuration; returns an empty string when neither applies or
        /// on error.
        /// </summary>
        public string RetornaMensagem(string cracha, ref FbConnection conn)
        {
            string display = "";
            string mens = null;
            try
            {
                // Only the first row is used when several messages are valid; current_date between
                // datainicio and datafim includes both ends.
                FbDataReader rs = Functions.ExecuteQuery(conn, "select m.linha1, m.linha2, p.cracha from mensagem_pedestre mp inner join mensagens m on (mp.codmensagem = m.codmensagem) inner join pedestres p on (mp.codpedestre = p.codigo) where p.cracha = '" + cracha.Replace("'", "''") + "' and current_date between mp.datainicio and mp.datafim", true);
                if (rs != null && rs.HasRows)
                {
                    mens = Functions.NullToString(rs["linha1"]);
                    // Each non-blank line goes through Centraliza16 and is appended, so a blank
                    // first line leaves only the second in the result.
                    if (mens.Trim() != "")
                        display = Functions.Centraliza16(mens);
                    mens = Functions.NullToString(rs["linha2"]);
                    if (mens.Trim() != "")
                        display += Functions.Centraliza16(mens);
                    Functions.CloseReader(ref rs);
                }
                // The general message needs hab_mensagem_geral "S", both dates set (not
                // DateTime.MinValue) and today within them, both ends included, and is used only
                // when no personal message was found.
                if ((display == "") && vConfigGerais.hab_mensagem_geral == "S")
                    if (vConfigGerais.dtinicio != DateTime.MinValue && vConfigGerais.dtfim != DateTime.MinValue)
                        if (DateTime.Now.Date >= vConfigGerais.dtinicio && DateTime.Now.Date <= vConfigGerais.dtfim)
                        {
                            mens = vConfigGerais.linha1;
                            if (mens.Trim() != "")
                                display = Functions.Centraliza16(mens);
                            mens = vConfigGerais.linha2;
                            if (mens.Trim() != "")
                                display += Functions.Centraliza16(mens);
                        }
            }
            catch (System.Exception ex)
            {
                if (debug) frm.AddLog(ex.ToString());
            }
            return display;
        }

        /// <summary>
        /// Returns a warning about the medical exam or physical evaluation due date, right-padded
        /// to 32 characters, or an empty string.
        /// </summary>
        public string RetornaMensagemExame(string cracha, ref FbConnection conn)
        {
            string display = "";
            // Warning window in days ahead of today; at 0 only a due date equal to today passes
            // the checks below.
            int DiasPreAviso = 0;
            // Days of the exam warning; it starts at 1000 so an evaluation warning is used when
            // there is no exam warning.
            int smalldias = 1000;

            try
            {
                FbDataReader rs = Functions.ExecuteQuery(conn, "select CODIGO, VENCIMENTO_EXAME_MEDICO, VENCIMENTO_AVALIACAO from pedestres where cracha = '" + cracha.Replace("'", "''") + "'", true);

                int diastemp = 0;

                if (rs != null && rs.HasRows)
                {
                    if (((rs["VENCIMENTO_EXAME_MEDICO"].ToString() != "") && (Functions.StrToDate(rs["VENCIMENTO_EXAME_MEDICO"].ToString()) <= DateTime.Now.Date.AddDays(DiasPreAviso))
                    && (Functions.StrToDate(rs["VENCIMENTO_EXAME_MEDICO"].ToString()) >= DateTime.Now.Date)))
                    {
                        diastemp = Functions.DiasEntre(Functions.StrToDate(rs["VENCIMENTO_EXAME_MEDICO"].ToString()), DateTime.Now.Date);
                        smalldias = diastemp;
                        if (diastemp > 0) display = "SEU EXAME MEDICO VENCE EM " + diastemp.ToString() + " DIAS";
                        else display = "SEU EXAME MEDICO   VENCE HOJE";
                    }
                    if (((rs["VENCIMENTO_AVALIACAO"].ToString() != "") && (Functions.StrToDate(rs["VENCIMENTO_AVALIACAO"].ToString()) <= DateTime.Now.Date.AddDays(DiasPreAviso))
            && (Functions.StrToDate(rs["VENCIMENTO_AVALIACAO"].ToString()) >= DateTime.Now.Date)))
                    {
                        diastemp = Functions.DiasEntre(Functions.StrToDate(rs["VENCIMENTO_AVALIACAO"].ToString()), DateTime.Now.Date);
                        // The evaluation replaces the exam message only when it is due strictly
                        // sooner; on a tie the exam message stays.
                        if (diastemp < smalldias)
                        {
                            if (diastemp > 0) display = "AVALIACAO FISICA VENCE EM " + diastemp.ToString() + " DIAS";
                            else display = "SUA AVALIACAO FISICA VENCE HOJE";
                        }
                    }
                    Functions.CloseReader(ref rs);
                }

            }
            catch (System.Exception ex)
            {
                if (debug) frm.AddLog(ex.ToString());
            }
            // Non-blank results are padded with spaces to 32 characters; an empty result is
            // returned unpadded.
            if (display.Trim() != "") return Functions.RPad(display, 32, ' ');
            else return display;
        }

        /// <summary>
        /// Returns the configured overdue-fee alert for the pedestrian's earliest open installment,
        /// or an empty string when alerts are off, nothing is open, the day count is outside the
        /// window, or an error occurs.
        /// </summary>
        public string RetornaMensagemVencimento(int codpedestre, ref FbConnection conn)
        {
            try
            {
                int diastemp = 0;
                int DIASVENCIMENTO = 0;
                DIASVENCIMENTO = vConfigGerais.alertadiasvencimento;
                string frase = "";
                // alertadiasvencimento at 0 or below turns the alert off before any query.
                if (DIASVENCIMENTO <= 0) return "";
                string txt = "";

                //verificar mensalidade em aberto
                FbDataReader rs = Functions.ExecuteQuery(conn, "SELECT FIRST 1 VENCIMENTO FROM MENSALIDADE WHERE VALOR_PAGO = 0 AND CANCELADA <> 'S' AND CODPEDESTRE = " + codpedestre.ToString() + "ORDER BY VENCIMENTO ", true);

                if (rs != null && rs.HasRows)
                {
                    // Only column 0, the earliest unpaid, uncancelled due date, is read; the
                    // reader is closed right after.
                    DateTime vencimento = Functions.StrToDate(rs[0].ToString());
                    Functions.CloseReader(ref rs);

                    // With alertar_data_completa "S" a valid due date is shown as dd/MM/yy and the
                    // day count is skipped; a MinValue date falls through to the day count.
                    if (vConfigGerais.alertar_data_completa == "S")
                    {
                        if (vencimento != DateTime.MinValue)
                        {
                            return "SUA MENSALIDADE VENCE " + vencimento.ToString("dd/MM/yy");
                        }
                    }

                    //calcula por dia
                    DateTime dataSis = System.DateTime.Now;
                    // The day count between due date and now comes from DiasEntre; values from 1
                    // to alertadiasvencimento produce a two-digit text, anything else means no
                    // alert.
                    diastemp = Functions.DiasEntre(vencimento, dataSis);

                    if (diastemp <= DIASVENCIMENTO && diastemp > 0)
                    {
                        // Example: 1 gives "01 DIA " and 3 gives "03 DIAS"; the singular keeps a
                        // trailing space so both texts are seven characters long.
                        if (diastemp == 1)
                            txt = diastemp.ToString("00") + " DIA "; //singular
                        else
                            txt = diastemp.ToString("00") + " DIAS"; //plural
                    }
                    else
                    {
                        diastemp = 0;
                    }

                    //exibe mensagem se for o caso
                    if (diastemp > 0)
                    {
                        frase = vConfigGerais.msgalertavencimento;
                        // Every "XX" in msgalertavencimento is replaced by the day text, so "VENCE
                        // EM XX" with 3 days becomes "VENCE EM 03 DIAS"; a phrase without "XX" is
                        // returned as it is.
                        if (frase.Contains("XX"))
                        {
                            frase = frase.Replace("XX", txt);
                            return frase;
                        }
                        else
                            return frase;
                    }
                    else
                        return "";
                }
            }
            catch (System.Exception ex)
            {
                if (debug) frm.AddLog(ex.ToString());
                return "";
            }
            return "";
        }

        /// <summary>
        /// Returns the stored badge for a pedestrian code, or an empty string for codes of 0 or
        /// less, unknown codes or any error.
        /// </summary>
        public string RetornaCrachaPedestre(int Codigo, ref FbConnection conn)
        {
            if (Codigo <= 0)
                return "";

            try
            {
                FbDataReader rs = Functions.ExecuteQuery(conn, "SELECT CODIGO, CRACHA FROM PEDESTRES WHERE CODIGO = " + Codigo.ToString(), true);
                if (rs != null && rs.HasRows)
                {
                    string retorno = rs["cracha"].ToString();
                    Functions.CloseReader(ref rs);
                    return retorno;
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// Inserts one history row through SP_INSERE_HISTORICO and returns the access number it
        /// outputs, or 0 when both attempts fail.
        /// </summary>
        public int GravaHistorico(DadosAcesso a, string Origem, ref FbConnection conn)
        {
            int numAcesso = 0;
            // At most two attempts: success sets tent to 3 to leave the loop, and a failure
            // increments it.
            int tent = 1;

            do
            {
                try
                {
                    // A retry first discards and reopens the connection; because conn is passed by
                    // ref, the caller receives the new one.
                    if (tent > 1)
                    {
                        Functions.FinalizeConn(ref conn);
                        conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, frm);
                    }

                    FbCommand procInsereHist = null;

                    procInsereHist = new FbCommand();
                    procInsereHist.Connection = conn;
                    procInsereHist.CommandType = CommandType.StoredProcedure;
                    procInsereHist.CommandText = "SP_INSERE_HISTORICO";
                    procInsereHist.Parameters.Add("@IN_DATAHORA", FbDbType.TimeStamp);
                    procInsereHist.Parameters["@IN_DATAHORA"].Value = a.DataHora;
                    // Text values are cut to their parameter sizes with CortaString, such as the
                    // badge to 16 characters and the direction to one.
                    procInsereHist.Parameters.Add("@IN_CRACHA", FbDbType.VarChar).Size = (16);
                    procInsereHist.Parameters["@IN_CRACHA"].Value = Functions.CortaString(a.Cracha, 16);
                    procInsereHist.Parameters.Add("@IN_SENTIDO", FbDbType.VarChar).Size = (1);
                    procInsereHist.Parameters["@IN_SENTIDO"].Value = Functions.CortaString(a.Sentido, 1);
                    procInsereHist.Parameters.Add("@IN_CODHORARIO", FbDbType.SmallInt);
                    procInsereHist.Parameters["@IN_CODHORARIO"].Value = a.Tabela;
                    procInsereHist.Parameters.Add("@IN_TERMINAL", FbDbType.SmallInt);
                    procInsereHist.Parameters["@IN_TERMINAL"].Value = vDadosTerminal.Codigo;
                    procInsereHist.Parameters.Add("@IN_ESTADO", FbDbType.VarChar).Size = (1);
                    procInsereHist.Parameters["@IN_ESTADO"].Value = Functions.CortaString(a.Estado, 1);
                    procInsereHist.Parameters.Add("@IN_MSGERRO", FbDbType.VarChar).Size = (50);
                    // The error text is derived from the access result code through DescreveErro
                    // and cut to 50 characters.
                    procInsereHist.Parameters["@IN_MSGERRO"].Value = Functions.CortaString(Functions.DescreveErro(a.resultado), 50);
                    procInsereHist.Parameters.Add("@IN_CODPEDESTRE", FbDbType.Integer);
                    procInsereHist.Parameters["@IN_CODPEDESTRE"].Value = a.CodigoPedestre;
                    procInsereHist.Parameters.Add("@IN_EMPPEDESTRE", FbDbType.Integer);
                    procInsereHist.Parameters["@IN_EMPPEDESTRE"].Value = a.CodEmpresa;
                    procInsereHist.Parameters.Add("@IN_LOCAL_VISITA", FbDbType.Integer);
                    procInsereHist.Parameters["@IN_LOCAL_VISITA"].Value = a.Local_Visita;
                    procInsereHist.Parameters.Add("@IN_TIPOPEDESTRE", FbDbType.VarChar).Size = (1);
                    // An empty pedestrian type is written as "P", and this also changes the
                    // caller's record.
                    if (a.Tipo_Pedestre == "") a.Tipo_Pedestre = "P";
                    procInsereHist.Parameters["@IN_TIPOPEDESTRE"].Value = Functions.CortaString(a.Tipo_Pedestre, 1);
                    procInsereHist.Parameters.Add("@IN_TIPOACESSO", FbDbType.VarChar).Size = (6);
                    // The access type sent is always "Acesso", whatever a.Tipo_Acesso holds.
                    procInsereHist.Parameters["@IN_TIPOACESSO"].Value = "Acesso";
                    procInsereHist.Parameters.Add("@IN_TABELA", FbDbType.Integer);
                    // Tabela is sent both as the schedule code above and as the table.
                    procInsereHist.Parameters["@IN_TABELA"].Value = a.Tabela;
                    procInsereHist.Parameters.Add("@IN_ORIGEM", FbDbType.Char).Size = (1);
                    procInsereHist.Parameters["@IN_ORIGEM"].Value = Functions.CortaString(Origem, 1);
                    procInsereHist.Parameters.Add("@IN_NUMLEITOR", FbDbType.SmallInt);
                    procInsereHist.Parameters["@IN_NUMLEITOR"].Value = a.outCanalLeitor;
                    procInsereHist.Parameters.Add("@IN_CODVEICULO", FbDbType.Integer);
                    procInsereHist.Parameters["@IN_CODVEICULO"].Value = a.CodVeiculo;
                    procInsereHist.Parameters.Add("@IN_LIBERADO_MESTRE", FbDbType.Char).Size = (1);
                    procInsereHist.Parameters["@IN_LIBERADO_MESTRE"].Value = Functions.CortaString(a.LiberadoMestre, 1);
                    procInsereHist.Parameters.Add("@OUTNUMACESSO", FbDbType.Integer).Direction = ParameterDirection.Output;

                    procInsereHist.ExecuteNonQuery();

                    numAcesso = Functions.StrToIntDef(procInsereHist.Parameters["@OUTNUMACESSO"].Value.ToString(), 0);

                    tent = 3;

                    // Only origin "T" reports the access to the monitor; this class itself calls
                    // with "C" for collected lines and "M" for manual releases.
                    if (Origem == "T")
                    {
                        Funcoes.InformaMonitor(numAcesso, a.resultado);
                    }
                }
                catch (Exception e)
                {
                    // The first failure is silent; only a failure on the retry is logged, and only
                    // in debug mode.
                    if ((tent > 1) && (debug)) frm.AddLog("Erro ao gravar histórico: " + e.ToString());
                    tent++;
                }
            } while (tent <= 2);

            return numAcesso;
        }

        /// <summary>
        /// Runs SP_LIBERA_ACESSO_PEDESTRE for the access already in vDadosAcesso, copies its
        /// outputs back into vDadosAcesso, fills the reply in r and returns the result code, 99
        /// meaning the procedure gave no answer.
        /// </summary>
        public int ProcessaAcesso(ref FbConnection conn, ref RespostaCatraca r, out string descsentido, int codigoBloqueio)
        {
            int resultado = 99;
            descsentido = "";
            FbCommand spAcesso = new FbCommand();
            try
            {
                // Two attempts; any failure replaces conn with a new connection, seen by the
                // caller through ref, and a second failure leaves resultado at 99.
                int tent = 1;
                do
                {
                    try
                    {
                        // Parameters are cleared so a retry does not add them a second time.
                        spAcesso.Parameters.Clear();
                        spAcesso.Connection = conn;
                        spAcesso.CommandType = CommandType.StoredProcedure;
                        spAcesso.CommandText = "SP_LIBERA_ACESSO_PEDESTRE";
                        spAcesso.Parameters.Add("@INCRACHA", FbDbType.VarChar).Size = (16);
                        spAcesso.Parameters["@INCRACHA"].Value = vDadosAcesso.Cracha;
                        spAcesso.Parameters.Add("@INSENTIDO", FbDbType.Char).Size = (1);
                        spAcesso.Parameters["@INSENTIDO"].Value = vDadosAcesso.Sentido;
                        spAcesso.Parameters.Add("@INHORARIOPASSAGEM", FbDbType.TimeStamp);
                        spAcesso.Parameters["@INHORARIOPASSAGEM"].Value = vDadosAcesso.DataHora;
                        spAcesso.Parameters.Add("@INCODTERMINAL", FbDbType.SmallInt);
                        spAcesso.Parameters["@INCODTERMINAL"].Value = vDadosTerminal.Codigo;
                        spAcesso.Parameters.Add("@INSENHADIGITADA", FbDbType.VarChar).Size = (6);
                        // The typed password, the waiting-for-password flag and the retained flag
                        // are fixed inputs here.
                        spAcesso.Parameters["@INSENHADIGITADA"].Value = "";
                        spAcesso.Parameters.Add("@INAGUARDANDOSENHA", FbDbType.Char).Size = (1);
                        spAcesso.Parameters["@INAGUARDANDOSENHA"].Value = "N";
                        spAcesso.Parameters.Add("@INRETEU", FbDbType.Char).Size = (1);
                        spAcesso.Parameters["@INRETEU"].Value = "N";
                        spAcesso.Parameters.Add("@INCANALLEITOR", FbDbType.SmallInt);
                        spAcesso.Parameters["@INCANALLEITOR"].Value = vDadosAcesso.inCanalLeitor;

                        spAcesso.Parameters.Add("@CODPEDESTRE", FbDbType.Integer).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@NOMEPEDESTRE", FbDbType.VarChar, 40).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@EMPPEDESTRE", FbDbType.Integer).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@LOCAL_VISITA", FbDbType.Integer).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@TIPO_PEDESTRE", FbDbType.VarChar, 1).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@TIPO_ACESSO", FbDbType.VarChar, 6).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@TABELA", FbDbType.Integer).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@RESULTADO", FbDbType.SmallInt).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@OUTSENTIDO", FbDbType.VarChar, 1).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@OUT_CODVEICULO", FbDbType.Integer).Direction = ParameterDirection.Output;
                        spAcesso.Parameters.Add("@LIBERADO_MESTRE", FbDbType.VarChar, 1).Direction = ParameterDirection.Output;

                        spAcesso.ExecuteNonQuery();

                        resultado = Functions.StrToIntDef(spAcesso.Parameters["@RESULTADO"].Value.ToString(), 99);

                        // Jumps past the retry limit; with the increment below tent becomes 4.
                        tent = 3;
                    }
                    catch
                    {
                        Functions.FinalizeConn(ref conn);
                        conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, frm);
                    }
                    tent++;
                } while (tent <= 2);

                // A caller-supplied block code turns a result of 0 into that code; other results
                // are kept.
                if ((codigoBloqueio > 0) && (resultado == 0))
                    resultado = codigoBloqueio;

                // Outputs are copied only when the procedure answered; on 99 the record keeps its
                // input values.
                if (resultado != 99 && spAcesso != null)
                {
                    vDadosAcesso.CodigoPedestre = Functions.StrToIntDef(spAcesso.Parameters["@CODPEDESTRE"].Value.ToString(), 0);
                    vDadosAcesso.Nome = spAcesso.Parameters["@NOMEPEDESTRE"].Value.ToString();
                    vDadosAcesso.CodEmpresa = Functions.StrToIntDef(spAcesso.Parameters["@EMPPEDESTRE"].Value.ToString(), 0);
                    vDadosAcesso.Local_Visita = Functions.StrToIntDef(spAcesso.Parameters["@LOCAL_VISITA"].Value.ToString(), 0);
                    vDadosAcesso.Tipo_Pedestre = spAcesso.Parameters["@TIPO_PEDESTRE"].Value.ToString();
                    vDadosAcesso.Tipo_Acesso = spAcesso.Parameters["@TIPO_ACESSO"].Value.ToString();
                    vDadosAcesso.Tabela = Functions.StrToIntDef(spAcesso.Parameters["@TABELA"].Value.ToString(), 0);
                    vDadosAcesso.SentidoDedutivo = spAcesso.Parameters["@OUTSENTIDO"].Value.ToString();
                    vDadosAcesso.CodVeiculo = Functions.StrToIntDef(spAcesso.Parameters["@OUT_CODVEICULO"].Value.ToString(), 0);
                    vDadosAcesso.LiberadoMestre = spAcesso.Parameters["@LIBERADO_MESTRE"].Value.ToString();

                    // The direction deduced by the procedure replaces the one read from the
                    // terminal.
                    vDadosAcesso.Sentido = vDadosAcesso.SentidoDedutivo;
                }
                vDadosAcesso.resultado = resultado;
                // For iFitness, a non-empty badge on file for the pedestrian replaces the
                // presented badge when they differ.
                if (vConfigGerais.iFitness)
                {
                    string cracha = RetornaCrachaPedestre(vDadosAcesso.CodigoPedestre, ref conn);
                    if ((cracha != "") && (vDadosAcesso.Cracha != cracha))
                        vDadosAcesso.Cracha = cracha;
                }

                // descsentido ends up as "ENTRADA ", "SAIDA " or "ACESSO ", with a trailing space,
                // before ResultadotoString builds the reply.
                if (vDadosAcesso.SentidoDedutivo == "E")
                {
                    descsentido = "ENTRADA";
                }
                else if (vDadosAcesso.SentidoDedutivo == "S")
                {
                    descsentido = "SAIDA";
                }
                else
                {
                    descsentido = "ACESSO";
                }

                descsentido = descsentido + " ";

                Functions.ResultadotoString(resultado, vDadosAcesso.Nome, descsentido, vDadosAcesso.Cracha, vConfigGerais.msginadimplencia, ref r);

                // Club installations show "SOCIO" instead of "ALUNO" on the first reply line.
                if (vConfigGerais.iClube && r.linha1 == "ALUNO")
                    r.linha1 = "SOCIO";

                return resultado;
            }
            catch (Exception e)
            {
                if (debug) frm.AddLog("Erro ao processar acesso: " + e.ToString());
                // Exceptions outside the retry loop return the result reached so far; the command
                // is still disposed in finally.
                return resultado;
            }
            finally
            {
                spAcesso.Dispose();
                spAcesso = null;
            }
        }


        /// <summary>
        /// Releases the terminal's door for a badge, either after the access check or, when
        /// liberaSemCritica is "S", without it, and records history with origin "M" only when the
        /// door command succeeds.
        /// </summary>
        public bool LiberaTerminal(string vCracha, string sentido, int refeicao, string liberaSemCritica)
        {
            bool LiberaOK = false;
            // This release opens its own connection; ProcessaAcesso may swap it, and the finally
            // block finalizes whichever one is current.
            FbConnection conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, frm);
            try
            {
                LimpaDadosAcesso();
                vDadosAcesso.Cracha = vCracha;
                vDadosAcesso.DataHora = DateTime.Now;
                vDadosAcesso.inCanalLeitor = 0;
                vDadosAcesso.Sentido = sentido;
                vDadosAcesso.SentidoDedutivo = sentido;

                if (liberaSemCritica != "S")
                {
                    RespostaCatraca r = new RespostaCatraca();
                    string descsentido = "";
                    int res = ProcessaAcesso(ref conn, ref r, out descsentido, 0);

                    // Only result 0 opens the door; any other result returns false and writes no
                    // history.
                    if (res == 0)
                    {
                        vDadosAcesso.Estado = "L";
                        // After OpenDoorToTerminal, a non-zero ErrorCode is logged as four hex
                        // digits and the release counts as failed.
                        frm.ucsAPI.OpenDoorToTerminal(0, vDadosTerminal.Codigo);
                        if (frm.ucsAPI.ErrorCode != 0)
                        {
                            frm.AddLog("   +ErrorCode :" + frm.ucsAPI.ErrorCode.ToString("X4"));
                        }
                        else
                        {
                            LiberaOK = true;
                        }
                    }
                    r = null;
                }
                else
                {
                    frm.ucsAPI.OpenDoorToTerminal(0, vDadosTerminal.Codigo);
                    if (frm.ucsAPI.ErrorCode != 0)
                    {
                        frm.AddLog("   +ErrorCode :" + frm.ucsAPI.ErrorCode.ToString("X4"));
                    }
                    else
                    {
                        LiberaOK = true;
                    }

                    // Estado "L" is set even when the door command failed, but history is skipped
                    // in that case.
                    vDadosAcesso.Estado = "L";
                }

                if (LiberaOK)
                {
                    GravaHistorico(vDadosAcesso, "M", ref conn);
                }

            }
            catch (System.Exception ex)
            {
                if (debug) frm.AddLog(ex.ToString());
            }
            finally
            {
                Functions.FinalizeConn(ref conn);
            }
            return LiberaOK;
        }

        /// <summary>
        /// Linear search of the keys for an exact, case-sensitive match; a null array gives false.
        /// </summary>
        public bool keyExists(KeyValuePair<string, string>[] l, string v)
        {
            if (l != null)
            {
                foreach (KeyValuePair<string, string> _v in l)
                {
                    if (_v.Key.ToString() == v)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the pedestrians linked to this terminal and reports to the station clients, per
        /// badge, the sending or removal of their CAMA_PROVEU templates.
        /// </summary>
        public void Envia_Remove_DigitaisProveu(int idExcluir, bool excluirInativos)
        {
            FbConnection conn = Funcoes.NewFBConnection(vConfigBanco.StringConnection, frm);
            try
            {
                frm.ServidorEstacoes.SendMessageToAllClients("11;Gerando lista de digitais para o Terminal " + vDadosTerminal.Codigo);
                // DoEvents keeps the form processing its messages while this long loop runs.
                Application.DoEvents();

                // The LEFT JOIN on DIGITAIS can repeat a pedestrian, so DISTINCT keeps one row for
                // each.
                string sql = "SELECT DISTINCT P.CODIGO AS CODPEDESTRE, P.CRACHA FROM PEDESTRES P " +
                             "LEFT JOIN DIGITAIS D ON D.CODPEDESTRE = P.CODIGO " +
                             "INNER JOIN TERMINAIS_PEDESTRES TP ON P.CODIGO = TP.CODPEDESTRE " +
                             "WHERE TP.CODTERMINAL = "+vDadosTerminal.Codigo;

                // Three modes, checked in this order: idExcluir > 0 selects only that pedestrian,
                // excluirInativos only inactive ones, otherwise only pedestrians with changed
                // templates (ALTERADO 'S') present in CAMA_PROVEU; the first two are removals and
                // skip the CAMA_PROVEU filter.
                bool seletivo = false;
                if (idExcluir > 0)
                {
                    sql += " AND P.CODIGO = " + idExcluir;
                    seletivo = true;
                }
                else if (excluirInativos)
                {
                    sql += " AND P.ATIVO = 'N'";
                    seletivo = true;
                }
                else
                {
                    sql += " AND D.ALTERADO = 'S'";
                }
                if (!seletivo) sql += " AND D.CAMA_PROVEU IS NOT NULL";
                sql += " ORDER BY P.CODIGO";

                FbDataReader rsRRD = Functions.ExecuteQuery(conn, sql, true);
                if (rsRRD != null && rsRRD.HasRows)
                {
                    int ret = 0;

                    if (ret != 0)
                    {
                        frm.ServidorEstacoes.SendMessageToAllClients("11;Erro ao inicializar gerenciador biométrico. Erro:" + ret);
                        return;
                    }

                    KeyValuePair<string, string>[] tRRDeletar = null;
                    do
                    {
                        // Leading zeros are stripped for messages and key lookups, so
                        // "0000000000000123" becomes "123".
                        string crachaNum = rsRRD["cracha"].ToString().TrimStart('0');
                        Application.DoEvents();
                        // Removal modes report only badges found as keys in tRRDeletar.
                        if (idExcluir > 0 || excluirInativos)
                        {
                            if (keyExists(tRRDeletar, crachaNum))
                            {
                                ret = 0;
                                if (ret != 0)
                                {
                                    string Msg = "";
                                    if (ret == RetornoFuncoes.ERRO_MODO_GB_NAO_ATIVADO) Msg = "Modo de degerenciamento desativado. ";
                                    frm.ServidorEstacoes.SendMessageToAllClients("11;Erro ao excluir digital do crachá " + crachaNum + " " + Msg + " Erro: " + ret);
                                }
                                else
                                {
                                    frm.ServidorEstacoes.SendMessageToAllClients("11;Excluído digitais do crachá " + crachaNum);
                                }
                            }
                        }
                        else
                        {
                            // Send mode lists this pedestrian's non-null CAMA_PROVEU templates and
                            // reports one message per non-empty template.
                            FbDataReader rs = Functions.ExecuteQuery(conn, "SELECT CODIGO, CAMA_PROVEU, CODDEDO, CODPEDESTRE FROM DIGITAIS WHERE CODPEDESTRE = " + rsRRD["codpedestre"].ToString() + " AND CAMA_PROVEU IS NOT NULL", true);
                            if (rs != null && rs.HasRows)
                            {
                                do
                                {
                                    if (rs["CAMA_PROVEU"].ToString() != "")
                                        {
                                        ret = 0;
                                        if (ret != 0)
                                        {
                                            string Msg = "";
                                            if (ret == RetornoFuncoes.ERRO_MODO_GB_NAO_ATIVADO) Msg = "Modo de degerenciamento desativado. ";
                                            frm.ServidorEstacoes.SendMessageToAllClients("11;Erro ao enviar digitais do crachá " + crachaNum + " " + Msg + " Erro: " + ret);
                                        }
                                        else
                                        {
                                            frm.ServidorEstacoes.SendMessageToAllClients("11;Digitais do crachá " + crachaNum + " enviadas com sucesso");
                                            Application.DoEvents();
                                        }
                                    }
                                } while (rs.Read());

                                Functions.CloseReader(ref rs);
                            }
                        }
                    } while (rsRRD.Read());
                    ret = 0;
                }
                Functions.CloseReader(ref rsRRD);
                // Short pause of 100 ms before the completion message.
                System.Threading.Thread.Sleep(100);
                frm.ServidorEstacoes.SendMessageToAllClients("11;Procedimento concluído no Terminal " + vDadosTerminal.Codigo);
            }
            catch (System.Exception ex)
            {
                // On error only the terminal is named to clients; the exception message is logged
                // in debug mode.
                frm.ServidorEstacoes.SendMessageToAllClients("11;Erro ao enviar digitais para o Terminal " + vDadosTerminal.Codigo);
                if (debug) frm.AddLog(ex.Message);
            }
            // Runs after the try/catch, so the connection is also finalized after a caught error.
            Functions.FinalizeConn(ref conn);
        }
 
    }
}
