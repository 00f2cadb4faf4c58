/*
 * Stand-in for the three kernel32.dll calls that src/Steam.cs makes, so that Mono on Linux can
 * load the game's Steam API library: LoadLibraryEx over dlopen (taking the UTF-16 path, with
 * either path separator as on Windows), GetProcAddress over dlsym, FreeLibrary over dlclose.
 * Mapped for the tests only, by the dllmap in tests/Sources/Welnolio.Sources.dll.config.
 */
#include <dlfcn.h>
#include <stdint.h>

void *LoadLibraryEx(const uint16_t *path, void *file, uint32_t flags)
{
    char utf8[4096];
    size_t n = 0;
    for (; *path && n + 4 < sizeof utf8; path++)
    {
        uint32_t c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) utf8[n++] = (char)c;
        else if (c < 0x800) { utf8[n++] = (char)(0xC0 | c >> 6); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { utf8[n++] = (char)(0xE0 | c >> 12); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
        else { utf8[n++] = (char)(0xF0 | c >> 18); utf8[n++] = (char)(0x80 | (c >> 12 & 0x3F)); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    utf8[n] = 0;
    return dlopen(utf8, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *library, const char *name) { return dlsym(library, name); }
int FreeLibrary(void *library) { return dlclose(library) == 0; }
