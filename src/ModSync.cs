/*
 * Supports Workshop mod rows: a gate decides when a download's result and state flags allow its
 * files to be inspected, rows whose folder already holds the pending manifest are marked as
 * waiting for the server, and one status line summarises all rows.
 */
using System;
using System.Linq;

namespace Welnolio
{
    public sealed class ModVersionMismatch : Exception { public ModVersionMismatch(string name, string detail) : base("Steam подтвердил загрузку «" + name + "», но версия отличается от сервера: " + detail) { } }
    public static class ModSync
    {
        /// <summary>
        /// True only when a result was received, the result code is 1, bit 4 of state is set, and
        /// none of the bits in 56 (8, 16, 32) are set.
        /// </summary>
        public static bool CanInspectDownload(bool received, int result, uint state) { return received && result == 1 && (state & 4) != 0 && (state & 56) == 0; }
        public static void MarkPending(ModResult row)
        {
            if (row.Ready || row.mod.pendingFiles == null || row.mod.pendingFiles.Count == 0) return;
            var candidate = new Mod { files = row.mod.pendingFiles };
            if (!Data.HasStrongManifest(candidate)) return;
            // A row is marked waiting only when the pending manifest is fully hashed and the
            // folder passes CheckFiles against it; any failure leaves the row unchanged.
            try { Data.CheckFiles(candidate, row.Folder); } catch { return; }
            row.WaitingForServer = true; row.Status = "Ждёт сервер"; row.Detail = string.IsNullOrWhiteSpace(row.mod.updateNotice) ? "Новая версия уже загружена. Сервер ещё не переключился; повторно скачивать мод не нужно." : row.mod.updateNotice;
        }
        public static string Summary(System.Collections.Generic.List<ModResult> rows)
        {
            var waiting = rows.Where(x => x.WaitingForServer).ToList();
            // Waiting rows take precedence over the ready count; otherwise 3 ready rows out of 5
            // produce "Готовы 3 из 5 …".
            if (waiting.Count > 0) return "Ожидают обновления сервера: " + string.Join(", ", waiting.Select(x => x.Name)) + ". " + waiting[0].Detail;
            if (rows.Any(x => !x.Ready)) return string.Format("Готовы {0} из {1} модов. Проверь состояние каждого мода в списке.", rows.Count(x => x.Ready), rows.Count);
            return string.Format("Все {0} модов готовы к подключению.", rows.Count);
        }
    }
}
