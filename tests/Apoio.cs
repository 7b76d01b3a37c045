/*
 * Provides shared support for the tests. Banco creates a fresh Firebird database per instance from
 * schema.sql and runs SQL with positional @p0, @p1 parameters, opening a new connection for each
 * call. Programa starts a project executable under mono in the test folder, hands it the sensor
 * image through SPL_ASO15_DEDO and queues its standard output lines. Linhas turns a TCP connection
 * into a line channel whose background reader fills a queue that Espera consumes. Apoio resolves
 * file paths, puts an image on the sensor, derives templates, text FIRs and free ports.
 * Parallelization is disabled because tests share that environment variable, ini files in the test
 * folder and local ports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using UCBioBSP.Cama;
using UNIONCOMM.SDK.UCBioBSP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testes
{
    /// <summary>
    /// Um banco novo no servidor Firebird local, criado com database/schema.sql.
    /// </summary>
    public class Banco
    {
        /// <summary>
        /// The Guid in the file name gives every Banco its own database file, so data never leaks
        /// from one fixture or test to another.
        /// </summary>
        public readonly string Arquivo = Path.Combine(Path.GetTempPath(), "testes_" + Guid.NewGuid().ToString("N") + ".fdb");
        public readonly string StringConexao;

        public Banco()
        {
            // Pooling=false makes each closed FbConnection detach from the server at once, which
            // the MON$ATTACHMENTS count in ReconhecimentoRemotoTestes relies on. CreateDatabase
            // uses a 4096-byte page size, forced writes off and overwrite on.
            StringConexao = "User=SYSDBA;Password=masterkey;Database=" + Arquivo + ";DataSource=127.0.0.1;Port=3050;Dialect=3;Charset=WIN1252;Pooling=false";
            FbConnection.CreateDatabase(StringConexao, 4096, false, true);
            FbScript script = new FbScript(File.ReadAllText(Apoio.Arquivo("schema.sql")));
            script.Parse();
            using (FbConnection conn = new FbConnection(StringConexao))
            {
                FbBatchExecution lote = new FbBatchExecution(conn);
                lote.AppendSqlStatements(script);
                lote.Execute();
            }
        }

        private FbCommand Comando(FbConnection conn, string sql, object[] valores)
        {
            FbCommand cmd = new FbCommand(sql, conn);
            for (int i = 0; i < valores.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i.ToString(), valores[i]);
            return cmd;
        }

        /// <summary>
        /// Each statement gets its own opened and closed connection, so with pooling off nothing
        /// stays attached between calls.
        /// </summary>
        public void Executa(string sql, params object[] valores)
        {
            using (FbConnection conn = new FbConnection(StringConexao))
            {
                conn.Open();
                Comando(conn, sql, valores).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every row is copied into an object array in column order before the connection closes,
        /// so callers compare plain values. A query with no rows gives an empty list.
        /// </summary>
        public List<object[]> Linhas(string sql, params object[] valores)
        {
            List<object[]> linhas = new List<object[]>();
            using (FbConnection conn = new FbConnection(StringConexao))
            {
                conn.Open();
                using (FbDataReader r = Comando(conn, sql, valores).ExecuteReader())
                {
                    while (r.Read())
                    {
                        object[] linha = new object[r.FieldCount];
                        r.GetValues(linha);
                        linhas.Add(linha);
                    }
                }
            }
            return linhas;
        }
    }

    /// <summary>
    /// Um programa do projeto iniciado com mono a partir da pasta dos testes, com a saída guardada.
    /// </summary>
    public class Programa : IDisposable
    {
        public readonly Process Processo;
        /// <summary>
        /// Only standard output lands here. The blocking queue lets callers wait for a line with a
        /// timeout, as the Monitor fixture does.
        /// </summary>
        public readonly BlockingCollection<string> Saida = new BlockingCollection<string>();

        /// <summary>
        /// A null dedo becomes an empty variable, which stands for an empty sensor.
        /// </summary>
        public Programa(string exe, string argumentos, string dedo)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + argumentos)
            {
                WorkingDirectory = Apoio.Pasta,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all lets mono resolve Windows-style paths regardless of letter case and
            // separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The child receives its own copy of the environment at start, so later calls to
            // Apoio.Dedo in the test process do not reach it.
            info.EnvironmentVariables["SPL_ASO15_DEDO"] = dedo == null ? "" : Apoio.Arquivo(dedo);
            Processo = Process.Start(info);
            // The handler is attached before BeginOutputReadLine, so no line is missed. A null
            // Data marks the end of the stream and is not queued.
            Processo.OutputDataReceived += (s, e) => { if (e.Data != null) Saida.Add(e.Data); };
            Processo.BeginOutputReadLine();
            // Standard error is read and discarded so the child cannot block on a full pipe.
            Processo.BeginErrorReadLine();
        }

        /// <summary>
        /// Waits up to 60 seconds and fails the test if the process is still running. The exit code
        /// is masked to its low byte, so callers compare values such as 1639 &amp; 0xFF.
        /// </summary>
        public int Termina()
        {
            Assert.True(Processo.WaitForExit(60000), "o programa não terminou");
            return Processo.ExitCode & 0xFF;
        }

        public void Dispose()
        {
            // Kills the process only if it is still running, so it can be called after Termina.
            if (!Processo.HasExited) Processo.Kill();
        }
    }

    /// <summary>
    /// Uma ponta TCP que lê linhas (a estação ou o terminal do lado do teste).
    /// </summary>
    public class Linhas
    {
        private readonly StreamWriter escritor;
        private readonly BlockingCollection<string> recebidas = new BlockingCollection<string>();

        /// <summary>
        /// The writer and the reader share one network stream. The reader thread is a background
        /// thread that stops silently when the peer closes or an error occurs.
        /// </summary>
        public Linhas(TcpClient cliente)
        {
            escritor = new StreamWriter(cliente.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            StreamReader leitor = new StreamReader(cliente.GetStream(), Encoding.UTF8);
            new System.Threading.Thread(() =>
            {
                try
                {
                    string l;
                    while ((l = leitor.ReadLine()) != null) recebidas.Add(l);
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Each line ends with "\n" and is flushed immediately because AutoFlush is on.
        /// </summary>
        public void Envia(string linha) => escritor.WriteLine(linha);

        /// <summary>
        /// Lê até a linha que começa com o texto pedido; devolve null se ela não vier a tempo.
        /// </summary>
        public string Espera(string inicio, int ms = 20000)
        {
            string l;
            // Lines that do not match are taken and dropped, so a later Espera cannot see them.
            // The timeout restarts with every received line, so a stream of unrelated lines can
            // stretch the total wait beyond ms.
            while (recebidas.TryTake(out l, ms))
                if (l.StartsWith(inicio)) return l;
            return null;
        }
    }

    public static class Apoio
    {
        /// <summary>
        /// This is the folder of the test assembly. It is also the working directory of every
        /// Programa and where the ini files are written.
        /// </summary>
        public static readonly string Pasta = Path.GetDirectoryName(typeof(Apoio).Assembly.Location);

        /// <summary>
        /// Names starting with "dedo" resolve into the dedos subfolder and others into Pasta
        /// directly. For example, "dedo1.bmp" gives Pasta/dedos/dedo1.bmp and "schema.sql" gives
        /// Pasta/schema.sql.
        /// </summary>
        public static string Arquivo(string nome) => Path.Combine(Pasta, nome.StartsWith("dedo") ? "dedos" : "", nome);

        /// <summary>
        /// Põe a imagem no sensor (null: nenhum dedo).
        /// </summary>
        public static void Dedo(string imagem) => Environment.SetEnvironmentVariable("SPL_ASO15_DEDO", imagem == null ? "" : Arquivo(imagem));

        /// <summary>
        /// O template de 498 bytes que o sensor tira da imagem, como o terminal o envia.
        /// </summary>
        public static byte[] Template(string imagem)
        {
            Dedo(imagem);
            // CreateTemplate writes through a reference to the first element, so the array must
            // already hold the full 498 bytes.
            byte[] t = new byte[498];
            Assert.Equal(0, ASO15_DEF.SFEP_CaptureFingerImage(1));
            Assert.Equal(0, ASO15_DEF.SFEP_CreateTemplate(ref t[0]));
            return t;
        }

        /// <summary>
        /// O FIR texto da imagem, como DIGITAIS o guarda.
        /// </summary>
        public static string TextoFir(string imagem)
        {
            UCBioAPI api = new UCBioAPI();
            UCBioAPI.Type.HFIR h;
            UCBioAPI.Type.FIR_TEXTENCODE texto;
            // The ISO template becomes an ENROLL-purpose FIR handle, which is then encoded as text
            // in the same form the tests store in DIGITAIS.
            new UCBioAPI.Export(api).TemplateToFIR(Template(imagem), UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO, UCBioAPI.Type.FIR_PURPOSE.ENROLL, out h);
            api.GetTextFIRFromHandle(h, out texto, true);
            return texto.TextFIR;
        }

        /// <summary>
        /// Uma porta livre abaixo de 32768 (TERMINAIS.PORTATCP cabe em short).
        /// </summary>
        public static int PortaLivre()
        {
            // Random.Next excludes the upper bound, so ports fall between 20000 and 31999, below
            // the short limit. A port that is already bound throws SocketException and another is
            // tried.
            Random r = new Random();
            while (true)
            {
                int porta = r.Next(20000, 32000);
                try
                {
                    TcpListener l = new TcpListener(IPAddress.Loopback, porta);
                    l.Start();
                    l.Stop();
                    return porta;
                }
                catch (SocketException) { }
            }
        }
    }
}
