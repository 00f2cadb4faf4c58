/* Stand-in for the Steam client process: a program named steam that waits until it is ended, so
 * that the launcher's check for a running Steam client can pass. */
#include <unistd.h>

int main(void)
{
    for (;;) pause();
}
