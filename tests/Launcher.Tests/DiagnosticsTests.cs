/*
 * Tests log export and cleanup against a game log folder under LocalApplicationData, which the
 * constructor redirects into the sandbox. ExportLogs must zip only the game log, launcher.log and
 * READ-ME.txt. Inside the zip, password and token values, the long numeric id and the home path
 * must be masked. CleanLogs must delete logs last written more than fourteen days ago and return
 * how many it removed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Welnolio.UnitTests
{
    public class DiagnosticsTests : Sandbox
    {
        readonly string logs;

        /// <summary>LocalApplicationData (XDG_DATA_HOME under Mono) is moved into the sandbox.</summary>
        public DiagnosticsTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Temp, "home"));
            logs = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DayZ")).FullName;
        }

        [Fact]
        public void ExportLogsZipsTheLogsWithSecretsHidden()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // One line holds each kind of value that must be masked: a -password value, a token
            // value, a long numeric id and a path under the user's home folder.
            File.WriteAllText(Path.Combine(logs, "DayZ_x64_2026-12-15.RPT"), "-password=hunter2 token=abc123 76561198000000001 " + home + "/DayZ");
            File.WriteAllText(Path.Combine(logs, "notes.txt"), "not a log");
            // This goes to launcher.log, so masking of rconpassword is checked in the launcher's
            // own log as well.
            Data.Log("rconpassword swordfish");
            using (ZipArchive zip = ZipFile.OpenRead(Data.ExportLogs()))
            {
                // notes.txt is missing from the expected list, so a file without a log extension
                // is skipped, and the entry order is asserted too.
                Assert.Equal(new[] { "DayZ_x64_2026-12-15.RPT", "launcher.log", "READ-ME.txt" }, zip.Entries.Select(e => e.FullName));
                string text = string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
                foreach (string secret in new[] { "hunter2", "abc123", "swordfish", "76561198000000001", home + "/" })
                    Assert.DoesNotContain(secret, text);
                // The home prefix is replaced by %USERPROFILE% rather than dropped, so the rest of
                // the path stays readable.
                Assert.Contains("%USERPROFILE%/DayZ", text);
            }
        }

        [Fact]
        public void CleanLogsDeletesOnlyLogsOlderThanFourteenDays()
        {
            foreach (string name in new[] { "script_old.log", "script_new.log", "crash_old.log" })
                File.WriteAllText(Path.Combine(logs, name), name);
            File.SetLastWriteTimeUtc(Path.Combine(logs, "script_old.log"), DateTime.UtcNow.AddDays(-15));
            File.SetLastWriteTimeUtc(Path.Combine(logs, "crash_old.log"), DateTime.UtcNow.AddDays(-30));
            // Files aged 15 and 30 days are past the fourteen-day cut, giving a count of 2, while
            // script_new.log keeps its current write time.
            Assert.Equal(2, Data.CleanLogs());
            Assert.Equal(new[] { "script_new.log" }, Directory.GetFiles(logs).Select(Path.GetFileName));
        }

        /// <summary>
        /// The variable is cleared before the base Dispose deletes Temp, so later code resolves
        /// LocalApplicationData without the sandbox path.
        /// </summary>
        public override void Dispose() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", null); base.Dispose(); }
    }
}
