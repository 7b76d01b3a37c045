/*
 * Wraps the UCBioBSP SDK to convert fingerprints between text-encoded FIRs and raw template bytes,
 * to keep a FastSearch engine in memory loaded with prints from the Firebird DIGITAIS table, and
 * to match a device template either against one badge's stored prints (1:1) or against the whole
 * engine (1:N). The constructor builds the SDK object and its Export and FastSearch helpers.
 * InicializaRRD must then start the engine and set inicializado before Identify_1_N or
 * RemoveFromDB do any work. Engine IDs are DIGITAIS.CODIGO values, so an identified ID is mapped
 * back to a badge through RetornaNumCartao. Logging goes through the FrmMain instance, mostly only
 * in debug mode.
 */
using System;
using System.Collections.Generic;
using UNIONCOMM.SDK.UCBioBSP;
using FirebirdSql.Data.FirebirdClient;

namespace MonitorVirdi
{
      public class ReconhecimentoRemoto
    {
        /// <summary>
        /// Created in the constructor from m_UCBioAPI and used for every FIR/template conversion;
        /// FinalizeRRD sets it to null, so later conversions throw.
        /// </summary>
        private UNIONCOMM.SDK.UCBioBSP.UCBioAPI.Export exportFIR = null;
        /// <summary>
        /// In-memory search engine whose entries are keyed by DIGITAIS.CODIGO, as passed to AddFIR
        /// and RemoveUser.
        /// </summary>
        private UNIONCOMM.SDK.UCBioBSP.UCBioAPI.FastSearch fastSearch = null;

        /// <summary>
        /// Supplies the Debug flag, AddLog, and the configuration read by Identify_1_N and
        /// RemoveDigitaisRRD.
        /// </summary>
        private FrmMain frm;

        /// <summary>
        /// Converts a text FIR into the SDK's EXPORT_DATA at template type JEPG2000FILE_400 and
        /// returns the whole structure; there is no try/catch, so SDK exceptions reach the caller.
        /// </summary>
        public  UCBioAPI.Export.EXPORT_DATA FirToTemplateB(string strFir)
        {
            UCBioAPI.Type.FIR_TEXTENCODE textFIR = new UCBioAPI.Type.FIR_TEXTENCODE();
            UCBioAPI.Export.EXPORT_DATA Template = new UCBioAPI.Export.EXPORT_DATA();
            textFIR.IsWideChar = true;
            textFIR.TextFIR = strFir;

            exportFIR.FIRToTemplate(textFIR, out Template, UNIONCOMM.SDK.UCBioBSP.UCBioAPI.Type.TEMPLATE_TYPE.JEPG2000FILE_400);

            return Template;
        }

        /// <summary>
        /// Returns the first finger's template as 800 bytes, or null. If Template[0] already holds
        /// 800 bytes it is returned as is. If it holds 400 bytes and a second 400-byte template
        /// exists, both are copied into one 800-byte buffer at offsets 0 and 400. Any other shape,
        /// or any exception such as an empty FingerInfo, gives null. nFingerID is set to 0 first so
        /// it is defined on every return path.
        /// </summary>
        public byte[] FirToTemplate(string strFir, out int nFingerID)
        {
            nFingerID = 0;

            try
            {
                UCBioAPI.Type.FIR_TEXTENCODE textFIR = new UCBioAPI.Type.FIR_TEXTENCODE();
                UCBioAPI.Export.EXPORT_DATA Template = new UCBioAPI.Export.EXPORT_DATA();
                textFIR.IsWideChar = true;
                textFIR.TextFIR = strFir;

                exportFIR.FIRToTemplate(textFIR, out Template, UNIONCOMM.SDK.UCBioBSP.UCBioAPI.Type.TEMPLATE_TYPE.JEPG2000FILE_400);
                nFingerID = Template.FingerInfo[0].FingerID;

                if (Template.FingerInfo[0].Template[0].Data.Length == 800)
                    return Template.FingerInfo[0].Template[0].Data;
                else
                    if ((Template.FingerInfo[0].Template[0].Data.Length == 400) && (Template.FingerInfo[0].Template.Length > 1))
                {
                    if (Template.FingerInfo[0].Template[1].Data.Length == 400)
                    {
                        byte[] TemplateDois = new byte[800];
                        Template.FingerInfo[0].Template[0].Data.CopyTo(TemplateDois, 0);
                        Template.FingerInfo[0].Template[1].Data.CopyTo(TemplateDois, 400);

                        return TemplateDois;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Root SDK object; created in the constructor and set to null by FinalizeRRD.
        /// </summary>
        private UCBioAPI m_UCBioAPI = null;
        /// <summary>
        /// Handle from the latest TemplateToFir or Identify_1_N conversion; each of those calls
        /// overwrites it before reading it back.
        /// </summary>
        private UCBioAPI.Type.HFIR m_hEnrolledFIR = null;
        /// <summary>
        /// Set true only by InicializaRRD once InitEngine returns 0. Nothing in this class sets it
        /// back to false, FinalizeRRD included.
        /// </summary>
        public bool inicializado = false;

        /// <summary>
        /// Used only by LoadBDTemplatesToListSearch; RemoveDigitaisRRD opens its connection from
        /// frm.vConfigBanco instead.
        /// </summary>
        private string stringConnection = "";

        //construtor
        public ReconhecimentoRemoto(FrmMain afrm, string aStringConnection)
        {
            m_UCBioAPI = new UCBioAPI();
            UCBioAPI.Type.INIT_INFO_0 initInfo = new UCBioAPI.Type.INIT_INFO_0();
            // The SG400 template format is set before Export and FastSearch are built from this
            // same object.
            initInfo.TemplateFormat = (uint)UCBioAPI.Type.TEMPLATE_FORMAT.SG400;
            m_UCBioAPI.SetInitInfo(initInfo);
            //Instancio dos objetos 

            exportFIR = new UCBioAPI.Export(m_UCBioAPI);
            fastSearch = new UCBioAPI.FastSearch(m_UCBioAPI);
            stringConnection = aStringConnection;

            frm = afrm;

            if (afrm.Debug)  afrm.AddLog("RRD Inicializado!");

     
        }

        /// <summary>
        /// An exception leaving a finalizer would end the process, so every error is swallowed
        /// here. If FinalizeRRD already ran, fastSearch is null and the call simply lands in the
        /// empty catch.
        /// </summary>
        ~ReconhecimentoRemoto()
        {
            try
            {
                if (inicializado)
                {
                    fastSearch.TerminateEngine();
                   
                }
            }
            catch
            {

            }
            
        }

        //Converte um Template em Fir
        public string TemplateToFir(byte[] template)
        {
            // Converts the bytes into a handle with ENROLL purpose, then reads that handle back as
            // text. Return codes are not inspected, so only an exception yields the empty string;
            // the exception is written to the console.
            try
            {
                exportFIR.TemplateToFIR(template, UCBioAPI.Type.TEMPLATE_TYPE.JEPG2000FILE_400, UCBioAPI.Type.FIR_PURPOSE.ENROLL, out m_hEnrolledFIR);

                UCBioAPI.Type.FIR_TEXTENCODE textFIR = null;
                m_UCBioAPI.GetTextFIRFromHandle(m_hEnrolledFIR, out textFIR, true);
                return textFIR.TextFIR;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return "";
            }
        }

        //Carrega a lista de colaborados na memoria para o metodo identify
        //que permite comparar uma digital com toda lista de templates no banco
        public int InicializaRRD(bool loadTemplatesDB)
        {
            // Returns the InitEngine error code unchanged, 1 if loading templates fails, and 0
            // otherwise.
            UInt32 ret = this.fastSearch.InitEngine();
            if (ret != 0)    // If failed, get latest error message and display it
            {
                if (frm.Debug)
                {
                    frm.AddLog(UCBioAPI.Error.GetErrorDescription(ret));
                }
                return (int)ret; // Occur error!
            }

            // Set before templates are loaded, so the engine counts as running even when the load
            // below fails, and the finalizer will still terminate it.
            inicializado = true;

            if (loadTemplatesDB == true)
            {
                //Carrega Templados do banco para a memória
                if(LoadBDTemplatesToListSearch() != 0)
                {
                    return 1; //Ocorreu um erro ao carregar os templates
                }
            }
            return 0;
        }


        public void FinalizeRRD()
        {
            try
            {
                // All steps share one try, so if one of them throws, the later steps and the
                // nulling of the fields are skipped.
                this.fastSearch.ClearDB();
                this.fastSearch.TerminateEngine();
                this.m_UCBioAPI.CloseDevice(255);

                this.m_UCBioAPI = null;
                this.exportFIR = null;
                this.fastSearch = null;
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// With idDigital 0, the engine is cleared and every active pedestrian's print is loaded.
        /// With a positive value, only that row is appended without clearing; for example, 42 adds
        /// " AND D.CODIGO = 42". A negative value loads all rows without clearing. Returns 1 only
        /// when an exception occurs while adding; otherwise it returns 0.
        /// </summary>
        public int LoadBDTemplatesToListSearch(int idDigital=0)
        {
            UCBioAPI.FastSearch.FP_INFO[] outputInfo = null;

            string strFilter = "";
            string colDigital = "DIGITAL_VIRDI";
            if (idDigital > 0)
                strFilter = " AND D.CODIGO = " + idDigital.ToString();
            
            FbConnection conn = Integra.Functions.PrepareConnF(stringConnection);
            string sql = "SELECT D.CODIGO, D.CODPEDESTRE, D."+colDigital+", D.CODDEDO FROM DIGITAIS D "+
                "INNER JOIN PEDESTRES P ON D.CODPEDESTRE = P.CODIGO WHERE D."+colDigital+" IS NOT NULL " +
                "AND COALESCE(P.ATIVO, 'S') = 'S'" + strFilter + " ORDER BY D.CODPEDESTRE, D.CODDEDO";

            // The do/while below reads the current row before calling Read, so it relies on
            // ExecuteQuery with true returning the reader already on its first row.
            FbDataReader Reader = Integra.Functions.ExecuteQuery(conn, sql, true);
            if ((Reader != null) && (Reader.HasRows))
            {
                //percorrendo os registro e adicionar na memofria para o fastsearch potender fazer o identify
                //1. ingnicialiar
                try
                {
                    UCBioAPI.Type.FIR_TEXTENCODE textFIR = new UCBioAPI.Type.FIR_TEXTENCODE();

                    //2. Adicionar todas digitais na memória
                    if (idDigital == 0)
                        fastSearch.ClearDB();

                    do
                    {
                        textFIR.IsWideChar = true;
                        textFIR.TextFIR = Reader[colDigital].ToString();
                        int codigo = Integra.Functions.StrToIntDef(Reader["CODIGO"].ToString(), 0);
                        // Rows whose CODIGO does not parse (StrToIntDef gives 0) or whose FIR text
                        // is blank are skipped.
                        if ((codigo > 0) && (textFIR.TextFIR.Trim() != ""))
                        {
                            // The engine ID is the DIGITAIS code; Identify_1_N returns this same
                            // value and RetornaNumCartao looks it up.
                            UInt32 ret = fastSearch.AddFIR(textFIR, (uint)codigo, out outputInfo);
                            if (ret != 0)
                            {
                                // A single failed row is logged even outside debug mode, and
                                // loading continues with the next row.
                                frm.AddLog("Erro ao carregar digital " + Reader["CODIGO"].ToString());
                            }
                            else
                            {
                                if (frm.Debug)
                                    frm.AddLog("Digital carregada " + codigo.ToString());                                
                            }
                            
                        }
                    } while (Reader.Read());

                    Integra.Functions.CloseReader(ref Reader);   
                    Integra.Functions.FinalizeConn(ref conn);
                    return 0; // OK
                    
                }
                catch (Exception ex)
                {
                    if(frm.Debug)
                        frm.AddLog("Erro ao inicializar fastSearchDB: " + ex.ToString());
                    
                    Integra.Functions.CloseReader(ref Reader);
                    Integra.Functions.FinalizeConn(ref conn);
                    return 1;
                }
                
            }
            // Reached when the query returned no reader or no rows; nothing is added and 0 is
            // returned.
            Integra.Functions.FinalizeConn(ref conn);

            return 0;
        }

        /// <summary>
        /// Takes a DIGITAIS code and returns the CRACHA of the pedestrian who owns it, or "" when
        /// there is no row or an error occurs. With an inner join, the code condition in the ON
        /// clause filters just as a WHERE clause would. Only the first row is read.
        /// </summary>
        private string RetornaNumCartao(int codigoUsuario, FbConnection connection)
        {
           
            FbDataReader Reader = Integra.Functions.ExecuteQuery(connection,
                "SELECT D.CODIGO, D.CODPEDESTRE, P.CRACHA FROM DIGITAIS D " +
                "INNER JOIN PEDESTRES P ON D.CODPEDESTRE = P.CODIGO AND D.CODIGO = " + codigoUsuario.ToString(), true);
            try
            {
                if ((Reader != null) && (Reader.HasRows))
                {
                    string retorno = Reader["cracha"].ToString();
                    Integra.Functions.CloseReader(ref Reader);
                    return retorno;
                }

            }
            catch (Exception ex)
            {
                if (frm.Debug)
                    frm.AddLog("Erro ao prcessar cartão: " + ex.ToString());
            }
            Integra.Functions.CloseReader(ref Reader);
            return "";
        }

        /// <summary>
        /// Progress callback handed to FastSearch.Identify; it returns 0 without looking at its
        /// arguments.
        /// </summary>
        UInt32 WINDOWCALLBACK(ref UCBioAPI.FastSearch.CALLBACK_PARAM_0 pParam0, System.IntPtr pUserParam)
        {
            return 0;
        }
        
        /// <summary>
        /// Verifica se o teamplate recebido tem o cracha o recebido dentro da base de dados digital do Integra
        /// </summary>
        /// <param name="templateCatraca">Template obtido pela catraca com a digital comparadda</param>
        /// <param name="crachaCatraca">Crachá de usuário buscado na base para comparar a digital</param>
        /// <param name="conn">Conexão com banco de dados</param>
        /// <returns>retornar true se o crachá recebido tiver a digital compatível ao template de acordo com a comparação</returns>
        public bool VerifyUser_1_1(byte[] templateCatraca, string crachaCatraca, FbConnection conn)
        {
            // Returns true as soon as any stored print of the badge's active pedestrian matches
            // the device template. The caller owns conn, which is left open.
            bool vMatched = false;
            UInt32 rtn;            
            FbDataReader Reader = null;
            try
            {
                string strFiltro = "";
                string colDigital = "DIGITAL_VIRDI";
                // The badge is left-padded with '0' to 16 characters and its quotes are doubled;
                // for example, "1234" becomes "0000000000001234".
                strFiltro = " AND P.CRACHA = '" + (Integra.Functions.LPad(crachaCatraca, 16, '0') ?? "").Replace("'", "''") + "'";

                string sql = "SELECT D.CODIGO, D.CODPEDESTRE, D." + colDigital + ", D.CODDEDO FROM DIGITAIS D " +
                    "INNER JOIN PEDESTRES P ON D.CODPEDESTRE = P.CODIGO WHERE D." + colDigital + " IS NOT NULL " +
                    "AND COALESCE(P.ATIVO, 'S') = 'S'" + strFiltro + " ORDER BY D.CODPEDESTRE, D.CODDEDO";                

                // This reader is opened with false and consumed with while(Read()), unlike the
                // do/while readers elsewhere in the class.
                Reader = Integra.Functions.ExecuteQuery(conn, sql, false);

                if (Reader != null)
                {
                    // The loop ends at the first match; otherwise every stored print of that badge
                    // is tried in CODPEDESTRE, CODDEDO order.
                    while (Reader.Read() && !vMatched)
                    {
                        string vlrColDigital = Reader[colDigital].ToString();

                        //DIGITAL
                        UCBioAPI.Type.FIR_TEXTENCODE matchingFIR = new UCBioAPI.Type.FIR_TEXTENCODE();
                        matchingFIR.IsWideChar = true;
                        matchingFIR.TextFIR = vlrColDigital;

                        UCBioAPI.Type.FIR_PAYLOAD Payload = new UCBioAPI.Type.FIR_PAYLOAD();                        

                        //Verifica a digital localizada

                        UCBioAPI.Type.HFIR vHEnrolledFIR;
                        // The device template is converted with VERIFY purpose once per stored
                        // row. It is then turned into text and compared with that row's FIR
                        // through VerifyMatch.
                        rtn = exportFIR.TemplateToFIR(templateCatraca, UCBioAPI.Type.TEMPLATE_TYPE.JEPG2000FILE_400, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out vHEnrolledFIR);
                        if (rtn == 0)
                        {
                            UCBioAPI.Type.FIR_TEXTENCODE FIR;
                            rtn = m_UCBioAPI.GetTextFIRFromHandle(vHEnrolledFIR, out FIR, true);
                            if (rtn == 0)
                            {
                                rtn = m_UCBioAPI.VerifyMatch(FIR, matchingFIR, out vMatched, Payload);
                            }                           
                            
                        }

                        // SDK errors are logged only when there was no match. vMatched stays false
                        // in that case, so the next row is tried.
                        if((!vMatched) && (rtn !=0 ))
                        {                            
                            if(frm.Debug)
                                frm.AddLog(UCBioAPI.Error.GetErrorDescription(rtn));
                        }
                        
                    }

                }

            }
            catch (Exception ex)
            {
                if(frm.Debug)
                        frm.AddLog("Erro VerifyUser_1_1: " + ex.ToString());
            }
                // The reader is closed on every path. The result is false when there are no rows,
                // no match, or an exception.
                Integra.Functions.CloseReader(ref Reader);
          

            return vMatched;
        }

  /// <summary>
  /// Localiza na base de dados do Integra quem é o dono da digital que foi passado no template
  /// </summary>
  /// <param name="template">Digital para localizar na base</param>
  /// <param name="cracha">Parametro out, retorna o cracha do pedestre localizado na base com a digital passada ou '' caso não tenha encontrado a digital</param>
  /// <param name="conn">Conexão com o banco de dados</param>
  /// <returns>Retornar o codigo na table de Pedestres com o codigo do dono da digital localizada na base</returns>
public int Identify_1_N(byte[] template, out string cracha, FbConnection conn)
{
    // Returns 0 when the engine is not initialized, when conversion fails, when there is no match,
    // or on an exception. Otherwise it returns the matched engine ID, which
    // LoadBDTemplatesToListSearch sets from DIGITAIS.CODIGO, and puts the owner's badge in cracha.
    try
    {
        cracha = "";

        if (!inicializado)
        {
            return 0;
        }

        try
        {
            
            UInt32 rtn;
            UCBioAPI.FastSearch.FP_INFO outputInfo = new UCBioAPI.FastSearch.FP_INFO();

        

            // The SDK receives a copy, so the caller's array is not handed to it.
            byte[] TemplateDois = new byte[template.Length];
            template.CopyTo(TemplateDois , 0);
            //Converte o template gravado na catraca para um formato que possa ser identificada
            rtn = exportFIR.TemplateToFIR(TemplateDois, UCBioAPI.Type.TEMPLATE_TYPE.JEPG2000FILE_400, UCBioAPI.Type.FIR_PURPOSE.IDENTIFY, out m_hEnrolledFIR);

            if (rtn != 0)
            {
                return 0;
            }

            UCBioAPI.FastSearch.CALLBACK_INFO_0 callbackInfo = new UCBioAPI.FastSearch.CALLBACK_INFO_0();
            callbackInfo.CallBackFunction = new UCBioAPI.FastSearch.FASTSEARCH_CALLBACK(this.WINDOWCALLBACK);

            // The second argument comes from frm.vConfigGerais.verifyimagequality, and
            // callbackInfo routes progress to WINDOWCALLBACK.
            rtn = fastSearch.Identify(m_hEnrolledFIR, (uint)frm.vConfigGerais.verifyimagequality, out outputInfo, callbackInfo);
            if (rtn == 0)
            {
                cracha = RetornaNumCartao((int)outputInfo.ID, conn);
                return (int)outputInfo.ID;
            }

            return 0;
        }
        catch (Exception ex)
        {
            if (frm.Debug)
                frm.AddLog("Erro Identify_1_N: " + ex.ToString());
            return 0;
        }

    }
    catch
    {

    }
    // Reached only through the outer catch; cracha must still be assigned before returning because
    // it is an out parameter.
    cracha = "";
    return 0;   
    }


        /// <summary>
        /// Removes a pedestrian's prints from the search engine only; the DIGITAIS table is only
        /// read. A negative codDedo removes every finger, while, for example, codDedo 2 adds " AND
        /// CODDEDO = 2".
        /// </summary>
        public void RemoveDigitaisRRD(int codPed, int codDedo)
        {
            // This opens its own connection from the form's settings and always closes it, and the
            // reader, in finally.
            FbConnection conn = Funcoes.NewFBConnection(frm.vConfigBanco.StringConnection, frm);
            FbDataReader Reader = null;
            try
            {
                string sql = "SELECT CODIGO FROM DIGITAIS WHERE CODPEDESTRE = " + codPed.ToString();
                if (codDedo >= 0)
                {
                    sql = sql + " AND CODDEDO = " + codDedo.ToString();
                }

                Reader = Integra.Functions.ExecuteQuery(conn, sql, true);

                if ((Reader != null) && (Reader.HasRows))
                {
                    // Each returned CODIGO is removed from the engine; a value that does not parse
                    // becomes 0 and is passed on as is.
                    do
                    {
                        //removendo digital da memória do RRD
                        RemoveFromDB((uint)Integra.Functions.StrToIntDef(Reader["codigo"].ToString(), 0));
                    } while (Reader.Read());
                }
            }
            catch (Exception ex)
            {
                if (frm.Debug)
                    frm.AddLog("Erro ao remover digitais RRD: " + ex.ToString());
            }
            finally
            {
                Integra.Functions.CloseReader(ref Reader);
                Integra.Functions.FinalizeConn(ref conn);
            }
        }

        /// <summary>
        /// Does nothing before InicializaRRD has succeeded. Removes one engine entry by its
        /// DIGITAIS code and swallows any exception.
        /// </summary>
        public void RemoveFromDB(UInt32 v)
        {
            if (!inicializado)
                return;

            try
            {
              this.fastSearch.RemoveUser(v);                
            }
            catch
            {

            }
        }
    }
}
