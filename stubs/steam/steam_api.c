/*
 * Stand-in for the game's Steam API library (steam_api64.dll, which DayZ ships), for the tests on
 * Linux. It exports only what src/Steam.cs binds, with the signatures that Steam.cs declares, and
 * plays a logged-in Steam client with a Workshop:
 * - the Steam library is the one holding the game folder that is current at SteamAPI_Init;
 * - an item is installed (state bit 4) when steamapps/workshop/content/<app>/<id> exists there,
 *   and subscribed (bit 1) once SubscribeItem was called or when installed;
 * - DownloadItem copies the item's published files from $STEAM_STUB_WORKSHOP/<id> into that folder
 *   and queues one DownloadItemResult_t (1 on success, 9 "file not found" when not published),
 *   which GetNextCallback delivers after RunFrame.
 */
#include <dirent.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_ITEMS 256

typedef struct { int32_t user, kind; void *data; int32_t size; } CallbackMsg;
typedef struct { uint32_t app; uint64_t item; int32_t result; } DownloadItemResult;

static char library[4096];
static uint32_t app;
static int interfaces[3];
static uint64_t subscribed[MAX_ITEMS];
static int subscribed_count;
static DownloadItemResult queued[MAX_ITEMS], ready[MAX_ITEMS], delivered;
static int queued_count, ready_count;

static void item_folder(uint64_t id, char *out, size_t cap)
{
    snprintf(out, cap, "%s/steamapps/workshop/content/%u/%llu", library, app, (unsigned long long)id);
}

static bool installed(uint64_t id)
{
    char path[4200];
    struct stat st;
    item_folder(id, path, sizeof path);
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static bool is_subscribed(uint64_t id)
{
    for (int i = 0; i < subscribed_count; i++)
        if (subscribed[i] == id) return true;
    return installed(id);
}

/* Bytes of every file under path. */
static uint64_t folder_size(const char *path)
{
    uint64_t total = 0;
    DIR *d = opendir(path);
    struct dirent *e;
    if (!d) return 0;
    while ((e = readdir(d)))
    {
        char child[4600];
        struct stat st;
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        snprintf(child, sizeof child, "%s/%s", path, e->d_name);
        if (stat(child, &st) != 0) continue;
        total += S_ISDIR(st.st_mode) ? folder_size(child) : (uint64_t)st.st_size;
    }
    closedir(d);
    return total;
}

static void make_folders(const char *path)
{
    char copy[4600];
    snprintf(copy, sizeof copy, "%s", path);
    for (char *p = copy + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(copy, 0755); *p = '/'; }
    mkdir(copy, 0755);
}

static bool copy_tree(const char *from, const char *to)
{
    DIR *d = opendir(from);
    struct dirent *e;
    bool ok = true;
    if (!d) return false;
    make_folders(to);
    while ((e = readdir(d)))
    {
        char src[4600], dst[4600];
        struct stat st;
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        snprintf(src, sizeof src, "%s/%s", from, e->d_name);
        snprintf(dst, sizeof dst, "%s/%s", to, e->d_name);
        if (stat(src, &st) != 0) { ok = false; continue; }
        if (S_ISDIR(st.st_mode)) { ok = copy_tree(src, dst) && ok; continue; }
        FILE *in = fopen(src, "rb"), *out = fopen(dst, "wb");
        char buffer[65536];
        size_t n;
        while (in && out && (n = fread(buffer, 1, sizeof buffer, in)) > 0) fwrite(buffer, 1, n, out);
        ok = in && out && ok;
        if (in) fclose(in);
        if (out) fclose(out);
    }
    closedir(d);
    return ok;
}

bool SteamAPI_Init(void)
{
    const char *id = getenv("SteamAppId");
    char cwd[4096];
    char *steamapps;
    if (!id || !getcwd(cwd, sizeof cwd) || !(steamapps = strstr(cwd, "/steamapps/common/"))) return false;
    *steamapps = 0;
    snprintf(library, sizeof library, "%s", cwd);
    app = (uint32_t)strtoul(id, NULL, 10);
    return true;
}

void SteamAPI_Shutdown(void) { queued_count = ready_count = subscribed_count = 0; }
void *SteamAPI_SteamUGC_v020(void) { return &interfaces[0]; }
void *SteamAPI_SteamUser_v023(void) { return &interfaces[1]; }
void *SteamAPI_SteamUtils_v010(void) { return &interfaces[2]; }
bool SteamAPI_ISteamUser_BLoggedOn(void *user) { return user == &interfaces[1]; }
uint32_t SteamAPI_ISteamUtils_GetAppID(void *utils) { return app; }

uint32_t SteamAPI_ISteamUGC_GetItemState(void *ugc, uint64_t id)
{
    return (is_subscribed(id) ? 1u : 0u) | (installed(id) ? 4u : 0u);
}

bool SteamAPI_ISteamUGC_GetItemInstallInfo(void *ugc, uint64_t id, uint64_t *size, char *folder, uint32_t cap, uint32_t *stamp)
{
    char path[4200];
    struct stat st;
    item_folder(id, path, sizeof path);
    if (cap == 0 || stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) return false;
    *size = folder_size(path);
    *stamp = (uint32_t)st.st_mtime;
    snprintf(folder, cap, "%s", path);
    return true;
}

bool SteamAPI_ISteamUGC_GetItemDownloadInfo(void *ugc, uint64_t id, uint64_t *done, uint64_t *total)
{
    char path[4200];
    item_folder(id, path, sizeof path);
    *done = *total = folder_size(path);
    return installed(id);
}

uint64_t SteamAPI_ISteamUGC_SubscribeItem(void *ugc, uint64_t id)
{
    if (subscribed_count == MAX_ITEMS) return 0;
    subscribed[subscribed_count++] = id;
    return (uint64_t)subscribed_count;
}

bool SteamAPI_ISteamUGC_DownloadItem(void *ugc, uint64_t id, bool priority)
{
    const char *workshop = getenv("STEAM_STUB_WORKSHOP");
    char from[4200], to[4200];
    struct stat st;
    if (queued_count == MAX_ITEMS) return false;
    snprintf(from, sizeof from, "%s/%llu", workshop ? workshop : "", (unsigned long long)id);
    item_folder(id, to, sizeof to);
    bool published = workshop && stat(from, &st) == 0 && S_ISDIR(st.st_mode);
    queued[queued_count++] = (DownloadItemResult){ app, id, published && copy_tree(from, to) ? 1 : 9 };
    return true;
}

void SteamAPI_ManualDispatch_Init(void) {}
int32_t SteamAPI_GetHSteamPipe(void) { return 1; }

void SteamAPI_ManualDispatch_RunFrame(int32_t pipe)
{
    for (int i = 0; i < queued_count && ready_count < MAX_ITEMS; i++) ready[ready_count++] = queued[i];
    queued_count = 0;
}

bool SteamAPI_ManualDispatch_GetNextCallback(int32_t pipe, CallbackMsg *message)
{
    if (ready_count == 0) return false;
    delivered = ready[0];
    memmove(ready, ready + 1, (size_t)--ready_count * sizeof ready[0]);
    *message = (CallbackMsg){ 1, 3406, &delivered, (int32_t)sizeof delivered };
    return true;
}

void SteamAPI_ManualDispatch_FreeLastCallback(int32_t pipe) { memset(&delivered, 0, sizeof delivered); }
