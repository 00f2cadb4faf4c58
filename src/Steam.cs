/*
 * Loads the steam_api64.dll from the game folder, initialises it for a fixed app id and binds the
 * Workshop (UGC) functions used to query, subscribe to and download items. The constructor
 * resolves exports by name into delegates, takes the newest available interface version and
 * switches Steam to manual callback dispatch. From then on, Pump must run to collect download
 * results into the downloads map. Check reads an item's state bits and install folder and verifies
 * its files; Download subscribes if needed, starts the download and polls until Check can judge
 * it. Dispose shuts the API down and unloads the library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Welnolio
{
    public sealed class Steam : IDisposable
    {
        /// <summary>
        /// Mirrors the manual-dispatch callback message: user handle, callback id, pointer to the
        /// callback data and its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Message { public int user, kind; public IntPtr data; public int size; }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
        private delegate bool InitFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr Iface();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void VoidFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
        private delegate bool LoggedFn(IntPtr p);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint AppFn(IntPtr p);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint StateFn(IntPtr p, ulong id);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
        private delegate bool InstallFn(IntPtr p, ulong id, out ulong size, [Out] byte[] folder, uint cap, out uint stamp);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
        private delegate bool ProgressFn(IntPtr p, ulong id, out ulong done, out ulong total);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate ulong SubscribeFn(IntPtr p, ulong id);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
        private delegate bool DownloadFn(IntPtr p, ulong id, [MarshalAs(UnmanagedType.I1)] bool priority);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PipeFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FrameFn(int pipe);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]
        private delegate bool NextFn(int pipe, out Message message);

        [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern IntPtr LoadLibraryEx(string path, IntPtr h, uint flags);
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr h, string name);
        [DllImport("kernel32.dll")] private static extern bool FreeLibrary(IntPtr h);

        private IntPtr dll, ugc;
        private int pipe;
        private readonly List<Delegate> keep = new List<Delegate>();
        /// <summary>
        /// Maps item id to the result code of download-result callbacks. Pump fills it, and
        /// Download clears an item's entry before starting that item.
        /// </summary>
        private readonly Dictionary<ulong, int> downloads = new Dictionary<ulong, int>();
        /// <summary>
        /// Set only by a successful SteamAPI_Init; Dispose calls shutdown only while it is true.
        /// </summary>
        private bool ready;
        private StateFn state; private InstallFn install; private ProgressFn progress;
        private FrameFn frame, free; private NextFn next; private SubscribeFn subscribe;
        private DownloadFn download; private VoidFn shutdown;

        /// <summary>
        /// A missing export throws instead of yielding null, so every bound delegate can be called
        /// without a check.
        /// </summary>
        private T Bind<T>(string name) where T : class
        {
            IntPtr p = GetProcAddress(dll, name);
            if (p == IntPtr.Zero) throw new Exception("Steam API несовместим: " + name);
            Delegate d = Marshal.GetDelegateForFunctionPointer(p, typeof(T));
            keep.Add(d); return d as T;
        }
        /// <summary>
        /// Probes versioned accessor exports from newest to oldest. For example, 21 to 17 tries
        /// SteamAPI_SteamUGC_v021 down to _v017, skipping absent exports and versions that return a
        /// null pointer.
        /// </summary>
        private IntPtr Interface(string prefix, int first, int last)
        {
            for (int v = first; v >= last; v--)
            {
                string n = "SteamAPI_" + prefix + "_v" + v.ToString("000");
                if (GetProcAddress(dll, n) == IntPtr.Zero) continue;
                IntPtr p = Bind<Iface>(n)();
                if (p != IntPtr.Zero) return p;
            }
            throw new Exception("Нет интерфейса Steam " + prefix);
        }

        public Steam(string game)
        {
            Data.CheckGame(game);
            string api = Path.Combine(game, "steam_api64.dll");
            if (!File.Exists(api)) throw new Exception("В установленной DayZ отсутствует Steam API. Проверь файлы игры через Steam.");
            // Both variables are set before initialisation; GetAppID is later required to report
            // the same id.
            Environment.SetEnvironmentVariable("SteamAppId", "221100");
            Environment.SetEnvironmentVariable("SteamGameId", "221100");
            dll = LoadLibraryEx(api, IntPtr.Zero, 0x1100);
            if (dll == IntPtr.Zero) throw new Exception("Не удалось загрузить Steam API установленной игры.");
            // Any failure from here runs Dispose on what was set up so far and rethrows the
            // original exception.
            try
            {
                // The working directory is switched to the game folder only for the Init call, and
                // the finally block restores it even when Init throws.
                string old = Environment.CurrentDirectory;
                try
                {
                    Environment.CurrentDirectory = game;
                    ready = Bind<InitFn>("SteamAPI_Init")();
                }
                finally { Environment.CurrentDirectory = old; }
                // ready is already true past this point, so a later failure also shuts the API
                // down through Dispose.
                if (!ready) throw new Exception("Запусти Steam и войди в аккаунт, которому доступна DayZ.");
                shutdown = Bind<VoidFn>("SteamAPI_Shutdown");
                ugc = Interface("SteamUGC", 21, 17);
                IntPtr user = Interface("SteamUser", 24, 21), utils = Interface("SteamUtils", 10, 10);
                // Requires a logged-on user and that Steam reports the same app id for this
                // session.
                if (!Bind<LoggedFn>("SteamAPI_ISteamUser_BLoggedOn")(user) ||
                    Bind<AppFn>("SteamAPI_ISteamUtils_GetAppID")(utils) != 221100)
                    throw new Exception("Steam не подтвердил сеанс DayZ.");
                state = Bind<StateFn>("SteamAPI_ISteamUGC_GetItemState");
                install = Bind<InstallFn>("SteamAPI_ISteamUGC_GetItemInstallInfo");
                progress = Bind<ProgressFn>("SteamAPI_ISteamUGC_GetItemDownloadInfo");
                subscribe = Bind<SubscribeFn>("SteamAPI_ISteamUGC_SubscribeItem");
                download = Bind<DownloadFn>("SteamAPI_ISteamUGC_DownloadItem");
                // With manual dispatch on, callbacks arrive only when Pump runs a frame and drains
                // the queue.
                Bind<VoidFn>("SteamAPI_ManualDispatch_Init")();
                pipe = Bind<PipeFn>("SteamAPI_GetHSteamPipe")();
                frame = Bind<FrameFn>("SteamAPI_ManualDispatch_RunFrame");
                next = Bind<NextFn>("SteamAPI_ManualDispatch_GetNextCallback");
                free = Bind<FrameFn>("SteamAPI_ManualDispatch_FreeLastCallback");
            }
            catch { Dispose(); throw; }
        }

        /// <summary>
        /// Runs one callback frame and drains every queued message. Each message is freed in
        /// finally, so an exception while reading one still releases it. A later result for the
        /// same item overwrites the earlier one.
        /// </summary>
        public void Pump()
        {
            frame(pipe);
            Message m;
            while (next(pipe, out m))
            {
                // Keeps only download results for this app id: the app id is read at offset 0, the
                // item id at 8 and the result at 16, and size >= 20 keeps all three reads inside
                // the data.
                try
                {
                    // DownloadItemResult_t
                    if (m.kind == 3406 && m.size >= 20 && Marshal.ReadInt32(m.data) == 221100)
                        downloads[(ulong)Marshal.ReadInt64(m.data, 8)] = Marshal.ReadInt32(m.data, 16);
                }
                finally { free(pipe); }
            }
        }

        /// <summary>
        /// Starts as not installed and narrows the result by state bits. Bit 16 or 32 reports
        /// loading, bit 8 a pending update, and without bit 4 the item stays not installed. Only
        /// then is the install folder read, and a file mismatch is handed to ModSync.MarkPending.
        /// </summary>
        public ModResult Check(Mod mod)
        {
            ModResult r = new ModResult { mod = mod, Ready = false, Status = "Не установлен", Detail = "Нужна загрузка через Steam", Folder = "" };
            // A non-numeric id throws here, which ends the caller's whole check instead of
            // reporting a status for this mod.
            ulong id = ulong.Parse(mod.id);
            Pump();
            r.State = state(ugc, id);
            ulong done, total; progress(ugc, id, out done, out total);
            r.Downloaded = done; r.Total = total;
            if ((r.State & 16) != 0 || (r.State & 32) != 0)
            {
                r.Status = "Загружается";
                // Example: 5242880 of 10485760 bytes shows "5.0 / 10.0 МБ"; a total of 0 shows the
                // queued text instead.
                r.Detail = total > 0 ? string.Format("{0:0.0} / {1:0.0} МБ", done / 1048576.0, total / 1048576.0) : "В очереди Steam";
                return r;
            }
            if ((r.State & 8) != 0) { r.Status = "Обновление"; r.Detail = "Steam обнаружил новую версию"; return r; }
            if ((r.State & 4) == 0) return r;
            byte[] path = new byte[32768];
            ulong size; uint stamp;
            if (!install(ugc, id, out size, path, (uint)path.Length, out stamp)) return r;
            // The folder comes back as a zero-terminated UTF-8 string in a 32 KiB buffer; if there
            // is no zero byte, the whole buffer is decoded.
            int z = Array.IndexOf<byte>(path, 0);
            r.Folder = Encoding.UTF8.GetString(path, 0, z < 0 ? path.Length : z);
            try
            {
                Data.CheckFiles(mod, r.Folder);
                r.Ready = true; r.Status = "Готов"; r.Detail = "Установлен, обновлений в Steam нет";
            }
            catch (Exception ex)
            {
                r.Status = "Несовпадение"; r.Detail = ex.Message;
                ModSync.MarkPending(r);
            }
            return r;
        }

        /// <summary>
        /// When bit 1 is clear, subscribes and waits up to 45 seconds, polling every 250 ms, for
        /// that bit to appear. The download loop then polls every 500 ms for up to 20 minutes,
        /// checking cancellation on each pass. Any result other than 1 throws. Once
        /// ModSync.CanInspectDownload agrees, Check decides: a ready item returns, and a mismatch
        /// throws ModVersionMismatch.
        /// </summary>
        public void Download(Mod mod, Action<string> say, CancellationToken cancel)
        {
            ulong id = ulong.Parse(mod.id);
            Pump();
            uint st = state(ugc, id);
            if ((st & 1) == 0)
            {
                if (subscribe(ugc, id) == 0) throw new Exception("Steam не принял подписку: " + mod.name);
                DateTime wait = DateTime.UtcNow.AddSeconds(45);
                while ((state(ugc, id) & 1) == 0)
                {
                    cancel.ThrowIfCancellationRequested();
                    Pump();
                    if (DateTime.UtcNow > wait) throw new Exception("Steam не подтвердил подписку. Проверь доступ к странице мода: " + mod.name);
                    Thread.Sleep(250);
                }
            }
            // Dropping an old entry keeps a result from an earlier download from being taken as
            // this one's.
            downloads.Remove(id);
            if (!download(ugc, id, false)) throw new Exception("Steam не начал загрузку: " + mod.name);
            DateTime limit = DateTime.UtcNow.AddMinutes(20);
            while (true)
            {
                cancel.ThrowIfCancellationRequested();
                Pump();
                int result;
                bool downloadFinished = downloads.TryGetValue(id, out result);
                if (downloadFinished && result != 1)
                    throw new Exception("Steam вернул ошибку загрузки " + result + ": " + mod.name);
                uint now = state(ugc, id);
                if (ModSync.CanInspectDownload(downloadFinished, result, now))
                {
                    ModResult r = Check(mod);
                    if (r.Ready) return;
                    throw new ModVersionMismatch(mod.name, r.Detail);
                }
                ulong done, total;
                progress(ugc, id, out done, out total);
                // Reports progress on every pass, including 0.0 / 0.0 while Steam has no totals
                // yet.
                say(string.Format("{0} · {1:0.0} / {2:0.0} МБ", mod.name, done / 1048576.0, total / 1048576.0));
                if (DateTime.UtcNow > limit) throw new Exception("Загрузка ещё не подтверждена Steam. Открой загрузки Steam, затем повтори проверку модов.");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Calling it again does nothing further, because ready and dll are reset. If Init failed,
        /// the library is freed without calling shutdown.
        /// </summary>
        public void Dispose()
        {
            if (ready && shutdown != null) shutdown();
            ready = false;
            if (dll != IntPtr.Zero) FreeLibrary(dll);
            dll = IntPtr.Zero;
        }
    }
}
