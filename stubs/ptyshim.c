/* Stand-in support for the virtual serial port, not product code: loaded with LD_PRELOAD so that
 * Mono's System.IO.Ports.SerialPort can open a pty. Mono sets DTR/RTS through TIOCMGET/TIOCMSET
 * (and TIOCMBIS/TIOCMBIC), which a pty refuses with ENOTTY; for those requests only, a refusal is
 * answered as success. Every other ioctl goes to the real call unchanged. */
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
    int rc;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
