/* Stand-in for a serial port's modem lines on a pseudo-terminal: an LD_PRELOAD library.
 * Mono's SerialPort sets RTS and DTR with TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which a pty
 * refuses with ENOTTY. Here those calls succeed on such a descriptor and keep the line bits as
 * a UART would; a change of DTR prints one line to stderr, so the reset pulse can be seen.
 * Every other ioctl passes through. Build: gcc -shared -fPIC -o ptyserial.so ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int ret = real_ioctl(fd, request, arg);
    if (ret == 0 || errno != ENOTTY || fd < 0 || fd >= 1024)
        return ret;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
        return ret;

    int *bits = (int *)arg;
    int old = lines[fd];
    if (request == TIOCMGET)
        *bits = old;
    else if (request == TIOCMSET)
        lines[fd] = *bits;
    else if (request == TIOCMBIS)
        lines[fd] |= *bits;
    else
        lines[fd] &= ~*bits;
    if ((old ^ lines[fd]) & TIOCM_DTR)
        fprintf(stderr, "ptyserial: DTR %s on fd %d\n", (lines[fd] & TIOCM_DTR) ? "on" : "off", fd);
    errno = 0;
    return 0;
}
