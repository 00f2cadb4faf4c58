/*
 * Holds the launcher's central static helpers: JSON persistence under the per-user folder,
 * validation of the server catalog and the owner's private profile, finding DayZ through Steam's
 * registry entry and library files, and building and starting the game's command line. Launch ties
 * these together. It checks the game folder and running processes, and then Arguments re-validates
 * the nickname, the server and the prepared mod folders before Quote escapes each value.
 * CheckFiles and Hash verify mod folders against catalog manifests. For diagnostics, recent DayZ
 * logs are collected, redacted and packed into a zip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Linq;
using System.IO.Compression;
using Microsoft.Win32;

namespace Welnolio
{
    public static class Data
    {
        public const string Version = "0.1.8";
        /// <summary>
        /// Root is the executable's folder, where owner.json is looked up first; UserRoot holds
        /// settings.json, launcher.log, owner-link.json and exported diagnostics.
        /// </summary>
        public static string Root = AppDomain.CurrentDomain.BaseDirectory;
        public static string UserRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WELNOLIO", "Launcher");
        /// <summary>
        /// A fresh serializer is made for each call, capped at 4,194,304 characters of JSON and 40
        /// levels of nesting, so an oversized or deeply nested file fails with an exception instead
        /// of loading.
        /// </summary>
        public static JavaScriptSerializer Json() { return new JavaScriptSerializer { MaxJsonLength = 4194304, RecursionLimit = 40 }; }
        public static T Read<T>(string p) { return Json().Deserialize<T>(File.ReadAllText(p, Encoding.UTF8)); }
        /// <summary>
        /// The JSON is written in full to a ".new" sibling first, then swapped over the target with
        /// File.Replace, or moved into place when no target exists, so an interrupted write leaves
        /// the previous file as it was.
        /// </summary>
        public static void Write(string p, object value) { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(p))); var t = p + ".new"; File.WriteAllText(t, Json().Serialize(value), new UTF8Encoding(false)); if (File.Exists(p)) File.Replace(t, p, null); else File.Move(t, p); }
        /// <summary>
        /// Logging is best effort: an IOException while creating the folder or appending is
        /// swallowed so a locked log does not interrupt the caller; each line starts with a
        /// round-trip UTC timestamp.
        /// </summary>
        public static void Log(string message) { try { Directory.CreateDirectory(UserRoot); File.AppendAllText(Path.Combine(UserRoot, "launcher.log"), DateTime.UtcNow.ToString("o") + " " + message + Environment.NewLine, Encoding.UTF8); } catch (IOException) {} }

        public static Settings LoadSettings()
        {
            // Any failure, including a missing file or malformed JSON, yields default settings
            // rather than an error.
            try { return Read<Settings>(Path.Combine(UserRoot, "settings.json")); }
            catch { return new Settings(); }
        }

        /// <summary>
        /// The nickname is checked before writing, so an invalid value throws and the stored file
        /// is not touched.
        /// </summary>
        public static void SaveSettings(Settings s) { ValidateNick(s.nickname); Write(Path.Combine(UserRoot, "settings.json"), s); }

        public static void ValidateNick(string s)
        {
            // The nickname becomes the -name= launch argument, so it must be 1–32 characters with
            // no leading or trailing whitespace, control characters, double quotes, backslashes or
            // semicolons; for example " Scout" fails the trim check and a 33-character name fails
            // on length.
            if (string.IsNullOrWhiteSpace(s) || s.Trim() != s || s.Length > 32 || s.Any(c => char.IsControl(c) || c == '"' || c == '\\' || c == ';'))
                throw new Exception("Позывной: от 1 до 32 символов, без кавычек, обратной косой черты и точки с запятой.");
        }

        public static bool SafeWeb(string s)
        {
            Uri u;
            // Accepts only absolute URIs without embedded user info, and of those only https, or
            // plain http when the host is loopback; a relative path, an ftp link or http to a
            // remote host all return false.
            return Uri.TryCreate(s, UriKind.Absolute, out u) && string.IsNullOrEmpty(u.UserInfo) && (u.Scheme == "https" || (u.Scheme == "http" && u.IsLoopback));
        }

        public static void OpenWeb(string url)
        {
            if (!SafeWeb(url)) throw new Exception("Ссылка ещё не настроена.");
            // UseShellExecute hands the URL to the shell, which opens it with the registered
            // handler instead of treating it as an executable path.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// Throws on the first rule broken; with owner false, any server that is local or carries a
        /// protectedPassword is rejected.
        /// </summary>
        public static void Validate(Catalog c, bool owner)
        {
            // Top-level limits: schema must be 1, servers and news must be non-null, with at most
            // 20 servers and 50 news items.
            if (c == null || c.schema != 1 || c.servers == null || c.servers.Count > 20 || c.news == null || c.news.Count > 50) throw new Exception("Неподдерживаемый каталог серверов.");
            var ids = new HashSet<string>();
            foreach (var s in c.servers)
            {
                // Server ids are 1–50 lowercase letters, digits, underscores or hyphens and must
                // be unique; HashSet.Add returning false catches a repeated id.
                if (s == null || !Regex.IsMatch(s.id ?? "", "^[a-z0-9_-]{1,50}$") || !ids.Add(s.id) || string.IsNullOrWhiteSpace(s.name) || s.name.Length > 100) throw new Exception("Некорректный сервер в каталоге.");
                if ((s.local || !string.IsNullOrEmpty(s.protectedPassword)) && !owner) throw new Exception("Публичный каталог содержит локальный профиль.");
                // The address is checked only for enabled servers: the host must parse as a DNS
                // name or IPv4 address (IPv6 and unrecognised forms are refused), and both port
                // and queryPort must lie in 1–65535.
                if (s.enabled && (Uri.CheckHostName(s.host) == UriHostNameType.Unknown || Uri.CheckHostName(s.host) == UriHostNameType.IPv6 || s.port < 1 || s.port > 65535 || s.queryPort < 1 || s.queryPort > 65535)) throw new Exception("Адрес сервера не настроен. Требуется IPv4 или имя сервера.");
                if (s.mods == null || s.mods.Count > 150) throw new Exception("Некорректный список модов.");
                var modKeys = new HashSet<string>();
                foreach (var m in s.mods)
                {
                    if (m == null || string.IsNullOrWhiteSpace(m.name) || m.name.Length > 120 || m.files == null || m.files.Count > 2000) throw new Exception("Некорректное имя или список файлов мода.");
                    // Mods of non-local servers must be Workshop items identified by 5–20 digits
                    // and must not name a path.
                    if (!s.local && (!Regex.IsMatch(m.id ?? "", "^[0-9]{5,20}$") || !string.IsNullOrEmpty(m.path))) throw new Exception("Публичные моды должны загружаться через Workshop.");
                    // Duplicates are detected on the key that identifies the mod: the folder path
                    // for local servers, the Workshop id otherwise.
                    if (!modKeys.Add(s.local ? m.path : m.id)) throw new Exception("Повтор мода в каталоге.");
                    // Local paths must be rooted and contain no semicolon or double quote, the
                    // same characters Arguments refuses in mod folders.
                    if (s.local && (!Path.IsPathRooted(m.path) || m.path.IndexOf(';') >= 0 || m.path.IndexOf('"') >= 0)) throw new Exception("Некорректный локальный путь мода.");
                    if (m.pendingFiles == null || m.pendingFiles.Count > 2000 || (m.updateNotice ?? "").Length > 600) throw new Exception("Некорректное ожидаемое обновление.");
                    // Every current and pending file entry must be a bare .pbo file name with no
                    // directory part or invalid characters, must have a non-negative size, and
                    // must have either no hash or a 64-character lowercase hex SHA-256 in the
                    // format Hash produces.
                    foreach (var f in m.files.Concat(m.pendingFiles))
                        if (f == null || string.IsNullOrEmpty(f.name) || f.name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || f.name != Path.GetFileName(f.name) || !f.name.EndsWith(".pbo", StringComparison.OrdinalIgnoreCase) || f.size < 0 || (!string.IsNullOrEmpty(f.sha256) && !Regex.IsMatch(f.sha256, "^[a-f0-9]{64}$"))) throw new Exception("Некорректная контрольная запись PBO.");
                }
            }
        }

        /// <summary>
        /// Resolution order: owner.json beside the executable wins; otherwise owner-link.json in
        /// UserRoot may point, under the "profile" key, to a rooted, non-UNC path of an existing
        /// file; an empty string means no owner profile, and a malformed link file makes Read
        /// throw.
        /// </summary>
        public static string OwnerProfilePath()
        {
            var canonical = Path.Combine(Root, "owner.json");
            if (File.Exists(canonical)) return canonical;
            var link = Path.Combine(UserRoot, "owner-link.json");
            if (!File.Exists(link)) return "";
            var o = Read<Dictionary<string, string>>(link);
            string p;
            return o.TryGetValue("profile", out p) && !string.IsNullOrEmpty(p) && Path.IsPathRooted(p) && !p.StartsWith(@"\\") && File.Exists(p) ? p : "";
        }

        public static Catalog LoadCatalog(bool owner)
        {
            // The base catalog is first validated as public (owner false), so local or
            // password-protected servers can only enter through the owner profile added below.
            var c = SignedUpdates.LocalCatalog();
            Validate(c, false);
            if (owner)
            {
                var p = OwnerProfilePath();
                if (File.Exists(p))
                {
                    // The owner's server goes first in the list; File.Exists("") is false, so
                    // nothing is added when no profile was found.
                    c.servers.Insert(0, Read<Server>(p));
                }
            }
            // The second pass re-checks the whole list with the owner flag, including id
            // uniqueness against the inserted server.
            Validate(c, owner);
            return c;
        }

        public static string SteamPath()
        {
            // Reads SteamPath from the current user's hive; a missing key yields "", and forward
            // slashes become backslashes.
            using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                return k == null ? "" : Convert.ToString(k.GetValue("SteamPath", "")).Replace('/', '\\');
        }

        /// <summary>
        /// Steam's own folder comes first, then every "path" entry in steamapps\libraryfolders.vdf;
        /// only existing folders are kept and exact duplicates skipped, and this order decides
        /// which library FindGame tries first.
        /// </summary>
        public static List<string> Libraries()
        {
            var result = new List<string>();
            var root = SteamPath();
            if (Directory.Exists(root)) result.Add(root);
            var cfg = Path.Combine(root, "steamapps", "libraryfolders.vdf");
            if (File.Exists(cfg))
                foreach (Match m in Regex.Matches(File.ReadAllText(cfg), "\"path\"\\s+\"([^\"]+)\""))
                {
                    // The file stores each backslash doubled, so a path written as
                    // D:\\SteamLibrary is read back as D:\SteamLibrary.
                    string p = m.Groups[1].Value.Replace("\\\\", "\\");
                    if (Directory.Exists(p) && !result.Contains(p)) result.Add(p);
                }
            return result;
        }

        public static string FindGame()
        {
            foreach (var lib in Libraries())
            {
                var manifest = Path.Combine(lib, "steamapps", "appmanifest_221100.acf");
                if (!File.Exists(manifest)) continue;
                var m = Regex.Match(File.ReadAllText(manifest), "\"installdir\"\\s+\"([^\"]+)\"");
                // installdir must be a bare folder name; a value containing a directory separator
                // differs from its Path.GetFileName and that library is skipped.
                if (!m.Success || m.Groups[1].Value != Path.GetFileName(m.Groups[1].Value)) continue;
                var game = Path.Combine(lib, "steamapps", "common", m.Groups[1].Value);
                // The first library whose install folder holds DayZ_BE.exe wins; "" means none was
                // found.
                if (File.Exists(Path.Combine(game, "DayZ_BE.exe"))) return game;
            }
            return "";
        }

        public static string CheckGame(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new Exception("Укажи папку установленной DayZ в настройках.");
            path = Path.GetFullPath(path);
            // After normalising to a full path, the folder must hold both DayZ_BE.exe, which
            // Launch starts, and DayZ_x64.exe, which the arguments name through -exe; semicolons
            // and quotes in the path are refused.
            if (path.IndexOf(';') >= 0 || path.IndexOf('"') >= 0 || !File.Exists(Path.Combine(path, "DayZ_BE.exe")) || !File.Exists(Path.Combine(path, "DayZ_x64.exe"))) throw new Exception("В этой папке нет установленной DayZ.");
            return path;
        }

        public static bool IsGameRunning()
        {
            // True if any of the three DayZ process names is running; Launch and CleanLogs both
            // refuse to continue in that case.
            return Process.GetProcessesByName("DayZ_x64").Length > 0 || Process.GetProcessesByName("DayZDiag_x64").Length > 0 || Process.GetProcessesByName("DayZ_BE").Length > 0;
        }

        /// <summary>
        /// Wraps one argument in double quotes using the Windows command-line escaping rules:
        /// backslashes stay as they are unless a quote follows, in which case the run is doubled
        /// and one more backslash escapes the quote, and a trailing run is doubled so it cannot
        /// escape the closing quote. Example: a\"b becomes "a\\\"b", and C:\dir\ becomes
        /// "C:\dir\\".
        /// </summary>
        public static string Quote(string value)
        {
            // Control characters are rejected outright, so no argument can carry line breaks or
            // NULs into the command line.
            if (value == null || value.Any(char.IsControl)) throw new Exception("Недопустимый параметр запуска.");
            var b = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in value)
            {
                if (c == '\\') { slashes++; continue; }
                if (c == '"') { b.Append('\\', slashes * 2 + 1); b.Append(c); }
                else { b.Append('\\', slashes); b.Append(c); }
                slashes = 0;
            }
            b.Append('\\', slashes * 2);
            b.Append('"');
            return b.ToString();
        }

        public static string Arguments(Server s, Settings prefs, List<ModResult> mods, string password)
        {
            ValidateNick(prefs.nickname);
            // The server is re-validated on its own inside a one-server catalog, with s.local as
            // the owner flag so a local profile is accepted here.
            Validate(new Catalog { servers = new List<Server> { s } }, s.local);
            if (!s.enabled) throw new Exception(s.unavailableReason);
            // The prepared results must match the server's mod list one-to-one and in the same
            // order, every row must be Ready, and no two rows may share a folder (compared
            // case-insensitively); otherwise the player is told to check the mods again.
            if (mods.Count != s.mods.Count || mods.Any(x => !x.Ready) || !mods.Select(x => x.mod).SequenceEqual(s.mods) || mods.Select(x => x.Folder).Distinct(StringComparer.OrdinalIgnoreCase).Count() != mods.Count)
                throw new Exception("Сначала проверь и обнови все моды выбранного сервера.");
            var paths = mods.Select(x => x.Folder).ToList();
            if (paths.Any(p => p.IndexOf(';') >= 0 || p.IndexOf('"') >= 0 || !Path.IsPathRooted(p))) throw new Exception("Недопустимый путь мода.");
            // Mod folders are joined with ';' into one argument, and -connect packs host, port and
            // queryPort; for example, host h with ports 2302 and 27016 gives
            // -connect=h:2302:27016.
            var args = new List<string> { "0", "1", "1", "-exe", "DayZ_x64.exe", "-mod=" + string.Join(";", paths), string.Format("-connect={0}:{1}:{2}", s.host, s.port, s.queryPort), "-name=" + prefs.nickname, "-nosplash" };
            if (!string.IsNullOrEmpty(password)) args.Add("-password=" + password);
            // Every argument, including the leading fixed values, passes through Quote, and the
            // results are joined with single spaces.
            return string.Join(" ", args.Select(Quote));
        }

        /// <summary>
        /// Encrypts with Windows DPAPI for the current user and returns Base64, so only the same
        /// Windows account can decrypt the value; Unprotect maps null or empty input to "" and
        /// otherwise reverses both steps.
        /// </summary>
        public static string Protect(string s) { return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s), null, DataProtectionScope.CurrentUser)); }
        public static string Unprotect(string s) { return string.IsNullOrEmpty(s) ? "" : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(s), null, DataProtectionScope.CurrentUser)); }

        public static void Launch(Server s, Settings prefs, List<ModResult> mods, string password)
        {
            // All checks run before anything starts: a valid game folder, no DayZ already running,
            // a Steam process present, then argument building; any of them throwing aborts the
            // launch.
            string game = CheckGame(prefs.gamePath);
            if (IsGameRunning()) throw new Exception("DayZ уже запущена. Закрой её перед подключением с другим набором модов.");
            if (Process.GetProcessesByName("steam").Length == 0) throw new Exception("Сначала запусти Steam и войди в свой аккаунт.");
            string args = Arguments(s, prefs, mods, password);
            // DayZ_BE.exe is started directly, without the shell, with the game folder as working
            // directory; the -exe argument names DayZ_x64.exe.
            Process.Start(new ProcessStartInfo(Path.Combine(game, "DayZ_BE.exe"), args) { WorkingDirectory = game, UseShellExecute = false });
            // Only the server id and mod count are logged, so the nickname and any password in the
            // arguments stay out of launcher.log.
            Log("Game launched; server=" + s.id + "; mods=" + mods.Count);
        }

        public static string Hash(string p)
        {
            using (var sha = new SHA256Cng())
            using (var stream = new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.Read, 1048576, FileOptions.SequentialScan))
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        public static bool HasStrongManifest(Mod m)
        {
            // True only when the manifest lists at least one file and every file carries a valid
            // SHA-256; an empty list is never strong.
            return m.files.Count > 0 && m.files.All(f => Regex.IsMatch(f.sha256 ?? "", "^[a-f0-9]{64}$"));
        }
        /// <summary>
        /// Throws on the first mismatch in this order: no PBO in addons, an empty manifest, a PBO
        /// not named in the manifest (names compared case-insensitively), then, file by file, a
        /// missing file or wrong size, and finally a wrong hash where one is given. Size is
        /// compared before hashing, so a file of the wrong length is never hashed.
        /// </summary>
        public static void CheckFiles(Mod m, string folder)
        {
            var addons = Path.Combine(folder, "addons");
            if (!Directory.Exists(addons) || !Directory.EnumerateFiles(addons, "*.pbo").Any()) throw new Exception("Нет файлов мода");
            if (m.files.Count == 0) throw new Exception("Администрация ещё не подготовила список файлов мода");
            var expected = new HashSet<string>(m.files.Select(f => f.name), StringComparer.OrdinalIgnoreCase);
            if (Directory.EnumerateFiles(addons, "*.pbo").Any(p => !expected.Contains(Path.GetFileName(p)))) throw new Exception("В папке мода есть лишние PBO. Требуется сверка сборки сервера");
            foreach (var f in m.files)
            {
                var p = Path.Combine(addons, f.name);
                if (!File.Exists(p) || new FileInfo(p).Length != f.size) throw new Exception("Версия отличается от сборки сервера: " + f.name);
                if (!string.IsNullOrEmpty(f.sha256) && Hash(p) != f.sha256) throw new Exception("Содержимое отличается от версии сервера: " + f.name);
            }
        }

        /// <summary>
        /// Three passes. Values after -password=, rconpassword, or a token, password, secret or
        /// authorization key followed by ':' or '=' are replaced up to the next whitespace, comma
        /// or semicolon. 17-digit numbers starting with 7656119 become [STEAM_ID], and the user's
        /// profile folder becomes %USERPROFILE%. Example: -password=abc becomes -password=[СКРЫТО].
        /// </summary>
        public static string Redact(string s)
        {
            s = Regex.Replace(s, @"(?i)(-password=|rconpassword\s+|[\""']?(?:token|password|secret|authorization)[\""']?\s*[:=]\s*)([\""']?)[^\s,;\r\n]+", "$1[СКРЫТО]");
            s = Regex.Replace(s, @"\b7656119\d{10}\b", "[STEAM_ID]");
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // String.Replace here is ordinal and case-sensitive, so a differently cased profile
            // path is left as is.
            return s.Replace(home, "%USERPROFILE%");
        }

        public static List<string> LogFiles()
        {
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DayZ");
            if (!Directory.Exists(root)) return new List<string>();
            // Returns only DayZ*.RPT, script_*.log and crash_*.log files directly in
            // LocalApplicationData\DayZ, newest first by last write; reparse points are excluded,
            // so links in that folder are neither exported nor deleted.
            return Directory.GetFiles(root).Where(p => Regex.IsMatch(Path.GetFileName(p), "^(DayZ.*\\.RPT|script_.*\\.log|crash_.*\\.log)$", RegexOptions.IgnoreCase) && (File.GetAttributes(p) & FileAttributes.ReparsePoint) == 0).OrderByDescending(p => File.GetLastWriteTimeUtc(p)).ToList();
        }

        public static string ExportLogs()
        {
            var root = Path.Combine(UserRoot, "Diagnostics");
            Directory.CreateDirectory(root);
            var archive = Path.Combine(root, "WELNOLIO-logs-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip");
            // CreateNew makes the export throw rather than overwrite when an archive with the same
            // second-resolution name already exists.
            using (var file = new FileStream(archive, FileMode.CreateNew))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                // At most the eight newest game logs are taken, and launcher.log is appended after
                // them.
                var files = LogFiles().Take(8).ToList();
                var launcher = Path.Combine(UserRoot, "launcher.log");
                if (File.Exists(launcher)) files.Add(launcher);
                foreach (var item in files)
                {
                    // Logs may be open while exporting; read a bounded byte snapshot of the tail.
                    byte[] raw;
                    // ReadWrite and Delete sharing let other processes keep writing to, or delete,
                    // the file while it is read.
                    using (var input = new FileStream(item, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        // Example: a 5 MB log keeps 2,097,152 bytes, so the seek lands 2 MB before
                        // the end; a 300 KB log keeps its whole length and the seek returns to the
                        // start.
                        long keep = Math.Min(input.Length, 2 * 1024 * 1024);
                        input.Seek(-keep, SeekOrigin.End);
                        raw = new byte[(int)keep];
                        int at = 0;
                        // Read may return fewer bytes than requested, so the loop continues until
                        // the buffer is full or the stream ends.
                        while (at < raw.Length)
                        {
                            int read = input.Read(raw, at, raw.Length - at);
                            if (read == 0) break;
                            at += read;
                        }
                    }
                    // Each log becomes an entry under its own file name and is decoded as UTF-8
                    // and redacted before it is written.
                    using (var output = new StreamWriter(zip.CreateEntry(Path.GetFileName(item)).Open(), Encoding.UTF8))
                        output.Write(Redact(Encoding.UTF8.GetString(raw)));
                }
                // A READ-ME entry with the launcher version and a note on what was hidden and left
                // out is added last.
                using (var output = new StreamWriter(zip.CreateEntry("READ-ME.txt").Open(), Encoding.UTF8))
                    output.Write("WELNOLIO Launcher " + Version + "\nПоследние текстовые журналы; до 2 МБ на файл. Типовые пароли, токены, Steam ID и путь пользователя скрыты. Проверь архив перед отправкой. Дампы памяти и настройки не включены. Архив никуда не отправлялся.");
            }
            return archive;
        }

        public static int CleanLogs()
        {
            // Refuses while DayZ runs, then deletes every listed log last written more than 14
            // days ago and returns the count; logs aged 3, 15 and 40 days leave only the 3-day one
            // and return 2.
            if (IsGameRunning()) throw new Exception("Для очистки журналов сначала закрой DayZ.");
            int deleted = 0;
            foreach (var path in LogFiles())
                if (File.GetLastWriteTimeUtc(path) < DateTime.UtcNow.AddDays(-14)) { File.Delete(path); deleted++; }
            return deleted;
        }
    }
}
