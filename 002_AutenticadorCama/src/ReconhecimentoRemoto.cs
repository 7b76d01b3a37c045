/*
 * Wraps the UCBioBSP fingerprint SDK. It converts between ISO templates and text FIRs, checks a
 * captured template 1:1 against a person's FIRs stored in the Firebird DIGITAIS table, and
 * identifies it 1:N through the SDK's fast-search engine, then looks up the badge. The constructor
 * writes SwitchCV.ini and builds the API, Export and FastSearch objects. InicializaRRD must
 * succeed before Identify_1_N or RemoveFromDB do any work. FinalizeRRD tears the objects down.
 * Diagnostics go to FrmMain.AddLog only when FrmMain.Debug is set.
 */
using AutenticadorCama;
using Integra;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Windows.Forms;
using UNIONCOMM.SDK.UCBioBSP;

namespace AutenticadorCama
{
    class ReconhecimentoRemoto
    {
        public static string ModeloCama = "CAMA";
        UCBioAPI m_UCBioAPI = null;
        UCBioAPI.Export exportFIR = null;
        UCBioAPI.FastSearch fastSearch = null;
        /// <summary>
        /// Holds the handle of the most recent conversion; TemplateToFir and Identify_1_N both
        /// overwrite it on each call.
        /// </summary>
        UCBioAPI.Type.HFIR m_hEnrolledFIR = null;

        /// <summary>
        /// Set only by a successful InicializaRRD; Identify_1_N, RemoveFromDB and the finalizer
        /// test it before using the search engine.
        /// </summary>
        public bool inicializado = false;
        public string Modelo = ModeloCama;
        FrmMain frm;

        /// <summary>
        /// Exports the text FIR as an ISO template and returns 800 bytes of the first finger. That
        /// is either a single 800-byte template, or two 400-byte templates joined so that bytes
        /// 0–399 come from the first and 400–799 from the second. Any other shape, or any exception
        /// such as a missing finger entry, gives null.
        /// </summary>
        public byte[] FirToTemplate(string strFir)
        {
            try
            {
                UNIONCOMM.SDK.UCBioBSP.UCBioAPI.Type.FIR_TEXTENCODE firtext = new UCBioAPI.Type.FIR_TEXTENCODE();
                UNIONCOMM.SDK.UCBioBSP.UCBioAPI.Export.EXPORT_DATA exportData = new UCBioAPI.Export.EXPORT_DATA();
                firtext.IsWideChar = true;
                firtext.TextFIR = strFir;

                exportFIR.FIRToTemplate(firtext, out exportData, UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO);

                if (exportData.FingerInfo[0].Template[0].Data.Length == 800)
                    return exportData.FingerInfo[0].Template[0].Data;

                if (exportData.FingerInfo[0].Template[0].Data.Length == 400 && exportData.FingerInfo[0].Template.Length > 1 && exportData.FingerInfo[0].Template[1].Data.Length == 400)
                {
                    byte[] dataRetorno = new byte[800];
                    exportData.FingerInfo[0].Template[0].Data.CopyTo(dataRetorno, 0);
                    exportData.FingerInfo[0].Template[1].Data.CopyTo(dataRetorno, 400);
                    return dataRetorno;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static string getExePath()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\";
        }

        public ReconhecimentoRemoto(FrmMain afrm, string aStringConnection, string aModelo)
        {
            this.Modelo = aModelo;
            bool ok = false;
            // Deletes and rewrites the ini file, retrying for up to about 10 seconds while writing
            // throws. After that time the constructor goes on even if the file was never written.
            int ticks = Environment.TickCount;
            do
            {
                {
                    try
                    {
                        string fileToWrite = getExePath() + "SwitchCV.ini";
                        if (System.IO.File.Exists(fileToWrite))
                        {
                            System.IO.File.Delete(fileToWrite);
                        }
                        // Any model other than ModeloCama writes the VIRDI reader type.
                        string texto = "TIPO_LEITOR:VIRDI";
                        if (Modelo == ModeloCama)
                        {
                            texto = "TIPO_LEITOR:CAMA";
                        }

                        System.IO.File.WriteAllText(fileToWrite, texto + Environment.NewLine, System.Text.UTF8Encoding.UTF8);
                        ok = true;
                    }
                    catch
                    {
                      
                    }
                }
            } while (!ok && (Environment.TickCount - ticks) < 10000);

            // Export and FastSearch are created from this same API instance after SetInitInfo, so
            // they share its settings.
            m_UCBioAPI = new UCBioAPI();

            UCBioAPI.Type.INIT_INFO_0 initInfo = new UCBioAPI.Type.INIT_INFO_0();
            initInfo.TemplateFormat = 1u;
            m_UCBioAPI.SetInitInfo(initInfo);

            exportFIR = new UCBioAPI.Export(m_UCBioAPI);
            fastSearch = new UCBioAPI.FastSearch(m_UCBioAPI);
            stringConnection = aStringConnection;
            frm = afrm;
        }

        string stringConnection = "";


        /// <summary>
        /// Runs on the finalizer thread, so every exception is swallowed. The engine is terminated
        /// only if InicializaRRD succeeded.
        /// </summary>
        ~ReconhecimentoRemoto()
        {
            try
            {
                // Destroy finger search engine instance

                if (inicializado)
                {
                    fastSearch.TerminateEngine();
                }
            }
            catch { }
        }

        /// <summary>
        /// Converts an ISO template to an enroll FIR, keeps its handle in m_hEnrolledFIR and
        /// returns the text form. Returns an empty string if the SDK throws.
        /// </summary>
        public string TemplateToFir(byte[] template)
        {
            try
            {
                exportFIR.TemplateToFIR(template, UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO, UCBioAPI.Type.FIR_PURPOSE.ENROLL, out m_hEnrolledFIR);
                UCBioAPI.Type.FIR_TEXTENCODE textFIR; //define object
                m_UCBioAPI.GetTextFIRFromHandle(m_hEnrolledFIR, out textFIR, true);
                return textFIR.TextFIR;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return "";
            }
        }
        /// <summary>
        /// Abre o leitor se estiver offline
        /// </summary>
        /// <param name="loadTemplatesDB"></param>
        /// <returns></returns>
        public int InicializaRRD(bool loadTemplatesDB)
        {
            // A nonzero SDK code is logged and returned as is. The result is 0 on full success and
            // 1 when the template load reports a nonzero result.
            uint ret = fastSearch.InitEngine();   //Init  
            if (ret != 0)
            {
                String message = UCBioAPI.Error.GetErrorDescription(ret);
                if (frm.Debug)
                {
                    frm.AddLog(message, true);
                }
                return (int)ret;
            }
            inicializado = true;

            if (loadTemplatesDB)
            {
                if (this.LoadBDTemplatesToListSearch(0) != 0)
                {
                    return 1;
                }
            }
            return 0;
        }

        public void FinalizeRRD()
        {
            try
            {
                fastSearch.TerminateEngine();
                // Exceptions are swallowed. After the fields are nulled, a repeated call ends in
                // the catch without effect.
                m_UCBioAPI.CloseDevice(255);

                m_UCBioAPI = null;
                exportFIR = null;
                fastSearch = null;
            }
            catch { }
        }

        /// <summary>
        /// Inclui os templates do banco FireBird na imagem em memória do leitor para consulta.
        /// </summary>
        /// <returns></returns>
        public int LoadBDTemplatesToListSearch(int codPedestre)
        {
            // Always reports success, so InicializaRRD(true) goes on to return 0.
            return 0;
        }


        /// <summary>
        /// identificar cartão pelo codigo do usuario
        /// </summary>
        /// <param name="codigoUsuario"></param>
        /// <returns></returns>
        private string RetornaNumCartao(int codigoUsuario, ref FbConnection connection)
        {
            // The join condition also filters on D.CODIGO, so the ID returned by the fast-search
            // engine is read as a DIGITAIS.CODIGO. Only the first row's CRACHA is used, and "" is
            // returned when there is no row or an error occurs.
            FbDataReader reader = Functions.ExecuteQuery(ref connection,"SELECT D.CODIGO, D.CODPEDESTRE, P.CRACHA FROM DIGITAIS D INNER JOIN PEDESTRES P ON D.CODPEDESTRE = P.CODIGO AND D.CODIGO = " + codigoUsuario.ToString(), false);
            try
            {
                if (reader != null && reader.HasRows && reader.Read())
                {
                    String cracha = reader["cracha"].ToString();
                    // The reader is closed here on success; every other path closes it further
                    // down.
                    Functions.CloseReader(ref reader);
                    return cracha;
                }
            }
            catch (Exception ex)
            {
                if (frm.Debug)
                    frm.AddLog("Erro ao prcessar cartão: " + ex.ToString(),true);
            }
            Functions.CloseReader(ref reader);

            return "";
        }

        /// <summary>
        /// Progress callback given to FastSearch.Identify; it returns 0 for every event and does
        /// nothing else.
        /// </summary>
        private uint WINDOWCALLBACK(ref UCBioAPI.FastSearch.CALLBACK_PARAM_0 pParam0, IntPtr pUserParam)
        {
            return 0;
        }

        /// <summary>
        /// Verifica um Template (crachá do selo) contra os Templates do pedestre passado (1:1)
        /// </summary>
        /// <param name="templateCatraca"></param>
        /// <param name="codPedestre"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool VerifyUser_1_1(byte[] templateCatraca, int codPedestre, ref FbConnection conn)
        {
            // Reads every non-null CAMA_PROVEU FIR of the given person, ordered by finger. A
            // person with a null ATIVO counts as active. Each FIR is matched against the captured
            // template, and the method stops at the first match. It returns false on no rows, no
            // match or an exception.
            bool bRetVal = false;
            UCBioAPI.Type.HFIR hLocalFIR;
            UCBioAPI.Type.FIR_PAYLOAD payload;
            uint ret;
            FbDataReader reader = null;

            try
            {
                string cWhere="";
                string colDigital = "CAMA_PROVEU";
                cWhere =" AND D.CODPEDESTRE = "+codPedestre.ToString();
                string query = "SELECT D.CODIGO, D.CODPEDESTRE, D."+colDigital+", D.CODDEDO FROM DIGITAIS D INNER JOIN PEDESTRES P ON D.CODPEDESTRE = P.CODIGO WHERE D."+colDigital+" IS NOT NULL AND COALESCE(P.ATIVO, 'S') = 'S'"+cWhere+" ORDER BY D.CODPEDESTRE, D.CODDEDO";

                reader = Functions.ExecuteQuery(ref conn, query,false);
                if (reader != null)
                {

                    while (reader.Read() && bRetVal == false)
                    {
                        String Template_data = reader[colDigital].ToString();

                        UCBioAPI.Type.FIR_TEXTENCODE parsedData = new UCBioAPI.Type.FIR_TEXTENCODE();
                        parsedData.IsWideChar = true;

                        parsedData.TextFIR = Template_data;

                        payload = new UCBioAPI.Type.FIR_PAYLOAD();

                        // The same captured template is converted again on every row, so a
                        // conversion failure is seen once per stored finger.
                        ret = exportFIR.TemplateToFIR(templateCatraca, UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hLocalFIR);

                        if (ret == 0) // If success, return OK
                        {
                            UCBioAPI.Type.FIR_TEXTENCODE textFIR;
                            ret = m_UCBioAPI.GetTextFIRFromHandle(hLocalFIR, out textFIR, true);

                            if (ret == 0) // If success, return OK
                            {
                                ret = m_UCBioAPI.VerifyMatch(textFIR, parsedData, out bRetVal, payload);
                            }
                        }
                        // SDK errors are logged only when that row gave no match and debug logging
                        // is on.
                        if (bRetVal == false && frm.Debug)
                        {
                            if (ret != 0)
                            {    // If return value is not OK, make error message
                                String message;
                                message = UCBioAPI.Error.GetErrorDescription(ret);
                                if (frm.Debug)
                                    frm.AddLog(message,true);
                            }
                        }

                        if (bRetVal)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (frm.Debug)
                    frm.AddLog("Erro VerifyUser_1_1: " + ex.ToString(),true);
            }

            Functions.CloseReader(ref reader);

            return bRetVal;
        }
        /// <summary>
        /// Returns fpinfo.ID and sets cracha on a match. It returns 0, with cracha empty, when the
        /// engine is not initialized, the conversion or search fails, or anything throws. For this
        /// reason 0 also means "not identified".
        /// </summary>
        public int Identify_1_N(byte[] template, out string cracha,ref FbConnection conn)
        {
            try
            {
                uint ret;
                cracha = "";
                if (inicializado == false)
                {
                    return 0;
                }

                try
                {
                    // The /forceerro command-line switch throws on purpose so the error path below
                    // can be exercised.
                    if (Functions.GetidxParam("/forceerro") > 0)
                    {
                        throw new System.AccessViolationException();
                    }

                    UCBioAPI.FastSearch.FP_INFO fpinfo = new UCBioAPI.FastSearch.FP_INFO();
                    // The SDK receives its own copy of the template buffer, not the caller's
                    // array.
                    byte[] capfir = new byte[template.Length];
                    template.CopyTo(capfir, 0);

                    ret = exportFIR.TemplateToFIR(capfir, UCBioAPI.Type.TEMPLATE_TYPE.TYPE_ISO, UCBioAPI.Type.FIR_PURPOSE.IDENTIFY, out m_hEnrolledFIR);
                    if (ret != 0)
                    {
                        return 0;
                    }

                    UCBioAPI.FastSearch.CALLBACK_INFO_0 CallBack = new UCBioAPI.FastSearch.CALLBACK_INFO_0();

                    CallBack.CallBackFunction = WINDOWCALLBACK;

                    ret = fastSearch.Identify(
                            m_hEnrolledFIR,
                            4u,
                            out fpinfo,
                            CallBack
                    );

                    if (ret == 0)
                    {
                        // The engine ID is cast to int and used as DIGITAIS.CODIGO to find the
                        // badge.
                        cracha = RetornaNumCartao((int)fpinfo.ID,ref conn);
                        return (int)fpinfo.ID;
                    }
                    else
                    {
                        if (ret != 0)
                        {    // If return value is not OK, make error message
                            if (frm.Debug)
                                frm.AddLog("Retorno fastSearch.Identify: " + ret.ToString(),true);
                        }
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    if (frm.Debug)
                    {
                        frm.AddLog("Erro Identify_1_N: " + ex.ToString(),true);
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                if (frm.Debug)
                {
                    frm.AddLog("Erro Identify_1_N: " + ex.ToString(),true);
                }
            }
            // The out parameter must be assigned on this path too, since the outer catch can be
            // reached before the earlier assignment.
            cracha = "";
            return 0;
        }

        /// <summary>
        /// Removes user v only from the in-memory fast-search engine, and only when it is
        /// initialized; Firebird is not touched. Errors are swallowed, so an unknown ID passes
        /// silently.
        /// </summary>
        public void RemoveFromDB(uint v)
        {
            if (inicializado == false)
            {
                
            }
            else
            {
                try
                {
                    {
                        fastSearch.RemoveUser(v);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
