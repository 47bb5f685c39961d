/*
 * Supplies the default device behaviour for an IEC 1107 session: command strings to read and write
 * the clock and parameters, parsing of clock replies, retry counts, timeouts and baud settings.
 * Every member is virtual, so a device-specific subclass can replace any of them.
 */
using System;
using SOLSALIA.Metering.Base;
using SOLSALIA.Metering.Base.Data;
using SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    public class DefaultIec1107Device: IIec1107DeviceSpecifica
    {
        /// <summary>
        /// A null time provider is replaced by DefaultTimeProvider. The start rate is 300, the
        /// default timeout 5 s, the profile block timeout 15 s and the write command W1.
        /// DataBaudrate stays 0 until it is set.
        /// </summary>
        public DefaultIec1107Device(ITimeProvider timeProvider = null)
        {
            TimeProvider = timeProvider ?? new DefaultTimeProvider();
            StartBaudrate = 300;
            DefaultTimeout = TimeSpan.FromMilliseconds(5000);
            ProfileBlockTimeout = TimeSpan.FromSeconds(15);
            ParameterWriteCommand = WriteCommand.W1;
        }

        public virtual string CreateWriteDateTimeCommand(string password)
        {
            // The password is not used here. The payload is the provider's current time as
            // yyMMddHHmmss followed by four zeros, sent with W2 to address C003.
            return "W2\u0002C003(" + TimeProvider.Now.ToString("yyMMddHHmmss") + "0000)";
        }

        public virtual string CreateReadDateTimeCommand(string password)
        {
            return "R2\u0002C003()";
        }

        /// <summary>
        /// Only W5 sends the password, in a second pair of brackets after the value. Any other enum
        /// value throws.
        /// </summary>
        public virtual string CreateWriteCommand(string id, string value, string password)
        {
            switch (ParameterWriteCommand)
            {
                case WriteCommand.W1:
                    return "W1\x2" + id + "(" + value + ")";
                case WriteCommand.W2:
                    return "W2\x2" + id + "(" + value + ")";
                case WriteCommand.W5:
                    return "W5\x2" + id + "(" + value + ")(" + password + ")";
                default:
                    throw new ArgumentOutOfRangeException("Unknown write command type: " + ParameterWriteCommand);
            }
        }

        /// <summary>
        /// A reply must be exactly 18 characters long, and characters 1 to 16 must all be digits.
        /// Otherwise the result is MinValue. Characters 0 and 17 are not checked. Date and time are
        /// read as yyMMddHHmmss from character 1. Digits that form an impossible date, such as
        /// month 13, make the DateTime constructor throw.
        /// </summary>
        public virtual DateTime ParseDateTime(string rawDateTime)
        {
            if (rawDateTime.Length != 18)
                return DateTime.MinValue;
            
            for (int i = 1; i < 17; i++)
            {
                if (rawDateTime[i] < '0' || rawDateTime[i] > '9')
                    return DateTime.MinValue;
            }

            int year = 2000 + int.Parse(rawDateTime.Substring(1, 2));
            int month = int.Parse(rawDateTime.Substring(3, 2));
            int day = int.Parse(rawDateTime.Substring(5, 2));
            int hour = int.Parse(rawDateTime.Substring(7, 2));
            int minute = int.Parse(rawDateTime.Substring(9, 2));
            int second = int.Parse(rawDateTime.Substring(11, 2));

            int summertime = int.Parse(rawDateTime.Substring(16, 1));
            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
        }

        public virtual DateTime ParseDateTime(string rawDate, string rawTime)
        {
            return TimestampConversion.Parse(rawDate, rawTime);
        }

        public virtual int ReadIdentRetryCount
        {
            get { return 3; }
        }

        public virtual int BccErrorRetryCount
        {
            get { return 3; }
        }

        public virtual bool ReadBlockProfile
        {
            get { return true; }
        }

        public virtual bool AckForB0
        {
            get { return false; }
        }

        /// <summary>
        /// The retry counts and BlockSize above are fixed, so only a subclass can change them.
        /// </summary>
        public virtual int BlockSize
        {
            // value used for one day blocks
            get { return 288; }
        }

        public virtual WriteCommand ParameterWriteCommand { get; set; }

        public virtual TimeSpan DefaultTimeout { get; set; }
        public virtual TimeSpan ProfileBlockTimeout { get; set; }

        public virtual SOLSALIA.Metering.Base.ITimeProvider TimeProvider { get; private set; }

        /// <summary>
        /// Returns 0 for every ident.
        /// </summary>
        public virtual byte GetListId(string ident)
        {
            return 0;
        }

        public virtual int StartBaudrate
        {
            get;
            set;
        }

        public virtual int DataBaudrate
        {
            get;
            set;
        }
    }
}
