/*
 * Tests Mods.Check for both kinds of server. A public server's mods are looked up as Workshop
 * items installed in the library, giving rows that are ready, not installed, or waiting for the
 * server. A local server's mods are checked directly against their folders on disk, and an extra
 * PBO turns the row into an error.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Welnolio.UnitTests
{
    public class ModsTests : GameSandbox
    {
        /// <summary>
        /// Wraps Mods.Check with an empty progress callback and no cancellation.
        /// </summary>
        static List<ModResult> Check(Server s, string game) { return Mods.Check(s, game, delegate { }, CancellationToken.None); }

        [Fact]
        public void CheckOfAPublicServerAsksSteamForEachMod()
        {
            var ready = new Mod { id = "10001", name = "Ready", files = { Pbo(Installed("10001"), "a.pbo", "current") } };
            var missing = new Mod { id = "10002", name = "Missing", files = { new ExpectedFile { name = "b.pbo", size = 1 } } };
            // The installed file matches pendingFiles and not files, so the row is not Ready but
            // WaitingForServer.
            var waiting = new Mod { id = "10003", name = "Waiting", files = { new ExpectedFile { name = "c.pbo", size = 3 } }, pendingFiles = { Pbo(Installed("10003"), "c.pbo", "next version") } };
            var rows = Check(new Server { id = "public", name = "Public", mods = { ready, missing, waiting } }, Game);
            Assert.Equal(new[] { "Готов", "Не установлен", "Ждёт сервер" }, rows.Select(r => r.Status));
            Assert.Equal(new[] { true, false, false }, rows.Select(r => r.Ready));
            Assert.True(rows[2].WaitingForServer);
            // A ready Workshop mod's Folder is its install folder inside the library.
            Assert.Equal(Installed("10001"), rows[0].Folder);
        }

        [Fact]
        public void CheckOfALocalServerReadsTheDiskWithoutSteam()
        {
            string good = Path.Combine(Temp, "local", "@Good"), extra = Path.Combine(Temp, "local", "@Extra");
            var mods = new List<Mod> { new Mod { name = "Good", path = good, files = { Pbo(good, "g.pbo", "g") } }, new Mod { name = "Extra", path = extra, files = { Pbo(extra, "e.pbo", "e") } } };
            // stray.pbo is absent from Extra's files, so the row's Detail reports extra PBOs.
            Pbo(extra, "stray.pbo", "x");
            // The game path is empty, so the local check works from each mod's path alone.
            var rows = Check(new Server { id = "owner", name = "Owner", local = true, mods = mods }, "");
            Assert.Equal(new[] { "Готов", "Ошибка" }, rows.Select(r => r.Status));
            Assert.Equal(good, rows[0].Folder);
            Assert.Contains("лишние PBO", rows[1].Detail);
        }
    }
}
