/*
 * Stand-in for the modem lines of a real serial port, preloaded into Mono (LD_PRELOAD).
 * A pseudo-terminal has no DTR/RTS lines, so Mono's SerialPort.Open with DtrEnable fails there
 * with "Inappropriate ioctl for device". For a terminal that refuses TIOCMGET, TIOCMSET,
 * TIOCMBIS or TIOCMBIC, this shim keeps the line bits itself and answers as a port would; every
 * other ioctl, and every real serial port, goes to the C library unchanged.
 * Build: gcc -shared -fPIC -o libptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

/* The device side always reports itself present and ready. */
static int modem_bits = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int rc = real_ioctl(fd, request, arg);
    if (rc != -1 || errno != ENOTTY || !isatty(fd))
        return rc;

    int *bits = (int *)arg;
    switch (request) {
    case TIOCMGET: *bits = modem_bits; return 0;
    case TIOCMSET: modem_bits = *bits; return 0;
    case TIOCMBIS: modem_bits |= *bits; return 0;
    case TIOCMBIC: modem_bits &= ~*bits; return 0;
    default: errno = ENOTTY; return rc;
    }
}
