/*
 * Plain holder of general settings as public fields, with no logic. Several yes/no options are the
 * strings "S" or "N" rather than bool, so callers must compare against those letters. The
 * controller port is text, defaulting to "8388".
 */
using System;
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	public class ConfigGerais
	{
		public string linha1;

		public string linha2;

		public string msginadimplencia = "";

		public DateTime dtinicio;

		public DateTime dtfim;

		public int alertadiasvencimento;

		public string msgalertavencimento;

		public string alertar_data_completa;

		public int dias_exame;

		public string crachamestre;

		public bool pooling_automatico;

		public bool iControl = false;

		public bool iClube = false;

		public bool iFitness = false;

		public string produto = "";

		public string exibe_monitor_antes_giro = "N";

		public string sincronizarelogioterminal = "S";

		public string verifica_coleta_mega = "S";

		public string numserie = "";

		public string licenca = "";

		public string portacontrolador = "8388";

		public string ipcontrolador = "";

		/// <summary>
		/// Defaults to 10, and 293 defaults to 5. Fields with no initializer start as null, 0,
		/// false or DateTime.MinValue.
		/// </summary>
		public int tempoaguardoterminal = 10;

		public string ping_antes_com = "N";

		public string hab_mensagem_geral = "N";

		public int verifyimagequality = 5;
	}
}
