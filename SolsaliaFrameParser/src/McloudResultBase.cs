/*
 * Holds one uplink payload as text fields and turns it into named register values. The constructor
 * stores the logger, payload and device EUI, and refuses a payload that is non-null but empty.
 * GetRegisterValues decodes the bytes as UTF-8, splits them on '|' and pairs each field in order
 * with a fixed sensor name. ToString joins those registers after a "Register: " prefix. MeterId
 * returns the EUI passed in, or an empty string after the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Serilog;
using Serilog.Core;
using LoRaLib;

namespace SolsaliaFrameParser
{
    public class McloudResultBase
    {
        protected readonly byte[] data;
        protected Logger Log { get; set; }

        public string MeterId => devEui;
        protected readonly string devEui= "";
        public McloudResultBase()
        {

        }

        public McloudResultBase(Logger log, byte[] data, string devEui)
        {
            this.Log = log;
            this.Log?.Debug("Creating result for data {@data}", data);
            if (data != null && data.Length < 1)
            {
                throw new ArgumentException(nameof(data));
            }
            this.devEui = devEui;
            this.data = data;
        }

        public virtual List<RegisterValue> GetRegisterValues()
        {
            string text = Encoding.UTF8.GetString(data);
            string[] splitted=text.Split('|');
            string[] names = new string[]
            {
                "PM2, 5",
                "PM10",
                "Temperature",
                "Humidity",
                "Pressure",
                "Altitude",
                "Brightness",
                "Carbon Monoxide(CO)",
                "Nitrogen Dioxide"
            };
            List<RegisterValue> retValue = new List<RegisterValue>();
            // Pairing stops at the shorter list: "12|30|21.5" yields PM2, 5=12, PM10=30 and
            // Temperature=21.5, and any field after the ninth is dropped.
            for (int i=0;i<splitted.Length && i<names.Length;i++)
            {
                retValue.Add(new RegisterValue(names[i],splitted[i]));
            }
            return retValue;
        }
        public override string ToString()
        {
            string retVal = "Register: ";
            foreach (RegisterValue registerValue in GetRegisterValues())
            {
                retVal += registerValue.ToString();
            }
            return retVal;
        }
    }
}
