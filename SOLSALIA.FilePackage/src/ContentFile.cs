/*
 * Describes one payload stored in a package. Its metadata is serialized to JSON, while the raw
 * bytes stay out of the JSON and are stored as a separate entry.
 */
namespace SOLSALIA.FilePackage
{
    using System;

    using Newtonsoft.Json;

    public class ContentFile
    {
        public string Version
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public DateTime Timestamp
        {
            get;
            set;
        }

        /// <summary>
        /// Excluded from JSON so the bytes can be stored as a separate data.bin entry beside the
        /// metadata.
        /// </summary>
        [JsonIgnore]
        public byte[] Data
        {
            get;
            set;
        }

        public string TargetHardwareVersion
        {
            get;
            set;
        } = "0";

        public string MinimalPresupposedVersion
        {
            get;
            set;
        } = "0";
    }
}
