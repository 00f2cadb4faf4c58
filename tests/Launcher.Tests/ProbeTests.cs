/*
 * Runs Tests.Probe over a full setup and reads back the JSON report it writes. The setup is a
 * registered Steam library, a local owner profile with one ready mod, and a signed catalog holding
 * one installed Workshop mod.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Welnolio.UnitTests
{
    public class ProbeTests : GameSandbox
    {
        [Fact]
        public void ProbeReportsTheLocalModsTheArgumentsAndTheWorkshop()
        {
            RegisterSteam();
            string core = Path.Combine(Temp, "local", "@Core");
            // owner.json in Data.Root holds the local profile, whose single mod folder gets a
            // matching core.pbo.
            Data.Write(Path.Combine(Data.Root, "owner.json"), new Server { id = "owner", name = "Owner", local = true, enabled = true, host = "127.0.0.1", mods = { new Mod { name = "Core", path = core, files = { Pbo(core, "core.pbo", "core") } } } });
            var catalog = new Catalog { servers = { new Server { id = "public", name = "Public", enabled = true, host = "127.0.0.1", mods = { new Mod { id = "40001", name = "W", files = { Pbo(Installed("40001"), "w.pbo", "w") } } } } } };
            // The catalog goes beside the executable in Data.Root, signed with a sequence above
            // the minimum.
            File.WriteAllText(Path.Combine(Data.Root, "catalog.signed.json"), Signing.Sign("catalog", "catalog", ManifestTrust.MinimumSequence + 1, catalog));
            string path = Path.Combine(Temp, "probe.json");
            // Probe returns 0 here and writes its report to path.
            Assert.Equal(0, Tests.Probe(path, true));
            var report = Data.Read<Dictionary<string, object>>(path);
            Assert.Equal(1, report["local_ready"]);
            Assert.Equal(true, report["args_exclude_servermod"]);
            // workshop comes back as an ArrayList of dictionaries, one per Workshop mod, and the
            // first is the catalog's 40001.
            var workshop = (Dictionary<string, object>)((ArrayList)report["workshop"])[0];
            Assert.Equal("40001", workshop["id"]);
            Assert.Equal(true, workshop["ready"]);
        }
    }
}
