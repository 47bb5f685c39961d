using System;
using System.IO;
using SOLSALIA.Metering.MBus.Utils;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    /// Header für die Application Layer lt. OMS.
    /// </summary>
    public class AplHeader : IFrameHeader
    {
        /// <summary>
        /// Control Information (CI) Field.
        /// </summary>
        public byte ControlInformationField { get; set; }

        /// <summary>
        /// Beinhaltet die verschlüsselten Daten.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Prüft ob es sich um einen "Application Layer Header" handelt.
        /// </summary>
        /// <param name="ci">Control Information vom vorher gelesen Blockpräfix.</param>
        /// <returns>True, wenn es sich um einen "Application Layer Header" handelt.</returns>
        public static bool IsAplHeader(byte ci)
        {
            // Accepts exactly the CI values 0x66, 0x70, 0x71 and 0x78; any other value makes Read
            // throw.
            if (ci == 0x66 || // ISO14908.4
                ci == 0x70 || ci == 0x71 || // Wireless MBus Communication
                ci == 0x78) // common header for radio
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lesen des "Application Layer Header".
        /// </summary>
        /// <param name="ci">Control Information vom Block-Präfix.</param>
        /// <param name="stream">Der Stream von dem der Header gelesen werden soll.</param>
        public void Read(byte ci, MemoryStream stream)
        {
            if (!IsAplHeader(ci))
            {
                throw new ArgumentException($"CI = {ci:X2} not supported for APL");
            }

            // Everything from the current position to the end becomes Data, so the stream is left
            // at its end. An exhausted stream yields an empty array.
            var data = new byte[stream.Length - stream.Position];
            stream.Read(data, 0, data.Length);
            Data = data;
        }
    }
}
