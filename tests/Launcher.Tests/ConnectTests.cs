/*
 * Exercises Data.Launch in two cases. With a process named steam running, it starts the game,
 * which records its command-line arguments in arguments.txt beside it. Without that process, it
 * throws before the game starts, so the file never appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Welnolio.UnitTests
{
    public class ConnectTests : GameSandbox
    {
        /// <summary>
        /// Mods are listed B then A, so the -mod assertion shows the order follows the server's
        /// list and not a sort by name.
        /// </summary>
        Server server = new Server { id = "public", name = "Public", enabled = true, host = "127.0.0.1", port = 2302, queryPort = 27016, mods = { new Mod { id = "30001", name = "B" }, new Mod { id = "30002", name = "A" } } };
        Settings prefs;
        List<ModResult> rows;

        public ConnectTests()
        {
            prefs = new Settings { nickname = "Меченый", gamePath = Game };
            // Every row is Ready with folder Temp/@name, so the expected -mod value is
            // Temp/@B;Temp/@A joined by a semicolon.
            rows = server.mods.Select(m => new ModResult { mod = m, Ready = true, Folder = Path.Combine(Temp, "@" + m.name) }).ToList();
        }

        [Fact]
        public void LaunchStartsTheGameWithTheServersModsAddressNameAndPassword()
        {
            StartSteam();
            Data.Launch(server, prefs, rows, "secret");
            string recorded = Path.Combine(Game, "arguments.txt");
            // Polls up to 200 × 50 ms, about 10 s, for the file to appear, then gives the writer
            // another 100 ms before reading it.
            for (int i = 0; i < 200 && !File.Exists(recorded); i++) Thread.Sleep(50);
            Thread.Sleep(100);
            string[] args = File.ReadAllLines(recorded);
            Assert.Contains("-mod=" + Path.Combine(Temp, "@B") + ";" + Path.Combine(Temp, "@A"), args);
            Assert.Contains("-connect=127.0.0.1:2302:27016", args);
            Assert.Contains("-name=Меченый", args);
            Assert.Contains("-password=secret", args);
        }

        [Fact]
        public void LaunchRefusesWhileSteamIsNotRunning()
        {
            Assert.StartsWith("Сначала запусти Steam", Assert.ThrowsAny<Exception>(() => Data.Launch(server, prefs, rows, "")).Message);
            Assert.False(File.Exists(Path.Combine(Game, "arguments.txt")));
        }
    }
}
