/*
 * Data bag for one access event, holding badge, person, direction and reader channel fields, a
 * timestamp and biometric template data. It has no behavior beyond giving templateFir a starting
 * value.
 */
using System;
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	public class DadosAcesso
	{
		public string Cracha;

		public string Nome;

		public string outNome;

		public int CodigoPedestre;

		public int CodEmpresa;

		public string Tipo_Pedestre;

		public string Sentido;

		public int Local_Visita;

		public int CodVeiculo;

		public string Tipo_Acesso;

		public string SentidoDedutivo;

		public string LiberadoMestre;

		public int outCanalLeitor;

		public int inCanalLeitor;

		public bool Reter;

		public int Tabela;

		public DateTime DataHora;

		public byte[] template;

		public int resultado;

		public string templateFir;

		public string Estado;

		public DadosAcesso()
		{
			// Only templateFir starts as ""; every other string here, and the template byte array,
			// starts as null.
			this.templateFir = "";
		}
	}
}
