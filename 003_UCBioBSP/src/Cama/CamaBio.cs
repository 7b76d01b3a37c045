/*
 * Drives a fingerprint sensor through the static ASO15_DEF calls. It starts and stops the sensor
 * library, captures finger images, turns them into 498-byte templates, merges three captures into
 * a registration template and matches two templates against each other. Every library call is
 * wrapped in busyIsLock/busyUnlock, a static flag that is shared by all instances. A fresh capture
 * lands in a single temporary slot whose handle is 100. Merged or imported templates go into a
 * 100-slot circular buffer, and the slot index is the handle returned to callers. getTemplatesData
 * and getImagem turn those handles back into bytes and bitmaps.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using UCBioBSP.Virdi;
using UCBioBSP.Telas;

namespace UCBioBSP.Cama
{
    /// <summary>
    /// Holds the template buffers and the capture state for one sensor, while the lock flag and the
    /// iniciada flag are static and shared by all instances.
    /// </summary>
    public class CamaBio
    {

        /// <summary>
        /// Used both as the buffer size and as the handle of the temporary slot: handles 0 to 99
        /// are buffer slots, 100 is the temporary slot, and getTemplatesData rejects anything
        /// larger.
        /// </summary>
        public const int TAM_BUFFER_CIRCULAR_AND_ID_TEMP = 100;
        /// <summary>
        /// Marks an empty entry in the 10-entry per-finger handle arrays. It is also the handle
        /// capturaTemplateRegistro reports when registration fails.
        /// </summary>
        public const uint VALOR_INVALIDO = 0x7fffffff;
        /// <summary>
        /// Next slot addTemplateBuffer writes to; after 99 it wraps to 0, so the 101st template
        /// overwrites the one in slot 0.
        /// </summary>
        public uint posicaoTemplate = 0;
        Templates[] bufferDigital = new Templates[TAM_BUFFER_CIRCULAR_AND_ID_TEMP];
        Templates templateTemporario = new Templates();
        /// <summary>
        /// GetTempFileName creates an empty temp file when the object is built; capturaTemplate has
        /// the library save each captured image there as BMP and then reads it back.
        /// </summary>
        string nomeArquivoTemporario = Path.GetTempFileName();

        /// <summary>
        /// Static, so all instances share these; setIdsTemplates replaces them through out
        /// parameters on every comparison.
        /// </summary>
        public static byte[] temp1b = new byte[498], temp2b = new byte[498];//backup comp 1:1

        /// <summary>
        /// Static scratch arrays filled by ComparaTemplates before each match, either replaced by
        /// getTemplatesData or resized to 498 bytes.
        /// </summary>
        public static byte[] temp1 = new byte[498], temp2 = new byte[498];


        //-------------------------------------------------------------------------//

        #region CONTROLE DE ACESSO EXCLUSIVO

        // Esta variável no controle
        private static bool keyControl = false;
        /// <summary>
        /// Waits while keyControl is set, calling Application.DoEvents and sleeping 5 ms per pass
        /// so the message pump keeps running, then sets the flag. Every call must be paired with
        /// busyUnlock, or the next caller spins forever.
        /// </summary>
        public static void busyIsLock()
        {
            while (keyControl)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            keyControl = true;
        }
        /// <summary>
        /// Clears the flag unconditionally; the catch blocks in Iniciar and fechar call it so an
        /// exception thrown inside a locked section does not leave the flag set.
        /// </summary>
        public static void busyUnlock()
        {
            keyControl = false;
        }
        #endregion// CONTROLE DE ACESSO EXCLUSIVO

        //--------------------------------------------------------//

        public uint getHandle()
        {
            // Always returns 67; no library call is made, and fechar does not read its handle
            // argument.
            return 67;
             
        }


        /********************* INICIO E FIM **************************/

        private static bool iniciada = false;
        /// <summary>
        /// The backing field is static, so setting this on one instance changes it for all.
        /// </summary>
        public bool Iniciada
        {
            get { return iniciada; }
            set { iniciada = value; }
        }


        /// <summary>
        /// Probes the library by calling SFEP_Initialize again. A result of -8 is taken as still
        /// initialized and returns true. A result of 0 means the probe itself initialized it, so it
        /// is uninitialized again. Any result other than -8 clears iniciada and returns false.
        /// </summary>
        public bool verificaSeIniciada()
        {
            int ret = 0;
            // When the flag is already false, no library call is made.
            if (!iniciada) return false;
            busyIsLock();
            ret = ASO15_DEF.SFEP_Initialize();
            busyUnlock();
            if (ret == -8)
            {
                return true;
            }
            else
            {
                if (ret == 0)
                {
                    busyIsLock();
                    ASO15_DEF.SFEP_Uninitialize();
                    busyUnlock();
                }
                iniciada = false;
                return false;
            }
        }


        /*************** Funções para os templates  ***************/
        #region FUNÇÕES DIRETAS
        public bool setIdsTemplates( ref uint[] idsTemplates,  int numeroDedo,  uint idTemplate)
        {

            // For each of the 10 finger entries that holds a handle, matches the new template
            // against it at security level 3. If any comparison returns 0, nothing is stored and
            // false comes back, so the same finger cannot be stored twice. Otherwise the handle
            // goes into entry numeroDedo and true is returned. The array needs at least 10
            // entries.
            byte securityLevel = 3;
            //super backup de comp. nunca mais confiar em um backup de comp.
            for (int i = 0; i < 10; i++)
            {
                if (idsTemplates[i] != VALOR_INVALIDO)
                {
                    int qtd;
                    // With the last argument true, both calls yield raw 498-byte templates with no
                    // finger-index byte; their return codes are not checked.
                    getTemplatesData(idTemplate, out temp1b, out qtd,true);
                    getTemplatesData(idsTemplates[i], out temp2b, out qtd,true);
                    busyIsLock();
                    int resultado = ASO15_DEF.SFEP_Match2Template(ref temp1b[0], ref temp2b[0], securityLevel);
                    busyUnlock();
                    if (resultado == 0) return false;
          
                }
            }
            // Any handle already stored in this entry is overwritten, after it too was compared
            // above.
            idsTemplates[numeroDedo] = idTemplate;
            return true;
        }

        public void DeleteIdsTemplates(uint[] idsTemplates, int numeroDedo)
        {
            idsTemplates[numeroDedo] = VALOR_INVALIDO;
        }

        /// <summary>
        /// Counts the entries among the first 10 that are not VALOR_INVALIDO, so the result is 0 to
        /// 10.
        /// </summary>
        public int CountIdsTemplates(uint[] idsTemplates)
        {
            // A null array counts as 1, not 0.
            if (idsTemplates == null) return 1;
            int conta = 0;
            for (int i = 0; i < 10; i++)
            {
                if (idsTemplates[i] != VALOR_INVALIDO)
                {
                    conta++;
                }
            }
            return conta;
        }

        public bool HaTempIdsTemplates(uint[] idsTemplates, int numeroDedo)
        {
            return (idsTemplates[numeroDedo] != VALOR_INVALIDO);
        }
        #endregion// FUNÇÕES DIRETAS



        /// <summary>
        /// Returns 0 on success, 8 when SFEP_Initialize returns nonzero, and 15 on an exception.
        /// The database path is set to the user temp folder before initializing. SFEP_RemoveAll
        /// then empties the library's enrolled store, so every start begins with no enrolled
        /// templates.
        /// </summary>
        public uint Iniciar()
        {
            int num = 0;
            try
            {
                busyIsLock();
                ASO15_DEF.SFEP_SetDatabasePath(System.IO.Path.GetTempPath());
                num = ASO15_DEF.SFEP_Initialize();
                busyUnlock();
                if (num != 0)
                {
                    iniciada = false; // onSensor
                    return 8;
                }
                busyIsLock();
                ASO15_DEF.SFEP_RemoveAll();
                busyUnlock();
                iniciada = true;
                return 0;
            }
            catch
            {
                // Releases the lock in case the exception was thrown between busyIsLock and
                // busyUnlock.
                busyUnlock();
                return 15;
            }
        }

        /// <summary>
        /// iniciada is cleared before the call, so it ends false even if uninitializing fails.
        /// Returns 15 on a nonzero result, and 0 otherwise, including after a swallowed exception.
        /// </summary>
        public uint fechar(uint handle)
        {
            int num = 0;
            iniciada = false;

                try
                {
                    busyIsLock();
                    num = ASO15_DEF.SFEP_Uninitialize();
                    busyUnlock();
                    if (num != 0)
                    {
                        return 15;
                    }
                }
                catch { busyUnlock(); }
            
            return 0;
        }

        public Virdi.VirdiDefinicoes.ucbioapi_version getVersao()
        {
            Virdi.VirdiDefinicoes.ucbioapi_version version;


            // FileVersion must hold four comma-separated numbers; for example "1,2,3,4" gives
            // Major1=1, Major2=2, Minor1=3, Minor2=4. Fewer parts or non-numeric parts throw.
            FileVersionInfo fv = FileVersionInfo.GetVersionInfo("SPL_ASO15.dll");
            version.Major1 = Convert.ToUInt16(fv.FileVersion.Split(',')[0]);
            version.Major2 = Convert.ToUInt16(fv.FileVersion.Split(',')[1]);
            version.Minor1 = Convert.ToUInt16(fv.FileVersion.Split(',')[2]);
            version.Minor2 = Convert.ToUInt16(fv.FileVersion.Split(',')[3]);


            return version;
        }

        /// <summary>
        /// Width and height are fixed at 390x350. Only brightness comes from the library, and it
        /// becomes 0 when that call returns nonzero.
        /// </summary>
        public Virdi.VirdiDefinicoes.ucbioapi_device_info_0 getDeviceInfo()
        {
           byte brilho = 0;
             busyIsLock();
            int num = ASO15_DEF.SFEP_GetBrightness(ref  brilho);
            busyUnlock();
            Virdi.VirdiDefinicoes.ucbioapi_device_info_0 retorno = new Virdi.VirdiDefinicoes.ucbioapi_device_info_0();
            retorno.StructureType = 0;
            retorno.ImageWidth = 390;
            retorno.ImageHeight = 350;
            retorno.Brightness = (uint)((num != 0) ? 0 : brilho);
            retorno.Contrast = 0;
            retorno.Gain = 0;
            return retorno;
        }


        public uint getQuantDigitaisBD()
        {
            busyIsLock();
            int quant = ASO15_DEF.SFEP_GetEnrollCount();
            busyUnlock();
            return Convert.ToUInt32(quant);
        }




        #region FUNÇÕES DE IMAGEM

        /// <summary>
        /// Copies the given rectangle of source to the origin of a new bitmap of the rectangle's
        /// size; areas of the rectangle outside the source stay at the new bitmap's initial pixels.
        /// </summary>
        private Bitmap CropImage(Bitmap source, Rectangle section)
        {
            Bitmap bmp = new Bitmap(section.Width, section.Height);

            using (Graphics g = Graphics.FromImage(bmp))
                g.DrawImage(source, 0, 0, section, GraphicsUnit.Pixel);

            return bmp;
        }


        /// <summary>
        /// Scans row 5 left to right for the first pixel with brightness above 0.5, then crops a
        /// 400x390 area starting 5 pixels left of it and 5 pixels down. For example, a first bright
        /// pixel at x=40 gives the rectangle (35,5,400,390). If none is found, the crop starts at
        /// x=-5. Any exception returns false and leaves the bitmap unchanged, because the
        /// assignment only happens after CropImage succeeds.
        /// </summary>
        private bool ajustaImagem(ref Bitmap bitmap)
        {
            try
            {
                float val;
                int valor_esq = 0;
                
                for (int x = 0; x < bitmap.Width; x++)
                {
                    val = bitmap.GetPixel(x, 5).GetBrightness();
                    if (val > 0.5)
                    {
                        valor_esq = x;
                        break;
                    }
                }
            
                    bitmap= CropImage(bitmap, new Rectangle(valor_esq - 5, 5, 400, 390));
            }
            catch
            {
                return false;
            }
      

            return true;
        }

        /// <summary>
        /// Builds a copy of the image in which every pixel gets alpha 0, keeps its red and green,
        /// and gets blue 254. The copy replaces the caller's reference; on an exception it returns
        /// false and the original is kept.
        /// </summary>
        private bool mudarCor(ref Image imagem)
        {
            try
            {
                //imagem, agora imagem "é" bitmap
                Bitmap bitmap = new Bitmap(imagem);

                             
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        bitmap.SetPixel(x, y, Color.FromArgb(0, c.R, c.G, 254));
                        
                    }
                }
                imagem = bitmap;
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion// FUNÇÕES DE IMAGEM


        #region LIDAR COM OS BUFFERS


        /// <summary>
        /// Stores an external template in the circular buffer and hands back its slot as the
        /// handle; it always returns true.
        /// </summary>
        public bool ImportarTemplateBuffer(byte[] template, out uint posicaoTemp)
        {
            addTemplateBuffer(template, null, out posicaoTemp);
            return true;
        }

        /// <summary>
        /// Stores the array reference, not a copy, in the current slot. When imagem is null, the
        /// slot keeps the image it already held. Example: with posicaoTemplate at 99, the handle
        /// returned is 99 and the next write goes to slot 0.
        /// </summary>
        bool addTemplateBuffer(byte[] template, Bitmap imagem, out uint posicaoTemp)
        {
            bufferDigital[posicaoTemplate].Template = template;
            if (imagem != null)
                bufferDigital[posicaoTemplate].Imagem = imagem;
            //cuidar sempre para deixar como -1 se não quiser informar
            bufferDigital[posicaoTemplate].numDedo = -1;
            posicaoTemp = posicaoTemplate;
            posicaoTemplate++;
            if (!(posicaoTemplate < TAM_BUFFER_CIRCULAR_AND_ID_TEMP))
                posicaoTemplate = 0;
            return true;
        }

        /// <summary>
        /// Attaches a finger number and a per-finger handle array to a buffer slot. A handle of 100
        /// or more is out of the array's range, so the exception is caught and false is returned.
        /// </summary>
        public bool setTemplateBuffer( uint idTemplate, int numDedo, uint[] idsPessoa)
        {
            try
            {
                bufferDigital[idTemplate].numDedo = numDedo;
                bufferDigital[idTemplate].idsPessoa = idsPessoa;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only one temporary template exists, so each capture replaces the previous one; the
        /// handle is always 100.
        /// </summary>
        bool addTemplateTemporario(byte[] template,Bitmap imagem, out uint posicaoTemp)
        {
            templateTemporario.Template = template;
            templateTemporario.Imagem = imagem;
            posicaoTemp = TAM_BUFFER_CIRCULAR_AND_ID_TEMP;
            return true;
        }

        /// <summary>
        /// Captures three times and copies each raw template into a 1494-byte buffer at offset
        /// 498*i. For example, the third capture (i=2) lands at bytes 996 to 1493. The three are
        /// then merged into one buffer template. The first nonzero capture code is returned as is
        /// and leaves phCapturedFIR at VALOR_INVALIDO.
        /// </summary>
        public uint capturaTemplateRegistro(int timeOut, IntPtr handle,out uint phCapturedFIR)
        {

            //aas15 sai rapido
            phCapturedFIR = VALOR_INVALIDO;
            uint varTemplateUnico = 0;
            byte[] templateUnico = new byte[498];
            byte[] templatesUnicos = new byte[1494];
            uint valorRetorno;
            int qualidade = 0;

            for (int i = 0; i < 3; i++)
            {
                valorRetorno = capturaTemplate(timeOut, handle, out varTemplateUnico,out qualidade);
                if (valorRetorno != 0)
                {
                    return valorRetorno;
                }

                int dummy;
                // Passing false yields a 499-byte array whose byte 0 is 0 and whose template
                // starts at index 1; the copy below skips that leading byte.
                getTemplatesData(varTemplateUnico, out templateUnico, out dummy,false);
                Array.Copy(templateUnico, 1, templatesUnicos, (templateUnico.Length-1) * i, templateUnico.Length-1);
            }

            //criar novo template combinado
             valorRetorno = CriarTemplateParaRegistro(templatesUnicos, getImagem(varTemplateUnico), out varTemplateUnico,out qualidade);
            // getImagem was called while varTemplateUnico still held 100, so the merged template
            // gets the image of the third capture.
            if (valorRetorno != 0)
            {
                return valorRetorno;
            }
            phCapturedFIR = varTemplateUnico;

            return 0;
        }

        /// <summary>
        /// Configures the library with the window handle and starts a capture with the timeout. It
        /// then repeats capture and template creation until the quality reaches gMinQualidadeBioCad
        /// or the read count exceeds 3. On success it stores the template and the cropped image in
        /// the temporary slot, and phCapturedFIR becomes 100.
        /// </summary>
        public uint capturaTemplate(int timeOut, IntPtr handle, out uint phCapturedFIR, out int qualidade)
        {

            phCapturedFIR = 0;
            qualidade = 0;

            byte[] templateUnico = new byte[498];

            //numero de tentativas possiveis
            const int ciclosPossiveis = 4;

            // A timeout of zero or less means 10000. The value is in milliseconds, both for the
            // elapsed-time check and for the SDK call.
            if (timeOut <= 0) timeOut = 10000;
            
            busyIsLock();
            if (handle != IntPtr.Zero)
            {
                ASO15_DEF.SFEP_SetConfig(handle);
            }
            else
            {
                ASO15_DEF.SFEP_SetConfig(IntPtr.Zero);
            }
            busyUnlock();

            int ret;

            Stopwatch cronometro = new Stopwatch();

            cronometro.Start();

            int cont = 0;
            //cont = tentativas, ElapsedMilliseconds = milissegundos do cronometro

            //captura dedo
            busyIsLock();
            ASO15_DEF.SFEP_CaptureFingerImage(Convert.ToUInt32(timeOut));
            busyUnlock();

            int leituras;

            do
            {
                // Checked once per outer pass: if no finger is on the sensor, the method returns
                // CAPTURE_TIMEOUT at once, even on a quality retry.
                if (haDedoLeitor())
                {
                    leituras = 0;
                    do
                    {
                        busyIsLock();

                        // The inner loop polls with a 50 ms pause after each nonzero result. It
                        // continues on -10, or on -22 while leituras is at most 4, and stops at
                        // the timeout. So a constant -22 stops after 5 reads and ends in 517.
                        ret = ASO15_DEF.SFEP_CaptureFingerImage(1);
  
                        busyUnlock();

                        if (ret != 0) Thread.Sleep(50);
                        cont++;
                        leituras++;
                    }
                    while ((ret == -22 && leituras <= ciclosPossiveis || ret == -10) && (cronometro.ElapsedMilliseconds < timeOut || timeOut == 0));
                }
                else
                {
                    return VirdiDefinicoes.Error.CAPTURE_TIMEOUT;
                }
                if (ret == -10)
                {
                    return VirdiDefinicoes.Error.CAPTURE_TIMEOUT;
                }
                if (ret == -21)
                {
                    return VirdiDefinicoes.Error.USER_CANCEL;
                }

                if (ret != 0)
                {
                    return 517;
                }
           
                busyIsLock();
                // The current image is written to the temp file before the template is created,
                // and it is loaded back from that file after the loop.
                ASO15_DEF.SFEP_CurrentSaveBMP(nomeArquivoTemporario, 600, 400);
                ret = ASO15_DEF.SFEP_CreateTemplate(ref templateUnico[0]);
                busyUnlock();
                if (ret == -11)
                {
                    return 15;
                }

                if (ret == -1)
                {
                    return 1;
                }
                if (ret != 0)
                {
                    return 517;
                }
                // cont counts every inner read, not every pass, so a first pass that needed 4
                // reads ends the retries. A template below the minimum quality is still kept, and
                // 0 is returned.
                qualidade = calculaQualidade(templateUnico);
            }
            while (qualidade < MetodosExportados.gMinQualidadeBioCad && !(cont > 3));
            cronometro.Stop();

            Bitmap imagem;
            //criar a imagem para ser mandada pra bsp (000s)
            using (Bitmap lida = new Bitmap(nomeArquivoTemporario))
            {
                // Copying into a new Bitmap and disposing the one loaded from the file releases
                // GDI+'s lock on the temp file, so the next capture can overwrite it.
                imagem = new Bitmap(lida);
            }

            // The result is ignored; if cropping fails, the full loaded image is kept.
            ajustaImagem(ref imagem);
     
            addTemplateTemporario(templateUnico, imagem, out phCapturedFIR);

            return 0;
        }

       /// <summary>
       /// Expects three raw 498-byte templates back to back (1494 bytes), which the library merges
       /// into one 498-byte template. Returns 15 when the library call fails or the merged quality
       /// is below gMinQualidadeBioCad. On success the template and image go into the circular
       /// buffer and the slot becomes idTemplateCombinados.
       /// </summary>
       public uint CriarTemplateParaRegistro(byte[] Templates3x, Bitmap Imagem, out uint idTemplateCombinados, out int qualidade)
       {
                byte[] templateUnico = new byte[498];

                int ret = 0;
                qualidade = 0;
                idTemplateCombinados = VALOR_INVALIDO;
                busyIsLock();
                ret = ASO15_DEF.SFEP_GetTemplateForRegister(ref Templates3x[0], ref templateUnico[0]);
                busyUnlock();
                if (ret != 0)
                {
                    return 15; // do que? nao da pra diferenciar...
                    //o espotão nao retorna os erros do get template create | for register (comunicado o problema)
                }
                qualidade = calculaQualidade(templateUnico);
                if (qualidade < MetodosExportados.gMinQualidadeBioCad)
                {
                    return 15;
                }
                addTemplateBuffer(templateUnico, Imagem, out idTemplateCombinados);

                return 0;
       }



       /// <summary>
       /// Removes finger numbers 1 to 10 for the user under a single lock; the result of each
       /// removal is ignored.
       /// </summary>
       public void removerUsuarios(uint userId)
        {
            busyIsLock();
            for (byte num = 1; num <= 10; num++)
            {
                ASO15_DEF.SFEP_RemoveTemplate(userId, num);
            }   
            busyUnlock();
        }


        /// <summary>
        /// Handles below 100 read a buffer slot, 100 reads the temporary slot, and anything else
        /// returns INVALID_HANDLE. With templateUnico true the output is the raw 498 bytes. With
        /// false it is 499 bytes: byte 0 is 0, then the template. quant reports how many records
        /// were written.
        /// </summary>
        public uint getTemplatesData(uint phCapturedFIR, out byte[] template, out int quant, bool templateUnico = true)
        {
            quant = 1;
            template = new byte[templateUnico?498:499];
            template[0] = 0;
            //buffer
            if (phCapturedFIR < TAM_BUFFER_CIRCULAR_AND_ID_TEMP)
            {
                // With templateUnico false and a handle array on the slot, the output is one
                // 499-byte record per used entry: the entry index, then the 498 bytes of the slot
                // that entry names. Example: ids[0]=4 and ids[3]=9 give 998 bytes: [0][slot
                // 4][3][slot 9].
                if(bufferDigital[phCapturedFIR].idsPessoa != null && !templateUnico)
                {
                    uint[] ids = bufferDigital[phCapturedFIR].idsPessoa;
                    quant = CountIdsTemplates(ids);
                    Array.Resize<byte>(ref template, 499 * quant);
                    for (int i = 0, contador = 0; i < 10; i++)
                    {
                        if (ids[i] != VALOR_INVALIDO)
                        {
                            template[contador * 499] = Convert.ToByte(i);
                            // Entries in the array are used directly as buffer indexes, so each
                            // must be a buffer handle below 100.
                            Array.Copy(bufferDigital[ids[i]].Template, 0, template, contador * 499 + 1, 498);
                            contador++;
                        }
                    }

                }
                else
                {
                    // template.Length-498 is 0 for the raw form and 1 for the 499-byte form,
                    // placing the data after the index byte.
                    Array.Copy(bufferDigital[phCapturedFIR].Template, 0, template, template.Length - 498, 498);
                }
            }
            else if (phCapturedFIR == TAM_BUFFER_CIRCULAR_AND_ID_TEMP)//temporario
            {
                Array.Copy(templateTemporario.Template, 0, template, template.Length - 498, 498);
                
            }
            else
            {
                return VirdiDefinicoes.Error.INVALID_HANDLE;
            }
            return  0;
        }

       /// <summary>
       /// Same handle ranges as getTemplatesData, but an out-of-range handle yields a new blank
       /// 600x400 bitmap instead of an error.
       /// </summary>
       public Bitmap getImagem(uint phCapturedFIR)
       {
            //buffer
            if (phCapturedFIR < TAM_BUFFER_CIRCULAR_AND_ID_TEMP)
            {
               return bufferDigital[phCapturedFIR].Imagem;
            }
            else if (phCapturedFIR == TAM_BUFFER_CIRCULAR_AND_ID_TEMP)//temporario
            {
                return templateTemporario.Imagem;
            }
            else
            {
                return new Bitmap(600, 400);
            } 
       }

       /// <summary>
       /// Both inputs are converted to raw 498-byte templates. FULLFIR and TEXTENCODE data skip
       /// their leading finger-index byte. An unknown handle id or an empty text FIR returns 1
       /// without comparing. Otherwise returns 0, and the SDK's result 0 means the two match.
       /// </summary>
       public unsafe uint ComparaTemplates(VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR1, VirdiDefinicoes._UCBioAPI_INPUT_FIR* FIR2, out bool compativeis)
        {
            compativeis = false;
            int num = 0;
            uint valorRET;
            switch (FIR1->Form)
            {
                case  VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE:
                    // The default templateUnico=true gives a raw 498-byte template into the static
                    // temp1.
                    valorRET = getTemplatesData(*FIR1->InputFIR.FIRinBSP, out temp1, out num);
                    if (valorRET != 0) return valorRET;
                    break;
                case VirdiDefinicoes.Type.INPUT_FIR_FORM.FULLFIR:
                    IntPtr p3 = (IntPtr)FIR1->InputFIR.FIR;
                    VirdiDefinicoes.FIR Template1 = (VirdiDefinicoes.FIR)Marshal.PtrToStructure(p3, typeof(VirdiDefinicoes.FIR));
                    byte[] data3 = new byte[Template1.Header.DataLength];
                    // Copies DataLength bytes from unmanaged memory, then takes bytes 1 to 498, so
                    // DataLength must be at least 499.
                    Marshal.Copy((IntPtr)Template1.Data, data3, 0, Convert.ToInt32(Template1.Header.DataLength));
                    Array.Resize<byte>(ref temp1, 498);
                    Array.Copy(data3, 1, temp1, 0, 498);
                    break;
                case VirdiDefinicoes.Type.INPUT_FIR_FORM.TEXTENCODE:
                    IntPtr p4 = (IntPtr)FIR1->InputFIR.FIR;
                    VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE TemplateTxt1 = (VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE)Marshal.PtrToStructure(p4, typeof(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE));
                    string strFIR1 = "";
                    strFIR1 = Marshal.PtrToStringUni((IntPtr)TemplateTxt1.TextFIR);
                    if (strFIR1.Length > 0)
                    {
                        // The decoded bytes have the same layout as FULLFIR data: one leading
                        // byte, then the 498-byte template.
                        byte[] data4 = Convert.FromBase64String(strFIR1);
                        Array.Resize<byte>(ref temp1, 498);
                        Array.Copy(data4, 1, temp1, 0, 498);
                    }
                    else return 1;
                    break;
            }


            switch (FIR2->Form)
            {
                case VirdiDefinicoes.Type.INPUT_FIR_FORM.HANDLE:
                    valorRET = getTemplatesData(*FIR2->InputFIR.FIRinBSP, out temp2, out num);
                    if (valorRET != 0) return valorRET;
                    break;
                case VirdiDefinicoes.Type.INPUT_FIR_FORM.FULLFIR:
                    IntPtr p3 = (IntPtr)FIR2->InputFIR.FIR;
                    VirdiDefinicoes.FIR Template2 = (VirdiDefinicoes.FIR)Marshal.PtrToStructure(p3, typeof(VirdiDefinicoes.FIR));
                    byte[] data3 = new byte[Template2.Header.DataLength];
                    Marshal.Copy((IntPtr)Template2.Data, data3, 0, Convert.ToInt32(Template2.Header.DataLength));
                    Array.Resize<byte>(ref temp2, 498);
                    Array.Copy(data3, 1, temp2, 0, 498);
                    break;
                case VirdiDefinicoes.Type.INPUT_FIR_FORM.TEXTENCODE:
                    IntPtr p4 = (IntPtr)FIR2->InputFIR.FIR;
                    VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE TemplateTxt2 = (VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE)Marshal.PtrToStructure(p4, typeof(VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE));
                    string strFIR2 = "";
                    strFIR2 = Marshal.PtrToStringUni((IntPtr)TemplateTxt2.TextFIR);
                    if (strFIR2.Length > 0)
                    {
                        byte[] data4 = Convert.FromBase64String(strFIR2);
                        Array.Resize<byte>(ref temp2, 498);
                        Array.Copy(data4, 1, temp2, 0, 498);
                    }
                    else return 1;
                    break;
            }

            byte securityLevel = 3;

            Thread.Sleep(50);
            busyIsLock();
            int resultado = ASO15_DEF.SFEP_Match2Template(ref temp1[0], ref temp2[0], securityLevel);
            busyUnlock();

            compativeis = resultado == 0;
            return 0;
        }


        /// <summary>
        /// Any nonzero library result is reported as FASTSEARCH_NOUSER_EXIST.
        /// </summary>
        public uint RemoverTemplate(uint userId, byte fingerId)
        {
            busyIsLock();
            int num = ASO15_DEF.SFEP_RemoveTemplate(userId, fingerId);
            busyUnlock();
            if (num != 0)
            {
                return VirdiDefinicoes.Error.FASTSEARCH_NOUSER_EXIST;
            }
            return 0;
        }

        #endregion// LIDAR COM OS BUFFERS


        /// <summary>
        /// Percentage of nonzero bytes among indexes 1 to Length-3. For example, a 498-byte
        /// template with 48 zero bytes among 496 gives (496-48)*100/496 = 90. Byte 0 and the last
        /// byte are excluded from the count.
        /// </summary>
        public int calculaQualidade(byte[] templates)
        {   
            //calculando só no template original (dentro das 3 extrações)
            int totalPixels = templates.Length - 2;
            int soma = 0;
            for (int x = 1; x < totalPixels; x++)
            {

                if (templates[x] == 0)
                    soma++;

            }

            // Integer division truncates. With all 495 counted bytes zero, (496-495)*100/496 gives
            // 0.
            int porcentagem = (totalPixels - soma) * 100 / totalPixels;

            return porcentagem;
        }

        /// <summary>
        /// Empties every buffer slot and restarts writes at slot 0; the temporary slot and the
        /// library's enrolled store are left as they are.
        /// </summary>
        public uint clearBufferTemplates()
        {
            Array.Clear(bufferDigital, 0, bufferDigital.Length);
            posicaoTemplate = 0;
            return 0;
        }


        //verifica se sensor está com or sem dedo
        public bool haDedoLeitor()
        {
            // Asks the library whether a finger is on the sensor right now; capturaTemplate relies
            // on this before each capture pass.
            busyIsLock();
            bool retorno = ASO15_DEF.SFEP_IsFingerPress();
            busyUnlock();
            return retorno;
        }


        //caso Cadastros sem SDK Especifico
        public void Enroll()
        {
            // Opens the Cadastro form modally with this instance and blocks until it closes.
            UCBioBSP.Telas.Cadastro cadastro = new Cadastro(this);
            cadastro.ShowDialog();
        }



        /// <summary>
        /// Appends the text to Log0.txt in the current directory, creating the file first if
        /// needed. Each line starts with a 12-hour timestamp without an AM/PM marker.
        /// </summary>
        private static void escreve(string texto)
        {

            if (!File.Exists(Directory.GetCurrentDirectory() + "\\Log0.txt")) File.Create(Directory.GetCurrentDirectory() + "\\Log0.txt").Close();
            StreamWriter escrever = File.AppendText(Directory.GetCurrentDirectory() + "\\Log0.txt");
            texto = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff --- ") + texto;
            escrever.WriteLine(texto);
            escrever.Close();

        }

    }
}
