/*
 * Stand-in for the modem-control lines of a real serial port (USB-serial adapter driver).
 *
 * Mono's System.IO.Ports.SerialPort (libMonoPosixHelper serial.c) reads and sets DTR/RTS with
 * ioctl(TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) when it opens a port, and fails the open when they
 * do; a pseudo-terminal has no modem lines and answers ENOTTY/EINVAL. Preloaded with
 * LD_PRELOAD, this library passes every ioctl to libc and, only where a modem-line or break
 * request fails on a terminal, keeps the lines itself (per descriptor) and reports success.
 *
 * Build: gcc -shared -fPIC -o stubs/ptyserial/libptyserial.so stubs/ptyserial/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

#define MAX_FDS 4096

typedef int (*ioctl_fn)(int, unsigned long, ...);

/* Lines a connected device shows: what is set by the host plus CTS, DSR and CD from the device. */
static int lines[MAX_FDS];

static int *lines_of(int fd)
{
	int *p = &lines[fd];
	if (*p == 0)
		*p = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
	return p;
}

int ioctl(int fd, unsigned long request, ...)
{
	static ioctl_fn real_ioctl;
	va_list ap;
	void *arg;
	int result;
	int saved;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);

	if (!real_ioctl)
		real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result != -1 || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= MAX_FDS)
		return result;

	saved = errno;
	if (!isatty(fd))
	{
		errno = saved;
		return result;
	}

	switch (request)
	{
	case TIOCMGET:
		*(int *)arg = *lines_of(fd);
		return 0;
	case TIOCMSET:
		lines[fd] = *(int *)arg | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
		return 0;
	case TIOCMBIS:
		*lines_of(fd) |= *(int *)arg;
		return 0;
	case TIOCMBIC:
		*lines_of(fd) &= ~*(int *)arg;
		return 0;
	case TIOCSBRK:
	case TIOCCBRK:
		return 0;
	default:
		errno = saved;
		return result;
	}
}
