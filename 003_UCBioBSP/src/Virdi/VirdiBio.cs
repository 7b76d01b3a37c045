/*
 * Builds two preset VirdiDefinicoes records by value: an all-zero init block with UNION400 format,
 * and an ENROLL-purpose FIR header whose DataLength scales with a count.
 */
using System;

namespace UCBioBSP.Virdi
{
    public class VirdiBio
    {
        public VirdiDefinicoes.ucbioapi_init_info_0 getInitInfo()
        {
            // Declared without new, so C# rejects the return unless every field below is assigned;
            // a field added to ucbioapi_init_info_0 needs a line here.
            VirdiDefinicoes.ucbioapi_init_info_0 ucbioapi_Init_Info;
            ucbioapi_Init_Info.StructureType = 0;
            ucbioapi_Init_Info.MaxFingersForEnroll = 0;            
            ucbioapi_Init_Info.NecessaryEnrollNum = 0;            
            ucbioapi_Init_Info.SamplesPerFinger = 0;
            ucbioapi_Init_Info.DefaultTimeout = 0;
            ucbioapi_Init_Info.SecurityLevelForEnroll = 0;
            ucbioapi_Init_Info.SecurityLevelForVerify = 0;
            ucbioapi_Init_Info.SecurityLevelForIdentify = 0;
            ucbioapi_Init_Info.TemplateFormat = VirdiDefinicoes.TEMPLATE_FORMAT.TEMPLATE_FORMAT_UNION400;
            return ucbioapi_Init_Info;
        }

        public unsafe VirdiDefinicoes.FIR_HEADER getFirHeader(int quant, int qualidade)
        {
            VirdiDefinicoes.FIR_HEADER hd;
            hd = new VirdiDefinicoes.FIR_HEADER();
            // 499 bytes per unit, so quant 2 gives 998; a negative quant wraps to a huge uint when
            // unchecked.
            hd.DataLength = (uint)(499 * quant);
            hd.DataType = (ushort)(VirdiDefinicoes.Type.FIR_DATA_TYPE.ENCRYPTED | VirdiDefinicoes.Type.FIR_DATA_TYPE.PROCESSED);
            hd.Purpose = (ushort)VirdiDefinicoes.Type.FIR_PURPOSE.ENROLL;
            hd.Quality = (ushort)qualidade;
            hd.Reserved = 0;
            hd.Version = 1;
            hd.OptionalData = new VirdiDefinicoes.FIR_OPTIONAL_DATA();
            // sizeof the outer FIR_HEADER, 72 bytes in its declared field order; this sizeof is
            // why the method is unsafe.
            hd.Length = (uint)sizeof(VirdiDefinicoes.FIR_HEADER);
            return hd;
        }
    }
}
