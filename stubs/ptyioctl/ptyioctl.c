/* LD_PRELOAD library for the stand-in TSC printer: Mono's SerialPort.Open sets DTR and RTS through the
 * modem-line ioctls, which a pty refuses with ENOTTY. On a pty these four succeed (no lines are set);
 * every other ioctl, and these on anything but a pty, go through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        const char *name = ttyname(fd);
        if (name && strncmp(name, "/dev/pts/", 9) == 0) {
            if (request == TIOCMGET && arg)
                *(int *)arg = 0;
            return 0;
        }
        errno = ENOTTY;
    }
    return result;
}
