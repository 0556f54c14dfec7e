/* Serial line stand-in: lets Mono's SerialPort use a pseudo-terminal as if it were a COM port.
 * Loaded with LD_PRELOAD, it changes only these calls, and only on a pty:
 * - a pty has no modem lines, so TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fail with ENOTTY and Mono
 *   refuses the port; they are answered with success instead;
 * - on a real line a written byte is on the wire once the write returns, so a flush of the
 *   output queue (TCOFLUSH, SerialPort.DiscardOutBuffer) drops nothing already written; on a pty
 *   it would drop bytes the other end has not read yet, so it is answered without dropping them.
 * Build: gcc -shared -fPIC -o libptyserial.so stubs/ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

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
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

int tcflush(int fd, int queue_selector)
{
    static int (*real_tcflush)(int, int);

    if (queue_selector == TCOFLUSH && is_pty(fd))
        return 0;
    if (!real_tcflush)
        real_tcflush = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
    return real_tcflush(fd, queue_selector);
}
