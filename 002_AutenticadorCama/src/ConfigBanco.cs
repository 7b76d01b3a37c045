/*
 * Builds the Firebird connection string for the application's database. The constructor starts
 * from defaults: a local server, port 5123, and DBICLUBE.FDB under the DADOS folder of the parent
 * of the executable's directory. If iClube.ini exists in that parent directory, its Config_BD
 * section overrides the server, port, database path, user and password. The constructor then
 * formats everything into StringConnection. Setting the properties later does not rebuild
 * StringConnection.
 */
using System;
using System.IO;
using Ini;
using Integra;
using Microsoft.Win32;


namespace AutenticadorCama
{
    public class ConfigBanco
    {
        private string _DataBase;
        public string DataBase { get => _DataBase; set => _DataBase = value; }
        private string _Server;
        public string Server { get => _Server; set => _Server = value; }
        private int _Port;
        public int Port { get => _Port; set => _Port = value; }

        private string _StringConnection;
        public string StringConnection { get => _StringConnection; set => _StringConnection = value; }

        public ConfigBanco()
        {
            // Parent of the executable's folder, e.g. a base of C:\App\bin\ gives C:\App.
            string dirApp = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;

            this.Port = 5123;
            this.DataBase = dirApp + "\\DADOS\\DBICLUBE.FDB";
            this.Server = "127.0.0.1";

            //busca server/porta/bd
            string arqIni = dirApp + "\\iClube.ini";
            string usuario = "", senha = "";
            if (File.Exists(arqIni))
            {
                //Carrega o arquivo 
                IniFile ArquivoIni = new IniFile(arqIni);
                string stringConexao = ArquivoIni.IniReadValue("Config_BD", "StringConexao");
                int pos = stringConexao.IndexOf(":");
                this.Server = stringConexao.Substring(0, pos);

                if (Server.IndexOf("/") >= 0)
                {
                    // 5123 is passed as the fallback, so the default port is kept when no usable
                    // number follows the slash.
                    Port = Functions.StrToIntDef(Server.Substring(Server.IndexOf("/") + 1), 5123);
                    Server = Server.Substring(0, Server.IndexOf("/"));
                }
                this.DataBase = stringConexao.Substring(pos + 1);
                usuario = ArquivoIni.IniReadValue("Config_BD", "Usuario");
                senha = ArquivoIni.IniReadValue("Config_BD", "Senha");
            }

            // Placeholders map to DataBase, Server, Port, user and password in that order; an
            // empty user or password from the ini is replaced by a built-in default.
            this.StringConnection = string.Format("User={3};Password={4};Database={0};DataSource={1};Port={2};Dialect=3;Charset=WIN1252;Connection lifetime=10;Pooling=false;Packet Size=8192;LockTimeoutWaitTransactions=3;ServerType=0;", this.DataBase, this.Server, this.Port.ToString(), Functions.IfThen(usuario == "", "SYSDBA", usuario), Functions.IfThen(senha == "", "masterkey", senha));
        }
    }    
}
