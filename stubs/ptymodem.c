/* Stand-in for a serial line's modem lines on a pseudo-terminal, which has none.
 *
 * Mono's SerialPort.Open sets DTR and RTS with the ioctls TIOCMGET and TIOCMSET, which fail with
 * ENOTTY on a pseudo-terminal. Built as a shared object and loaded with LD_PRELOAD, this wraps
 * ioctl so that those two succeed there instead, TIOCMGET reporting no lines set; every other call
 * passes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
