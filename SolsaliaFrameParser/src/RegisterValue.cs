/*
 * Holds one named meter register and its reading as text. A reading arrives either as a ready
 * string or as a raw integer plus the medium and qualifier from a frame header. The integer
 * constructors map medium, qualifier and position index to a register name such as "1.8.0" or
 * "7-0:3.2.0*255", then scale the integer by 0.01 into ConvertedValue, which Value falls back to
 * when no string was given.
 */
using System;


namespace SolsaliaFrameParser
{
    public class RegisterValue
    {
        public string Name { get; set; }
        private string value = "";
        private decimal ConvertedValue { get; set; }

        

        /// <summary>
        /// Returns the string passed to the two-argument constructor, or, when that is empty
        /// (always so for the integer constructors), ConvertedValue formatted with
        /// decimal.ToString, which follows the current culture.
        /// </summary>
        public string Value {
            
            get {
                if (this.value == "")
                    return this.ConvertedValue.ToString();
                return this.value;
            }
        }
       /// <summary>
       /// Keeps the creation time only for the string constructor; the integer constructors
       /// overwrite it with the frame time.
       /// </summary>
       public DateTime Timestamp = DateTime.UtcNow;

        public RegisterValue(string name, string value)
        {
            this.Name = name;
            this.value = value;
        }

        /// <summary>
        /// Unsigned path: index selects which register of a multi-value qualifier is meant and must
        /// stay below the count that qualifier carries, or ArgumentOutOfRangeException is thrown;
        /// Medium.None and QualifierElectricity.None leave Name null.
        /// </summary>
        public RegisterValue(Medium medium, byte qualifier, int index, uint val, DateTime timestamp)
        {
            this.Timestamp = timestamp;

            switch (medium)
            {
                case Medium.None:
                    break;
                case Medium.Electricity:
                    switch ((QualifierElectricity)qualifier)
                    {
                        case QualifierElectricity.None:
                            break;
                        case QualifierElectricity._1_8_0:
                            this.Name = "1.8.0";
                            break;
                        case QualifierElectricity._2_8_0:
                            this.Name = "2.8.0";
                            break;
                        case QualifierElectricity._1_8_1__1_8_2:
                            // Index follows value order in the frame: index 0 is the first 4-byte
                            // value, index 1 the second.
                            if (index == 0) {
                                this.Name = "1.8.1";
                            }
                            else if (index == 1) {
                                this.Name = "1.8.2";
                            }
                            else {
                                throw new ArgumentOutOfRangeException("index");
                            }
                            break;
                        case QualifierElectricity._1_8_0__2_8_0:
                            if (index == 0) {
                                this.Name = "1.8.0";
                            }
                            else if (index == 1) {
                                this.Name = "2.8.0";
                            }
                            else {
                                throw new ArgumentOutOfRangeException("index");
                            }
                            break;
                        case QualifierElectricity._1_8_1__1_8_2__2_8_0:
                            if (index == 0) {
                                this.Name = "1.8.1";
                            }
                            else if (index == 1) {
                                this.Name = "1.8.2";
                            }
                            else if (index == 2) {
                                this.Name = "2.8.0";
                            }
                            else {
                                throw new ArgumentOutOfRangeException("index");
                            }
                            break;
                        case QualifierElectricity._LoadProfile:
                            this.Name = $"{index}.5";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case Medium.Gas:
                    this.Name = "7-0:3.2.0*255";
                    break;
                case Medium.Heat:
                    this.Name = "6-0:1.0.0*255";
                    break;
                case Medium.Hotwater:
                    this.Name = "???";
                    break;
                case Medium.Water:
                    this.Name = "8-0:1.0.0*255";
                    break;
                case Medium.HeatCostAllocator:
                    // Multiplying by 100 cancels the 0.01 scaling below, so a raw 42 ends up as 42
                    // rather than 0.42.
                    val *= 100;
                    this.Name = "4-0:1.0.0*255";
                    break;
                case Medium.Temperature:
                    this.Name = "Temperatur";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(medium), medium, null);
            }
           
            // val * 0.01 is computed as double, converted to decimal and rounded to four places to
            // drop binary fraction noise; raw 123456 gives 1234.56.
            this.ConvertedValue = (decimal)(val * 0.01);
            this.ConvertedValue = Math.Round(this.ConvertedValue, 4);
        }

        /// <summary>
        /// Signed path, accepted only for Temperature and None, so a negative reading keeps its
        /// sign: raw -250 becomes -2.5.
        /// </summary>
        public RegisterValue(Medium medium, byte qualifier, int index, int val, DateTime timestamp)
        {
            this.Timestamp = timestamp;

            switch (medium)
            {
                case Medium.None:
                    break;
                case Medium.Temperature:
                    this.Name = "Temperatur";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(medium), medium, null);
            }

            this.ConvertedValue = (decimal)(val * 0.01);
            this.ConvertedValue = Math.Round(this.ConvertedValue, 4);
        }

        public override string ToString()
        {
            // Gives for example "1.8.0: 1234.56 --- "; a null Name from Medium.None concatenates
            // as empty.
            return this.Name + ": " + this.Value + " --- ";
        }
    }
}
