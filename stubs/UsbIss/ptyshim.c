/* Stand-in help for running OPC3 against the USB-ISS stand-in, preloaded (LD_PRELOAD) into the
 * program's mono so that Mono's SerialPort works on a pseudo-terminal as .NET's does on a port:
 * - the modem-line requests TIOCMGET/TIOCMSET, sent on open and refused by a pty with ENOTTY,
 *   succeed;
 * - SerialPort.Read with a count of 0 returns 0 at once, as on .NET, where Mono waits for data
 *   until the read timeout and throws: a wait for input on a pty slave with nothing to read
 *   reports it readable, and the read that follows returns what is there. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    struct stat st;
    int result;

    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    if (nfds != 1 || timeout == 0 || fds[0].fd <= 2 || !(fds[0].events & POLLIN)
        || fstat(fds[0].fd, &st) != 0 || !S_ISCHR(st.st_mode) || major(st.st_rdev) < 136 || major(st.st_rdev) > 143)
        return real_poll(fds, nfds, timeout);
    result = real_poll(fds, nfds, 0);
    if (result == 0) {
        fds[0].revents = POLLIN;
        result = 1;
    }
    return result;
}
