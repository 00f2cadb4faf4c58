/*
 * Base for tests that need a game install. It builds a Steam library under Temp with the game
 * executables copied from the Stubs folder, and points STEAM_STUB_WORKSHOP at a workshop folder
 * that holds published items. It offers helpers to write expected PBO files, register Steam in the
 * current user's registry and start a steam process. Dispose kills that process and removes the
 * registry value before Sandbox deletes Temp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Welnolio.UnitTests
{
    /// <summary>
    /// A Steam library in the sandbox with the game stand-in and the Steam API stand-in installed,
    /// and a folder of published Workshop items for the Steam API stand-in to download from.
    /// </summary>
    public abstract class GameSandbox : Sandbox
    {
        /// <summary>
        /// Resolved against the test assembly's folder, so the stubs directory and its dayz
        /// subfolder must sit beside the test binaries.
        /// </summary>
        protected static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs");
        protected readonly string Library, Game, Workshop;
        Process steam;

        protected GameSandbox()
        {
            Library = Path.Combine(Temp, "library");
            // The game folder sits at library/steamapps/common under the same folder name that
            // RegisterSteam writes as installdir, which lets FindGame arrive at Game.
            Game = Directory.CreateDirectory(Path.Combine(Library, "steamapps", "common", "DayZ")).FullName;
            foreach (string f in new[] { "dayz/DayZ_BE.exe", "dayz/DayZ_x64.exe", "steam_api64.dll" })
                File.Copy(Path.Combine(Stubs, f), Path.Combine(Game, Path.GetFileName(f)));
            Workshop = Path.Combine(Temp, "workshop");
            // A process-wide variable, so each new GameSandbox overwrites it with its own Workshop
            // path.
            Environment.SetEnvironmentVariable("STEAM_STUB_WORKSHOP", Workshop);
        }

        /// <summary>
        /// Installed is where a Workshop item with this id sits inside the library, while Published
        /// is the folder it is downloaded from.
        /// </summary>
        protected string Installed(string id) { return Path.Combine(Library, "steamapps", "workshop", "content", "221100", id); }
        protected string Published(string id) { return Path.Combine(Workshop, id); }

        /// <summary>Writes folder/addons/name and returns its catalog entry.</summary>
        protected static ExpectedFile Pbo(string folder, string name, string content)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "addons")).FullName, name);
            File.WriteAllText(path, content);
            // Size and sha256 come from the file just written, so the entry matches it exactly,
            // and tests make a mismatch by expecting other values.
            return new ExpectedFile { name = name, size = new FileInfo(path).Length, sha256 = Data.Hash(path) };
        }

        /// <summary>Steam's registry key points at an empty Steam folder whose libraryfolders.vdf names the library.</summary>
        protected void RegisterSteam()
        {
            string steamapps = Directory.CreateDirectory(Path.Combine(Temp, "steam", "steamapps")).FullName;
            // libraryfolders.vdf lists the sandbox library under key "1", and the app manifest in
            // that library names the game's install folder, which together lead a library search
            // to Game.
            File.WriteAllText(Path.Combine(steamapps, "libraryfolders.vdf"), "\"libraryfolders\"\n{\n \"1\"\n {\n  \"path\"  \"" + Library + "\"\n }\n}\n");
            File.WriteAllText(Path.Combine(Library, "steamapps", "appmanifest_221100.acf"), "\"AppState\"\n{\n \"appid\"  \"221100\"\n \"installdir\"  \"DayZ\"\n}\n");
            // SteamPath under HKCU Software\Valve\Steam points at Temp/steam, whose steamapps
            // folder holds the libraryfolders.vdf just written.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam")) key.SetValue("SteamPath", Path.Combine(Temp, "steam"));
        }

        protected void StartSteam()
        {
            steam = Process.Start(new ProcessStartInfo(Path.Combine(Stubs, "steam")) { UseShellExecute = false });
            // Waits up to 100 × 50 ms, about 5 s, until a process named steam is listed, since
            // Launch refuses while none is running.
            for (int i = 0; i < 100 && Process.GetProcessesByName("steam").Length == 0; i++) Thread.Sleep(50);
        }

        public override void Dispose()
        {
            // Kill, then WaitForExit, so the process has ended before Temp is deleted.
            if (steam != null) { steam.Kill(); steam.WaitForExit(); }
            // Only the value is removed and the key is kept, and passing false makes an absent
            // value no error.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam", true)) if (key != null) key.DeleteValue("SteamPath", false);
            base.Dispose();
        }
    }
}
