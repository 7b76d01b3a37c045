/*
 * Declares the constants, enums, delegates and record shapes used to talk to a native biometric
 * library: device codes, security levels, error codes in numeric ranges, FIR headers and data,
 * input forms, export and audit records, and window and fast-search option blocks. There are two
 * parallel sets. Types nested in Type (and FastSearch) use managed members such as arrays,
 * strings, classes and delegates. The outer structs hold only value fields, fixed-size blocks and
 * raw pointers, so they can be used with sizeof and pointers, as VirdiBio.getFirHeader does.
 * Structs default to sequential layout, so declaration order sets the memory layout, and
 * same-named types in the two sets differ in field order.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace UCBioBSP.Virdi
{
    public class VirdiDefinicoes
    {
        public const int valorTotal = 448;

        /// <summary>
        /// Managed-side definitions. Its value structs list their members in a different order from
        /// the outer structs of the same name, so the two are never interchangeable as raw memory.
        /// </summary>
        public class Type
        {
            /// <summary>
            /// TRUE and FALSE are the ints 1 and 0 for comparing numeric results; INVALID_HANDLE
            /// shares the value 0 with FALSE.
            /// </summary>
            public const int FALSE = 0;
            public const int INVALID_HANDLE = 0;
            public const int MAX_DEVICE_NUM = 254;
            public const int TRUE = 1;

            /// <summary>
            /// Managed window options with strings, callback classes and a nested class; as a class
            /// with reference fields it has no fixed size and can't be reached through a pointer,
            /// unlike the outer WINDOW_OPTION struct.
            /// </summary>
            public class WINDOW_OPTION
            {
                public string CancelMsg;
                public string CaptionMsg;
                public VirdiDefinicoes.Type.CALLBACK_INFO_0 CaptureCallBackInfo;
                public uint FingerWnd;
                public VirdiDefinicoes.Type.CALLBACK_INFO_1 FinishCallBackInfo;
                public VirdiDefinicoes.Type.WINDOW_OPTION_2 Option2;
                public uint ParentWnd;
                public IntPtr Reserved1;
                public IntPtr Reserved2;
                public uint WindowStyle;
            }

            /// <summary>
            /// Pairs a WINDOW_CALLBACK_0 delegate with an opaque IntPtr; CALLBACK_INFO_1 below has
            /// the same shape for WINDOW_CALLBACK_1.
            /// </summary>
            public class CALLBACK_INFO_0
            {
                public VirdiDefinicoes.Type.WINDOW_CALLBACK_0 CallBackFunction;
                public IntPtr UserCallBackParam;
            }

            public class CALLBACK_INFO_1
            {
                public VirdiDefinicoes.Type.WINDOW_CALLBACK_1 CallBackFunction;
                public IntPtr UserCallBackParam;
            }

            /// <summary>
            /// Arrays of any length; the outer ucbioapi_window_option_2 fixes the same members at
            /// 3, 3 and 10 bytes.
            /// </summary>
            public class WINDOW_OPTION_2
            {
                public byte[] DisableFingerForEnroll;
                public byte[] FPBackColor;
                public byte[] FPForeColor;
                public uint Reserved1;
                public IntPtr Reserved2;
            }

            /// <summary>
            /// 34 byte-sized device codes, listed by name rather than by value. All of them are
            /// distinct: 1 to 13, 18 to 27, 30, 31, 161, 162, 236 and 241 to 246. Check the whole
            /// list before adding a value.
            /// </summary>
            public class DEVICE_NAME
            {
                public const byte FOH01 = 1;
                public const byte FOH01A = 5;
                public const byte FOH01RF = 9;
                public const byte FOH01RFL = 12;
                public const byte FOH02 = 0x16;
                public const byte FOH02_W = 0x17;
                public const byte FOH02C = 0x1b;
                public const byte FOH02CRF = 0x1f;
                public const byte FOH02CSC = 30;
                public const byte FOH02RF = 0x13;
                public const byte FOH02RF_W = 0x19;
                public const byte FOH02SB = 20;
                public const byte FOH02SB_W = 0x1a;
                public const byte FOH02SC = 0x12;
                public const byte FOH02SC_W = 0x18;
                public const byte FOH03 = 3;
                public const byte FOM01 = 2;
                public const byte FOM01A = 6;
                public const byte FPR02 = 7;
                public const byte FPR02LFD = 11;
                public const byte FPR02V30 = 0x15;
                public const byte FPR02V30_W = 0xec;
                public const byte FR100 = 10;
                public const byte FSH01RF = 8;
                public const byte FSH01SC = 13;
                public const byte HAM500 = 4;
                public const byte NUD_FDP02 = 0xf1;
                public const byte NUD_FDU01 = 0xf2;
                public const byte NUD_FDU03 = 0xf5;
                public const byte NUD_FDU05 = 0xf6;
                public const byte NUD_FDU11 = 0xf3;
                public const byte NUD_FPC6410 = 0xa2;
                public const byte NUD_FSC01 = 0xf4;
                public const byte NUD_URU4KB = 0xa1;
            }

            /// <summary>
            /// Ordered scale from LOWEST = 1 to HIGHEST = 9 with NORMAL = 5 in the middle, one step
            /// per name, so a test such as level &gt;= NORMAL follows the names.
            /// </summary>
            public class FIR_SECURITY_LEVEL
            {
                public const int ABOVE_NORMAL = 6;
                public const int BELOW_NORMAL = 4;
                public const int HIGH = 7;
                public const int HIGHER = 8;
                public const int HIGHEST = 9;
                public const int LOW = 3;
                public const int LOWER = 2;
                public const int LOWEST = 1;
                public const int NORMAL = 5;
            }

            /// <summary>
            /// Managed FIR: Data is a byte[] and Header is Type.FIR_HEADER, while the outer FIR
            /// struct holds a byte* and the outer header.
            /// </summary>
            public class FIR
            {
                public byte[] Data;
                public uint Format;
                public VirdiDefinicoes.Type.FIR_HEADER Header;
            }

            /// <summary>
            /// UNKNOWN is 0, the right hand takes 1 to 5 and the left 6 to 10, each in thumb,
            /// index, middle, ring, little order; for example LEFT_INDEX = 5 + 2 = 7.
            /// </summary>
            public enum FINGER_ID
            {
                UNKNOWN = 0,
                RIGHT_THUMB = 1,
                RIGHT_INDEX = 2,
                RIGHT_MIDDLE = 3,
                RIGHT_RING = 4,
                RIGHT_LITTLE = 5,
                LEFT_THUMB = 6,
                LEFT_INDEX = 7,
                LEFT_MIDDLE = 8,
                LEFT_RING = 9,
                LEFT_LITTLE = 10
            }

            /// <summary>
            /// RAW, INTERMEDIATE and PROCESSED use 0 to 2, while ENCRYPTED is the separate bit
            /// 0x10, so it can be ORed with one of them: getFirHeader stores ENCRYPTED | PROCESSED
            /// = 0x12. The enum has no Flags attribute, so such a combination formats as 18, not as
            /// names.
            /// </summary>
            public enum FIR_DATA_TYPE
            {
                RAW = 0,
                INTERMEDIATE = 1,
                PROCESSED = 2,
                ENCRYPTED = 0x10
            }

            /// <summary>
            /// Day comes first, so in sequential layout Day is at offset 0 and Year at 2, the
            /// reverse of the outer FIR_DATE, which starts with Year.
            /// </summary>
            public struct FIR_DATE
            {
                public byte Day;
                public byte Month;
                public ushort Year;
            }

            public enum FIR_FORMAT
            {
                STANDARD = 1
            }

            /// <summary>
            /// Same member names as the outer FIR_HEADER but in alphabetical order, so Length is
            /// not at offset 0 here. getFirHeader builds the outer header, not this one.
            /// </summary>
            public struct FIR_HEADER
            {
                public uint DataLength;
                public ushort DataType;
                public uint Length;
                public VirdiDefinicoes.Type.FIR_OPTIONAL_DATA OptionalData;
                public ushort Purpose;
                public ushort Quality;
                public uint Reserved;
                public ushort Version;
            }

            public struct FIR_OPTIONAL_DATA
            {
                public VirdiDefinicoes.Type.FIR_DATE ExpireDate;
                public VirdiDefinicoes.Type.FIR_DATE IssueDate;
                public uint Length;
                public uint PIN1;
                public uint PIN2;
                public uint Privilege;
                public uint Reserved;
                public uint SiteID;
                public VirdiDefinicoes.Type.FIR_UUID_INFO UUIDInfo;
            }

            /// <summary>
            /// Values 1 to 6 plus UPDATE = 0x10; getFirHeader uses ENROLL = 3. DENTIFY is the
            /// member's actual name and must be referenced as written.
            /// </summary>
            public enum FIR_PURPOSE
            {
                VERIFY = 1,
                DENTIFY = 2,
                ENROLL = 3,
                ENROLL_FOR_VERIFICATION_ONLY = 4,
                ENROLL_FOR_IDENTIFICATION_ONLY = 5,
                AUDIT = 6,
                UPDATE = 0x10
            }

            /// <summary>
            /// Sixteen byte fields declared as UUID1, then UUID10 to UUID16, then UUID2 to UUID9.
            /// In sequential layout UUID10 sits directly after UUID1, so a byte's position does not
            /// match the number in its name. The outer FIR_UUID_INFO keeps the 16 bytes in one
            /// block.
            /// </summary>
            public struct FIR_UUID_INFO
            {
                public uint Index;
                public byte UUID1;
                public byte UUID10;
                public byte UUID11;
                public byte UUID12;
                public byte UUID13;
                public byte UUID14;
                public byte UUID15;
                public byte UUID16;
                public byte UUID2;
                public byte UUID3;
                public byte UUID4;
                public byte UUID5;
                public byte UUID6;
                public byte UUID7;
                public byte UUID8;
                public byte UUID9;
            }

            /// <summary>
            /// Starts at 1, so default(IMG_TYPE) is 0 and matches no member; the same holds for
            /// FIR_FORMAT, INPUT_FIR_FORM, FIR_PURPOSE and TEMPLATE_TYPE.
            /// </summary>
            public enum IMG_TYPE
            {
                RAW = 1,
                BMP = 2,
                JPG = 3
            }

            /// <summary>
            /// The outer INPUT_FIR_FORM has equal values. _UCBioAPI_INPUT_FIR uses this enum, while
            /// INPUT_FIR_H and INPUT_FIR_T use the outer one, so moving a value between them needs
            /// a cast.
            /// </summary>
            public enum INPUT_FIR_FORM
            {
                HANDLE = 2,
                FULLFIR = 3,
                TEXTENCODE = 4
            }

            /// <summary>
            /// Rising strictness from NONE = 0 to HIGHEST = 4, in steps of one.
            /// </summary>
            public enum LIVE_DETECT_LEVEL
            {
                LIVE_DETECT_LEVEL_NONE = 0,
                LIVE_DETECT_LEVEL_TOUTCH_ONLY = 1,
                LIVE_DETECT_LEVEL_LOW = 2,
                LIVE_DETECT_LEVEL_HIGH = 3,
                LIVE_DETECT_LEVEL_HIGHEST = 4
            }

            /// <summary>
            /// Duplicates the outer TEMPLATE_FORMAT value for value; ucbioapi_init_info_0 and
            /// getInitInfo use the outer enum.
            /// </summary>
            public enum TEMPLATE_FORMAT
            {
                TEMPLATE_FORMAT_UNION400 = 0,
                TEMPLATE_FORMAT_ISO500 = 1,
                TEMPLATE_FORMAT_ISO600 = 2
            }

            /// <summary>
            /// Each value equals the number in its name: 0x100 = 256 and 0x140 = 320, the rest in
            /// decimal.
            /// </summary>
            public enum TEMPLATE_TYPE
            {
                SIZE256 = 0x100,
                SIZE320 = 0x140,
                SIZE400 = 400,
                SIZE500 = 500,
                SIZE600 = 600,
                SIZE800 = 800
            }

            /// <summary>
            /// Both callback shapes take their parameter block by ref, so a change the callback
            /// makes to its fields is seen by the caller's copy. They also take an opaque IntPtr
            /// and return a uint.
            /// </summary>
            public delegate uint WINDOW_CALLBACK_0(ref VirdiDefinicoes.Type.WINDOW_CALLBACK_PARAM_0 pParam0, IntPtr pUserParam);

            public delegate uint WINDOW_CALLBACK_1(ref VirdiDefinicoes.Type.WINDOW_CALLBACK_PARAM_1 pParam1, IntPtr pUserParam);

            /// <summary>
            /// ImageBuf is a bare IntPtr and the struct carries no length or dimensions for it.
            /// </summary>
            public struct WINDOW_CALLBACK_PARAM_0
            {
                public uint DeviceError;
                public IntPtr ImageBuf;
                public uint Quality;
                public uint Reserved1;
                public uint Reserved2;
                public uint Reserved3;
                public uint Reserved4;
                public uint Reserved5;
                public uint Reserved6;
                public uint Reserved7;
                public uint Reserved8;
                public IntPtr ReservedPtr;
            }

            /// <summary>
            /// StartTime is declared last, after Result and ReservedPtr, so in memory it does not
            /// sit next to CapTime and EndTime.
            /// </summary>
            public struct WINDOW_CALLBACK_PARAM_1
            {
                public uint CapTime;
                public uint EndTime;
                public uint Reserved1;
                public uint Reserved2;
                public uint Reserved3;
                public uint Reserved4;
                public uint Reserved5;
                public uint Reserved6;
                public uint Reserved7;
                public uint Reserved8;
                public IntPtr ReservedPtr;
                public uint Result;
                public uint StartTime;
            }
        }

        /// <summary>
        /// FP_INFO is 16 bytes, because two padding bytes after SampleNumber align Reserved1. The
        /// outer ucbioapi_fastsearch_fp_info lacks both reserved fields and is 8 bytes, so arrays
        /// of the two types have different strides.
        /// </summary>
        public class FastSearch
        {
            public struct FP_INFO
            {
                public uint ID;
                public byte FingerID;
                public byte SampleNumber;
                public uint Reserved1;
                public uint Reserved2;
            }
        }

        /// <summary>
        /// Codes fall in ranges of 0x100 set by the BASE_ constants (GENERAL 0, INIT 0x100, DEVICE
        /// 0x200, UI 0x300, FASTSEARCH 0x400, OPTIONAL 0x500, SMARTCARD 0x600), so code &amp;
        /// 0xFF00 gives the range, e.g. 0x405 &amp; 0xFF00 = 0x400. The bases are protected, and
        /// every public code is a literal rather than base plus offset, so editing a base moves no
        /// code.
        /// </summary>
        public class Error
        {
            public const int ALREADY_PROCESSED = 6;
            protected const int BASE_DEVICE = 0x200;
            protected const int BASE_FASTSEARCH = 0x400;
            protected const int BASE_GENERAL = 0;
            protected const int BASE_INIT = 0x100;
            protected const int BASE_OPTIONAL = 0x500;
            protected const int BASE_SMARTCARD = 0x600;
            protected const int BASE_UI = 0x300;
            public const int CAPTURE_FAKE_SUSPICIOUS = 0x304;
            public const int CAPTURE_TIMEOUT = 0x303;
            public const int DATA_PROCESS_FAIL = 9;
            public const int DEVICE_ALREADY_OPENED = 0x204;
            public const int DEVICE_BRIGHTNESS = 0x206;
            public const int DEVICE_CONTRAST = 0x207;
            /// <summary>
            /// Some codes are written in decimal: DEVICE_GAIN 520 = 0x208, INIT_SECULEVELFORENROLL
            /// 260 = 0x104, USER_CANCEL 769 = 0x301 and USER_BACK 770 = 0x302, each inside its
            /// range.
            /// </summary>
            public const int DEVICE_GAIN = 520;
            public const int DEVICE_NOT_OPENED = 0x205;
            public const int DEVICE_OPEN_FAIL = 0x201;
            public const int ENCRYPTED_DATA_ERROR = 12;
            public const int ENROLL_EVENT_HOLD = 0x306;
            public const int ENROLL_EVENT_MATCH_FAILED = 0x30a;
            public const int ENROLL_EVENT_PLACE = 0x305;
            public const int ENROLL_EVENT_PLACE_AGAIN = 0x308;
            public const int ENROLL_EVENT_PROCESS = 0x309;
            public const int ENROLL_EVENT_REMOVE = 0x307;
            public const int EXPIRED_VERSION = 0x12;
            public const int EXTRACTION_OPEN_FAIL = 7;
            public const int FASTSEARCH_DUPLICATED_ID = 0x406;
            public const int FASTSEARCH_IDENTIFY_FAIL = 0x405;
            public const int FASTSEARCH_IDENTIFY_STOP = 0x407;
            public const int FASTSEARCH_INIT_FAIL = 0x401;
            public const int FASTSEARCH_LOAD_DB = 0x403;
            public const int FASTSEARCH_NOUSER_EXIST = 0x408;
            public const int FASTSEARCH_SAVE_DB = 0x402;
            public const int FASTSEARCH_UNKNOWN_VER = 0x404;
            public const int FUCTION_NOT_SUPPORTED = 0x16;
            public const int FUNCTION_FAIL = 4;
            public const int INIT_LIVEDETECTLEVE = 0x10a;
            public const int INIT_MAXFINGERFORENROLL = 0x101;
            public const int INIT_NECESSARYENROLLNUM = 0x102;
            public const int INIT_RESERVED1 = 0x107;
            public const int INIT_RESERVED2 = 0x108;
            public const int INIT_SAMPLESPERFINGER = 0x103;
            public const int INIT_SECULEVELFORENROLL = 260;
            public const int INIT_SECULEVELFORIDENTIFY = 0x106;
            public const int INIT_SECULEVELFORVERIFY = 0x105;
            public const int INIT_TEMPLATE_FORMAT = 0x109;
            public const int INTERNAL_CHECKSUM_FAIL = 11;
            public const int INVALID_DEVICE_ID = 0x202;
            public const int INVALID_HANDLE = 1;
            public const int INVALID_MINSIZE = 0x10;
            public const int INVALID_PARAMETER = 0x15;
            public const int INVALID_POINTER = 2;
            public const int INVALID_SAMPLESPERFINGER = 0x13;
            public const int INVALID_TEMPLATE = 0x11;
            public const int INVALID_TYPE = 3;
            public const int MUST_BE_PROCESSED_DATA = 10;
            public const int NONE = 0;
            public const int OPTIONAL_EXPIRE_DATE_FAIL = 0x505;
            public const int OPTIONAL_PIN1_FAIL = 0x502;
            public const int OPTIONAL_PIN2_FAIL = 0x503;
            public const int OPTIONAL_SITEID_FAIL = 0x504;
            public const int OPTIONAL_UUID_FAIL = 0x501;
            public const int SMARTCARD_FUNCTION_FAILED = 0x601;
            public const int SMARTCARD_NOT_SUPPORTED_DEVICE = 0x602;
            public const int SMARTCARD_NOT_SUPPORTED_FIRMWARE = 0x603;
            public const int STRUCTTYPE_NOT_MATCHED = 5;
            public const int UNKNOWN_FORMAT = 13;
            public const int UNKNOWN_INPUTFORMAT = 20;
            public const int UNKNOWN_VERSION = 14;
            public const int USER_BACK = 770;
            public const int USER_CANCEL = 769;
            public const int VALIDITY_FAIL = 15;
            public const int VERIFICATION_OPEN_FAIL = 8;
            public const int WRONG_DEVICE_ID = 0x203;
        }

        /// <summary>
        /// Blittable FIR. Data is a raw pointer that the struct does not manage, so copying the
        /// struct copies only the pointer and both copies reach the same bytes. _UCBioAPI_FIR has
        /// the same three fields in the same order.
        /// </summary>
        public struct FIR
        {
            public uint Format;
            public VirdiDefinicoes.FIR_HEADER Header;
            public unsafe byte* Data;
        }

        /// <summary>
        /// Four bytes: Year at offset 0, Month at 2, Day at 3.
        /// </summary>
        public struct FIR_DATE
        {
            public ushort Year;
            public byte Month;
            public byte Day;
        }

        /// <summary>
        /// 72 bytes in declared order: Length 0, DataLength 4, Version 8, DataType 10, Purpose 12,
        /// Quality 14, OptionalData 16 to 68, Reserved 68. getFirHeader stores this size in Length,
        /// so reordering or adding fields changes the value it writes.
        /// </summary>
        public struct FIR_HEADER
        {
            public uint Length;
            public uint DataLength;
            public ushort Version;
            public ushort DataType;
            public ushort Purpose;
            public ushort Quality;
            public VirdiDefinicoes.FIR_OPTIONAL_DATA OptionalData;
            public uint Reserved;
        }

        /// <summary>
        /// 52 bytes: Length 0, UUIDInfo 4 to 24, PIN1 24, PIN2 28, Privilege 32, SiteID 36,
        /// IssueDate 40, ExpireDate 44, Reserved 48.
        /// </summary>
        public struct FIR_OPTIONAL_DATA
        {
            public uint Length;
            public VirdiDefinicoes.FIR_UUID_INFO UUIDInfo;
            public uint PIN1;
            public uint PIN2;
            public uint Privilege;
            public uint SiteID;
            public VirdiDefinicoes.FIR_DATE IssueDate;
            public VirdiDefinicoes.FIR_DATE ExpireDate;
            public uint Reserved;
        }

        /// <summary>
        /// IsWideChar is a one-byte bool here but a four-byte int in _UCBioAPI_FIR_TEXTENCODE.
        /// Padding puts the pointer at the same offset in both, but only the flag's first byte is
        /// read through this type. TextFIR points at a fixed 1024-byte TextFIR block, not an
        /// open-ended char* as in FIR_TEXTENCODE_ex.
        /// </summary>
        public struct FIR_TEXTENCODE
        {
            public bool IsWideChar;
            public unsafe VirdiDefinicoes.TextFIR* TextFIR;
        }

        public struct FIR_TEXTENCODE_ex
        {
            public bool IsWideChar;
            public unsafe char* TextFIR;
        }

        /// <summary>
        /// Index plus a 16-byte block, 20 bytes in all, with the block starting at offset 4.
        /// </summary>
        public struct FIR_UUID_INFO
        {
            public uint Index;
            public UuidBuffer UUID;

            /// <summary>
            /// Size = 0x10 makes the struct 16 bytes though it names a single byte. The other bytes
            /// are reached by pointer arithmetic from FixedElementField's address, and any index
            /// must stay below 16.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 0x10)]
            [UnsafeValueType]
            public struct UuidBuffer
            {
                public byte FixedElementField;
            }
        }

        public enum INPUT_FIR_FORM
        {
            HANDLE = 2,
            FULLFIR = 3,
            TEXTENCODE = 4
        }

        /// <summary>
        /// INPUT_FIR_H and INPUT_FIR_T are identical in shape: a Form and a pointer typed to
        /// FIR_TEXTENCODE whatever Form holds, unlike _UCBioAPI_INPUT_FIR, whose union gives one
        /// pointer view per kind.
        /// </summary>
        public struct INPUT_FIR_H
        {
            public VirdiDefinicoes.INPUT_FIR_FORM Form;
            public unsafe VirdiDefinicoes.FIR_TEXTENCODE* InputFIR;
        }

        public struct INPUT_FIR_T
        {
            public VirdiDefinicoes.INPUT_FIR_FORM Form;
            public unsafe VirdiDefinicoes.FIR_TEXTENCODE* InputFIR;
        }

        /// <summary>
        /// Eleven one-byte fields back to back, 11 bytes in all; FINGER_ID also has eleven values,
        /// 0 through 10.
        /// </summary>
        public struct SAMPLE_COUNT
        {
            public byte Unknown;
            public byte RT;
            public byte RI;
            public byte RM;
            public byte RR;
            public byte RL;
            public byte LT;
            public byte LI;
            public byte LM;
            public byte LR;
            public byte LL;
        }

        /// <summary>
        /// 16 bytes: ID takes 4, SampleCount 11, and one padding byte rounds to uint alignment.
        /// </summary>
        public struct SAMPLE_INFO
        {
            public uint ID;
            public VirdiDefinicoes.SAMPLE_COUNT SampleCount;
        }

        public enum TEMPLATE_FORMAT
        {
            TEMPLATE_FORMAT_UNION400 = 0,
            TEMPLATE_FORMAT_ISO500 = 1,
            TEMPLATE_FORMAT_ISO600 = 2
        }

        /// <summary>
        /// The block is 1024 bytes, which is 512 C# chars of two bytes each, so a char index from
        /// FixedElementField's address must stay below 512.
        /// </summary>
        public struct TextFIR
        {
            public TextBuffer valor;

            [StructLayout(LayoutKind.Sequential, Size = 0x400)]
            [UnsafeValueType]
            public struct TextBuffer
            {
                public char FixedElementField;
            }
        }

        /// <summary>
        /// ParentWnd and FingerWnd are pointer-sized here but uint in _UCBioAPI_WINDOW_OPTION, so
        /// the two layouts match only where pointers are 4 bytes. Capture and finish callbacks both
        /// use ucbioapi_fastsearch_callback_info_0.
        /// </summary>
        public struct WINDOW_OPTION
        {
            public uint Length;
            public uint WindowStyle;
            public UIntPtr ParentWnd;
            public IntPtr FingerWnd;
            public VirdiDefinicoes.ucbioapi_fastsearch_callback_info_0 CaptureCallBackInfo;
            public VirdiDefinicoes.ucbioapi_fastsearch_callback_info_0 FinishCallBackInfo;
            public unsafe char* CaptionMsg;
            public unsafe char* CancelMsg;
            public unsafe VirdiDefinicoes.ucbioapi_window_option_2* Option2;
        }

        /// <summary>
        /// Holds its image through a pointer and has no SamplesPerFinger; ucbioapi_audit_data
        /// embeds the image record by value and adds that byte.
        /// </summary>
        public struct _UCBioAPI_AUDIT_DATA
        {
            public uint Length;
            public byte FingerID;
            public unsafe VirdiDefinicoes._UCBioAPI_IMAGE_DATA* Image;
        }

        /// <summary>
        /// Pointer chain: AuditData leads to audit records, each of which leads through Image to
        /// raw bytes. No level records who owns the memory, and copying any struct copies only its
        /// pointers.
        /// </summary>
        public struct _UCBioAPI_EXPORT_AUDIT_DATA
        {
            public uint Length;
            public byte FingerNum;
            public byte SamplesPerFinger;
            public uint ImageWidth;
            public uint ImageHeight;
            public unsafe VirdiDefinicoes._UCBioAPI_AUDIT_DATA* AuditData;
            public uint Reserved;
        }

        /// <summary>
        /// Pointer chain FingerInfo → _UCBioAPI_FINGER_BLOCK → Template → _UCBioAPI_TEMPLATE_BLOCK
        /// → Data. Each level pairs a Length with a raw pointer the struct does not free.
        /// </summary>
        public struct _UCBioAPI_EXPORT_DATA
        {
            public uint Length;
            public uint TemplateType;
            public byte FingerNum;
            public byte DefaultFingerID;
            public byte SamplesPerFinger;
            public byte Reserved;
            public unsafe VirdiDefinicoes._UCBioAPI_FINGER_BLOCK* FingerInfo;
        }

        public struct _UCBioAPI_FINGER_BLOCK
        {
            public uint Length;
            public byte FingerID;
            public unsafe VirdiDefinicoes._UCBioAPI_TEMPLATE_BLOCK* Template;
        }

        public struct _UCBioAPI_FIR
        {
            public uint Format;
            public VirdiDefinicoes.FIR_HEADER Header;
            public unsafe byte* Data;
        }

        public struct _UCBioAPI_FIR_TEXTENCODE
        {
            public int IsWideChar;
            public unsafe char* TextFIR;
        }

        public struct _UCBioAPI_IMAGE_DATA
        {
            public uint Length;
            public unsafe byte* Data;
        }

        /// <summary>
        /// Uses Type.INPUT_FIR_FORM, not the outer enum, next to the pointer union.
        /// </summary>
        public struct _UCBioAPI_INPUT_FIR
        {
            public VirdiDefinicoes.Type.INPUT_FIR_FORM Form;
            public VirdiDefinicoes._UnionFIR InputFIR;
        }

        public struct _UCBioAPI_TEMPLATE_BLOCK
        {
            public uint Length;
            public unsafe byte* Data;
        }

        public struct _UCBioAPI_WINDOW_OPTION
        {
            public uint Length;
            public uint WindowStyle;
            public uint ParentWnd;
            public uint FingerWnd;
            public VirdiDefinicoes.ucbioapi_fastsearch_callback_info_0 CaptureCallBackInfo;
            public VirdiDefinicoes.ucbioapi_fastsearch_callback_info_0 FinishCallBackInfo;
            public unsafe char* CaptionMsg;
            public unsafe char* CancelMsg;
            public unsafe VirdiDefinicoes.ucbioapi_window_option_2* Option2;
        }

        /// <summary>
        /// All three pointers overlap at offset 0, so the union is one pointer wide and writing any
        /// field replaces the others. Which view is valid has to come from outside the union, such
        /// as the Form field beside it in _UCBioAPI_INPUT_FIR.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct _UnionFIR
        {
            [FieldOffset(0)]
            public unsafe uint* FIRinBSP;
            [FieldOffset(0)]
            public unsafe void* FIR;
            [FieldOffset(0)]
            public unsafe VirdiDefinicoes._UCBioAPI_FIR_TEXTENCODE* TextFIR;
        }

        public struct ucbioapi_audit_data
        {
            public uint Length;
            public byte FingerID;
            public byte SamplesPerFinger;
            public VirdiDefinicoes.ucbioapi_image_data Image;
        }

        /// <summary>
        /// Six uints, 24 bytes.
        /// </summary>
        public struct ucbioapi_device_info_0
        {
            public uint StructureType;
            public uint ImageWidth;
            public uint ImageHeight;
            public uint Brightness;
            public uint Contrast;
            public uint Gain;
        }

        /// <summary>
        /// 496 bytes: NameID 0, Instance 2, Name 4 to 68, Description 68 to 324, Dll 324 to 388,
        /// Sys 388 to 452, Brightness 452, Contrast 456, Gain 460, Reserved 464 to 496.
        /// </summary>
        public struct ucbioapi_deviceinfoex
        {
            public short NameID;
            public ushort Instance;
            public NameBuffer Name;
            public DescriptionBuffer Description;
            public DllBuffer Dll;
            public SysBuffer Sys;
            public uint Brightness;
            public uint Contrast;
            public uint Gain;
            public ReservedBlock Reserved;

            /// <summary>
            /// sbyte blocks sized by the Size attribute: Description 256 bytes, Dll, Name and Sys
            /// 64 each. Reads through FixedElementField's address must stop inside that size.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 0x100), UnsafeValueType]
            public struct DescriptionBuffer
            {
                public sbyte FixedElementField;
            }

            [StructLayout(LayoutKind.Sequential, Size = 0x40), UnsafeValueType]
            public struct DllBuffer
            {
                public sbyte FixedElementField;
            }

            [StructLayout(LayoutKind.Sequential, Size = 0x40), UnsafeValueType]
            public struct NameBuffer
            {
                public sbyte FixedElementField;
            }


            /// <summary>
            /// 32 bytes, room for eight uints.
            /// </summary>
            [UnsafeValueType, StructLayout(LayoutKind.Sequential, Size = 0x20)]
            public struct ReservedBlock
            {
                public uint FixedElementField;
            }

            [UnsafeValueType, StructLayout(LayoutKind.Sequential, Size = 0x40)]
            public struct SysBuffer
            {
                public sbyte FixedElementField;
            }
        }

        /// <summary>
        /// Managed counterpart of ucbioapi_deviceinfoex, with strings instead of fixed blocks and
        /// eight separate Reserved uints matching the 32-byte ReservedBlock. Its string fields give
        /// it no fixed size and no pointer access.
        /// </summary>
        public struct ucbioapi_deviceinfoex2
        {
            public short NameID;
            public ushort Instance;
            public string Name;
            public string Description;
            public string Dll;
            public string Sys;
            public uint Brightness;
            public uint Contrast;
            public uint Gain;
            public uint Reserved1;
            public uint Reserved2;
            public uint Reserved3;
            public uint Reserved4;
            public uint Reserved5;
            public uint Reserved6;
            public uint Reserved7;
            public uint Reserved8;
        }

        /// <summary>
        /// Same chain as _UCBioAPI_EXPORT_AUDIT_DATA, except AuditData points at
        /// ucbioapi_audit_data, whose image record is embedded rather than pointed to.
        /// </summary>
        public struct ucbioapi_export_audit_data
        {
            public uint Length;
            public byte FingerNum;
            public byte SamplesPerFinger;
            public uint ImageWidth;
            public uint ImageHeight;
            public unsafe VirdiDefinicoes.ucbioapi_audit_data* AuditData;
            public uint Reserved;
        }

        /// <summary>
        /// Same layout as _UCBioAPI_EXPORT_DATA. Here the finger block's pointer is named
        /// TemplateInfo and leads to ucbioapi_template_block.
        /// </summary>
        public struct ucbioapi_export_data
        {
            public uint Length;
            public uint TemplateType;
            public byte FingerNum;
            public byte DefaultFingerID;
            public byte SamplesPerFinger;
            public byte Reserved;
            public unsafe VirdiDefinicoes.ucbioapi_finger_block* FingerInfo;
        }

        /// <summary>
        /// The callback is an untyped void*. A delegate such as Type.WINDOW_CALLBACK_0 must first
        /// become a function pointer, e.g. via Marshal.GetFunctionPointerForDelegate, and the
        /// delegate must stay reachable for as long as the pointer may be called.
        /// </summary>
        public struct ucbioapi_fastsearch_callback_info_0
        {
            public uint CallBackType;
            public unsafe void* CallBackFunction;
            public unsafe void* UserCallBackParam;
        }

        /// <summary>
        /// TotalCount, MatchedIndex and MatchedScore, then three reserved uints and a reserved
        /// pointer.
        /// </summary>
        public struct ucbioapi_fastsearch_callback_param_0
        {
            public uint TotalCount;
            public uint MatchedIndex;
            public uint MatchedScore;
            public uint Reserved1;
            public uint Reserved2;
            public uint Reserved3;
            public unsafe void* Reserved4;
        }

        /// <summary>
        /// 8 bytes: ID, two bytes, and two bytes of padding.
        /// </summary>
        public struct ucbioapi_fastsearch_fp_info
        {
            public uint ID;
            public byte FingerID;
            public byte SampleNumber;
        }

        /// <summary>
        /// byte[] makes this a managed struct, so it has no sizeof and no pointer type, unlike
        /// SAMPLE_INFO with its fixed 11-byte SampleCount.
        /// </summary>
        public struct ucbioapi_fastsearch_sample_info
        {
            public uint ID;
            public byte[] SampleCount;
        }

        public struct ucbioapi_finger_block
        {
            public uint Length;
            public byte FingerID;
            public unsafe VirdiDefinicoes.ucbioapi_template_block* TemplateInfo;
        }

        /// <summary>
        /// Length plus raw pointer; copying the struct shares the bytes.
        /// </summary>
        public struct ucbioapi_fir_payload
        {
            public uint Length;
            public unsafe byte* Data;
        }

        public struct ucbioapi_image_data
        {
            public uint Length;
            public unsafe byte* Data;
        }

        /// <summary>
        /// Nine four-byte fields, 36 bytes, since the enum is int-backed. getInitInfo assigns each
        /// field, so all must stay assignable.
        /// </summary>
        public struct ucbioapi_init_info_0
        {
            public uint StructureType;
            public uint MaxFingersForEnroll;
            public uint NecessaryEnrollNum;
            public uint SamplesPerFinger;
            public uint DefaultTimeout;
            public uint SecurityLevelForEnroll;
            public uint SecurityLevelForVerify;
            public uint SecurityLevelForIdentify;
            public VirdiDefinicoes.TEMPLATE_FORMAT TemplateFormat;
        }

        public struct ucbioapi_template_block
        {
            public uint Length;
            public unsafe byte* Data;
        }

        /// <summary>
        /// Four ushorts, 8 bytes.
        /// </summary>
        public struct ucbioapi_version
        {
            public ushort Major1;
            public ushort Major2;
            public ushort Minor1;
            public ushort Minor2;
        }

        /// <summary>
        /// FPForeColor 0 to 3, FPBackColor 3 to 6, DisableFingerForEnroll 6 to 16, Reserved1 16 to
        /// 32, Reserved2 at 32. That is 40 bytes with 8-byte pointers and 36 with 4-byte ones.
        /// </summary>
        public struct ucbioapi_window_option_2
        {
            public ForeColorBuffer FPForeColor;
            public BackColorBuffer FPBackColor;
            public DisableFingerBuffer DisableFingerForEnroll;
            public ReservedBlock Reserved1;
            public unsafe void* Reserved2;
            
            /// <summary>
            /// 10-byte block; any index from FixedElementField must stay below 10.
            /// </summary>
            [UnsafeValueType, StructLayout(LayoutKind.Sequential, Size = 10)]
            public struct DisableFingerBuffer
            {
                public byte FixedElementField;
            }

            /// <summary>
            /// Three-byte block, the same as ForeColorBuffer below.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 3), UnsafeValueType]
            public struct BackColorBuffer
            {
                public byte FixedElementField;
            }

            [StructLayout(LayoutKind.Sequential, Size = 3), UnsafeValueType]
            public struct ForeColorBuffer
            {
                public byte FixedElementField;
            }

            /// <summary>
            /// 16 bytes, four uints; its uint element keeps it 4-byte aligned, which sets its
            /// offset to 16.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 0x10), UnsafeValueType]
            public struct ReservedBlock
            {
                public uint FixedElementField;
            }
        }
    }
}
