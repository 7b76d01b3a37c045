/*
 * Holds one user's record: a numeric id, a string unique id, a name, a card and a long count, each
 * behind a get/set property with no checks, so null strings and any number are stored as given.
 */
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	public class BasicInfo
	{
		/// <summary>
		/// Stays 0 until userID is assigned, and nothing here rejects zero or negative ids.
		/// </summary>
		private int _usrid;

		private string _uniqueid;

		private string _name;

		private string _card;

		private long _atualdigitais;

		public int userID
		{
			get
			{
				return this._usrid;
			}
			set
			{
				this._usrid = value;
			}
		}

		public string uniqueID
		{
			get
			{
				return this._uniqueid;
			}
			set
			{
				this._uniqueid = value;
			}
		}

		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public string card
		{
			get
			{
				return this._card;
			}
			set
			{
				this._card = value;
			}
		}

		public long nDigitais
		{
			get
			{
				return this._atualdigitais;
			}
			set
			{
				this._atualdigitais = value;
			}
		}
	}
}
