// Stand-in do wrapper .NET do UCBioBSP (UNIONCOMM.SDK.UCBioBSP): cada membro chama UCBioBSP.MetodosExportados, da parte 003.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Metodos = global::UCBioBSP.MetodosExportados;
using Def = global::UCBioBSP.Virdi.VirdiDefinicoes;

namespace UNIONCOMM.SDK.UCBioBSP
{
    public unsafe class UCBioAPI
    {
        private uint handle;

        public UCBioAPI()
        {
            Metodos.UCBioAPI_Init(out handle);
        }

        /// <summary>
        /// The initInfo argument is ignored in this stub, so its TemplateFormat never reaches the
        /// module. The SDK method applies the init info it is given.
        /// </summary>
        public uint SetInitInfo(Type.INIT_INFO_0 initInfo)
        {
            Def.ucbioapi_init_info_0 info;
            return Metodos.UCBioAPI_SetInitInfo(handle, 0, out info);
        }

        public uint CloseDevice(uint idDispositivo) => Metodos.UCBioAPI_CloseDevice(handle, idDispositivo);

        public uint GetTextFIRFromHandle(Type.HFIR hFIR, out Type.FIR_TEXTENCODE textFIR, bool isWide)
        {
            Def.FIR_TEXTENCODE_ex texto;
            uint ret = Metodos.UCBioAPI_GetTextFIRFromHandle(hFIR.Handle, out texto, isWide);
            // O texto devolvido não termina em NUL: lê-se pelo tamanho do vetor.
            textFIR = new Type.FIR_TEXTENCODE { IsWideChar = texto.IsWideChar, TextFIR = ret == 0 ? new string(Metodos.charTextFir) : "" };
            return ret;
        }

        public uint VerifyMatch(Type.FIR_TEXTENCODE fir1, Type.FIR_TEXTENCODE fir2, out bool iguais, Type.FIR_PAYLOAD payload)
        {
            fixed (char* t1 = fir1.TextFIR, t2 = fir2.TextFIR)
            {
                Def._UCBioAPI_FIR_TEXTENCODE e1 = new Def._UCBioAPI_FIR_TEXTENCODE { IsWideChar = 1, TextFIR = t1 };
                Def._UCBioAPI_FIR_TEXTENCODE e2 = new Def._UCBioAPI_FIR_TEXTENCODE { IsWideChar = 1, TextFIR = t2 };
                Def._UCBioAPI_INPUT_FIR i1 = Texto(&e1), i2 = Texto(&e2);
                return Metodos.UCBioAPI_VerifyMatch(handle, &i1, &i2, out iguais);
            }
        }

        private static Def._UCBioAPI_INPUT_FIR Texto(Def._UCBioAPI_FIR_TEXTENCODE* texto)
        {
            Def._UCBioAPI_INPUT_FIR entrada = new Def._UCBioAPI_INPUT_FIR { Form = Def.Type.INPUT_FIR_FORM.TEXTENCODE };
            entrada.InputFIR.TextFIR = texto;
            return entrada;
        }

        public class Type
        {
            public class HFIR
            {
                public readonly uint Handle;
                public HFIR(uint handle) { Handle = handle; }
            }

            public class FIR_TEXTENCODE
            {
                public bool IsWideChar;
                public string TextFIR;
            }

            public class FIR_PAYLOAD { }

            public class INIT_INFO_0
            {
                public uint TemplateFormat;
            }

            public enum TEMPLATE_FORMAT : uint { SG400 = 3 }

            public enum TEMPLATE_TYPE : uint { JEPG2000FILE_400 = 400, TYPE_ISO = 500 }

            public enum FIR_PURPOSE : ushort { VERIFY = 1, IDENTIFY = 2, ENROLL = 3 }
        }

        public class Error
        {
            /// <summary>
            /// O nome que VirdiDefinicoes.Error dá ao código.
            /// </summary>
            public static string GetErrorDescription(uint codigo)
            {
                foreach (FieldInfo campo in typeof(Def.Error).GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (Convert.ToUInt32(campo.GetValue(null)) == codigo)
                        return campo.Name;
                return "Erro " + codigo.ToString();
            }
        }

        public class Export
        {
            private UCBioAPI api;

            public Export(UCBioAPI pApi)
            {
                api = pApi;
            }

            public class EXPORT_DATA
            {
                public FINGER_INFO[] FingerInfo;
            }

            public class FINGER_INFO
            {
                public byte FingerID;
                public TEMPLATE_INFO[] Template;
            }

            public class TEMPLATE_INFO
            {
                public byte[] Data;
            }

            public uint TemplateToFIR(byte[] template, Type.TEMPLATE_TYPE tipo, Type.FIR_PURPOSE finalidade, out Type.HFIR hFIR)
            {
                uint h = 0, ret;
                fixed (byte* dados = template)
                    ret = Metodos.UCBioAPI_TemplateToFIR(api.handle, dados, (uint)template.Length, (uint)tipo, (ushort)finalidade, ref h);
                hFIR = new Type.HFIR(h);
                return ret;
            }

            public uint FIRToTemplate(Type.FIR_TEXTENCODE textFIR, out EXPORT_DATA exportData, Type.TEMPLATE_TYPE tipo)
            {
                Def._UCBioAPI_EXPORT_DATA dados;
                uint ret;
                fixed (char* t = textFIR.TextFIR)
                {
                    Def._UCBioAPI_FIR_TEXTENCODE e = new Def._UCBioAPI_FIR_TEXTENCODE { IsWideChar = 1, TextFIR = t };
                    Def._UCBioAPI_INPUT_FIR entrada = Texto(&e);
                    ret = Metodos.UCBioAPI_FIRToTemplate(api.handle, &entrada, out dados, (Def.Type.TEMPLATE_TYPE)tipo);
                }
                exportData = new EXPORT_DATA { FingerInfo = new FINGER_INFO[dados.FingerNum] };
                for (int f = 0; f < dados.FingerNum; f++)
                {
                    Def._UCBioAPI_FINGER_BLOCK dedo = dados.FingerInfo[f];
                    byte[] template = new byte[dedo.Template->Length];
                    Marshal.Copy((IntPtr)dedo.Template->Data, template, 0, template.Length);
                    exportData.FingerInfo[f] = new FINGER_INFO { FingerID = dedo.FingerID, Template = new[] { new TEMPLATE_INFO { Data = template } } };
                }
                return ret;
            }
        }

        public class FastSearch
        {
            private UCBioAPI api;

            public FastSearch(UCBioAPI pApi)
            {
                api = pApi;
            }

            public struct FP_INFO
            {
                public uint ID;
                public byte FingerID;
            }

            public struct CALLBACK_PARAM_0
            {
                public uint TotalCount;
                public uint MatchedIndex;
            }

            public delegate uint FASTSEARCH_CALLBACK(ref CALLBACK_PARAM_0 pParam0, IntPtr pUserParam);

            public class CALLBACK_INFO_0
            {
                public FASTSEARCH_CALLBACK CallBackFunction;
            }

            public uint InitEngine() => Metodos.UCBioAPI_InitFastSearchEngine(api.handle);

            public uint TerminateEngine() => Metodos.UCBioAPI_TerminateFastSearchEngine(api.handle);

            public uint ClearDB() => Metodos.UCBioAPI_ClearFastSearchDB((IntPtr)api.handle);

            public uint RemoveUser(uint id) => Metodos.UCBioAPI_RemoveUserFromFastSearchDB(api.handle, id);

            public uint AddFIR(Type.FIR_TEXTENCODE textFIR, uint id, out FP_INFO[] info)
            {
                Def.SAMPLE_INFO amostras;
                uint ret;
                fixed (char* t = textFIR.TextFIR)
                {
                    Def._UCBioAPI_FIR_TEXTENCODE e = new Def._UCBioAPI_FIR_TEXTENCODE { IsWideChar = 1, TextFIR = t };
                    Def._UCBioAPI_INPUT_FIR entrada = Texto(&e);
                    ret = Metodos.UCBioAPI_AddFIRToFastSearchDB(api.handle, &entrada, id, out amostras);
                }
                Def.SAMPLE_COUNT c = amostras.SampleCount;
                byte[] porDedo = { c.RT, c.RI, c.RM, c.RR, c.RL, c.LT, c.LI, c.LM, c.LR, c.LL };
                List<FP_INFO> lista = new List<FP_INFO>();
                for (int d = 0; d < 10; d++)
                    if (porDedo[d] > 0)
                        lista.Add(new FP_INFO { ID = amostras.ID, FingerID = (byte)(d + 1) });
                info = lista.ToArray();
                return ret;
            }

            /// <summary>
            /// The callback argument is ignored here, and the native identify call receives null.
            /// The SDK method passes the caller's callback to the search engine.
            /// </summary>
            public uint Identify(Type.HFIR hFIR, uint nivelSeguranca, out FP_INFO info, CALLBACK_INFO_0 callback)
            {
                uint h = hFIR.Handle;
                Def._UCBioAPI_INPUT_FIR entrada = new Def._UCBioAPI_INPUT_FIR { Form = Def.Type.INPUT_FIR_FORM.HANDLE };
                entrada.InputFIR.FIRinBSP = &h;
                Def.FastSearch.FP_INFO achado;
                uint ret = Metodos.UCBioAPI_IdentifyFIRFromFastSearchDB(api.handle, &entrada, nivelSeguranca, out achado, null);
                info = new FP_INFO { ID = achado.ID, FingerID = achado.FingerID };
                return ret;
            }
        }
    }
}
