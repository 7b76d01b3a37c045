/*
 * Declares the managed entry points into the native UCBioBSP.dll library, each a static extern
 * method using the stdcall convention, and keeps no state of its own. UCBioAPI_Init is the only
 * method here that produces the UInt32 handle, and most other methods take that handle as their
 * first argument, so Init comes first. Most methods return a UInt32 status that the caller must
 * check, because nothing here checks it. Captured and processed templates pass between the
 * capture, enroll, conversion and matching calls as UInt32 FIR handles. The fast-search methods
 * work on a database keyed by a UInt32 user ID.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security.Principal;

namespace UCBioBSP.Virdi
{
    public static class UCBioBSPV
    {
        /// <summary>
        /// The out parameter makes the library write the new handle into the caller's variable, and
        /// that value is the first argument to the later calls.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_Init(out UInt32 UCBioAPI_HANDLE_PTR);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetLiveDetectLevel(UInt32 UCBioAPI_HANDLE_PTR, UInt32 nLevel);

        /// <summary>
        /// The byte array is marshalled as a pointer to its first element, and nAddr and nSize are
        /// 16-bit, so each ranges from 0 to 65535.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_VerifyVirtualKey(UInt32 hHandle, byte[] pKey, UInt16 nAddr, UInt16 nSize);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetFingerInputType(UInt32 UCBioAPI_HANDLE_PTR);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_Terminate(UInt32 UCBioAPI_HANDLE_PTR);

        /// <summary>
        /// With an out struct the marshaller copies the native result into the managed value after
        /// the call, so the field layout of ucbioapi_version must match the native one.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetVersion(UInt32 handle, out VirdiDefinicoes.ucbioapi_version versao);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetInitInfo(UInt32 handle, Byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 InitInfo);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetInitInfo(UInt32 handle, Byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 InitInfo);

        /// <summary>
        /// The string is marshalled as a null-terminated ANSI copy made only for this call, so
        /// characters outside the system code page cannot reach the library. Unlike most methods
        /// here, it returns Int32.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 UCBioAPI_SetSkinResource([MarshalAs(UnmanagedType.LPStr)] String pasta);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetCaptureQuality(UInt32 handle, UInt32 nScanQuality, UInt32 nEnrollQuality, UInt32 nVerifyQuality, UInt32 nIdentifyQuality);

        /// <summary>
        /// With ref on a pointer, the call gets the address of the caller's pointer variable, so
        /// the library can set the pointer itself. Read entries only after a success status, and
        /// use the count written to pNumDevice as the upper bound for any index.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_EnumerateDevice(UInt32 hHandle, ref UInt32 pNumDevice, ref Int16* ppDeviceID, ref VirdiDefinicoes.ucbioapi_deviceinfoex* ppDeviceInfoEx);

        /// <summary>
        /// Same shape as UCBioAPI_EnumerateDevice, with an extra UInt32 and a raw pointer; since
        /// the second is a plain void*, the declaration lets the caller pass null.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_EnumerateDeviceEx(UInt32 hHandle, ref UInt32 pNumDevice, ref Int16* ppDeviceID, ref VirdiDefinicoes.ucbioapi_deviceinfoex* ppDeviceInfoEx, UInt32 nReserved, void* pReserved);

        /// <summary>
        /// The ID is passed as UInt32, while UCBioAPI_GetOpenedDeviceID returns a UInt16, so
        /// compare them only after widening the returned value.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_OpenDevice(UInt32 handle, UInt32 ID);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_CloseDevice(UInt32 handle, UInt32 ID);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetDeviceInfo(UInt32 handle, UInt32 nDeviceID, Byte nStructureType, out VirdiDefinicoes.ucbioapi_device_info_0 Info);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetDeviceInfo(UInt32 handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_AdjustDevice(UInt32 handle, ref VirdiDefinicoes._UCBioAPI_WINDOW_OPTION valor);

        /// <summary>
        /// The opened device ID comes back as the return value, so this call gives no separate
        /// status code.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 UCBioAPI_GetOpenedDeviceID(UInt32 handle);

        /// <summary>
        /// By default a Boolean parameter is marshalled as a 4-byte Win32 BOOL, and any nonzero
        /// value the library writes becomes true.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_CheckFinger(UInt32 handle, out Boolean IsFinger);

        /// <summary>
        /// The flag is a raw 32-bit integer rather than a marshalled Boolean, so the caller chooses
        /// the exact value sent.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetAutoDetect(UInt32 handle, Int32 bFlag);

        /// <summary>
        /// An IntPtr is passed through unchanged, so the memory it points to must be allocated by
        /// the caller, stay valid through the call, and be read back by hand.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetFIRFromHandle(UInt32 handle, IntPtr pFIR2);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetExtendedFIRFromHandle(UInt32 handle, IntPtr pFIR2, UInt32 formato);

        /// <summary>
        /// A ref struct is copied to the library before the call and back to the caller after it,
        /// so fields set beforehand are visible to the library.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetHeaderFromHandle(UInt32 handle, ref VirdiDefinicoes.Type.FIR_HEADER fIRHEADER, VirdiDefinicoes.Type.FIR_FORMAT Format);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetExtendedHeaderFromHandle(UInt32 handle, ref VirdiDefinicoes.Type.FIR_HEADER fIRHEADER, VirdiDefinicoes.Type.FIR_FORMAT Format);

        /// <summary>
        /// bIsWide is sent as a 4-byte BOOL, and the text result is copied out into
        /// FIR_TEXTENCODE_ex.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetTextFIRFromHandle(UInt32 handle, out VirdiDefinicoes.FIR_TEXTENCODE_ex pTextFIR, Boolean bIsWide);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetExtendedTextFIRFromHandle(UInt32 handle, out VirdiDefinicoes.FIR_TEXTENCODE_ex pTextFIR, Boolean bIsWide, UInt32 Format);

        /// <summary>
        /// This release call takes an IntPtr, while UCBioAPI_FreeFIR takes a UInt32, so pass each
        /// the value type it declares.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreeFIRHandle(IntPtr handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreeTextFIR(IntPtr handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreeFIR(UInt32 handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreePayload(UInt32 handle);

        /// <summary>
        /// The captured FIR handle comes back through phCapturedFIR. Because the audit and
        /// window-option parameters are raw pointers, the declaration lets the caller pass null for
        /// either; the call must run in an unsafe context.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_Capture(UInt32 handle, UInt16 nPurpose, out UInt32 phCapturedFIR, Int32 nTimeout, UInt32* phAuditData, VirdiDefinicoes.WINDOW_OPTION* pWindowOption);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_Process(UInt32 handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_CreateTemplate(UInt32 handle);

        /// <summary>
        /// The two FIR pointers must address memory that does not move during the call, such as
        /// stack locals or fixed blocks. The match result is written to the out Boolean separately
        /// from the returned status.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_VerifyMatch(UInt32 handle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR1, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR2, out Boolean compativeis);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_VerifyMatchEx(UInt32 handle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR1, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR2, out Boolean compativeis);

        /// <summary>
        /// The three ref UInt32 values go in and come back out, so their values before the call
        /// reach the library. The window option is a struct passed by value, so changes the library
        /// makes to it are not seen by the caller.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_Enroll(UInt32 hHandle, ref UInt32 piStoredTemplate, ref UInt32 phNewTemplate, ref UInt32 pPayload, Int32 nTimeout, UInt32* phAuditData, VirdiDefinicoes.Type.WINDOW_OPTION pWindowOption);

        /// <summary>
        /// phAuditData is a UIntPtr, so UIntPtr.Zero sends a null pointer. The window option goes
        /// by reference, and the payload comes back through an out struct.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_Verify(UInt32 handle, ref VirdiDefinicoes.INPUT_FIR_T valor, out UInt32 phCapturedFIR, out VirdiDefinicoes.ucbioapi_fir_payload pPayload, Int32 nTimeout, UIntPtr phAuditData, ref VirdiDefinicoes.WINDOW_OPTION pWindowOption);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_FIRToTemplate(UInt32 hHandle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* piFIR, out VirdiDefinicoes._UCBioAPI_EXPORT_DATA pExportData, VirdiDefinicoes.Type.TEMPLATE_TYPE nExportType);

        /// <summary>
        /// pFDxData must point at a fixed buffer of at least nFDxDataSize bytes; for example, fix a
        /// byte array with a fixed statement and pass its length as the size.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_TemplateToFIR(UInt32 hHandle, Byte* pFDxData, UInt32 nFDxDataSize, UInt32 nFDxDataType, UInt16 nPurpose, ref UInt32 phProcessedFIR);

        /// <summary>
        /// Same as UCBioAPI_TemplateToFIR, plus nFDxTemplateSize, which sits beside the total data
        /// size.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_TemplateToFIREx(UInt32 hHandle, Byte* pFDxData, UInt32 nFDxDataSize, UInt32 nFDxTemplateSize, UInt32 nFDxDataType, UInt16 nPurpose, ref UInt32 phProcessedFIR);

        /// <summary>
        /// ref Byte passes the address of a single byte. To send an array, pass ref array[0] so the
        /// marshaller pins the array and the library sees its first element. The library writes
        /// the address of the converted data to ppConvertedData; UCBioAPI_FreeData releases it.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_ConvertTemplateData(UInt32 handle, ref Byte pTemplateData, UInt32 nTemplateDataSize, UInt32 nOneTemplateDataSize, UInt32 nTemplateDataType, UInt32 nConvertType, out IntPtr ppConvertedData, out UIntPtr ppConvertedDataLen);

        /// <summary>
        /// The processed FIR handle is written through the UInt32 pointer, so the caller passes the
        /// address of a local UInt32.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_ImportDataToFIR(UInt32 hHandle, VirdiDefinicoes._UCBioAPI_EXPORT_DATA* pExportData, UInt16 nPurpose, UInt32* phProcessedFIR);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_ImportDataToFIREx(UInt32 hHandle, VirdiDefinicoes._UCBioAPI_EXPORT_DATA* pExportData, UInt16 nPurpose, UInt32* phProcessedFIR);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_AuditFIRToImage(UInt32 hHandle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* piAuditFIR, out VirdiDefinicoes._UCBioAPI_EXPORT_AUDIT_DATA pExportAuditData);

        /// <summary>
        /// The audit data goes by reference, and the result comes back as a pointer-sized unsigned
        /// value.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_ImageToAuditFIR(UInt32 handle, ref VirdiDefinicoes.ucbioapi_export_audit_data pExportAuditData, out UIntPtr UCBioAPI_ImageToAuditFIR);

        /// <summary>
        /// Takes the address that ConvertTemplateData wrote to ppConvertedData.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreeData(IntPtr pData);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreeExportData(ref VirdiDefinicoes.ucbioapi_export_data pExportData);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_FreeExportAuditData(ref VirdiDefinicoes.ucbioapi_export_audit_data pExportAuditData);
        
        /// <summary>
        /// Sets up the fast-search engine on the given handle, before the other fast-search calls
        /// below.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_InitFastSearchEngine(UInt32 handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_TerminateFastSearchEngine(UInt32 handle);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetFastSearchInitInfo(UInt32 handle, Byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 pInitInfo);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_SetFastSearchInitInfo(UInt32 handle, Byte nStructureType, out VirdiDefinicoes.ucbioapi_init_info_0 pInitInfo);

        /// <summary>
        /// The FIR is filed under userId, and the out SampleInfo returns what the library reports
        /// for the added sample.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_AddFIRToFastSearchDB(UInt32 handle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* pInputFIR, UInt32 userId, out VirdiDefinicoes.SAMPLE_INFO SampleInfo);

        /// <summary>
        /// Removes the single fingerprint described by FpInfo, whereas
        /// UCBioAPI_RemoveUserFromFastSearchDB takes only a user ID.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_RemoveFpFromFastSearchDB(UInt32 handle, ref VirdiDefinicoes.ucbioapi_fastsearch_fp_info FpInfo);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_RemoveUserFromFastSearchDB(UInt32 handle, UInt32 nUserID);

        /// <summary>
        /// The match found is returned through the out FP_INFO. pCallbackInfo is a plain void*, so
        /// the declaration lets the caller pass null.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_IdentifyFIRFromFastSearchDB(UInt32 hHandle, VirdiDefinicoes._UCBioAPI_INPUT_FIR* pInputFIR, UInt32 nSecuLevel, out VirdiDefinicoes.FastSearch.FP_INFO pFpInfo, void* pCallbackInfo);

        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_ClearFastSearchDB(IntPtr handle);

        /// <summary>
        /// The path is passed as a char pointer. char is 2 bytes in C#, so the string it points to
        /// is UTF-16, and it must stay fixed during the call.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_SaveFastSearchDBToFile(UInt32 handle, char* szFilepath);

        /// <summary>
        /// Pass ref on the first element of an sbyte buffer holding the path; each element is one
        /// byte, unlike the 2-byte char used by the char* variants.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_LoadFastSearchDBFromFile(UInt32 hHandle, ref SByte szFilepath);

        /// <summary>
        /// Takes its path the same way as UCBioAPI_SaveFastSearchDBToFile.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_LoadFastSearchDBToFile(UInt32 handle, char* szFilepath);

        /// <summary>
        /// The count is written to the out parameter, and it bounds the index given to
        /// UCBioAPI_GetFpInfoFromFastSearchDB.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetFpCountFromFastSearchDB(UInt32 handle, out UInt32 pDataCount);

        /// <summary>
        /// nDataIndex is an index and should be below the count reported by
        /// UCBioAPI_GetFpCountFromFastSearchDB.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 UCBioAPI_GetFpInfoFromFastSearchDB(UInt32 handle, UInt32 nDataIndex, ref VirdiDefinicoes.ucbioapi_fastsearch_fp_info FpInfo);

        /// <summary>
        /// pFpInfo is a raw pointer to a fixed or stack struct. pExist is a ref 4-byte BOOL, so its
        /// value before the call is also sent to the library.
        /// </summary>
        [DllImport("UCBioBSP.dll", CallingConvention = CallingConvention.StdCall)]
        public static unsafe extern UInt32 UCBioAPI_CheckFpExistInFastSearchDB(UInt32 handle, VirdiDefinicoes.ucbioapi_fastsearch_fp_info* pFpInfo, ref Boolean pExist);
    }
}
