/*
 * Tests FilePackage.Save and FilePackage.Load: a package with one content file is zipped, its
 * entry paths are checked, and it is loaded back field by field. A zip without info.json must be
 * rejected.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SOLSALIA.FilePackage;
using Xunit;

namespace Tests.FilePackages
{
    public class FilePackageTests
    {
        [Fact]
        public void SaveAndLoadRoundTrip()
        {
            var package = new FilePackage { DeviceType = "BaseMeter", ContentType = "Firmware", Description = "test", Timestamp = new DateTime(2024, 1, 2, 3, 4, 5), Changelog = "1.2: fixes" };
            package.Content.Add(new ContentFile { Name = "App", Version = "1.2", TargetHardwareVersion = "3", MinimalPresupposedVersion = "1.0", Data = new byte[] { 1, 2, 3, 4 } });

            var zipped = package.Save();

            using (var archive = new ZipArchive(new MemoryStream(zipped)))
            {
                // Each content file is stored under name/target hardware version/minimal
                // presupposed version, as data.bin plus info.json. Version is not part of the
                // path. The package info and changelog sit at the root. Ordinal sorting keeps the
                // order fixed.
                Assert.Equal(new[] { "App/3/1.0/data.bin", "App/3/1.0/info.json", "changelog.txt", "info.json" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            }

            var loaded = FilePackage.Load(zipped);
            Assert.Equal("BaseMeter", loaded.DeviceType);
            Assert.Equal(package.Timestamp, loaded.Timestamp);
            Assert.Equal("1.2: fixes", loaded.Changelog);
            var content = Assert.Single(loaded.Content);
            Assert.Equal("1.2", content.Version);
            Assert.Equal("1.0", content.MinimalPresupposedVersion);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, content.Data);
        }

        [Fact]
        public void LoadWithoutInfoThrows()
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed, which writes
            // the zip directory; ToArray then gives a complete zip.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                archive.CreateEntry("other.txt");
            }

            // The only entry is other.txt, with no info.json, so Load throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => FilePackage.Load(stream.ToArray()));
        }
    }
}
