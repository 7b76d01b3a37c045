/*
 * Presents UCBioAPI-shaped static entry points over two fingerprint back ends. When gUtilizarVirdi
 * is set, most methods forward to UCBioBSPV; otherwise the CamaBio reader in cama and the
 * ASO15_DEF fast-search engine serve them, or they return 0 with empty outputs. carregarConfigs
 * picks the back end once from SwitchCV.ini, on the first UCBioAPI_Init or UCBioAPI_OpenDevice
 * call. Templates move as 499-byte records, a finger-index control byte plus 498 template bytes,
 * staged in the static templates buffer. fixarDados keeps only the newest outgoing buffer pinned,
 * and the static output structures are reused, so each call replaces the previous call's output.
 */
using System;
using System.Runtime.InteropServices;
using UCBioBSP.Telas;
using System.IO;
using UCBioBSP.Virdi;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using UCBioBSP.Cama;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;

namespace UCBioBSP
{
	public class MetodosExportados
	{
		/// <summary>
		/// Reader behind every non-Virdi device, template and matching call. Handle 1, which
		/// UCBioAPI_Init hands out in this mode, is the value UCBioAPI_Terminate treats as this
		/// reader's session.
		/// </summary>
		static CamaBio cama = new CamaBio();
		/// <summary>
		/// Used only to build FIR headers and init-info structures in the CamaBio path; device work
		/// in Virdi mode goes through UCBioBSPV instead.
		/// </summary>
		static VirdiBio virdi = new VirdiBio();

		/// <summary>
		/// Routing switch read by most methods before anything else. Only carregarConfigs sets it,
		/// from the TIPO_LEITOR line, so it stays false until UCBioAPI_Init or UCBioAPI_OpenDevice
		/// has run once.
		/// </summary>
		public static bool gUtilizarVirdi = false;

        /// <summary>
        /// carregarConfigs replaces this only with an ini value from 20 to 85; a missing,
        /// unparsable or out-of-range value keeps the current value, which is then written back if
        /// the file is regenerated.
        /// </summary>
        public static int gMinQualidadeBioCad = 40;
        /// <summary>
        /// Accepted from the ini only in the range 10 to 75. UCBioAPI_IdentifyFIRFromFastSearchDB
        /// stops with VALIDITY_FAIL when a sample's quality is below it.
        /// </summary>
        public static int gMinQualidadeBioRRD = 10;

		/// <summary>
		/// Makes carregarConfigs run at most once per process, so later edits to SwitchCV.ini are
		/// not seen until the process restarts.
		/// </summary>
		private static bool confCarregado = false;

		private static short NumDevice = 27;

		public static unsafe byte* TemplatePrimPosicao;
		public static unsafe char* TextFirPrimPosicao;
		/// <summary>
		/// Shared staging buffer for template bytes. Most methods assign it a new array before
		/// filling it, so a pointer handed out by an earlier call keeps addressing the old array,
		/// which stays pinned only until fixarDados is next called.
		/// </summary>
		public static byte[] templates;
		public static char[] charTextFir;
		public static sbyte[] SignedTemplateBuffer;

		public static VirdiDefinicoes.ucbioapi_deviceinfoex deviceInfo
			= new VirdiDefinicoes.ucbioapi_deviceinfoex();

		/// <summary>
		/// FB and TB form the finger-block to template-block chain that UCBioAPI_FIRToTemplate
		/// returns through pExportData. Being static, they are overwritten by the next call, and so
		/// is what the previous caller was given.
		/// </summary>
		public static VirdiDefinicoes._UCBioAPI_FINGER_BLOCK FB;

		public static VirdiDefinicoes._UCBioAPI_TEMPLATE_BLOCK TB;

		/// <summary>
		/// AD and ID play the same role for UCBioAPI_AuditFIRToImage: pExportAuditData points at
		/// AD, which points at ID, which points at the pinned pixel bytes.
		/// </summary>
		public static VirdiDefinicoes._UCBioAPI_AUDIT_DATA AD;

		public static VirdiDefinicoes._UCBioAPI_IMAGE_DATA ID;
        /// <summary>
        /// Reused by both FIR-from-handle methods; its contents are marshalled into the caller's
        /// memory, and its Data field points at the pinned templates array.
        /// </summary>
        public static VirdiDefinicoes.FIR firResp = new VirdiDefinicoes.FIR();
		private static String FileName;
		/// <summary>
		/// The only pin handle, so at most one buffer is pinned at any time.
		/// </summary>
		private static GCHandle dadosFixados;
		/// <summary>
		/// Directory of the running assembly, where the debug HTML logs and erro.html go.
		/// </summary>
		private static String FileNameMatriz = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


		/// <summary>
		/// Pins the buffer whose address goes out to the caller, until the next call pins another
		/// one in its place.
		/// </summary>
		private static IntPtr fixarDados(object dados)
		{
			// Unpinning first means the buffer given to the previous caller may be moved or
			// collected from here on; only the address returned now stays fixed.
			if (dadosFixados.IsAllocated)
				dadosFixados.Free();
			dadosFixados = GCHandle.Alloc(dados, GCHandleType.Pinned);
			return dadosFixados.AddrOfPinnedObject();
		}

		#region Funções de Biometria

        /// <summary>
        /// In CamaBio mode no device is started here; the handle 1 returned is only a marker, and
        /// the reader is started later by UCBioAPI_OpenDevice or UCBioAPI_InitFastSearchEngine.
        /// </summary>
        public static uint UCBioAPI_Init(out uint UCBioAPI_HANDLE_PTR)
        {
			// The config must be read before the gUtilizarVirdi check below, since that flag only
			// gets its value from the file.
			if (!confCarregado)
			{
				carregarConfigs();
				confCarregado = true;
			}

            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_Init(out UCBioAPI_HANDLE_PTR));

            UCBioAPI_HANDLE_PTR = 1;
            return 0;
        }

        /// <summary>
        /// Has no Virdi branch: it returns 0 in both modes and leaves the window option untouched.
        /// </summary>
        public static uint UCBioAPI_AdjustDevice(uint handle, ref VirdiDefinicoes._UCBioAPI_WINDOW_OPTION valor)
        {
            return 0;
        }

        /// <summary>
        /// In CamaBio mode this setter and the similar ones below accept the call and return 0
        /// without changing any state.
        /// </summary>
        public static uint UCBioAPI_SetLiveDetectLevel(uint UCBioAPI_HANDLE_PTR, uint nLevel)
        {
            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SetLiveDetectLevel(UCBioAPI_HANDLE_PTR, nLevel));
            return 0;
        }

        public static uint UCBioAPI_VerifyVirtualKey(uint hHandle, Byte[] pKey, ushort nAddr, ushort nSize)
        {
            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_VerifyVirtualKey(hHandle, pKey, nAddr, nSize));
            return 0;
        }

        public static uint UCBioAPI_SetFingerInputType(uint UCBioAPI_HANDLE_PTR)
        {
            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SetFingerInputType(UCBioAPI_HANDLE_PTR));
            return 0;
        }

        public static uint UCBioAPI_Terminate(uint UCBioAPI_HANDLE_PTR)
        {
			// The handle test matches the value UCBioAPI_Init returns in CamaBio mode; any other
			// handle returns 0 and leaves the reader running.
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_Terminate(UCBioAPI_HANDLE_PTR));
			else if (UCBioAPI_HANDLE_PTR == 1)
				return cama.fechar(UCBioAPI_HANDLE_PTR);
			
			return 0;
        }

        public static uint UCBioAPI_GetVersion(uint handle, out VirdiDefinicoes.ucbioapi_version versao)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetVersion(handle, out versao));

			// The out parameter must be set on every path, so an empty version comes first; it is
			// replaced only when the reader has been started.
			versao = new VirdiDefinicoes.ucbioapi_version();
			if (cama.Iniciada)
			{
				versao = cama.getVersao();
			}
			else
			{
				versao = new VirdiDefinicoes.ucbioapi_version();
			}

            return 0;
        }

        public static uint UCBioAPI_GetInitInfo(uint handle, byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 InitInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetInitInfo(handle, nStructureType, out InitInfo));

			// Both the getter and the setter in CamaBio mode hand back the same info from virdi;
			// the setter applies nothing.
			InitInfo = virdi.getInitInfo();

			return 0;
        }

        public static uint UCBioAPI_SetInitInfo(uint handle, byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 InitInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SetInitInfo(handle, nStructureType, out InitInfo));

			InitInfo = virdi.getInitInfo();

			return 0;
        }

        public static int UCBioAPI_SetSkinResource(String pasta)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SetSkinResource(pasta));

                return 0;
        }

        public static uint UCBioAPI_SetCaptureQuality(uint handle, uint nScanQuality, uint nEnrollQuality, uint nVerifyQuality, uint nIdentifyQuality)
        {
            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SetCaptureQuality(handle, nScanQuality, nEnrollQuality, nVerifyQuality, nIdentifyQuality));

            return 0;
        }

        /// <summary>
        /// Loads the config just as UCBioAPI_Init does, so calling this first also picks the back
        /// end.
        /// </summary>
        public static uint UCBioAPI_OpenDevice(uint handle, uint ID)
        {
			if (!confCarregado)
			{
				carregarConfigs();
				confCarregado = true;
			}

                if (gUtilizarVirdi)
                    return (UCBioBSPV.UCBioAPI_OpenDevice(handle, ID));
                else
                {
                    uint ret = 0;
                    // Starting only when not yet started makes repeated opens harmless; in that
                    // case 0 is returned and Iniciar is not called again.
                    if (!cama.Iniciada)
                        ret = cama.Iniciar();

                    return ret;
                }
       
        }

        public static uint UCBioAPI_CloseDevice(uint handle, uint ID)
        {
			
                    // In CamaBio mode closing the device leaves the reader running; only
                    // UCBioAPI_Terminate with handle 1 closes it.
                    if (gUtilizarVirdi)
                        return (UCBioBSPV.UCBioAPI_CloseDevice(handle, ID));
            
			else
			{
				uint ret = 0;
				
				return ret;
			}
        }

        public static uint UCBioAPI_GetDeviceInfo(uint handle, uint nDeviceID,
            byte nStructureType, out VirdiDefinicoes.ucbioapi_device_info_0 Info)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetDeviceInfo(handle, nDeviceID,
				nStructureType, out Info));

			Info = new VirdiDefinicoes.ucbioapi_device_info_0();

			// The info comes from cama whether or not it has been started.
			Info = cama.getDeviceInfo();

			return 0;
        }

        public static uint UCBioAPI_SetDeviceInfo(uint handle)
        {
                if (gUtilizarVirdi)
                    return (UCBioBSPV.UCBioAPI_SetDeviceInfo(handle));
			
			return 0;
        }

        public static ushort UCBioAPI_GetOpenedDeviceID(uint handle)
        {
                if (gUtilizarVirdi)
                    return (UCBioBSPV.UCBioAPI_GetOpenedDeviceID(handle));
			
			// CamaBio mode always reports device ID 1.
			return 1;
        }

        public static uint UCBioAPI_CheckFinger(uint handle, out Boolean IsFinger)
        {
                if (gUtilizarVirdi)
                    return (UCBioBSPV.UCBioAPI_CheckFinger(handle, out IsFinger));
			
			IsFinger = false;

			// The answer comes from the reader's own finger-present test; the first assignment
			// only satisfies the out rule.
			IsFinger = cama.haDedoLeitor();

			return 0;
        }

        public static uint UCBioAPI_SetAutoDetect(uint handle, int bFlag)
        {
                if (gUtilizarVirdi)
                    return (UCBioBSPV.UCBioAPI_SetAutoDetect(handle, bFlag));

			bFlag = 0;
			return 0;
        }

        /// <summary>
        /// Fetches the template bytes for the handle from cama, builds a FIR header from the
        /// template count and computed quality, and writes firResp into pFIR2 with Data pointing at
        /// the pinned templates array.
        /// </summary>
        public static unsafe uint UCBioAPI_GetFIRFromHandle(uint handle, IntPtr pFIR2)
        {
			
            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetFIRFromHandle(handle, pFIR2));
		
			// The template is written into the shared static buffer, so each call replaces the
			// data from the previous call. The buffer stays pinned until then.
			Array.Resize(ref templates, 498);
			templates = new byte[498];

			int numTemplateRetornados;

			uint ret = cama.getTemplatesData(handle, out templates, out numTemplateRetornados, false);

			// The header is built even when the fetch fails, but it reaches the caller only on
			// success; on failure pFIR2 is left as it was.
			firResp.Format = 0;
			firResp.Header = virdi.getFirHeader(numTemplateRetornados, cama.calculaQualidade(templates));

			if (ret == 0)
			{
				firResp.Data = (byte*)fixarDados(templates);

				// Passing false tells the marshaller not to free whatever pFIR2 held before the
				// copy.
				Marshal.StructureToPtr(firResp, pFIR2, false);
			}

			return ret;
        }

        /// <summary>
        /// In CamaBio mode this does the same as UCBioAPI_GetFIRFromHandle; formato is not
        /// consulted.
        /// </summary>
        public static unsafe uint UCBioAPI_GetExtendedFIRFromHandle(uint handle, IntPtr pFIR2, uint formato)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetExtendedFIRFromHandle(handle, pFIR2, formato));

			Array.Resize(ref templates, 498);
			templates = new byte[498];

			int numTemplateRetornados;

			uint ret = cama.getTemplatesData(handle, out templates, out numTemplateRetornados, false);

			firResp.Format = 0;
			firResp.Header = virdi.getFirHeader(numTemplateRetornados, cama.calculaQualidade(templates));

			if (ret == 0)
			{
				firResp.Data = (byte*)fixarDados(templates);

				Marshal.StructureToPtr(firResp, pFIR2, false);
			}

			return ret;
        }

		public static uint UCBioAPI_GetHeaderFromHandle(uint handle, 
			ref VirdiDefinicoes.Type.FIR_HEADER fIRHEADER, VirdiDefinicoes.Type.FIR_FORMAT Format)
		{
            if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetHeaderFromHandle(handle, ref fIRHEADER, Format));
			
			return 0;
		}

		public static uint UCBioAPI_GetExtendedHeaderFromHandle(uint handle, 
			ref VirdiDefinicoes.Type.FIR_HEADER fIRHEADER, VirdiDefinicoes.Type.FIR_FORMAT Format)
		{
                if (gUtilizarVirdi)
                    return (UCBioBSPV.UCBioAPI_GetExtendedHeaderFromHandle(handle, ref fIRHEADER, Format));
			
			return 0;
		}

        /// <summary>
        /// In CamaBio mode the FIR text is the Base64 form of the template bytes: a 498-byte
        /// template gives 664 characters. The char array is pinned and its address stored in
        /// TextFIR.
        /// </summary>
        public static unsafe uint UCBioAPI_GetTextFIRFromHandle(uint handle, 
			out VirdiDefinicoes.FIR_TEXTENCODE_ex pTextFIR, bool bIsWide)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetTextFIRFromHandle(handle,
				out pTextFIR, bIsWide));

			pTextFIR = new VirdiDefinicoes.FIR_TEXTENCODE_ex();

			Array.Resize(ref templates, 498);
			templates = new byte[498];

			int numTemplateRetornados;

			uint ret = cama.getTemplatesData(handle, out templates, out numTemplateRetornados, false);

			if (ret == 0)
			{
				String textFir = Convert.ToBase64String(templates);
				charTextFir = textFir.ToCharArray();

				pTextFIR.TextFIR = (char*)fixarDados(charTextFir);

				// Marked wide whatever bIsWide asks for, since .NET chars are UTF-16.
				pTextFIR.IsWideChar = true;
			}

			return ret;

        }

        /// <summary>
        /// Same Base64 encoding as UCBioAPI_GetTextFIRFromHandle; Format is not consulted in
        /// CamaBio mode.
        /// </summary>
        public static unsafe uint UCBioAPI_GetExtendedTextFIRFromHandle(uint handle, out VirdiDefinicoes.FIR_TEXTENCODE_ex pTextFIR, bool bIsWide, uint Format)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetExtendedTextFIRFromHandle(handle, out pTextFIR, bIsWide, Format));

			String textoUTF16;
			pTextFIR = new VirdiDefinicoes.FIR_TEXTENCODE_ex();

			Array.Resize(ref templates, 498);
			templates = new byte[498];

			int numTemplateRetornados;

			uint ret = cama.getTemplatesData(handle, out templates, out numTemplateRetornados, false);

			if (ret == 0)
			{
				textoUTF16 = Convert.ToBase64String(templates);
				charTextFir = textoUTF16.ToCharArray();

				pTextFIR.TextFIR = (char*)fixarDados(charTextFir);

				pTextFIR.IsWideChar = true;
			}
			else
			{
				textoUTF16 = "";
			}

			return ret;
			
        }

        /// <summary>
        /// In CamaBio mode these free calls, and UCBioAPI_Process and UCBioAPI_CreateTemplate
        /// below, return 0 without touching anything.
        /// </summary>
        public static uint UCBioAPI_FreeFIRHandle(IntPtr handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreeFIRHandle(handle));
			
			return 0;
        }

        public static uint UCBioAPI_FreeTextFIR(IntPtr handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreeTextFIR(handle));
			
			return 0;
        }

        public static uint UCBioAPI_FreeFIR(uint handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreeFIR(handle));
			
			return 0;
        }

        public static uint UCBioAPI_FreePayload(uint handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreePayload(handle));
			
			return 0;
        }

        public static uint UCBioAPI_Process(uint handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_Process(handle));
			
			return 0;
        }

        public static uint UCBioAPI_CreateTemplate(uint handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_CreateTemplate(handle));
			
			return 0;
        }

        /// <summary>
        /// Both FIR inputs go straight to cama.ComparaTemplates, which decides the result and the
        /// return code; UCBioAPI_VerifyMatchEx below behaves the same.
        /// </summary>
        public static unsafe uint UCBioAPI_VerifyMatch(uint handle,
            VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR1, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR2,
            out Boolean compativeis)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_VerifyMatch(handle, FIR1, FIR2, out compativeis));

			compativeis = false;
			return cama.ComparaTemplates(FIR1, FIR2, out compativeis);
        }

        public static unsafe uint UCBioAPI_VerifyMatchEx(uint handle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR1,
            VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR2, out Boolean compativeis)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_VerifyMatchEx(handle, FIR1, FIR2, out compativeis));

			compativeis = false;
			return cama.ComparaTemplates(FIR1, FIR2, out compativeis);
        }

        public static unsafe uint UCBioAPI_Enroll(uint hHandle,
            ref uint piStoredTemplate, ref uint phNewTemplate,
            ref uint pPayload, Int32 nTimeout, uint* phAuditData,
            UCBioBSP.Virdi.VirdiDefinicoes.Type.WINDOW_OPTION pWindowOption)
        {

			if (gUtilizarVirdi)
            return (UCBioBSPV.UCBioAPI_Enroll(hHandle, ref piStoredTemplate,
            ref phNewTemplate,ref pPayload, nTimeout, phAuditData,
            pWindowOption));

			// The enrollment dialog runs modally on the calling thread, so this call blocks until
			// the user closes it; nTimeout and the window option are not applied in this mode.
			Cadastro cad = new Cadastro(cama);
			
			if (cad.ShowDialog() == DialogResult.OK)
			{
				phNewTemplate = cad.idHfir;

				return 0;
			}

			// USER_CANCEL is returned when the enrollment dialog is closed without OK. On success
			// the handle comes from the dialog, and the other out values are left untouched.
			return VirdiDefinicoes.Error.USER_CANCEL;
        }

        public static uint UCBioAPI_Verify(uint handle,
            ref VirdiDefinicoes.INPUT_FIR_T valor, out uint phCapturedFIR,
            out VirdiDefinicoes.ucbioapi_fir_payload pPayload,
            Int32 nTimeout, nuint phAuditData,
            ref VirdiDefinicoes.WINDOW_OPTION pWindowOption)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_Verify(handle, ref valor,
				out phCapturedFIR, out pPayload, nTimeout, phAuditData,
				ref pWindowOption));

			// CamaBio mode does no capture here: it returns 0 with captured FIR handle 0 and an
			// empty payload.
			pPayload = new VirdiDefinicoes.ucbioapi_fir_payload();

			phCapturedFIR = 0;
			
			return 0;
	    }

        /// <summary>
        /// Gathers the input FIR, given as a handle, a full FIR or Base64 text, into templates as
        /// 499-byte records, then exports only the first record: its control byte becomes the
        /// finger ID and its next 498 bytes the template.
        /// </summary>
        public static unsafe uint UCBioAPI_FIRToTemplate(uint hHandle,
            VirdiDefinicoes._UCBioAPI_INPUT_FIR* piFIR,
            out VirdiDefinicoes._UCBioAPI_EXPORT_DATA pExportData,
            VirdiDefinicoes.Type.TEMPLATE_TYPE nExportType)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FIRToTemplate(hHandle,
				piFIR, out pExportData, nExportType));

			Array.Resize(ref templates, 498);
			templates = new byte[498];

			pExportData = new VirdiDefinicoes._UCBioAPI_EXPORT_DATA();

			int numTemplateRetornados;
			uint ret = 0;

			switch (piFIR->Form)
			{
				//Se o tipo de identificador é o Handle.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE:
					ret = cama.getTemplatesData(*piFIR->InputFIR.FIRinBSP, out templates, out numTemplateRetornados, false);
					// A failed handle fetch returns at once, leaving pExportData as the empty
					// struct made above.
					if (ret != 0) return ret;
					break;

				//Se o tipo de identificador é o FIR específico.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.FULLFIR:
					IntPtr pFir = (IntPtr)piFIR->InputFIR.FIR;

					VirdiDefinicoes.FIR fir = (VirdiDefinicoes.FIR)Marshal.PtrToStructure(pFir, typeof(VirdiDefinicoes.FIR));

					// The byte count comes from the FIR header; a FIR holding two records has
					// DataLength 998, and only the first of those records is exported below.
					Array.Resize(ref templates, Convert.ToInt32(fir.Header.DataLength));
					Marshal.Copy((IntPtr)fir.Data, templates, 0, Convert.ToInt32(fir.Header.DataLength));
					break;

				//Se o tipo de identificador é FIR Texto.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.TEXTENCODE:
					pFir = (IntPtr)piFIR->InputFIR.FIR;

					VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE _firTextEncode =
						(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE)Marshal.PtrToStructure(pFir, typeof(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE));

					// The text is read up to its UTF-16 terminator and then Base64-decoded; one
					// 499-byte record arrives as 668 characters.
					String temp = Marshal.PtrToStringUni((IntPtr)_firTextEncode.TextFIR);

					Byte[] f = Convert.FromBase64String(temp);


					Array.Resize(ref templates, f.Length);
					Array.Copy(f, templates, (f.Length));
					break;
			}


			pExportData = new VirdiDefinicoes._UCBioAPI_EXPORT_DATA();
			pExportData.TemplateType = 0;
			pExportData.FingerNum = 1;
			pExportData.DefaultFingerID = templates[0];
			pExportData.SamplesPerFinger = 1;

			// The control byte is used as stored here, without the plus one that the fast-search
			// methods add.
			FB.FingerID = templates[0];
			// Both lengths are fixed at 498, whatever the input size was.
			FB.Length = 498;

			TB.Length = 498;

			// t1 keeps the whole buffer: when the lengths differ, the resize gives templates a new
			// array, and the copy below reads from the original, skipping its control byte.
			Byte[] t1 = templates;

			Array.Resize(ref templates, 498);

			// transformando a string de 499 bytes numa de 498 em todos os cenarios
			Array.Copy(t1, 1, templates, 0, 498);

			TB.Data = (byte*)fixarDados(templates);

			// This builds the chain pExportData, then FB, then TB, then the pinned bytes; all of
			// them are static, so the next export overwrites them.
			fixed (VirdiDefinicoes._UCBioAPI_TEMPLATE_BLOCK* xpt1 = &TB)
			{
				FB.Template = xpt1;
			}

			fixed (VirdiDefinicoes._UCBioAPI_FINGER_BLOCK* xpt2 = &FB)
			{
				pExportData.FingerInfo = xpt2;
			}

			return 0;
        }

        /// <summary>
        /// Copies nFDxDataSize bytes from the caller, stages them in templates as one 499-byte
        /// record with control byte 0, and has cama import the raw bytes, which yields the new FIR
        /// handle.
        /// </summary>
        public static unsafe uint UCBioAPI_TemplateToFIR(uint hHandle,
            Byte* pFDxData, uint nFDxDataSize,
            uint nFDxDataType, ushort nPurpose,
            ref uint phProcessedFIR)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_TemplateToFIR(hHandle,
				pFDxData, nFDxDataSize, nFDxDataType,
				nPurpose, ref phProcessedFIR));

			// Convert.ToInt32 throws OverflowException for sizes above int.MaxValue.
			int tamString = Convert.ToInt32(nFDxDataSize);

			Byte[] tDecodado = new Byte[tamString];

			Array.Resize(ref templates, 498);
			templates = new Byte[498];

			Marshal.Copy((IntPtr)pFDxData, tDecodado, 0, tamString);

			Array.Resize(ref templates, 498);
			templates = new Byte[499];

			templates[0] = 0;
			// At least 498 input bytes are needed; with fewer, Array.Copy throws ArgumentException
			// before the import runs.
			Array.Copy(tDecodado, 0, templates, 1, 498);

			cama.ImportarTemplateBuffer(tDecodado, out phProcessedFIR);

			return 0;
        }

        /// <summary>
        /// Same steps as UCBioAPI_TemplateToFIR; nFDxTemplateSize, the data type and the purpose
        /// are not consulted in CamaBio mode.
        /// </summary>
        public static unsafe uint UCBioAPI_TemplateToFIREx(uint hHandle,
            Byte* pFDxData, uint nFDxDataSize, uint nFDxTemplateSize,
            uint nFDxDataType, ushort nPurpose, ref uint phProcessedFIR)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_TemplateToFIREx(hHandle,
				pFDxData, nFDxDataSize, nFDxTemplateSize,
				nFDxDataType, nPurpose, ref phProcessedFIR));

			int tamString = Convert.ToInt32(nFDxDataSize);

			Byte[] tDecodado = new Byte[tamString];

			Marshal.Copy((IntPtr)pFDxData, tDecodado, 0, tamString);

			Array.Resize(ref templates, 498);
			templates = new Byte[499];

			templates[0] = 0;
			Array.Copy(tDecodado, 0, templates, 1, 498);

			cama.ImportarTemplateBuffer(tDecodado, out phProcessedFIR);

			return 0;
        }

        public static uint UCBioAPI_ConvertTemplateData(uint handle, ref Byte pTemplateData,
            uint nTemplateDataSize, uint nOneTemplateDataSize, uint nTemplateDataType, uint nConvertType,
            out IntPtr ppConvertedData, out nuint ppConvertedDataLen)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_ConvertTemplateData(handle, ref pTemplateData,
				nTemplateDataSize, nOneTemplateDataSize, nTemplateDataType, nConvertType,
				out ppConvertedData, out ppConvertedDataLen));

			// No conversion takes place in CamaBio mode: the caller gets a null pointer and length
			// 0.
			ppConvertedData = IntPtr.Zero;
			ppConvertedDataLen = new uint();

			return 0;
        }

        public static unsafe uint UCBioAPI_ImportDataToFIR(uint hHandle,
            VirdiDefinicoes._UCBioAPI_EXPORT_DATA* pExportData,
            ushort nPurpose, uint* phProcessedFIR)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_ImportDataToFIR(hHandle, pExportData,
				nPurpose, phProcessedFIR));

			return 0;
        }

        public static unsafe uint UCBioAPI_ImportDataToFIREx(uint hHandle,
            VirdiDefinicoes._UCBioAPI_EXPORT_DATA* pExportData,
            ushort nPurpose, uint* phProcessedFIR)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_ImportDataToFIREx(hHandle, pExportData,
				nPurpose, phProcessedFIR));
			
			return 0;
        }

        public static byte[] ImageToByteArray2(Image img)
        {

            // ImageConverter returns the encoded image file bytes, not raw pixels.
            ImageConverter converter = new ImageConverter();
            return (Byte[])converter.ConvertTo(img, typeof(Byte[]));

        }

        /// <summary>
        /// Turns a bitmap into one byte per pixel, row by row, by scaling HSL brightness (0 to 1)
        /// by 255 and truncating. Pixel (200,100,0) has brightness (200+0)/2/255, so it gives 100.
        /// </summary>
        public static Byte[] ImageToByteArrayPorBrilho(Bitmap img)
        {

            int size = img.Height * img.Width;

            Byte[] temp = new Byte[img.Height * img.Width];

            for (int i = 0; i < img.Height; i++)
            {
                for (int j = 0; j < img.Width; j++)
                {
                    Color pixel = img.GetPixel(j,i);

                    // Row-major index: in a 600-wide image, row 2, column 5 lands at 2*600+5 =
                    // 1205.
                    temp[(i * img.Width) + j] = (Byte) (pixel.GetBrightness()*255);
                }
            }

            return temp;

        }

        /// <summary>
        /// Only a handle input can be turned into an image; the pixels come from cama.getImagem and
        /// are exported as one brightness byte per pixel through the AD and ID chain.
        /// </summary>
        private static unsafe uint UCBioAPI_AuditFIRToImage(uint hHandle,
            VirdiDefinicoes._UCBioAPI_INPUT_FIR* piAuditFIR,
            out VirdiDefinicoes._UCBioAPI_EXPORT_AUDIT_DATA pExportAuditData)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_AuditFIRToImage(hHandle,
				piAuditFIR, out pExportAuditData));
			
			uint ret = 0;

			//Cria a imagem primariamente com tamanho fixo de 600x400.
			Bitmap img = new Bitmap(600, 400);
			pExportAuditData = new VirdiDefinicoes._UCBioAPI_EXPORT_AUDIT_DATA();

			switch (piAuditFIR->Form)
			{
				//Se o tipo de identificador é o Handle.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE:
					UInt32 hand = *piAuditFIR->InputFIR.FIRinBSP;

					//Recupera a imagem a partir do campo data do Handle.
					img = cama.getImagem(Convert.ToUInt32(hand));
					break;


				//Se o tipo de identificador é o FIR específico.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.FULLFIR:
					// Audit images can only be rebuilt from a handle. Full and text FIRs return
					// INVALID_TYPE.
					return VirdiDefinicoes.Error.INVALID_TYPE;

				//Se o tipo de identificador é FIR Texto.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.TEXTENCODE:
					return VirdiDefinicoes.Error.INVALID_TYPE;
			}

            // The clone converts the image to 8 bits per pixel before brightness is sampled; the
            // exported width and height come from this copy.
            Bitmap img2 = (Bitmap)img.Clone(new Rectangle(new Point(0, 0), img.Size), PixelFormat.Format8bppIndexed);

			Byte[] tmp = ImageToByteArrayPorBrilho(img2);

            if (tmp.Length > (img2.Width * img2.Height)) MessageBox.Show("Erro de teamnho Marcos");

			pExportAuditData.FingerNum = 1;
			pExportAuditData.SamplesPerFinger = 1;
			pExportAuditData.ImageWidth = (uint)img2.Width;
			pExportAuditData.ImageHeight = (uint)img2.Height;
            pExportAuditData.Reserved = 0;

            AD.FingerID = 0;
			// Both lengths equal width times height, one byte per pixel.
			AD.Length = Convert.ToUInt32(tmp.Length);
			
			ID.Length = Convert.ToUInt32(tmp.Length);

            
			// Pinning tmp replaces the previous pin, so audit data from an earlier call may no
			// longer stay in place.
			ID.Data = (byte*)fixarDados(tmp);

			fixed (VirdiDefinicoes._UCBioAPI_IMAGE_DATA* xpt1 = &ID)
			{
				AD.Image = xpt1;
			}

			fixed (VirdiDefinicoes._UCBioAPI_AUDIT_DATA* xpt1 = &AD)
			{
				pExportAuditData.AuditData = xpt1;
			}

			return ret;

        }

        public static uint UCBioAPI_ImageToAuditFIR(uint handle,
            ref VirdiDefinicoes.ucbioapi_export_audit_data pExportAuditData,
            out nuint UCBioAPI_ImageToAuditFIR)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_ImageToAuditFIR(handle, ref pExportAuditData,
				out UCBioAPI_ImageToAuditFIR));
			
			// CamaBio mode builds no audit FIR and returns handle 0.
			UCBioAPI_ImageToAuditFIR = new nuint();
			
			return 0;
        }

        public static uint UCBioAPI_FreeData(IntPtr pData)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreeData(pData));
			
			return 0;
        }

        public static uint UCBioAPI_FreeExportData(ref VirdiDefinicoes.ucbioapi_export_data pExportData)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreeExportData(ref pExportData));
			
			return 0;
        }

        public static uint UCBioAPI_FreeExportAuditData(ref VirdiDefinicoes.ucbioapi_export_audit_data pExportAuditData)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_FreeExportAuditData(ref pExportAuditData));
			
			return 0;
		}

		#endregion

		#region Funções Fast Search

        /// <summary>
        /// In CamaBio mode this starts the reader if needed and then empties the engine's database,
        /// so every successful init begins with no enrolled fingerprints. It returns the Iniciar
        /// code, or 0 when the reader was already running.
        /// </summary>
        public static uint UCBioAPI_InitFastSearchEngine(uint handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_InitFastSearchEngine(handle));

			uint ret = 0;

			if (!cama.Iniciada)
			{
				// abre camabio
				ret = cama.Iniciar();
				// Waits 200 ms after starting, before the Iniciada check and the database clear.
				System.Threading.Thread.Sleep(200);
			}
	
			// If Iniciar failed, the database is left as it was and the error code is returned.
			if (cama.Iniciada)
			{
				// busyIsLock and busyUnlock bracket the engine calls so they do not overlap with
				// other reader work.
				CamaBio.busyIsLock();
				ASO15_DEF.SFEP_RemoveAll();
				CamaBio.busyUnlock();
			}

			return ret;
        }

        public static uint UCBioAPI_TerminateFastSearchEngine(uint handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_TerminateFastSearchEngine(handle));
			
			// In CamaBio mode terminating leaves the engine database and the reader as they are.
			return 0;
        }

        public static uint UCBioAPI_GetFastSearchInitInfo(uint handle,
            byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 pInitInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetFastSearchInitInfo(handle,
				nStructureType, out pInitInfo));

			// CamaBio mode returns an empty init-info structure.
			pInitInfo = new VirdiDefinicoes.ucbioapi_init_info_0();

			return 0;
        }


        public static uint UCBioAPI_SetFastSearchInitInfo(uint handle,
            byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 pInitInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SetFastSearchInitInfo(handle,
				nStructureType, out pInitInfo));
			
			// The out parameter means the caller's values are never read; this fills a fixed set
			// of defaults and applies nothing to the engine.
			pInitInfo = new VirdiDefinicoes.ucbioapi_init_info_0();

			pInitInfo.StructureType = 0;
			pInitInfo.MaxFingersForEnroll = 5;
			pInitInfo.NecessaryEnrollNum = 1;
			pInitInfo.SamplesPerFinger = 2;
			pInitInfo.DefaultTimeout = 10000;
			pInitInfo.SecurityLevelForEnroll = 5;
			pInitInfo.SecurityLevelForVerify = 5;
			pInitInfo.SecurityLevelForIdentify = 5;
			pInitInfo.TemplateFormat = VirdiDefinicoes.TEMPLATE_FORMAT.TEMPLATE_FORMAT_UNION400;
			
			return 0;
        }

        /// <summary>
        /// Collects the input FIR into 499-byte records, like UCBioAPI_FIRToTemplate, and enrolls
        /// every whole record under userId, with the control byte giving the finger. SampleInfo
        /// reports which of the ten fingers were enrolled.
        /// </summary>
        public static unsafe uint UCBioAPI_AddFIRToFastSearchDB(uint handle,
            VirdiDefinicoes._UCBioAPI_INPUT_FIR* pInputFIR, uint userId,
            out VirdiDefinicoes.SAMPLE_INFO SampleInfo)
        {

			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_AddFIRToFastSearchDB(handle,
				pInputFIR, userId, out SampleInfo));

			SampleInfo = new VirdiDefinicoes.SAMPLE_INFO();
			int ret = 0;
			uint status = 0;
			Array.Resize(ref templates, 498);
			templates = new Byte[498];

			int numTemplateRetornados;

			switch (pInputFIR->Form)
			{
				//Se o tipo de identificador é o Handle.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE:
					status = cama.getTemplatesData(*pInputFIR->InputFIR.FIRinBSP, out templates, out numTemplateRetornados, false);
					break;

				//Se o tipo de identificador é o FIR específico.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.FULLFIR:
					IntPtr pFir = (IntPtr)pInputFIR->InputFIR.FIR;

					VirdiDefinicoes.FIR fir = (VirdiDefinicoes.FIR)Marshal.PtrToStructure(pFir, typeof(VirdiDefinicoes.FIR));

					Array.Resize(ref templates, Convert.ToInt32(fir.Header.DataLength));
					Marshal.Copy((IntPtr)fir.Data, templates, 0, Convert.ToInt32(fir.Header.DataLength));
					break;

				//Se o tipo de identificador é FIR Texto.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.TEXTENCODE:
					pFir = (IntPtr)pInputFIR->InputFIR.FIR;

					VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE _firTextEncode =
						(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE)Marshal.PtrToStructure(pFir, typeof(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE));

					String temp = Marshal.PtrToStringUni((IntPtr)_firTextEncode.TextFIR);

					Byte[] f = Convert.FromBase64String(temp);
					Array.Resize(ref templates, f.Length);
					Array.Copy(f, templates, (f.Length));
					break;
			}

			Byte _fingerID = 1;

			Byte[] t = templates;

			// Only whole records count: 998 bytes give 2 samples, 1000 bytes also give 2 with the
			// last 2 bytes ignored, and 498 bytes give 0.
			int nsamples = t.Length / 499;

			SampleInfo = new VirdiDefinicoes.SAMPLE_INFO();

			byte[] dedos = new Byte[10];
			int amostras = 0;

			//cada template
			for (int tem = 0; tem < nsamples; tem++)
			{
				// ini is the first template byte of record tem: for tem 1 it is 500, with its
				// control byte at 499.
				int ini = (499 * tem) + 1;

				// coloca template em templates
				Array.Resize(ref templates, 498);
				Array.Copy(t, ini, templates, 0, 498);

				// Engine finger IDs are the control byte plus one. A control byte of 255 wraps to
				// 0, and then the sample's position is used instead, so sample 0 becomes finger 1.
				_fingerID = (Byte)(t[ini - 1] + 1);
				if (_fingerID == 0)
				{
					_fingerID = Convert.ToByte(tem+1);
				}

				Byte dupli = Convert.ToByte(false);

		
				CamaBio.busyIsLock();
				// The engine gets the address of the first element of the 498-byte template and
				// can write back into userId, the finger ID and the duplicate flag.
				ret = ASO15_DEF.SFEP_Enroll(ref templates[0], ref userId, ref _fingerID, ref dupli);
                CamaBio.busyUnlock();
                if (ret != 0)
				{
					// Negative engine codes are reported as positive values: -5 becomes 5.
					status = (UInt32)(ret < 0 ? ret * (-1) : ret);
				}else
				{
					SampleInfo.ID = userId;
					// dedos has 10 slots, one per finger, in the order RT..LL used below. Finger
					// ID n marks slot n-1.
					dedos[_fingerID-1] = 1;
					amostras++;
				}
			}

			// INVALID_TEMPLATE is returned when no sample was enrolled, including when the buffer
			// held fewer than 499 bytes. Otherwise status keeps the last non-zero code, even if
			// other samples did succeed.
			if (amostras == 0)
				status = VirdiDefinicoes.Error.INVALID_TEMPLATE;
					

			// dedos holds only 0 or 1, so each count shows whether that finger was enrolled, not
			// how many samples it got; a finger enrolled twice still shows 1.
			SampleInfo.SampleCount.Unknown = 0;
			SampleInfo.SampleCount.RT = dedos[0];
			SampleInfo.SampleCount.RI = dedos[1];
			SampleInfo.SampleCount.RM = dedos[2];
			SampleInfo.SampleCount.RR = dedos[3];
			SampleInfo.SampleCount.RL = dedos[4];
			SampleInfo.SampleCount.LT = dedos[5];
			SampleInfo.SampleCount.LI = dedos[6];	
			SampleInfo.SampleCount.LM = dedos[7];	
			SampleInfo.SampleCount.LR = dedos[8];
			SampleInfo.SampleCount.LL = dedos[9];
			
			return status;
        }

        public static uint UCBioAPI_RemoveFpFromFastSearchDB(uint handle,
            ref VirdiDefinicoes.ucbioapi_fastsearch_fp_info FpInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_RemoveFpFromFastSearchDB(handle, ref FpInfo));

			// The user ID and finger ID go to cama unchanged, and its result is returned.
			uint ret = cama.RemoverTemplate(FpInfo.ID, FpInfo.FingerID);
			return (ret);
        }

        public static uint UCBioAPI_RemoveUserFromFastSearchDB(uint handle, uint nUserID)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_RemoveUserFromFastSearchDB(handle, nUserID));

			// Returns 0 whatever the removal did.
			cama.removerUsuarios(nUserID);
			return 0;
        }

        /// <summary>
        /// Collects the input FIR into 499-byte records and asks the engine to identify each in
        /// turn; the first match fills pFpInfo with the user ID and the finger ID, turned back to
        /// control-byte numbering.
        /// </summary>
        public static unsafe uint UCBioAPI_IdentifyFIRFromFastSearchDB(uint hHandle,
            VirdiDefinicoes._UCBioAPI_INPUT_FIR* pInputFIR,
            uint nSecuLevel, out VirdiDefinicoes.FastSearch.FP_INFO pFpInfo,
            void* pCallbackInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_IdentifyFIRFromFastSearchDB(hHandle,
				pInputFIR, nSecuLevel, out pFpInfo, pCallbackInfo));

			uint status = 0;

			pFpInfo = new VirdiDefinicoes.FastSearch.FP_INFO();
			pFpInfo.FingerID = 0;
			// VALOR_INVALIDO is the ID left in place when nothing is identified.
			pFpInfo.ID = CamaBio.VALOR_INVALIDO;
			pFpInfo.SampleNumber = 0;

			// The engine always gets this fixed value as its security argument; nSecuLevel is not
			// used in CamaBio mode.
			Byte _FalsoSec = 3;
			uint _Id = 0;
			int ret = 0;

			Array.Resize(ref templates, 498);
			templates = new Byte[498];

			int numTemplateRetornados;

			switch (pInputFIR->Form)
			{
				//Se o tipo de identificador é o Handle.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE:
					cama.getTemplatesData(*pInputFIR->InputFIR.FIRinBSP, out templates, out numTemplateRetornados, false);

					break;

				//Se o tipo de identificador é o FIR específico.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.FULLFIR:
					IntPtr pFir = (IntPtr)pInputFIR->InputFIR.FIR;

					VirdiDefinicoes.FIR fir = (VirdiDefinicoes.FIR)Marshal.PtrToStructure(pFir, typeof(VirdiDefinicoes.FIR));

					Array.Resize(ref templates, Convert.ToInt32(fir.Header.DataLength));
					Marshal.Copy((IntPtr)fir.Data, templates, 0, Convert.ToInt32(fir.Header.DataLength));
					break;

				//Se o tipo de identificador é FIR Texto.
				case VirdiDefinicoes.Type.INPUT_FIR_FORM.TEXTENCODE:
					pFir = (IntPtr)pInputFIR->InputFIR.FIR;

					VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE _firTextEncode =
						(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE)Marshal.PtrToStructure(pFir, typeof(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE));

					String temp = Marshal.PtrToStringUni((IntPtr)_firTextEncode.TextFIR);

					Byte[] f = Convert.FromBase64String(temp);
					Array.Resize(ref templates, f.Length);
					Array.Copy(f, templates, (f.Length));
					break;
			}

			Byte _fingerID = 1;

			Byte[] t = templates;

			// The loop below walks the buffer in whole 499-byte steps, starting after each
			// record's control byte.
			// tem points at the first template byte of each record, so t[tem-1] is that record's
			// finger index. The loop stops at the first sample the engine identifies.
			for (int tem = 1; tem < t.Length; tem += 499)  // constante 1 salta a posição de controle
			{
				byte dedoId = 0;
				byte samplenum = 0;

				// coloca template da amostra em templates
				Array.Resize(ref templates, 498);
				Array.Copy(t, tem, templates, 0, 498);

				_fingerID = (Byte)(t[tem-1] + 1);

				Byte dupli = Convert.ToByte(false);

				//intervenção na qualidade do template de Identificação. se a qualidade for abaixo do mínimo configurado ele nem enviará para a bio
				if (cama.calculaQualidade(templates) < gMinQualidadeBioRRD)
				{
					return VirdiDefinicoes.Error.VALIDITY_FAIL;
				}

				CamaBio.busyIsLock();
                ret = ASO15_DEF.SFEP_Identify(
					ref templates[0], ref _Id, ref dedoId, ref samplenum,
					_FalsoSec);

				CamaBio.busyUnlock();
                // An engine result of -17 is reported as FASTSEARCH_IDENTIFY_FAIL. Any other failure
                // is reported as FUNCTION_FAIL. Only the result of the last sample tried is kept.
                if (ret == -17)
				{
					status = VirdiDefinicoes.Error.FASTSEARCH_IDENTIFY_FAIL;
				}else if (ret != 0)
				{
					status = VirdiDefinicoes.Error.FUNCTION_FAIL;
				}else
				{
					// The engine numbers fingers from 1, as they were enrolled with control byte
					// plus one, so 1 is subtracted: engine finger 3 is reported as 2.
					pFpInfo.FingerID = (byte)(dedoId - 1);
					pFpInfo.ID = _Id;
					pFpInfo.SampleNumber = 0;

					return 0;
				}
			}
          
			// An empty buffer skips the loop and returns 0 with the ID still VALOR_INVALIDO, so
			// callers need to check the ID as well as the code.
			return status;
        }

        public static uint UCBioAPI_ClearFastSearchDB(IntPtr handle)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_ClearFastSearchDB(handle));

			if (cama.Iniciada)
				CamaBio.busyIsLock();

			// Removes every engine entry; the handle argument is not used in CamaBio mode.
			ASO15_DEF.SFEP_RemoveAll();
			CamaBio.busyUnlock();

			return 0;
        }

        public static unsafe uint UCBioAPI_SaveFastSearchDBToFile(uint handle, char* szFilepath)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_SaveFastSearchDBToFile(handle, szFilepath));
			
			// Saving and loading files, per-index info and existence checks are not done in
			// CamaBio mode: these return 0 and leave their outputs as given.
			return 0;
        }

        public static unsafe uint UCBioAPI_LoadFastSearchDBToFile(uint handle, char* szFilepath)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_LoadFastSearchDBToFile(handle, szFilepath));
			
			return 0;
        }

        public static uint UCBioAPI_LoadFastSearchDBFromFile(uint hHandle, ref sbyte szFilepath)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_LoadFastSearchDBFromFile(hHandle, ref szFilepath));
			
			return 0;
        }

        public static uint UCBioAPI_GetFpCountFromFastSearchDB(uint handle, out uint pDataCount)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetFpCountFromFastSearchDB(handle, out pDataCount));

			pDataCount = 0;

			// The count comes from cama's own database tally; the zero above only satisfies the
			// out rule.
			pDataCount = cama.getQuantDigitaisBD();

			return 0;
        }

        public static uint UCBioAPI_GetFpInfoFromFastSearchDB(uint handle, uint nDataIndex,
            ref VirdiDefinicoes.ucbioapi_fastsearch_fp_info FpInfo)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_GetFpInfoFromFastSearchDB(handle, nDataIndex, ref FpInfo));
			
			return 0;
        }

        public static unsafe uint UCBioAPI_CheckFpExistInFastSearchDB(uint handle,
            VirdiDefinicoes.ucbioapi_fastsearch_fp_info* pFpInfo, ref Boolean pExist)
        {
			if (gUtilizarVirdi)
                return (UCBioBSPV.UCBioAPI_CheckFpExistInFastSearchDB(handle, pFpInfo, ref pExist));
			
			return 0;
		}
		#endregion
		


		#region metodos para configuração dinamica

		        /// <summary>
		        /// Reads SwitchCV.ini from the assembly directory as KEY:VALUE lines, sets the
		        /// reader choice and the two quality floors, and rewrites or creates the file
		        /// whenever a key is missing. Every IO error is swallowed, leaving the values in
		        /// effect.
		        /// </summary>
		        private static void carregarConfigs()
        {
            String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String nomeArq = Path.Combine(path, "SwitchCV.ini");


            // numParam counts recognised keys, and a repeated key counts each time: a file with
            // TIPO_LEITOR three times reaches 0 and is not rewritten, even though both quality
            // keys are missing.
            int numParam = 3;

            if (File.Exists(nomeArq))
            {
                try
                {
                    String[] lines = File.ReadAllLines(nomeArq);

                    //ler dados
                    if (lines.Length > 0)
                    {
                        foreach (string x in lines)
                        {
                            if (x.Length > 1)
                            {
                                // Only lines with exactly one colon are used, so the asterisk note
                                // lines are skipped. Keys and values are matched exactly, with no
                                // trimming: TIPO_LEITOR: VIRDI with a space matches neither case,
                                // but still counts as present.
                                String[] parametros = x.Split(':');
                                if (parametros.Length == 2)
                                {
                                    switch (parametros[0])
                                    {
                                        case "TIPO_LEITOR":

                                            switch (parametros[1])
                                            {
                                                case "CAMA":
                                                    gUtilizarVirdi = false;
                                                    break;

                                                case "VIRDI":
                                                    gUtilizarVirdi = true;
                                                    break;

                                                default:
                                                    break;
                                            }
                                            numParam--;
                                            break;

										case "TIPO_QUALIDADE_BIO_MINIMA_CADASTRO":
											int qualCad = 0;
											// A failed parse leaves 0, which falls outside both
											// ranges, so the current value is kept.
											int.TryParse(parametros[1], out qualCad);
                                            
											if (qualCad >= 20 && qualCad <= 85)
											{
												gMinQualidadeBioCad = qualCad;
											}
											numParam--;
											break;

										case "TIPO_QUALIDADE_BIO_MINIMA_RRD":
											int qualRRD = 0;
											int.TryParse(parametros[1], out qualRRD);

											if (qualRRD >= 10 && qualRRD <= 75)
											{
												gMinQualidadeBioRRD = qualRRD;
											}
											numParam--;
											break;

									}
                                }
                            }
                        }

                    }
                    //se faltar algum dado, sobrescreve o .ini
                    if (numParam > 0)
                    {
						//faz a exclusão
						try
						{
							// A failed delete is ignored; WriteAllText below overwrites the file
							// anyway.
							File.Delete(nomeArq);
							File.Create(nomeArq).Dispose();
						}catch
						{
						}

						
						//escreve novo arquivo
                        String data = "TIPO_LEITOR:" + ((gUtilizarVirdi) ? "VIRDI" : "CAMA") +
                            Environment.NewLine +
							"TIPO_QUALIDADE_BIO_MINIMA_CADASTRO:" + gMinQualidadeBioCad.ToString() + 
                            Environment.NewLine +
							"TIPO_QUALIDADE_BIO_MINIMA_RRD:" + gMinQualidadeBioRRD.ToString() + 
							Environment.NewLine + 
							"*" + Environment.NewLine + 
							"*" + Environment.NewLine +
							"*NOTA" + Environment.NewLine +
							"*TIPO_QUALIDADE_BIO_MINIMA_CADASTRO determina a qualidade mínima da digital aceita para cadastro. O valor deve estar entre \"20\" e \"85\" e o padrão é " + gMinQualidadeBioCad.ToString() + "." + Environment.NewLine +
							"*TIPO_QUALIDADE_BIO_MINIMA_RRD determina a qualidade mínima da digital aceita para tentar realizar um reconhecimento. O valor deve estar entre \"10\" e \"75\" e o padrão é " + gMinQualidadeBioRRD.ToString() + "." + Environment.NewLine;
 
                        File.WriteAllText(nomeArq, data, Encoding.UTF8);
                    }
                }
                catch
                {
                }
            }
            else
            {
                // A missing file is created with TIPO_LEITOR:VIRDI while gUtilizarVirdi stays
                // false here, and confCarregado stops a reread, so VIRDI only applies in a later
                // process.
                try
                {
                    //escreve novo arquivo
					File.Create(nomeArq).Dispose();
                    String data = "TIPO_LEITOR:VIRDI" +
							Environment.NewLine + 
							"TIPO_QUALIDADE_BIO_MINIMA_CADASTRO:" + gMinQualidadeBioCad.ToString() +
							Environment.NewLine + 
							"TIPO_QUALIDADE_BIO_MINIMA_RRD:" + gMinQualidadeBioRRD.ToString() + 
							Environment.NewLine +
							"*" + Environment.NewLine + 
							"*" + Environment.NewLine +
							"*NOTA" + Environment.NewLine +
							"*TIPO_QUALIDADE_BIO_MINIMA_CADASTRO determina a qualidade mínima da digital aceita para cadastro. O valor deve estar entre \"20\" e \"85\" e o padrão é " + gMinQualidadeBioCad.ToString() + "." + Environment.NewLine +
							"*TIPO_QUALIDADE_BIO_MINIMA_RRD determina a qualidade mínima da digital aceita para tentar realizar um reconhecimento. O valor deve estar entre \"10\" e \"75\" e o padrão é " + gMinQualidadeBioRRD.ToString() + "." + Environment.NewLine;

                    File.WriteAllText(nomeArq, data, Encoding.UTF8);
                }
                catch
                {
                }

            }

        }

		public static void escrevenoLOG(string txt)
		{
		}

		/// <summary>
		/// NoInlining keeps this method as its own stack frame, so frame 1 is its caller and the
		/// caller's name is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCurrentMethod()
		{
			StackTrace st = new StackTrace();
			StackFrame sf = st.GetFrame(1);

			return sf.GetMethod().Name;
		}

		/// <summary>
		/// x counts frames up from this method: 0 is this method and 1 its caller. GetFrame returns
		/// null past the top of the stack, and then reading the method throws.
		/// </summary>
		public static string GetCurrentMethodX(int x)
		{
			StackTrace st = new StackTrace();
			StackFrame sf = st.GetFrame(x);

			return sf.GetMethod().Name;
		}

		/// <summary>
		/// Appends one time-stamped line to Log0.txt in the current working directory, which can
		/// differ from the assembly directory used by the HTML logs.
		/// </summary>
		private static void escreve(String texto)
		{
			if (! File.Exists(Directory.GetCurrentDirectory() + "\\Log0.txt"))
				File.Create(Directory.GetCurrentDirectory() + "\\Log0.txt").Dispose();

			
			StreamWriter sw = File.AppendText(Directory.GetCurrentDirectory() + "\\Log0.txt");
			texto = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff --- ") + texto;
			sw.WriteLine(texto);
			sw.Close();
		}





		/// <summary>
		/// Starts a new HTML log named by the time of day down to milliseconds and stores its path
		/// in FileName; Escrevelog needs this to run first.
		/// </summary>
		private static void IniciaArquivoDebug()
		{
			FileName = Path.Combine(FileNameMatriz,
				"Log---" + DateTime.Now.ToString("HH_mm_ss_fff") + ".html");
			StreamWriter sw = new StreamWriter(FileName);
			try
			{
				sw.WriteLine("<h4>"+ "########### Comecou " + "##########" + "</h4>");
				sw.WriteLine("<h4>" + "########### " + DateTime.Now.ToString("HH_mm_ss_fff") + " ##########" + "</h4>");
			}
			finally
			{
				if (sw != null) ((IDisposable)sw).Dispose();
			}
		}

		private static void Escrevelog(String msg)
		{
			try
			{
				// Each entry gets a time stamp, the name GetCurrentMethod reports, and the
				// message, separated by HTML line breaks.
				String texto = DateTime.Now.ToString("HH_mm_ss_fff") + " --> " + 						GetCurrentMethod() + "<br>" + msg + "<br><br>";
				StreamWriter sw = File.AppendText(FileName);
				sw.WriteLine(texto);
				sw.Close();
			}
			catch
			{
				// If appending fails, for instance because FileName was never set, the message
				// goes to erro.html instead; new StreamWriter truncates that file, so it holds
				// only the latest failure.
				StreamWriter sw = new StreamWriter(FileNameMatriz + "/erro.html");
				try
				{
				sw.WriteLine("<h3>"+
					"########### " + DateTime.Now.ToString("HH_mm_ss_fff") +
                    " --> erro: " + FileName + "  -  " + 
					msg
					+ " ##########" + "</h3>");
				}
				finally
				{
					if (sw != null) ((IDisposable)sw).Dispose();
				}
			}
		}

		#endregion

	}
}
