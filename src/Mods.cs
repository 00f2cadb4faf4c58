/*
 * Reports, for each mod of a server, whether its files are ready. For a local server it checks
 * each mod's own folder; otherwise it opens one Steam session and asks Steam about every item.
 * Cancellation is checked before each mod, and progress text goes out through the say callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Welnolio
{
    public static class Mods
    {
        public static List<ModResult> Check(Server s, string game, Action<string> say, CancellationToken cancel)
        {
            var results = new List<ModResult>();
            if (s.local)
            {
                foreach (Mod m in s.mods)
                {
                    cancel.ThrowIfCancellationRequested();
                    say("Проверка · " + m.name);
                    ModResult r = new ModResult { mod = m, Folder = m.path, Status = "Готов", Detail = "Локальная сборка", Ready = true };
                    // A failed file check marks only this mod as an error, and the loop goes on
                    // with the remaining mods.
                    try { Data.CheckFiles(m, m.path); }
                    catch (Exception ex) { r.Ready = false; r.Status = "Ошибка"; r.Detail = ex.Message; }
                    results.Add(r);
                }
                return results;
            }
            using (Steam api = new Steam(game))
                foreach (Mod m in s.mods)
                {
                    cancel.ThrowIfCancellationRequested();
                    say("Проверка · " + m.name);
                    results.Add(api.Check(m));
                }
            return results;
        }
    }
}
