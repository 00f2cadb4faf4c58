/*
 * Runs regression checks on mod synchronisation and returns the number of checks made, throwing
 * with the label of the first one that fails. It probes ModSync.CanInspectDownload with fixed
 * arguments, then rewrites one 3-byte file in a throwaway folder to test how ModSync.MarkPending
 * weighs pending against current hashes. Finally, it loads catalog JSON that has no pendingFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Welnolio
{
    public static class ModSyncTests
    {
        private static int checks;

        private static void Check(bool ok, string label)
        {
            checks++;
            if (!ok) throw new Exception("Mod sync regression: " + label);
        }

        public static int Run()
        {
            Check(!ModSync.CanInspectDownload(false, 0, 5U), "installed flag before callback is not completion");
            Check(!ModSync.CanInspectDownload(true, 2, 5U), "failed callback cannot confirm download");
            // Of the tested combinations, only (true, 1, 5U) may allow inspection.
            foreach (uint state in new[] { 0U, 1U, 13U, 21U, 37U })
                Check(!ModSync.CanInspectDownload(true, 1, state), "incomplete state " + state);
            Check(ModSync.CanInspectDownload(true, 1, 5U), "confirmed installed download");
            // The finally block deletes this GUID-named folder even when a check throws.
            string folder = Path.Combine(Path.GetTempPath(), "welnolio-sync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "addons"));
            try
            {
                string path = Path.Combine(folder, "addons", "mod.pbo");
                // old, new and bad are all 3 bytes, so only the SHA-256 hashes tell them apart.
                File.WriteAllText(path, "old");
                var old = new ExpectedFile { name = "mod.pbo", size = 3, sha256 = Data.Hash(path) };
                File.WriteAllText(path, "new");
                var next = new ExpectedFile { name = "mod.pbo", size = 3, sha256 = Data.Hash(path) };
                var mod = new Mod { name = "Example", files = new List<ExpectedFile> { old }, pendingFiles = new List<ExpectedFile> { next }, updateNotice = "Установка в 16:00" };
                var result = new ModResult { mod = mod, Folder = folder };
                // The disk now matches the pending manifest, so the result must wait for the
                // server and must not be Ready.
                ModSync.MarkPending(result);
                Check(result.WaitingForServer && !result.Ready, "pending version never authorizes game launch");
                Check(ModSync.Summary(new List<ModResult> { result }).Contains("16:00"), "pending release explanation");
                // This content matches neither hash, so it must not be taken for the pending
                // update.
                File.WriteAllText(path, "bad");
                result = new ModResult { mod = mod, Folder = folder };
                ModSync.MarkPending(result);
                Check(!result.WaitingForServer, "corrupt same-size payload is not a verified update");
                File.WriteAllText(path, "old");
                Data.CheckFiles(mod, folder);
                result = new ModResult { mod = mod, Folder = folder, Ready = true };
                ModSync.MarkPending(result);
                Check(result.Ready && !result.WaitingForServer, "current server version remains usable");
                File.WriteAllText(path, "new");
                // With the pending hash blanked, matching content alone must not count as pending.
                next.sha256 = "";
                result = new ModResult { mod = mod, Folder = folder };
                ModSync.MarkPending(result);
                Check(!result.WaitingForServer, "weak pending manifest ignored");
                Mod legacy = Data.Json().Deserialize<Mod>("{\"id\":\"1828439124\",\"name\":\"VPP\",\"files\":[]}");
                // Count would throw on null, so the missing field must deserialize to an empty
                // list.
                Check(legacy.pendingFiles.Count == 0, "legacy catalogs supported");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            return checks;
        }
    }
}
