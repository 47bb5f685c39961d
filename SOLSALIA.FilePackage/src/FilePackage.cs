/*
 * Reads and writes a zip archive holding package metadata, an optional changelog and any number of
 * content payloads. Save writes the package's own serializable properties to a top-level info.json
 * and the changelog to changelog.txt when it has text. It writes each content item as an info.json
 * plus data.bin pair under a folder built from its name, hardware version and minimal version.
 * Load requires the top-level info.json, attaches the changelog if one is found, and rebuilds each
 * content item from its info.json and the sibling data.bin.
 */
namespace SOLSALIA.FilePackage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Ionic.Zip;

    using Newtonsoft.Json;

    public class FilePackage
    {
        public FilePackage()
        {
            // Content has only a getter, so this list is the one that callers fill before Save and
            // that Load adds to.
            this.Content = new List<ContentFile>();
        }

        public string DeviceType
        {
            get;
            set;
        }

        public string ContentType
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
        /// Kept out of info.json because Save stores it in its own changelog.txt entry.
        /// </summary>
        [JsonIgnore]
        public string Changelog
        {
            get;
            set;
        }

        /// <summary>
        /// Kept out of info.json because each item is written as its own pair of entries.
        /// </summary>
        [JsonIgnore]
        public List<ContentFile> Content { get; }

        public void Save(string filename)
        {
            File.WriteAllBytes(filename, this.Save());
        }

        public static FilePackage Load(string filename)
        {
            return Load(File.ReadAllBytes(filename));
        }

        public static FilePackage Load(byte[] packageContent)
        {
            using (var zip = ZipFile.Read(new MemoryStream(packageContent)))
            {
                // An exact name match, so only the root-level info.json qualifies; nested ones end
                // in "/info.json" and are handled below.
                var infoEntry = zip.Entries.FirstOrDefault(e => e.FileName == "info.json");
                if (infoEntry == null)
                {
                    throw new InvalidDataException("Missing info.json");
                }

                var fp = JsonConvert.DeserializeObject<FilePackage>(ExtractString(infoEntry));

                var changelogEntry = zip.Entries.FirstOrDefault(e => e.FileName == "changelog.txt");
                if (changelogEntry != null)
                {
                    fp.Changelog = ExtractString(changelogEntry);
                }

                // The leading slash excludes the root info.json, so each match marks one content
                // folder.
                var contentInfoFiles = zip.Entries.Where(e => e.FileName.EndsWith("/info.json"));

                foreach (var contentInfoFile in contentInfoFiles)
                {
                    // Strips "/info.json" to get the folder and expects data.bin inside it, e.g.
                    // "fw/1/0/info.json" pairs with "fw/1/0/data.bin".
                    var dataEntry =
                        zip.Entries.FirstOrDefault(
                            de => de.FileName == $"{contentInfoFile.FileName.Substring(0, contentInfoFile.FileName.IndexOf("/info.json"))}/data.bin");

                    if (dataEntry == null)
                    {
                        throw new InvalidDataException("Missing data.bin beside " + contentInfoFile.FileName);
                    }

                    var contentFileInfoText = ExtractString(contentInfoFile);

                    var contentFileInfo = JsonConvert.DeserializeObject<ContentFile>(contentFileInfoText);

                    // Data is not part of the JSON, so it is filled from data.bin after
                    // deserializing.
                    contentFileInfo.Data = ExtractBytes(dataEntry);

                    fp.Content.Add(contentFileInfo);
                }

                return fp;
            }
        }

        public byte[] Save()
        {
            using (var zip = new ZipFile())
            {
                // An empty or whitespace changelog produces no entry, and Load then leaves
                // Changelog unset.
                if (!string.IsNullOrWhiteSpace(this.Changelog))
                {
                    this.CreateEntry(zip, "changelog.txt", this.Changelog);
                }

                this.CreateEntry(zip, "info.json", JsonConvert.SerializeObject(this));

                foreach (var entry in this.Content)
                {
                    // Metadata is checked only when Data is null or empty. An item with non-empty
                    // Data is written without these checks, and an empty but non-null array passes
                    // if all four strings are set.
                    if (entry.Data == null || entry.Data.Length == 0)
                    {
                        if (entry.Data == null || string.IsNullOrWhiteSpace(entry.Version) || string.IsNullOrWhiteSpace(entry.TargetHardwareVersion)
                            || string.IsNullOrWhiteSpace(entry.MinimalPresupposedVersion) || string.IsNullOrWhiteSpace(entry.Name))
                        {
                            throw new InvalidDataException("No data, name, version, hardware version or minimal presupposed version specified.");
                        }
                    }

                    // The entry path nests name, hardware version and minimal version, so two
                    // items that share all three produce the same entry names.
                    this.CreateEntry(zip, $"{entry.Name}\\{entry.TargetHardwareVersion}\\{entry.MinimalPresupposedVersion}\\info.json", JsonConvert.SerializeObject(entry));

                    this.CreateEntry(zip, $"{entry.Name}\\{entry.TargetHardwareVersion}\\{entry.MinimalPresupposedVersion}\\data.bin", entry.Data);
                }

                var memStream = new MemoryStream();
                zip.Save(memStream);

                return memStream.ToArray();
            }
        }

        private void CreateEntry(ZipFile zip, string entryName, string content)
        {
            this.CreateEntry(zip, entryName, Encoding.UTF8.GetBytes(content));
        }

        private void CreateEntry(ZipFile zip, string entryName, byte[] content)
        {
            zip.AddEntry(entryName, content);
        }

        private static string ExtractString(ZipEntry entry)
        {
            return Encoding.UTF8.GetString(ExtractBytes(entry));
        }

        /// <summary>
        /// Extracts the whole decompressed entry into memory and returns its bytes.
        /// </summary>
        private static byte[] ExtractBytes(ZipEntry entry)
        {
            var stream = new MemoryStream();
            entry.Extract(stream);
            return stream.ToArray();
        }
    }
}
