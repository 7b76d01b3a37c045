/*
 * Integer codes for turnstile access commands, in groups: action, whether biometry is required,
 * input peripheral, operation direction and result status. RetornaOperacao turns an operation code
 * into a one-letter direction.
 */
using Ini;
using System.Windows.Forms;
namespace MonitorVirdi
{
	internal static class ComandoAcoes
	{
		public const int ACESSO_ACAO_BLOQUEAR = 0;

		public const int ACESSO_ACAO_LIBERARENTRADA = 1;

		public const int ACESSO_ACAO_LIBERARSAIDA = 2;

		public const int ACESSO_ACAO_LIBERARENTRADASAIDA = 3;

		public const int ACESSO_BIOMETRIA_NAOEXIGE = 0;

		public const int ACESSO_BIOMETRIA_EXIGE = 1;

		/// <summary>
		/// Peripheral codes start at 1, unlike the other groups, which start at 0.
		/// </summary>
		public const int ACESSO_PERIFERICO_LEITOR1 = 1;

		public const int ACESSO_PERIFERICO_TECLADO = 2;

		public const int ACESSO_PERIFERICO_BIOMETRIA = 3;

		public const int ACESSO_PERIFERICO_LEITOR1BIOMETRIA = 4;

		public const int ACESSO_PERIFERICO_TECLADOBIOMETRIA = 5;

		public const int ACESSO_PERIFERICO_LEITOR2_COFRE = 6;

		public const int ACESSO_PERIFERICO_LEITOR2_COFREBIOMETRIA = 7;

		public const int ACESSO_OPERACAO_AUTOMATICO = 0;

		public const int ACESSO_OPERACAO_ENTRADA = 1;

		public const int ACESSO_OPERACAO_SAIDA = 2;

		/// <summary>
		/// Status codes run from 0 to 4, and 0 is a failure, so a zero result cannot be read as
		/// success.
		/// </summary>
		public const int ACESSO_STATUS_FALHAVALBIOMETRICA = 0;

		public const int ACESSO_STATUS_GIROUENTRADA = 1;

		public const int ACESSO_STATUS_GIROUSAIDA = 2;

		public const int ACESSO_STATUS_NAOGIROU = 3;

		public const int ACESSO_STATUS_DESISTENCIACESSO = 4;

		/// <summary>
		/// Maps 0 to "I", 1 to "E" and 2 to "S"; any other value, such as 99 or -1, falls through
		/// the switch and keeps the "E" set first.
		/// </summary>
		public static string RetornaOperacao(int aOperacao)
		{
			string result = "E";
			switch (aOperacao)
			{
			case ACESSO_OPERACAO_AUTOMATICO:
				result = "I";
				break;
			case ACESSO_OPERACAO_ENTRADA:
				result = "E";
				break;
			case ACESSO_OPERACAO_SAIDA:
				result = "S";
				break;
			}
			return result;
		}
	}
}
