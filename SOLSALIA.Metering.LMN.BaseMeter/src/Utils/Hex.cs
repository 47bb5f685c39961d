namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public static class Hex
    {
        /// <summary>
        /// Converts a hex string into a byte array.
        /// </summary>
        /// <param name="hexString">Hex string to convert.</param>
        /// <returns>Byte array from hex string. Hex can be divided by separators such as '-', ':' or ','.</returns>
        public static byte[] ToByteArray(string hexString)
        {
            hexString = hexString.Replace("0x", string.Empty);
            hexString = hexString.Replace("-", string.Empty);
            hexString = hexString.Replace(":", string.Empty);
            hexString = hexString.Replace(".", string.Empty);
            hexString = hexString.Replace(",", string.Empty);
            hexString = hexString.Replace(";", string.Empty);
            hexString = hexString.Replace("[", string.Empty);
            hexString = hexString.Replace("]", string.Empty);
            hexString = hexString.Replace("{", string.Empty);
            hexString = hexString.Replace("}", string.Empty);

            // Only leading and trailing whitespace is removed here. Spaces between bytes stay in
            // the string that is parsed.
            hexString = hexString.Trim();

            int hexStringLength = hexString.Length;

            var byteArray = new byte[hexStringLength / 2];

            // The input needs an even number of digits after stripping. With an odd count,
            // Substring throws on the last single digit.
            for (int i = 0; i < hexStringLength; i += 2)
            {
                byteArray[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }

            return byteArray;
        }

        /// <summary>
        /// converts a byte array to a hex string
        /// </summary>
        /// <param name="byteArray">The byte array to convert</param>
        /// <param name="separator">An optional separator between each byte</param>
        /// <returns>The byte array converted as hex string</returns>
        public static string ToHexString(List<byte> byteArray, string separator = null)
        {
            // Copies the list to an array and uses the same formatting.
            return ToHexString(byteArray.ToArray(), separator);
        }

        /// <summary>
        /// converts a byte array to a hex string
        /// </summary>
        /// <param name="byteArray">The byte array to convert</param>
        /// <param name="separator">An optional separator between each byte</param>
        /// <returns>The byte array converted as hex string</returns>
        public static string ToHexString(byte[] byteArray, string separator = null)
        {
            // Null and empty both mean bytes are written back to back.
            if (separator == null)
            {
                separator = string.Empty;
            }

            // The capacity only presizes the buffer and ignores separator length. An empty array
            // returns an empty string.
            var packetBuilder = new StringBuilder(byteArray.Length * 2);
            for (int i = 0; i < byteArray.Length; i++)
            {
                // Each byte becomes two lowercase digits, so { 0x0A, 0xFF } with ":" gives
                // "0a:ff".
                packetBuilder.AppendFormat("{0:x2}", byteArray[i]);
                if (!string.IsNullOrEmpty(separator))
                {
                    // The separator goes only between bytes, never after the last one.
                    if (i < byteArray.Length - 1)
                    {
                        packetBuilder.Append(separator);
                    }
                }
            }

            return packetBuilder.ToString();
        }
    }
}
