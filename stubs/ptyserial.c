/*
 * LD_PRELOAD で読み込む ioctl の代替: 擬似端末 (pty) はモデム制御線の ioctl
 * (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) を受け付けないため、Mono の SerialPort は
 * pty を開けない。pty に対してだけ UART のようにこの4つに答え、他はそのまま通す。
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int modem_bits = TIOCM_DTR | TIOCM_RTS;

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
    if (ret == 0 || (errno != ENOTTY && errno != EINVAL) || !isatty(fd))
        return ret;
    switch (request) {
    case TIOCMGET:
        *(int *)arg = modem_bits | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    case TIOCMSET:
        modem_bits = *(int *)arg;
        return 0;
    case TIOCMBIS:
        modem_bits |= *(int *)arg;
        return 0;
    case TIOCMBIC:
        modem_bits &= ~*(int *)arg;
        return 0;
    }
    return ret;
}
