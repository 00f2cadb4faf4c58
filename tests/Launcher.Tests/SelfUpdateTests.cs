/*
 * Runs the launcher's self-update end to end against a local PortalServer. Publish builds a
 * launcher executable of a given version plus every other name in SelfUpdate.Files, zips them into
 * downloads, and signs a release record that points at the zip. Update fetches that record and
 * lets DownloadAndPrepare download, verify and unpack it into a job folder. InstallFiles,
 * Acknowledge and Rollback then run on that job in that order, and Installed hashes the install
 * folder to show that Rollback restores it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Welnolio.Stubs;
using Xunit;

namespace Welnolio.UnitTests
{
    public class SelfUpdateTests : Sandbox
    {
        const string Package = "WELNOLIO-Launcher-Windows-x64.zip";
        readonly string site;
        readonly PortalServer portal;
        readonly List<string> said = new List<string>();
        /// <summary>
        /// Raised before each release is signed, so every Publish carries a higher sequence than
        /// the last, even when the version goes down.
        /// </summary>
        long sequence = ManifestTrust.MinimumSequence;

        public SelfUpdateTests()
        {
            site = Path.Combine(Temp, "portal");
            Directory.CreateDirectory(Path.Combine(site, "api", "launcher", "release"));
            Directory.CreateDirectory(Path.Combine(site, "downloads"));
            portal = new PortalServer(site);
            // The installed launcher starts at 0.1.8, so a later Publish of 0.1.8 counts as no
            // newer release.
            Exe(Data.Root, "0.1.8");
            File.WriteAllText(Path.Combine(Data.Root, "README.txt"), "0.1.8");
        }

        /// <summary>An assembly named as the launcher, carrying the given FileVersion.</summary>
        static void Exe(string folder, string version)
        {
            // The version becomes the assembly version, and AssemblyBuilderAccess.Save writes the
            // assembly into folder without loading it for execution.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("WELNOLIO Launcher") { Version = new Version(version) }, AssemblyBuilderAccess.Save, Directory.CreateDirectory(folder).FullName);
            builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version }));
            // Turns the FileVersion attribute into a version resource in the file, which
            // FileVersionInfo reads after install.
            builder.DefineVersionInfoResource();
            builder.DefineDynamicModule(SelfUpdate.Executable, SelfUpdate.Executable);
            builder.Save(SelfUpdate.Executable);
        }

        /// <summary>Puts a signed release of the version and its package, holding every name in SelfUpdate.Files, on the portal.</summary>
        string Publish(string version)
        {
            string payload = Path.Combine(Temp, "payload-" + version), zip = Path.Combine(site, "downloads", Package);
            Exe(payload, version);
            // Every listed name except the executable is written as "version name", so README.txt
            // reads "0.1.9 README.txt" after install, and any subfolder in a name is created
            // first.
            foreach (string name in SelfUpdate.Files.Where(n => n != SelfUpdate.Executable))
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(payload, name))).FullName, Path.GetFileName(name)),
                    name == "catalog.signed.json" ? Signing.Sign("catalog", "catalog", ManifestTrust.MinimumSequence, new Catalog()) : version + " " + name);
            // ZipFile.CreateFromDirectory throws if the target already exists, so any earlier
            // package is deleted first.
            if (File.Exists(zip)) File.Delete(zip);
            ZipFile.CreateFromDirectory(payload, zip);
            // The zip's size and sha256 go into the signed release, giving the download something
            // to be compared with.
            var release = new LauncherRelease { version = version, platform = "windows-x64", filename = Package, url = "/downloads/" + Package, size = new FileInfo(zip).Length, sha256 = Data.Hash(zip) };
            File.WriteAllText(Path.Combine(site, "api", "launcher", "release", "signed"), Signing.Sign("launcher", "release", ++sequence, release));
            return zip;
        }

        string Update()
        {
            // The absolute path replaces any path in portal.Url, keeping only its scheme, host and
            // port.
            string endpoint = new Uri(new Uri(portal.Url), "/api/launcher/release/signed").AbsoluteUri;
            // said.Add collects every progress message, and the last one is checked when no update
            // is found.
            return SelfUpdate.DownloadAndPrepare(endpoint, false, said.Add, CancellationToken.None);
        }

        static Dictionary<string, string> Installed()
        {
            // Maps each name in SelfUpdate.Files to its hash, or to null when absent, so before
            // and after compare as whole dictionaries.
            return SelfUpdate.Files.ToDictionary(n => n, n => File.Exists(Path.Combine(Data.Root, n)) ? Data.Hash(Path.Combine(Data.Root, n)) : null);
        }

        [Fact]
        public void UpdateIsPreparedInstalledAcknowledgedAndRolledBack()
        {
            Publish("0.1.9");
            var before = Installed();
            // job is the folder DownloadAndPrepare returned, and marker is the update marker in
            // Data.Root.
            string job = Update(), marker = Path.Combine(Data.Root, ".welnolio-update.json");
            SelfUpdate.InstallFiles(job, null);
            // After InstallFiles the job state is launching, the marker exists, and the files
            // already carry the new version.
            Assert.Equal("launching", Data.Read<UpdateJob>(Path.Combine(job, "job.json")).state);
            Assert.True(File.Exists(marker));
            Assert.Equal("0.1.9", FileVersionInfo.GetVersionInfo(Path.Combine(Data.Root, SelfUpdate.Executable)).FileVersion);
            Assert.Equal("0.1.9 README.txt", File.ReadAllText(Path.Combine(Data.Root, "README.txt")));

            // Arguments come in the same form the new launcher receives: --update-complete, then
            // the job folder, where ack.json must appear.
            SelfUpdate.Acknowledge(new[] { "--update-complete", job }, said.Add);
            Assert.True(File.Exists(Path.Combine(job, "ack.json")));

            // Rollback still restores every file to its pre-update hash, and removes the marker,
            // even after the update was acknowledged.
            SelfUpdate.Rollback(job);
            Assert.Equal(before, Installed());
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void UpdateRefusesATamperedPackageAForeignEntryAndNoNewerRelease()
        {
            string zip = Publish("0.1.9");
            byte[] bytes = File.ReadAllBytes(zip);
            // Flips all eight bits of the middle byte, so the package no longer matches the signed
            // hash and Update throws an IOException.
            bytes[bytes.Length / 2] ^= 0xff;
            File.WriteAllBytes(zip, bytes);
            Assert.Contains("повреждён", Assert.Throws<IOException>(() => Update()).Message);

            string foreign = Path.Combine(Temp, "foreign.zip");
            // The archive holds the executable plus a ../ entry that points outside the target
            // folder, and Extract rejects the whole archive.
            using (var archive = ZipFile.Open(foreign, ZipArchiveMode.Create)) { archive.CreateEntry(SelfUpdate.Executable); archive.CreateEntry("../evil.dll"); }
            Assert.Contains("Недопустимое содержимое", Assert.Throws<IOException>(() => SelfUpdate.Extract(foreign, Path.Combine(Temp, "out"))).Message);

            // This release has a higher sequence but version 0.1.8, equal to the installed one, so
            // Update returns null and reports the installed version.
            Publish("0.1.8");
            Assert.Null(Update());
            Assert.Equal("Установлена последняя версия лаунчера — 0.1.8.", said.Last());
        }

        public override void Dispose() { portal.Dispose(); base.Dispose(); }
    }
}
