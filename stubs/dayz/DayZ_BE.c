/* Stand-in for the game (DayZ_BE.exe): writes the arguments it got, one per line, to
 * arguments.txt beside itself and exits. The build puts an empty DayZ_x64.exe beside it. */
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    char path[PATH_MAX + 16];
    ssize_t n = readlink("/proc/self/exe", path, PATH_MAX);
    if (n < 0) return 1;
    path[n] = 0;
    strcpy(strrchr(path, '/') + 1, "arguments.txt");
    FILE *out = fopen(path, "w");
    if (!out) return 1;
    for (int i = 1; i < argc; i++) fprintf(out, "%s\n", argv[i]);
    return fclose(out) != 0;
}
