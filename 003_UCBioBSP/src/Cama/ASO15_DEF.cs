/*
 * Declares the P/Invoke bindings to the CAMA sensor driver, using the default DllImport settings,
 * so string paths are marshalled as ANSI. Template buffers are passed as "ref byte". The caller
 * passes the first element of its own byte array, the driver reads or writes from that address,
 * and the array must already have the size the driver expects. The "ref uint" and "ref byte" pairs
 * in Enroll and Identify carry the user id, finger id and related results back to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace UCBioBSP.Cama
{
    /// <summary>
    /// Declarações do driver do sensor CAMA (SPL_ASO15.dll). Todas retornam 0 em caso de sucesso.
    /// </summary>
    public static class ASO15_DEF
    {
        const string DLL = "SPL_ASO15.dll";

        [DllImport(DLL)] public static extern int SFEP_Initialize();
        [DllImport(DLL)] public static extern int SFEP_Uninitialize();
        [DllImport(DLL)] public static extern int SFEP_SetDatabasePath(string caminho);
        [DllImport(DLL)] public static extern int SFEP_RemoveAll();
        [DllImport(DLL)] public static extern int SFEP_SetConfig(IntPtr hWnd);
        [DllImport(DLL)] public static extern int SFEP_CaptureFingerImage(uint timeOut);
        [DllImport(DLL)] public static extern bool SFEP_IsFingerPress();
        [DllImport(DLL)] public static extern int SFEP_CurrentSaveBMP(string arquivo, int largura, int altura);
        [DllImport(DLL)] public static extern int SFEP_CreateTemplate(ref byte template);
        [DllImport(DLL)] public static extern int SFEP_GetTemplateForRegister(ref byte templates3x, ref byte template);
        [DllImport(DLL)] public static extern int SFEP_Match2Template(ref byte template1, ref byte template2, byte nivelSeguranca);
        [DllImport(DLL)] public static extern int SFEP_Enroll(ref byte template, ref uint idUsuario, ref byte idDedo, ref byte duplicado);
        [DllImport(DLL)] public static extern int SFEP_Identify(ref byte template, ref uint idUsuario, ref byte idDedo, ref byte numAmostra, byte nivelSeguranca);
        [DllImport(DLL)] public static extern int SFEP_RemoveTemplate(uint idUsuario, byte idDedo);
        [DllImport(DLL)] public static extern int SFEP_GetEnrollCount();
        [DllImport(DLL)] public static extern int SFEP_GetBrightness(ref byte brilho);
    }
}
