/*
 * Shared helpers for a Windows Forms program that reads a Firebird database and builds two-line,
 * 16-character replies for an access terminal. The Functions class mixes string padding and
 * parsing, message boxes, network checks and a small data-access layer. ExecuteQuery is the
 * central query path: it reopens a failed connection through PrepareConnF and, by default, moves
 * the reader onto the first row. CloseReader and FinalizeConn release what it returns.
 * ResultadotoString turns a numeric access result into display text and a release flag on a
 * RespostaCatraca, IniFile wraps the Win32 profile-file calls, and Program starts the main form.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Data;
using System.Drawing;
using FirebirdSql.Data.FirebirdClient;


namespace Integra
{
    public static partial class Functions
    {
        /// <summary>
        /// Unlike the ?: operator, both sTrue and sFalse are evaluated by the caller before the
        /// choice is made, so neither may be an expression that is only valid in one case.
        /// </summary>
        public static string IfThen(bool b, string sTrue, string sFalse = "")
        {
            if (b)
                return sTrue;
            else
                return sFalse;
        }

        /// <summary>
        /// Pads on the right to exactly size characters, or cuts to the first size characters when
        /// longer, so the result length always equals size. For example, "AB" with size 4 gives "AB
        /// ".
        /// </summary>
        public static string RPad(string s, int size, char completarcom = ' ')
        {
            if (s.Length > size)
            {
                return s.Substring(0, size);
            }
            else
            {
                return s.PadRight(size, completarcom);
            }
        }

        /// <summary>
        /// Zero-fills on the left by default, so "123" with size 5 gives "00123". A longer input
        /// keeps its leftmost characters, so "1234567" with size 5 gives "12345", not the low-order
        /// digits.
        /// </summary>
        public static string LPad(string s, int size, char completarcom = '0')
        {
            if (s.Length > size)
            {
                return s.Substring(0, size);
            }
            else
            {
                return s.PadLeft(size, completarcom);
            }
        }

        /// <summary>
        /// Null becomes an empty string; DBNull.Value also yields an empty string through its own
        /// ToString.
        /// </summary>
        public static string NullToString(object Value)
        {
            return Value == null ? "" : Value.ToString();
        }

        /// <summary>
        /// Builds a 16-character display line with the text centred, putting any odd spare space on
        /// the right; text longer than 16 keeps only its first 16 characters.
        /// </summary>
        public static string Centraliza16(string s)
        {
            if (s.Length > 16)
            {
                return s.Substring(0, 16);
            }
            else
            {
                // Worked example: "FALHA" has 5 characters, so metade is (16 - 5) / 2 = 5. Five
                // spaces go in front, and RPad below adds the remaining 6 on the right.
                int metade = (16 - s.Length) / 2;
                String s2 = "";
                for (int i = 0; i <= (metade - 1); i++)
                    s2 = s2 + " ";
                s = s2 + s;
                // A string that is already 16 long gets metade 0 and passes through unchanged, so
                // centring a line twice is harmless.
                s = RPad(s, 16, ' ');
                return s;
            }
        }

        /// <summary>
        /// The comparison ignores case using the current culture's rules, so results can vary with
        /// the machine's regional settings.
        /// </summary>
        public static bool comparaStr(string strComp, string strOrig) => strComp.Equals(strOrig, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Returns the position of the first command-line argument matching p, ignoring case, or -1
        /// when absent. Index 0 of GetCommandLineArgs is the program itself, so a caller wanting
        /// the value after a switch reads index result + 1.
        /// </summary>
        public static int GetidxParam(string p)
        {
            string[] lArgs = Environment.GetCommandLineArgs();
            for (int x = 0; x <= (lArgs.Count() - 1); x++)
            {
                if (comparaStr(lArgs[x], p))
                {
                    return x;
                }
            }
            return -1;
        }

        /// <summary>
        /// Any exception, such as an unresolvable host name, is turned into false, so callers
        /// cannot tell a failed lookup from an unreachable host.
        /// </summary>
        public static bool PingHost(string h)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    PingReply reply = pingSender.Send(h);
                    // Only the Success status counts as reachable; timeouts and every other
                    // IPStatus value give false.
                    return reply.Status.ToString() == "Success";
                }
            }
            catch
            {
                return false;
            }
        }

        public static void Informa(string msg) => MessageBox.Show(msg, "Informação", MessageBoxButtons.OK, MessageBoxIcon.Information);

        /// <summary>
        /// The ServiceNotification option shows the box on the active desktop even when the calling
        /// code has no owner window.
        /// </summary>
        public static void InformaErro(string msg) => MessageBox.Show(msg, "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
        

        /// <summary>
        /// Returns true only for the Yes button; answering No gives false.
        /// </summary>
        public static bool Pergunta(string msg)
        {
            DialogResult r = MessageBox.Show(msg, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return Equals(r, DialogResult.Yes);
        }

        /// <summary>
        /// Any text Int32.TryParse rejects, including null, empty, decimals or values outside the
        /// int range, gives the supplied default.
        /// </summary>
        public static int StrToIntDef(string s, int @default)
        {
            if (Int32.TryParse(s, out int n))
            {
                return n;
            }
            else
            {
                return @default;
            }
        }

        /// <summary>
        /// Parsing follows the current culture, so the same text can succeed or fail, or give a
        /// different day and month order, on machines with different regional settings.
        /// </summary>
        public static DateTime? StrToDateDef(string s, DateTime? @default)
        {
            if (System.DateTime.TryParse(s, out DateTime n))
            {
                return n;
            }
            else
            {
                return @default;
            }
        }

        /// <summary>
        /// DateTime.MinValue is the sentinel for unparsable text; callers must test for it instead
        /// of expecting an exception.
        /// </summary>
        public static DateTime StrToDate(string s)
        {
            if (System.DateTime.TryParse(s, out DateTime n))
            {
                return n;
            }
            else
            {
                return System.DateTime.MinValue;
            }
        }
        public static Bitmap ByteToImage(byte[] blob)
        {
            MemoryStream mStream = new MemoryStream();
            mStream.Write(blob, 0, blob.Length);
            Bitmap bm;
            // The bitmap read from the stream needs it for its whole life, so a copy that does
            // not is returned and the stream can be disposed.
            using (Bitmap lido = new Bitmap(mStream, false))
                bm = new Bitmap(lido);
            mStream.Dispose();
            return bm;
        }
        /// <summary>
        /// Returns the first item whose subitem at column matches s exactly and case-sensitively,
        /// or null. Column 0 is the item's own text.
        /// </summary>
        public static ListViewItem ListViewLocate(ListView lstView, int column, string s)
        {
            foreach (ListViewItem lItem in lstView.Items)
            {
                var subItem = lItem.SubItems[column];
                if (subItem.Text == s)
                {
                    return lItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the control tree depth first and sets Enabled on every Button found, including con
        /// itself when it is a Button; other control types keep their state.
        /// </summary>
        public static void ButtonsEnDe(Control con, bool estado)
        {
            foreach (Control c in con.Controls)
            {
                ButtonsEnDe(c, estado);
            }
            if (con as Button != null)
            {
                con.Enabled = estado;
            }
        }

        /// <summary>
        /// The trailing backslash lets callers append a file name directly.
        /// </summary>
        public static string getExePath() => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\";

        /// <summary>
        /// GEN_ID with step 1 advances the named Firebird generator and returns its new value, so
        /// each call consumes a number even if the caller discards it. Zero means no reader came
        /// back.
        /// </summary>
        public static int IncrementaFromGenerator(ref FbConnection con, string gen_name)
        {
            // The generator name is placed into the SQL text as given, so it must be a valid
            // identifier.
            FbDataReader reader = ExecuteQuery(ref con, "SELECT GEN_ID(" + gen_name + ",1) FROM RDB$DATABASE", true);
            if ((reader != null) && reader.HasRows)
            {
                int result = StrToIntDef(reader[0].ToString(), 0);
                CloseReader(ref reader);
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Returns how many rows in digitais have a non-null codigo. Any error during the query
        /// yields 0 instead of an exception.
        /// </summary>
        public static int ContaDigitais(ref FbConnection conn)
        {
            int res = 0;
            try
            {
                // With readFirst set to true, the reader is already on its single row, so the
                // total can be read without calling Read.
                FbDataReader r = ExecuteQuery(ref conn, "select count(codigo) as total from digitais", true);
                if ((r != null) && r.HasRows)
                {
                    res = StrToIntDef(r["total"].ToString(), 0);
                }
                CloseReader(ref r);
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Works out how many fingerprint records the licence allows. A result of -1 means no
        /// limit. A result of 1000 or 2000 is a cap. A result of 0 means the feature is off: no
        /// matching licence row, the stored count exceeds the cap, or an error occurred. ExibeMem
        /// chooses whether exceeding the cap is reported to the user.
        /// </summary>
        public static int GetTotalDigitaisRRD(ref FbConnection conn, bool ExibeMem)
        {
            int res = 0;
            try
            {
                FbDataReader r = null;
                FbDataReader r2 = null;
                // Only the first CONFIGURACOESGERAIS row is checked, because readFirst positions
                // the reader on it.
                r = ExecuteQuery(ref conn, "SELECT CODIGO, NUMSERIE FROM CONFIGURACOESGERAIS", true);
                if ((r != null) && r.HasRows)
                {
                    string NumSerie = r["NUMSERIE"].ToString();
                    // An empty serial, or one with -L, -P, -R or -Y at positions 5 and 6, skips
                    // the LICENCA table and returns -1. The || operator stops at the empty test,
                    // so Substring is not called on an empty string.
                    if ((NumSerie == "") || NumSerie.Substring(5, 2) == "-L" || NumSerie.Substring(5, 2) == "-P" || NumSerie.Substring(5, 2) == "-R" || NumSerie.Substring(5, 2) == "-Y")
                    {
                        res = -1;
                    }
                    else
                    {
                        // readFirst is false here so the while loop below starts from the first
                        // LICENCA row rather than skipping it.
                        r2 = ExecuteQuery(ref conn, "SELECT NUMSERIE FROM LICENCA", false);
                        if ((r2 != null) && r2.HasRows)
                        {
                            while (r2.Read())
                            {
                                NumSerie = r2["NUMSERIE"].ToString();
                                NumSerie = NumSerie.Substring(0, 5);
                                // Only the first five characters of each licence serial are
                                // compared. For example, a row starting RRD2K sets the result to
                                // 2000.
                                if (NumSerie == "RRD1K")
                                {
                                    res = 1000;
                                }
                                else if (NumSerie == "RRD2K")
                                {
                                    res = 2000;
                                }
                                else if (NumSerie == "RRFUL")
                                {
                                    res = -1;
                                }
                                // Rows with an unrecognised prefix leave res at 0 and the scan
                                // continues; the first recognised row ends it.
                                if (res != 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                // Only a positive cap is checked against the stored count; -1 and 0 pass through
                // unchanged.
                if (res > 0)
                {
                    // ler total de digitial cadastradas
                    if (res < ContaDigitais(ref conn))
                    {
                        // Example: a cap of 1000 with 1500 stored records gives 0 here, switching
                        // the feature off instead of truncating.
                        res = 0;
                        if (ExibeMem)
                        {
                            InformaErro("O Número de digitais cadastradas é maior que o permitido pela sua licença." + Environment.NewLine + "O Reconhecimento Remoto de Digitais será desativado.");
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including one from the licence checks, disables the feature by
                // returning 0.
                res = 0;
            }
            return res;
        }


        
        /// <summary>
        /// Because con is passed by value here, a connection that ExecuteQuery reopens after a
        /// failure is not handed back to this caller.
        /// </summary>
        public static int IncrementaFromMax(FbConnection con, string table_name, string col_name) => IncrementaFromMax(ref con, table_name, col_name);

        public static int IncrementaFromMax(ref FbConnection con, string table_name, string col_name)
        {
            // The next value is one above the current maximum. An empty table, where MAX gives
            // null, starts at 2 because COALESCE supplies 1 before the addition; a maximum of 7
            // gives 8.
            FbDataReader reader = ExecuteQuery(ref con, "SELECT COALESCE(MAX(" + col_name + "),1) + 1 FROM " + table_name, true);
            if ((reader != null) && reader.HasRows)
            {
                int result = StrToIntDef(reader[0].ToString(), 0);
                CloseReader(ref reader);
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Closes and disposes the reader, then clears the caller's variable through ref so a
        /// second call is a no-op. Errors while closing are ignored.
        /// </summary>
        public static void CloseReader(ref FbDataReader r)
        {
            try
            {
                if (r != null)
                {
                    r.Close();
                    r.Dispose();
                    r = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as CloseReader for connections: close, dispose, null out the caller's
        /// reference and swallow any error.
        /// </summary>
        public static void FinalizeConn(ref FbConnection conn)
        {
            try
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens its own connection from connString for this one query and releases it when done.
        /// Unlike ExecuteQuery there is no retry, so connection or SQL errors reach the caller.
        /// </summary>
        public static DataTable getData(string query, string connString)
        {
            DataTable ds = null;
            using (FbConnection conn = new FbConnection(connString))
            {
                using (FbCommand comm = new FbCommand(query, conn))
                {
                    comm.CommandType = System.Data.CommandType.Text;
                    using (FbDataAdapter da = new FbDataAdapter(comm))
                    {
                        ds = new DataTable();
                        // Fill opens the closed connection itself and closes it again after
                        // loading the rows.
                        da.Fill(ds);
                    }
                }
            }
            return ds;
        }


        /// <summary>
        /// The by-value overload; any replacement connection created on retry stays local and is
        /// not passed back to the caller.
        /// </summary>
        public static FbDataReader ExecuteQuery(FbConnection myconn, string query, bool readFirst = true) => ExecuteQuery(ref myconn, query, readFirst);

        /// <summary>
        /// Runs a query on myconn and returns an open reader, which the caller must release with
        /// CloseReader; the connection must already be open. If execution throws, the connection is
        /// discarded, a new one is opened with the same connection string, the ref argument is
        /// updated to it, and the query runs once more. A second failure propagates. With
        /// readFirst, the reader is moved to the first row and null is returned when that row
        /// cannot be read.
        /// </summary>
        public static FbDataReader ExecuteQuery(ref FbConnection myconn, string query, bool readFirst = true)
        {
            // The connection string is saved first because the connection object is disposed
            // before the retry needs it.
            string strConnect = myconn.ConnectionString;
            FbCommand mycommand = new FbCommand();
            mycommand.CommandText = query;
            mycommand.Connection = myconn;
            FbDataReader myreader = null;
            try
            {
                myreader = mycommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                // The first failure is only written to the console; the caller sees no error
                // unless the retry also fails.
                Console.WriteLine(ex.ToString());
                myconn.Close();
                myconn.Dispose();
                myconn = null;
                // PrepareConnF returns the connection even when it fails to open, in which case
                // the retry below throws to the caller.
                myconn = PrepareConnF(strConnect);
                mycommand.CommandText = query;
                mycommand.Connection = myconn;
                myreader = mycommand.ExecuteReader();
            }
            if (myreader != null)
            {
                // With readFirst, callers read reader[0] or a named column directly; with false
                // they must call Read themselves, as in a while loop.
                if (readFirst)
                {
                    myreader.Read();
                    try
                    {
                        // Reading column 0 checks that Read actually landed on a row. On an empty
                        // result it throws, the reader is closed and null is returned, which is
                        // why callers test for null before HasRows.
                        string pTest = myreader[0].ToString();
                    }
                    catch
                    {
                        CloseReader(ref myreader);
                        return null;
                    }
                }
                return myreader;
            }
            else
            {
                CloseReader(ref myreader);
                return null;
            }
        }

        /// <summary>
        /// Creates a connection and tries to open it. On failure the error is logged and the
        /// connection is still returned, closed, so callers must not assume it is open.
        /// </summary>
        public static FbConnection PrepareConnF(string ConnectionString)
        {
            FbConnection conn = new FbConnection(ConnectionString);
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao abrir conexão: " + ex.ToString());
                // Clearing all pools after a failed open keeps later attempts from reusing pooled
                // connections that may have gone bad.
                FbConnection.ClearAllPools();
            }
            return conn;
        }

        /// <summary>
        /// Maps an access result code to a Portuguese description for display. Codes without a
        /// case, such as 0, 22 and 43, fall to the default placeholder.
        /// </summary>
        public static string DescreveErro(int a)
        {
            switch (a)
            {
                case (1):
                    return "Não cadastrado";
                case (2):
                    return "Fora de horário";
                case (3):
                    return "Dupla entrada";
                case (4):
                    return "Intervalo mínimo entre acessos";
                case (5):
                    return "Acesso negado ao terminal";
                case (6):
                    return "Terminal fora de operação";
                case (7):
                    return "Qtde acessos excedida no dia";
                case (8):
                    return "Senha inválida";
                case (9):
                    return "Acesso negado no feriado";
                case (10):
                    return "Total acessos excedido";
                case (11):
                    return "Dupla saída";
                case (12):
                    return "Crachá não habilitado";
                case (13):
                    return "Crachá suspenso";
                case (14):
                    return "Crachá não cadastrado";
                case (15):
                    return "Sentido não confere";
                case (16):
                    return "Período de Acesso Bloqueado";
                case (17):
                    return "Período de Acesso Expirado";
                case (18):
                    return "Crachá Fora da Validade";
                case (19):
                    return "Crachá com restrições";
                case (20):
                    return "Qtde acessos excedida na semana";
                case (21):
                    return "Canal não autorizado";
                case (23):
                    return "Fora de Horário Neste Terminal";
                case (24):
                    return "Dupla Entrada Neste Terminal";
                case (25):
                    return "Dupla Saída Neste Terminal";
                case (26):
                    return "Excedida Qtde de Acessos por Refeição";
                case (27):
                    return "Qtde acessos excedida na semana";
                case (28):
                    return "Qtde acessos excedida no mês";
                case (29):
                    return "Coloque o Crachá na Urna";
                case (30):
                    return "Acesso negado neste Canal";
                case (31):
                    return "Liberado Manualmente";
                case (32):
                    return "Utilize a Digital";
                case (33):
                    return "Deposite o Crachá na Urna";
                case (34):
                    return "Deposite o Crachá na Urna";
                case (35):
                    return "Dependente com Idade Excedida";
                case (36):
                    return "Sócio sem Cota Definida";
                case (37):
                    return "Pedestre Bloqueado";
                case (38):
                    return "Exame Médico Vencido";
                case (39):
                    return "Avaliação Física Vencida";
                case (40):
                    return "Crachá Mestre";
                case (41):
                    return "Qtde de dias excedido no mês";
                case (42):
                    return "Digital não confere";
                case (44):
                    return "Venda em aberto";
                case (45):
                    return "Pedestre Inativo";
                case (46):
                    return "Número máximo de pedestres no local.";
                case (47):
                    return "Selecionado para revista.";
                case (48):
                    return "Pedestre em dia de Folga.";
                case (49):
                    return "TAG não registrada";
                case (50):
                    return "Veículo não cadastrado";
                case (51):
                    return "Bloqueado Sistema Autumn.";
                case (52):
                    return "Bloqueado Estado Civil.";
                case (53):
                    return "Aluno com Matrícula Trancada.";
                case (54):
                    return "Giro não efetuado";
                case (55):
                    return "Aguardando Responsável";
                case (91):
                    return "Crachá deve ficar retido";
                // Dashes mark a code with no description instead of an empty string.
                default:
                    return "------------";
            }
        }

        /// <summary>
        /// Fills r with two centred 16-character lines and sets libera_acesso. Only results 0 and
        /// 43 release access. Nome is shown on success and CrachaRetorno for unregistered badges.
        /// DesSentido is a direction prefix expected to end in a space, since words such as NEGADA
        /// are appended directly. Codes without a case keep whatever lines r already held, which
        /// for a new RespostaCatraca is its failure message.
        /// </summary>
        public static void ResultadotoString(int resultado, string Nome, string DesSentido, string CrachaRetorno, string msgInadimplente, ref RespostaCatraca r)
        {
            try
            {
                // Result -1 shows the same released text as 0 further down, but because it is not
                // in this array libera_acesso stays false for it.
                int[] verificaCredito = { 0, 43 };
                r.libera_acesso = verificaCredito.Contains(resultado);
                string msgC1 = "";

                switch (resultado)
                {
                    // An empty direction becomes "ACESSO ". For example, Nome "MARIA" with an
                    // empty DesSentido gives the lines MARIA and ACESSO LIBERADO; with "ENTRADA "
                    // the second line is ENTRADA LIBERADA.
                    case -1:
                    case 0:
                        r.linha1 = Nome;
                        if (DesSentido == "")
                        {
                            DesSentido = "ACESSO ";
                        }
                        // Only the exact "ACESSO " prefix gets the masculine ending; every other
                        // prefix takes the feminine one.
                        if (DesSentido == "ACESSO ")
                            r.linha2 = DesSentido + "LIBERADO";
                        else
                            r.linha2 = DesSentido + "LIBERADA";
                        break;
                    case 1:
                        r.linha1 = CrachaRetorno;
                        r.linha2 = "NAO CADASTRADO";
                        break;
                    case 2:
                        r.linha1 = DesSentido + "NEGADA";
                        r.linha2 = "FORA DE HORARIO";
                        msgC1 = "FORA DE HORARIO";
                        break;
                    case 3:
                        r.linha1 = "ACESSO NEGADO";
                        r.linha2 = "DUPLA ENTRADA";
                        msgC1 = r.linha2;
                        break;
                    case 4:
                        r.linha1 = DesSentido + "NEGADA";
                        r.linha2 = "INTERVALO MINIMO";
                        msgC1 = r.linha2;
                        break;
                    case 5:
                        r.linha1 = DesSentido + "NEGADA";
                        r.linha2 = "NESSE TERMINAL";
                        msgC1 = "BLOQUEADO NESTE TER";
                        break;
                    case 6:
                        r.linha1 = "TERMINAL FORA";
                        r.linha2 = "DE OPERACAO";
                        msgC1 = "TER FORA DE OPERACAO";
                        break;
                    case 7:
                        r.linha1 = "QTDE MAX ACESSOS";
                        r.linha2 = "EXCEDIDA NO DIA";
                        msgC1 = "QTDE MAX ACESSOS DIA";
                        break;
                    case 8:
                        r.linha1 = "SENHA INVALIDA";
                        r.linha2 = DesSentido + "NEGADA";
                        break;
                    case 9:
                        r.linha1 = DesSentido + "NEGADA";
                        r.linha2 = "NESSE FERIADO";
                        msgC1 = "BLOQUEADO NO FERIADO";
                        break;
                    case 10:
                        r.linha1 = "QTDE TOTAL DE";
                        r.linha2 = "ACESSOS EXCEDIDA";
                        msgC1 = "QTDE TOT ACESSO EXCED";
                        break;
                    case 11:
                        r.linha1 = "ACESSO NEGADO";
                        r.linha2 = "DUPLA SAIDA";
                        msgC1 = r.linha2;
                        break;
                    case 12:
                        r.linha1 = "CRACHA";
                        r.linha2 = "DESABILITADO";
                        break;
                    case 13:
                        r.linha1 = "ALUNO";
                        r.linha2 = "INATIVO";
                        break;
                    case 14:
                        r.linha1 = "NAO CADASTRADO";
                        r.linha2 = CrachaRetorno;
                        msgC1 = r.linha1;
                        break;
                    case 15:
                        r.linha1 = "SENTIDO";
                        r.linha2 = "NAO CONFERE";
                        break;
                    case 16:
                        r.linha1 = "PERIODO ACESSO";
                        r.linha2 = "BLOQUEADO";
                        break;
                    case 17:
                        r.linha1 = "PERIODO ACESSO";
                        r.linha2 = "EXPIRADO";
                        msgC1 = "PER ACESSO EXPIRADO";
                        break;
                    case 18:
                        r.linha1 = "CRACHA EXPIROU";
                        r.linha2 = "A VALIDADE";
                        msgC1 = "CRACHA EXPIRADO";
                        break;
                    case 19:
                        msgInadimplente = Functions.RPad(msgInadimplente, 32, ' ');
                        r.linha1 = msgInadimplente.Substring(0, 16);
                        r.linha2 = msgInadimplente.Substring(16, 16);
                        break;
                    case 20:
                        r.linha1 = "QTDE ACESSOS";
                        r.linha2 = "SEMANA EXCEDIDA";
                        break;
                    case 21:
                        r.linha1 = "ACESSO NEGADO";
                        r.linha2 = "USE DIGITAL";
                        msgC1 = "USE DIGITAL";
                        break;
                    case 23:
                        r.linha1 = "FORA DE HORARIO";
                        r.linha2 = "NESTE TERMINAL";
                        msgC1 = "FORA DE HORARIO TER";
                        break;
                    case 24:
                        r.linha1 = "DUPLA ENTRADA";
                        r.linha2 = "NESTE TERMINAL";
                        break;
                    case 25:
                        r.linha1 = "DUPLA SAIDA";
                        r.linha2 = "NESTE TERMINAL";
                        break;
                    case 26:
                        r.linha1 = "EXCEDIDA QTDE";
                        r.linha2 = "POR REFEICAO";
                        msgC1 = "EXCEDIDA QTDE REFEICAO";
                        break;
                    case 27:
                        r.linha1 = "QTDE DE ACESSOS";
                        r.linha2 = "SEMANA EXCEDIDA";
                        break;

                    case 28:
                        r.linha1 = "QTDE MAX ACESSOS";
                        r.linha2 = "EXCEDIDA NO MES";
                        msgC1 = "QTDE MAX ACESSOS MES";
                        break;
                    case 29:
                        r.linha1 = "DEPOSITE O SEU";
                        r.linha2 = "CRACHA NA URNA";
                        msgC1 = "DEPOSITE CRACHA URNA";
                        break;
                    case 30:
                        r.linha1 = "ACESSO NEGADO";
                        r.linha2 = "NESTE CANAL";
                        msgC1 = "NEGADO NESTE CANAL";
                        break;
                    case 31:
                        r.linha1 = "UTILIZE";
                        r.linha2 = "O CRACHA";
                        break;
                    case 32:
                        r.linha1 = "UTILIZE";
                        r.linha2 = "A DIGITAL";
                        break;
                    case 34:
                    case 33:
                        r.linha1 = "DEPOSITE O SEU";
                        r.linha2 = "CRACHA NA URNA";
                        msgC1 = "DEPOSITE CRACHA URNA";
                        break;
                    case 35:
                        r.linha1 = "DEPENDENTE COM";
                        r.linha2 = "IDADE EXCEDIDA";
                        msgC1 = r.linha2;
                        break;
                    case 36:
                        r.linha1 = "SOCIO SEM";
                        r.linha2 = "COTA DEFINIDA";
                        msgC1 = "SEM COTA DEFINIDA";
                        break;
                    case 37:
                        r.linha1 = "PEDESTRE";
                        r.linha2 = "BLOQUEADO";
                        break;
                    case 38:
                        r.linha1 = "EXAME MEDICO";
                        r.linha2 = "VENCIDO";
                        break;
                    case 39:
                        r.linha1 = "AVALIACAO FISICA";
                        r.linha2 = "VENCIDA";
                        break;
                    case 40:
                        r.linha1 = "CRACHA MESTRE";
                        r.linha2 = "INFORME O CRACHA";
                        msgC1 = "MESTRE INFORME CRACHA";
                        break;
                    case 41:
                        r.linha1 = "DIAS DE ACESSO";
                        r.linha2 = "EXCEDIDO NO MES";
                        msgC1 = "ACESSO EXCEDIDO MES";
                        break;
                    case 42:
                        r.linha1 = "DIGITAL NAO";
                        r.linha2 = "CONFERE";
                        break;
                    case 43:
                        // Redundant with the array check above, but it keeps this case releasing
                        // access even if that array changes.
                        r.libera_acesso = true;
                        r.linha1 = Nome;
                        // Unlike cases -1 and 0, an empty DesSentido is not replaced here, so the
                        // second line becomes just LIBERADA.
                        if (DesSentido == "ACESSO ")
                            r.linha2 = DesSentido + "LIBERADO";
                        else
                            r.linha2 = DesSentido + "LIBERADA";
                        break;
                    case 44:
                        r.linha1 = "  COMPARECER A  ";
                        r.linha2 = "    CANTINA     ";
                        break;
                    case 45:
                        r.linha1 = "    PEDESTRE    ";
                        r.linha2 = "    INATIVO     ";
                        break;
                    case 46:
                        r.linha1 = "NUMERO MAXIMO DE";
                        r.linha2 = "   PEDESTRES    ";
                        break;
                    case 48:
                        r.linha1 = "  PEDESTRE EM   ";
                        r.linha2 = "  DIA DE FOLGA  ";
                        break;
                    case 49:
                        r.linha1 = "    TAG NAO     ";
                        r.linha2 = "   REGISTRADA   ";
                        break;
                    case 50:
                        r.linha1 = "  VEICULO NAO   ";
                        r.linha2 = "   CADASTRADO   ";
                        break;
                    case 51:
                        r.linha1 = "   BLOQUEADO    ";
                        r.linha2 = "     AUTUMN     ";
                        break;
                    case 52:
                        r.linha1 = "   BLOQUEADO    ";
                        r.linha2 = "  ESTADO CIVIL  ";
                        break;
                    case 53:
                        r.linha1 = "   MATRICULA    ";
                        r.linha2 = "   TRANCADA     ";
                        break;
                    case 55:
                        r.linha1 = "   AGUARDANDO   ";
                        r.linha2 = "   RESPONSAVEL  ";
                        break;
                    case 56:
                        r.linha1 = "   RESPONSAVEL  ";
                        r.linha2 = "     INATIVO    ";
                        break;
                    case 57:
                        r.linha1 = "      CURSO     ";
                        r.linha2 = "     VENCIDO    ";
                        break;
                    case 99:
                        r.linha1 = "FALHA NO";
                        r.linha2 = "ACESSO";
                        break;
                }

                // Every line is normalised to 16 characters last, so cases can give short text.
                // Lines already padded to 16 come through unchanged.
                r.linha1 = Functions.Centraliza16(r.linha1);
                r.linha2 = Functions.Centraliza16(r.linha2);
            }
            catch (System.Exception E)
            {
                // An exception only reaches the console, and r keeps whatever was set before it
                // was thrown.
                Console.WriteLine(E.ToString());
            }

        }

        /// <summary>
        /// Counts whole calendar days from d2 to d1 by dropping the time part first. A day at 23:00
        /// against the previous day at 01:00 gives 1, and the result is negative when d1 is
        /// earlier.
        /// </summary>
        public static int DiasEntre(DateTime d1, DateTime d2)
        {
            d2 = d2.Date;
            d1 = d1.Date;
            // After truncation both values are midnights, so TotalDays is a whole number and the
            // cast loses nothing.
            return (int)(d1.Subtract(d2).TotalDays);
        }

        /// <summary>
        /// Produces a quoted, 24-hour literal for direct use in SQL text, for example a time of
        /// 2:05:09 PM ends in 14:05:09'.
        /// </summary>
        public static string DataHoraToSQL(DateTime d) => "'" + d.ToString("yyyy-MM-dd HH:mm:ss") + "'";

        /// <summary>
        /// Only an exact upper-case "S" gives SIM; "s", null and any other value give NAO.
        /// </summary>
        public static string ProveuBoolean(string s)
        {
            if (s == "S")
                return "SIM";
            else
                return "NAO";

        }

        /// <summary>
        /// Null becomes an empty string, and longer text keeps only its first aLength characters.
        /// </summary>
        public static string CortaString(string s, int aLength)
        {
            if (s == null) s = "";
            if (s.Length > aLength)
            {
                return s.Substring(0, aLength);
            }
            else
            {
                return s;
            }

        }

        /// <summary>
        /// Returns the first address DNS reports for the host, or an empty string when the lookup
        /// fails or returns nothing.
        /// </summary>
        public static string getIPFromHost(string h)
        {
            try
            {
                // The list may contain IPv6 as well as IPv4 addresses, so the first entry is not
                // always an IPv4 address.
                System.Net.IPHostEntry ip = System.Net.Dns.GetHostEntry(h);
                if (ip.AddressList.Length > 0)
                {
                    return ip.AddressList[0].ToString(); // pega o primeiro ip encontrado na lista
                }
            }
            catch
            {

            }
            return "";
        }


    }

    /// <summary>
    /// Reply sent to an access terminal: two display lines of 16 characters and whether access is
    /// released.
    /// </summary>
    public class RespostaCatraca
    {
        /// <summary>
        /// The empty initialisers are overwritten by the constructor, so a new instance always
        /// starts with the failure text.
        /// </summary>
        public string linha1 = "";
        public string linha2 = "";
        public bool libera_acesso = false;

        /// <summary>
        /// Starting with a centred failure message and libera_acesso false means any result code
        /// that ResultadotoString does not handle shows a failure and denies access.
        /// </summary>
        public RespostaCatraca()
        {
            linha1 = Functions.Centraliza16("FALHA");
            linha2 = Functions.Centraliza16("NO ACESSO");
        }
    }
}

namespace Ini
{
    /// <summary>
    /// Reads and writes key/value pairs in an INI file at path through the Win32 private profile
    /// functions.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Every read and write uses this path, so changing it redirects later calls to another
        /// file.
        /// </summary>
        public string path;

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
                                                             string key, string val, string filePath);

        /// <summary>
        /// Copies at most size characters, including the terminating null, into retVal and writes
        /// def when the key is absent.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, System.Text.StringBuilder retVal,
            int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        public IniFile(string INIPath)
        {
            // No file is opened here; each later read or write accesses the file at path.
            path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The Win32 return value is ignored, so a failed write is not reported to the caller.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            // The 255-character buffer limits a returned value to 254 characters; longer values
            // come back truncated, and a missing key or section gives an empty string.
            var temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();

        }
    }
}

namespace AutenticadorCama
{
    /// <summary>
    /// Application entry point; the STAThread attribute gives the UI thread the single-threaded
    /// apartment that Windows Forms controls and dialogs require.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both rendering settings must be applied before the first window is created, or
            // SetCompatibleTextRenderingDefault throws.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks, processing window messages until FrmMain closes, and then Main returns
            // and the process ends.
            Application.Run(new FrmMain());
        }
    }
}
