/*
 * Maps SML attention numbers, held as ObisId values, to names. Each public field is a fixed code,
 * and ToText turns a code back into its name. Every code except Ok and ProcessedLater equals the
 * Error value plus a small offset, and ToText uses that offset as its switch key. Codes with no
 * name come back as their ToHexString text.
 */
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.Sml.Messages
{
    public static class Attention
    {
        /// <summary>
        /// Ok and ProcessedLater are numerically below Error, so ToText must test them before it
        /// subtracts Error.
        /// </summary>
        public static readonly ObisId Ok = (ObisId)0x8181C7C7FD00UL;
        public static readonly ObisId ProcessedLater = (ObisId)0x8181C7C7FD01UL;

        public static readonly ObisId Error = (ObisId)0x8181C7C7FE00UL;
        public static readonly ObisId UnknownSmlIdentifier = (ObisId)0x8181C7C7FE01UL;
        public static readonly ObisId AuthError = (ObisId)0x8181C7C7FE02UL;
        public static readonly ObisId ServerIdNotReachable = (ObisId)0x8181C7C7FE03UL;
        public static readonly ObisId SetParamError = (ObisId)0x8181C7C7FE05UL;
        public static readonly ObisId GetParamError = (ObisId)0x8181C7C7FE06UL;
        public static readonly ObisId UnexpectedMessage = (ObisId)0x8181C7C7FE0DUL;
        public static readonly ObisId SetParamDatatypeError = (ObisId)0x8181C7C7FE0FUL;
        public static readonly ObisId EmptyProfile = (ObisId)0x8181C7C7FE11UL;
        public static readonly ObisId ProfileEndBeforeBegin = (ObisId)0x8181C7C7FE12UL;
        public static readonly ObisId NoDataInTimeRange = (ObisId)0x8181C7C7FE13UL;

        /// <summary>
        /// These three fall inside the same offset range as the codes above, and ToText has a case
        /// for each of them.
        /// </summary>
        public static readonly ObisId BreadcastNotSupported = (ObisId)0x8181C7C7FE0CUL;
        public static readonly ObisId ChecksumError = (ObisId)0x8181C7C7FE0BUL;
        public static readonly ObisId OptionalElementNotSupported = (ObisId)0x8181C7C7FE10UL;

        public static string ToText(ObisId attentionNo)
        {
            if ((ulong)attentionNo == (ulong)Attention.Ok)
                return "OK";
            if ((ulong)attentionNo == (ulong)Attention.ProcessedLater)
                return "ProcessedLater";

            // 0x8181C7C7FE00:
            switch ((ulong)attentionNo - (ulong)Attention.Error)
            {
                // The key is the offset from Error: 0x8181C7C7FE05 minus 0x8181C7C7FE00 gives
                // 0x05, which returns SetParamError. The subtraction is unsigned, so a code
                // smaller than Error wraps to a very large key and falls through to default.
                case 0x00:
                    return "Error";
                case 0x01:
                    return "UnknownSmlIdentifier";
                case 0x02:
                    return "AuthError";
                case 0x03:
                    return "ServerIdNotReachable";
                case 0x05:
                    return "SetParamError";
                case 0x06:
                    return "GetParamError";
                case 0x0D:
                    return "UnexpectedMessage";
                case 0x0F:
                    return "SetParamDatatypeError";
                case 0x10:
                    return "OptionalElementNotSupported";
                case 0x11:
                    return "EmptyProfile";
                case 0x12:
                    return "ProfileEndBeforeBegin";
                case 0x13:
                    return "NoDataInTimeRange";
                case 0x0C:
                    return "BreadcastNotSupported";
                case 0x0B:
                    return "ChecksumError";
                // Codes without a name, including gaps such as offset 0x04, return the ToHexString
                // text instead of throwing.
                default:
                    return attentionNo.ToHexString();
            }
        }
    }
}
