/*
 * Builds the database connection string once, in the constructor. It splits the StringConexao
 * value into server, optional port and database path. It then fills a Firebird-style connection
 * string with the user and password, or their defaults when they are empty.
 */
using System;
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	/// <summary>
	/// Database settings built from the Config_BD entries of Termcontrol.ini next to the
	/// executable: StringConexao, and Usuario and Senha (SYSDBA and masterkey when absent).
	/// </summary>
	public class ConfigBanco
	{
		private string _database;

		private string _server;

		private int _port;

		private string _stringconnection;

		public string DataBase
		{
			get
			{
				return _database;
			}
			set
			{
				this._database = value;
			}
		}

		public string Server
		{
			get
			{
				return this._server;
			}
			set
			{
				this._server = value;
			}
		}

		public int Port
		{
			get
			{
				return this._port;
			}
			set
			{
				this._port = value;
			}
		}

		public string StringConnection
		{
			get
			{
				return this._stringconnection;
			}
			set
			{
				this._stringconnection = value;
			}
		}

		public ConfigBanco()
		{
			// This port is kept when StringConexao has no "/" between the host and the first
			// colon.
			this.Port = 5123;
			string path = Integra.Functions.getExePath() + "Termcontrol.ini";
			IniFile iniFile = new IniFile(path);
			string stringConexao = iniFile.IniReadValue("Config_BD", "StringConexao");
			// Only the first colon splits the value. For "host/3050:C:\db\x.fdb", Server becomes
			// "host/3050" and DataBase becomes "C:\db\x.fdb". A value with no colon gives -1 here,
			// and the Substring below throws.
			int pos = stringConexao.IndexOf(":");
			this.Server = stringConexao.Substring(0, pos);
			if (this.Server.IndexOf("/") >= 0)
			{
				// The text after "/" goes to StrToIntDef with 5123 as its second argument. The
				// host part before "/" then replaces Server.
				this.Port = Integra.Functions.StrToIntDef(this.Server.Substring(this.Server.IndexOf("/") + 1), 5123);
				this.Server = this.Server.Substring(0, this.Server.IndexOf("/"));
			}
			this.DataBase = stringConexao.Substring(pos + 1);
			string usuario = iniFile.IniReadValue("Config_BD", "Usuario");
			string senha = iniFile.IniReadValue("Config_BD", "Senha");
			// Placeholders 0 to 2 take the database, server and port. Placeholders 3 and 4 take
			// the user and password, and IfThen swaps in the defaults only when the read value
			// equals "".
			this.StringConnection = string.Format("User={3};Password={4};Database={0};DataSource={1};Port={2};Dialect=3;Charset=WIN1252;Role=;Connection lifetime=0;Pooling=true;Connection timeout=5;MinPoolSize=0;MaxPoolSize=1000;Packet Size=8192;ServerType=0", this.DataBase, this.Server, this.Port.ToString(), Integra.Functions.IfThen(usuario == "", "SYSDBA", usuario), Integra.Functions.IfThen(senha == "", "masterkey", senha));
		}
	}
}
