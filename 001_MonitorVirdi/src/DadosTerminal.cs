/*
 * Settings for one terminal: network address and port, model, location and flags. It also holds a
 * current and a previous senha value and an index, behind plain properties.
 */
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	public class DadosTerminal
	{
		/// <summary>
		/// short caps the port at 32767, and 0 is the value until the field is assigned.
		/// </summary>
		public short PortaTCP = 0;

		public int Codigo;

		public string IP;

		public string SentidoOperacao;

		public string Software;

		public string ModeloTerminal;

		public string Localizacao;

		public string controla_refeitorio;

		public bool digital_remoto = false;

		/// <summary>
		/// This flag starts true, while digital_remoto and AcessoDedutivo start false.
		/// </summary>
		public bool RRD_1_N = true;

		public bool AcessoDedutivo = false;

		private string _senha;

		private int _index;

		private string _senhaAnterior;

		public string senha
		{
			get
			{
				return this._senha;
			}
			set
			{
				this._senha = value;
			}
		}

		public int index
		{
			get
			{
				return this._index;
			}
			set
			{
				this._index = value;
			}
		}

		public string senhaAnterior
		{
			get
			{
				return this._senhaAnterior;
			}
			set
			{
				this._senhaAnterior = value;
			}
		}
	}
}
