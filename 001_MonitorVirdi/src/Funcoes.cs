/*
 * Return codes of the device layer, and helpers around them. EnviaMsgTermControl finds the window
 * whose class is TfrmPrincipalControlador and posts a message to it; InformaMonitor uses it to
 * report an access code and an error code. getDescErro turns a return code into Portuguese text
 * for display. NewFBConnection opens a Firebird connection and reports failures through the form's
 * log instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using FirebirdSql.Data.FirebirdClient;
namespace MonitorVirdi
{
	/// <summary>
	/// The codes are not contiguous: 25 is declared after 24, 48 sits between them, and some values
	/// are skipped.
	/// </summary>
	internal static class RetornoFuncoes
	{
		public const int RETORNO_OK = 0;

		public const int ERRO_DLL_NAO_INICIALIZADA = 1;

		public const int ERRO = 2;

		public const int TIMEOUT = 3;

		public const int ERRO_INICIALIZADA = 4;

		public const int ERRO_LISTAR_EQUIPAMENTOS = 16;

		public const int ERRO_INICIAR_LOG = 18;

		public const int ERRO_NS_INVALIDO = 19;

		public const int ERRO_IP_INVALIDO = 20;

		public const int ERRO_ADICIONAR_EQUIPAMENTO = 21;

		public const int ERRO_EQUIPAMENTO_EXISTENTE = 22;

		public const int ERRO_REMOVER_EQUIPAMENTO = 23;

		public const int ERRO_EQUIPAMENTO_NAOLOCALIZADO = 24;

		public const int ERRO_EQUIPAMENTO_DUPLICADO = 48;

		public const int ERRO_CONECTAR_EQUIPAMENTO = 25;

		public const int ERRO_EQUIPAMENTO_CONECTADO = 32;

		public const int ERRO_EQUIPAMENTO_COMANDOINVALIDO = 33;

		public const int ERRO_EQUIPAMENTO_OCUPADO = 34;

		public const int ERRO_EQUIPAMENTO_NAOLOGADO = 35;

		public const int ERRO_EQUIPAMENTO_NAOCONECTADO = 36;

		public const int ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO = 37;

		public const int ERRO_EQUIPAMENTO_VERSAOINCOMPATIVEL = 38;

		public const int ERRO_DATAHORA_INVALIDA = 64;

		public const int ERRO_USR_ARQUIVODIRINEXISTENTE = 100;

		public const int ERRO_ARQUIVOINVALIDO = 101;

		public const int ERRO_ATUALIZACAO_EQUIPAMENTO = 102;

		public const int SEM_ATUALIZACAO_EQUIPAMENTO = 103;

		public const int ERRO_GB_EMEXECUAO = 128;

		public const int ERRO_GB_SEMLEITOR = 133;

		public const int ERRO_MODO_GB_NAO_ATIVADO = 135;

		public const int RET_COLETA_NENHUMREGISTRO = 144;

		public const int RET_COLETA_PERIODO_INICIO_INVALIDO = 145;

		public const int RET_COLETA_PERIODO_FINAL_INVALIDO = 146;

		public const int RET_COLETA_ERROARQUIVO = 147;
	}
	/// <summary>
	/// Callback signature taking a status flag and an equipment number as text.
	/// </summary>
	internal delegate void AtualizaListaDelegate(bool status, string numeroEquipamento);
	public static class Funcoes
	{
		/// <summary>
		/// PostMessage queues the message and returns without waiting for the receiving window to
		/// handle it.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.None, ExactSpelling = false)]
		public static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.None, ExactSpelling = false)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		/// <summary>
		/// If FindWindow returns a zero handle, nothing is sent. The empty catch swallows any
		/// exception, so the caller never learns whether the message was posted.
		/// </summary>
		public static void EnviaMsgTermControl(int Msg, int wParam, int lParam)
		{
			try
			{
				IntPtr hWnd = Funcoes.FindWindow("TfrmPrincipalControlador", null);
				if ((int)hWnd > 0)
				{
					Funcoes.PostMessage(hWnd, (uint)Msg, (IntPtr)wParam, (IntPtr)lParam);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Posts ACESSO_SERVER (1129) with the access code as wParam and the error code as lParam.
		/// </summary>
		public static void InformaMonitor(int CodAcesso, int CodErro)
		{
			Funcoes.EnviaMsgTermControl(Constantes.ACESSO_SERVER, CodAcesso, CodErro);
		}

		/// <summary>
		/// Only some codes have their own text. For example, 34 gives "Equipamento ocupado.", but
		/// RETORNO_OK (0) and codes such as 101 fall to the generic default, so do not call this
		/// for success.
		/// </summary>
		public static string getDescErro(int codigoErro)
		{
			switch (codigoErro)
			{
			case RetornoFuncoes.ERRO_CONECTAR_EQUIPAMENTO:
				return "Erro ao conectar no Equipamento.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOCALIZADO:
				return "Equipamento não localizado.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_CONECTADO:
				return "Equipamento já conectado.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_OCUPADO:
				return "Equipamento ocupado.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_COMANDOINVALIDO:
				return "Comando enviado esta inválido.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO:
				return "Layout do equipamento não suportado pela DLL.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_VERSAOINCOMPATIVEL:
				return "Versão do equipamento incopatível com a DLL.";
			case RetornoFuncoes.TIMEOUT:
				return "Estou o tempo limite de espera do resposta da operação.";
			case RetornoFuncoes.ERRO:
				return "Ocorreu um erro ao tentar realizar a operação desejada.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOCONECTADO:
				return "O equipamento não esta conectado.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOGADO:
				return "Não foi efetuado o logon no equipamento.";
			case RetornoFuncoes.ERRO_DATAHORA_INVALIDA:
				return "Data e hora informada esta inválida.";
			case RetornoFuncoes.ERRO_GB_EMEXECUAO:
				return "O Gerenciador biométrico já esta em execução.";
			case RetornoFuncoes.ERRO_DLL_NAO_INICIALIZADA:
				return "A DLL não foi inicializada.";
			case RetornoFuncoes.ERRO_INICIALIZADA:
				return "Erro ao inicializar a DLL.";
			case RetornoFuncoes.ERRO_INICIAR_LOG:
				return "Erro ao inicializar o LOG.";
			case RetornoFuncoes.ERRO_EQUIPAMENTO_DUPLICADO:
				return "ERRO!!! Existe mais de um equipamento com o mesmo número na rede.";
			case RetornoFuncoes.ERRO_GB_SEMLEITOR:
				return "ERRO!!! Não existe leitor biométrico ativo configurado no  equipamento.";
			default:
				return "Ocorreu um erro na operação desejada.";
			}
		}

		/// <summary>
		/// The connection is returned even when Open fails, so callers must check its State before
		/// using it, and they own disposing it. frm is used only on the failure path, so a null
		/// form throws there.
		/// </summary>
		public static FbConnection NewFBConnection(string stringConnection, FrmMain frm)
		{
			FbConnection fbconn = new FbConnection(stringConnection);
			try
			{
				fbconn.Open();
			}
			catch (Exception ex)
			{
				frm.AddLog("Erro ao abrir conexão: " + ex.Message);
			}
			return fbconn;
		}
	}
}
