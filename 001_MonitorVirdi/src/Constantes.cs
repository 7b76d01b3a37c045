/*
 * Shared numeric codes, set once by the static constructor before first use. One set is Windows
 * message ids that Funcoes.EnviaMsgTermControl posts, another is small socket command numbers, and
 * the rest are model names, an SQL filter and collection-mode codes. They are static fields, not
 * const, so any code can reassign them at runtime.
 */
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	public static class Constantes
	{
		/// <summary>
		/// Shown as the program version string, and it is mutable like the other fields.
		/// </summary>
		public static string VersaoSistema = "1.0.00";

		public static int WM_USER;

		public static int INICIA_POOLING;

		public static int FINALIZA_POOLING;

		public static int FECHAR_APP;

		public static int TER_ONLINE;

		public static int TER_OFFLINE;

		public static int ACESSO_SERVER;

		public static int CHECK_LICENCA;

		public static int LIBERA_TERMINAL;

		public static int ADD_DIGITAL;

		public static int REMOVE_DIGITAL;

		public static int STATUS_ALL_TER;

		public static int skt_INICIA_POOLING;

		public static int skt_FINALIZA_POOLING;

		public static int skt_FECHAR_APP;

		public static int skt_TER_ONLINE;

		public static int skt_TER_OFFLINE;

		public static int skt_ACESSO_SERVER;

		public static int skt_CHECK_LICENCA;

		public static int skt_LIBERA_TERMINAL;

		public static int skt_ADD_DIGITAL;

		public static int skt_REMOVE_DIGITAL;

		public static int skt_STATUS_ALL_TER;

		public static int skt_RECEBE_DIGITAIS;

		public static int skt_ENVIA_DIGITAIS;

		public static int skt_REMOVE_DIGITAL_INATIVOS;

		public static int skt_CADASTRANDO_DIG;

		public static int skt_FIM_CADASTRANDO_DIG;

		public static int skt_REMOVE_FIR;

		public static int skt_COLETA;

		public static int skt_INICIA_POOLING_COLETA;

		public static int skt_ATUALIZA_CONFIG;

		public static int skt_MGR_BIO;

		public static int skt_COLETA_RECUPERAR;

		public static int skt_APAGAR_USUARIOS;

		public static int skt_LISTAR_USUARIOS;

		public static string ModeloVirdi;

		public static string ModeloCama;

		public static string FiltroTerVirdi;

		public static int periferico_prox;

		public static int Coleta_New;

		public static int Coleta_Old;

		public static int Coleta_All;

		public static int Coleta_Period;

		/// <summary>
		/// Window messages are offset from WM_USER, which is 1024 (0x0400), where Windows
		/// application-defined message ids begin. For example, INICIA_POOLING is 1124,
		/// ACESSO_SERVER is 1129 and STATUS_ALL_TER is 1134. Sender and receiver must agree on
		/// these exact numbers.
		/// </summary>
		static Constantes()
		{
			Constantes.WM_USER = 1024;
			Constantes.INICIA_POOLING = Constantes.WM_USER + 100;
			Constantes.FINALIZA_POOLING = Constantes.WM_USER + 101;
			Constantes.FECHAR_APP = Constantes.WM_USER + 102;
			Constantes.TER_ONLINE = Constantes.WM_USER + 103;
			Constantes.TER_OFFLINE = Constantes.WM_USER + 104;
			Constantes.ACESSO_SERVER = Constantes.WM_USER + 105;
			Constantes.CHECK_LICENCA = Constantes.WM_USER + 106;
			Constantes.LIBERA_TERMINAL = Constantes.WM_USER + 107;
			Constantes.ADD_DIGITAL = Constantes.WM_USER + 108;
			Constantes.REMOVE_DIGITAL = Constantes.WM_USER + 109;
			Constantes.STATUS_ALL_TER = Constantes.WM_USER + 110;
			// Socket command numbers run from 0 to 21 with no gaps here.
			Constantes.skt_INICIA_POOLING = 0;
			Constantes.skt_FINALIZA_POOLING = 1;
			Constantes.skt_FECHAR_APP = 2;
			Constantes.skt_TER_ONLINE = 3;
			Constantes.skt_TER_OFFLINE = 4;
			Constantes.skt_ACESSO_SERVER = 5;
			Constantes.skt_CHECK_LICENCA = 6;
			Constantes.skt_LIBERA_TERMINAL = 7;
			Constantes.skt_ADD_DIGITAL = 8;
			Constantes.skt_REMOVE_DIGITAL = 9;
			Constantes.skt_STATUS_ALL_TER = 10;
			Constantes.skt_RECEBE_DIGITAIS = 11;
			Constantes.skt_ENVIA_DIGITAIS = 12;
			Constantes.skt_REMOVE_DIGITAL_INATIVOS = 13;
			Constantes.skt_CADASTRANDO_DIG = 14;
			Constantes.skt_FIM_CADASTRANDO_DIG = 15;
			Constantes.skt_REMOVE_FIR = 16;
			Constantes.skt_COLETA = 17;
			Constantes.skt_INICIA_POOLING_COLETA = 18;
			Constantes.skt_ATUALIZA_CONFIG = 19;
			Constantes.skt_MGR_BIO = 20;
			Constantes.skt_COLETA_RECUPERAR = 21;
			// The numbering jumps from 21 to 25, so 22 to 24 are not assigned in this class.
			Constantes.skt_APAGAR_USUARIOS = 25;
			Constantes.skt_LISTAR_USUARIOS = 26;
			Constantes.ModeloVirdi = "VIRDI";
			Constantes.ModeloCama = "CAMA";
			// A ready-made SQL fragment with alias T. CONTAINING is Firebird's substring match, so
			// this selects terminals whose model text includes "AC-2000". The fragment has to be
			// inserted where a table aliased T is in scope.
			Constantes.FiltroTerVirdi = "(T.MODELOTERMINAL CONTAINING ('AC-2000'))";
			Constantes.periferico_prox = 3;
			// Collection modes run from 0 to 3.
			Constantes.Coleta_New = 0;
			Constantes.Coleta_Old = 1;
			Constantes.Coleta_All = 2;
			Constantes.Coleta_Period = 3;
		}
	}
}
