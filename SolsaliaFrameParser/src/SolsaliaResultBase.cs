/*
 * Root of the parsed frame types. It keeps the raw frame bytes and a logger, and reads the version
 * from the top two bits of the first byte. ToString builds a text line from MeterId, Medium, Time
 * and the registers that subclasses supply. When no logger is passed, a verbose Serilog logger is
 * created, so Log is set after this constructor.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Serilog.Core;

namespace SolsaliaFrameParser
{
    public class SolsaliaResultBase
    {
        protected readonly byte[] data;
        protected Logger Log { get; set; }
        public SolsaliaResultBase()
        {

        }

        public SolsaliaResultBase(Logger log, byte[] data)
        {
            if (log == null)
            {
                log = new LoggerConfiguration().MinimumLevel.Verbose().CreateLogger();
            }
            this.Log = log;
            this.Log.Debug("Creating result for data {@data}", data);
            if (data != null && data.Length < 1)
            {
                throw new ArgumentException(nameof(data));
            }
            this.data = data;
        }

        protected byte HeaderRaw => data[0];
        /// <summary>
        /// Bits 7-6 of byte 0, so a first byte of 0x40 gives version 1 and 0x05 gives version 0.
        /// </summary>
        public byte Version => (byte)((HeaderRaw & (byte)Mask.b7_6) >> 6);

        public static int GetVersion(byte[] data)
        {
            return (data[0] & (byte)Mask.b7_6) >> 6;
        }

        /// <summary>
        /// Subclasses must override this, because on the base type it throws, and ToString then
        /// throws too.
        /// </summary>
        public virtual List<RegisterValue> GetRegisterValues()
        {
            throw new ArgumentException();
        }

        public virtual Medium Medium { get; }
        public virtual string MeterId { get; }
        public virtual DateTime Time { get; }

        public override string ToString()
        {
            string retVal = this.MeterId + " ("+this.Medium.ToString()+")"+" - "+this.Time.ToString()+" \t Register: ";
            foreach (RegisterValue registerValue in this.GetRegisterValues())
            {
                retVal += registerValue.ToString();
            }
            return retVal;
        }
        protected enum Mask : byte
        {
            b7_6 = 0b1100_0000,
            b7_5 = 0b1110_0000,
            b5_3 = 0b0011_1000,
            b4_3 = 0b0001_1000,
            b2_0 = 0b0000_0111,
            b1_0 = 0b0000_0011,
        }
    }
}
