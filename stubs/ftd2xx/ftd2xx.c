/* Stand-in for the FTDI D2XX driver (FTD2XX.dll), which is not here.
 *
 * It has only the FT_* calls that Brivovo.D2XX/src/D2xxInterop.cs imports, with the types that file
 * declares (handles are 32-bit unsigned values). It lists one device, an FT232R, when its environment
 * names one, and carries that device's data to and from a serial device path:
 *   TIPROG_D2XX_SERIAL       serial number (no device is listed when unset or empty)
 *   TIPROG_D2XX_DESCRIPTION  description
 *   TIPROG_D2XX_PORT         serial device the data goes to (the device stand-in's pty link)
 * The variables are read when FT_CreateDeviceInfoList lists the devices and when FT_OpenEx opens one.
 * Build: gcc -shared -fPIC -o stubs/ftd2xx/libFTD2XX.so stubs/ftd2xx/ftd2xx.c
 * Mono loads it for DllImport("FTD2XX.dll") as libFTD2XX.so from LD_LIBRARY_PATH.
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

typedef unsigned int DWORD;
typedef unsigned int FT_STATUS;
enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR,
       FT_INSUFFICIENT_RESOURCES, FT_INVALID_PARAMETER, FT_INVALID_BAUD_RATE };
enum { FT_OPEN_BY_SERIAL_NUMBER = 1, FT_OPEN_BY_DESCRIPTION = 2 };
enum { FT_FLAGS_OPENED = 1, FT_DEVICE_232R = 5, HANDLE = 1 };

static int fd = -1;                       /* the open device's serial line; -1 when closed */
static DWORD listed;                      /* devices in the last FT_CreateDeviceInfoList */
static DWORD read_timeout, write_timeout; /* milliseconds; 0xFFFFFFFF waits for ever */
static unsigned char bit_mask, bit_mode;

static const char *env(const char *name) { const char *v = getenv(name); return v ? v : ""; }

#define CHECK_HANDLE(h) if ((h) != HANDLE || fd < 0) return FT_INVALID_HANDLE

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

/* Waits for fd to become ready for events within the time left before deadline (-1: no deadline). */
static int wait_ready(short events, long long deadline)
{
    struct pollfd p = { fd, events, 0 };
    int left = deadline < 0 ? -1 : (int)(deadline > now_ms() ? deadline - now_ms() : 0);
    int n;
    while ((n = poll(&p, 1, left)) < 0 && errno == EINTR) {}
    return n > 0 && (p.revents & events);
}

FT_STATUS FT_CreateDeviceInfoList(DWORD *count)
{
    if (!count) return FT_INVALID_PARAMETER;
    *count = listed = env("TIPROG_D2XX_SERIAL")[0] ? 1 : 0;
    return FT_OK;
}

FT_STATUS FT_GetDeviceInfoDetail(DWORD index, DWORD *flags, DWORD *type, DWORD *id, DWORD *loc_id,
                                 char *serial, char *description, DWORD *handle)
{
    if (index >= listed) return FT_DEVICE_NOT_FOUND;
    if (flags) *flags = fd >= 0 ? FT_FLAGS_OPENED : 0;
    if (type) *type = FT_DEVICE_232R;
    if (id) *id = 0x04036001;             /* vendor 0403, product 6001 */
    if (loc_id) *loc_id = 0x11;
    if (serial) { strncpy(serial, env("TIPROG_D2XX_SERIAL"), 15); serial[15] = 0; }
    if (description) { strncpy(description, env("TIPROG_D2XX_DESCRIPTION"), 63); description[63] = 0; }
    if (handle) *handle = fd >= 0 ? HANDLE : 0;
    return FT_OK;
}

FT_STATUS FT_OpenEx(const char *arg, DWORD open_flags, DWORD *handle)
{
    const char *serial = env("TIPROG_D2XX_SERIAL");
    struct termios t;
    if (!arg || !handle) return FT_INVALID_PARAMETER;
    if (open_flags == FT_OPEN_BY_SERIAL_NUMBER ? !serial[0] || strcmp(arg, serial) != 0
        : open_flags != FT_OPEN_BY_DESCRIPTION || !serial[0] || strcmp(arg, env("TIPROG_D2XX_DESCRIPTION")) != 0)
        return FT_DEVICE_NOT_FOUND;
    if (fd >= 0) return FT_DEVICE_NOT_OPENED;  /* one user at a time, as the driver allows */
    if ((fd = open(env("TIPROG_D2XX_PORT"), O_RDWR | O_NOCTTY | O_NONBLOCK)) < 0) return FT_DEVICE_NOT_OPENED;
    if (tcgetattr(fd, &t) == 0) { cfmakeraw(&t); tcsetattr(fd, TCSANOW, &t); }
    read_timeout = write_timeout = 0xFFFFFFFF;
    bit_mask = bit_mode = 0;
    *handle = HANDLE;
    return FT_OK;
}

FT_STATUS FT_Close(DWORD handle)
{
    CHECK_HANDLE(handle);
    close(fd);
    fd = -1;
    return FT_OK;
}

/* Returns when count bytes have come or the read timeout has passed, with what came by then. */
FT_STATUS FT_Read(DWORD handle, unsigned char *buffer, DWORD count, DWORD *returned)
{
    long long deadline = read_timeout == 0xFFFFFFFF ? -1 : now_ms() + read_timeout;
    CHECK_HANDLE(handle);
    if (!returned || (count && !buffer)) return FT_INVALID_PARAMETER;
    *returned = 0;
    while (*returned < count) {
        ssize_t n = read(fd, buffer + *returned, count - *returned);
        if (n > 0) { *returned += (DWORD)n; continue; }
        if (n < 0 && errno != EAGAIN && errno != EINTR) return FT_IO_ERROR;
        if (!wait_ready(POLLIN, deadline)) break;
    }
    return FT_OK;
}

FT_STATUS FT_Write(DWORD handle, const unsigned char *buffer, DWORD count, DWORD *written)
{
    long long deadline = write_timeout == 0xFFFFFFFF ? -1 : now_ms() + write_timeout;
    CHECK_HANDLE(handle);
    if (!written || (count && !buffer)) return FT_INVALID_PARAMETER;
    *written = 0;
    while (*written < count) {
        ssize_t n = write(fd, buffer + *written, count - *written);
        if (n > 0) { *written += (DWORD)n; continue; }
        if (n < 0 && errno != EAGAIN && errno != EINTR) return FT_IO_ERROR;
        if (!wait_ready(POLLOUT, deadline)) break;
    }
    return FT_OK;
}

FT_STATUS FT_Purge(DWORD handle, DWORD mask)
{
    CHECK_HANDLE(handle);
    if (mask & 1) tcflush(fd, TCIFLUSH);
    if (mask & 2) tcflush(fd, TCOFLUSH);
    return FT_OK;
}

FT_STATUS FT_SetTimeouts(DWORD handle, DWORD read_ms, DWORD write_ms)
{
    CHECK_HANDLE(handle);
    read_timeout = read_ms;
    write_timeout = write_ms;
    return FT_OK;
}

FT_STATUS FT_SetBaudRate(DWORD handle, DWORD baud)
{
    CHECK_HANDLE(handle);
    return baud < 183 || baud > 3000000 ? FT_INVALID_BAUD_RATE : FT_OK;  /* the FT232R's range */
}

FT_STATUS FT_SetFlowControl(DWORD handle, unsigned short flow, unsigned char xon, unsigned char xoff)
{
    CHECK_HANDLE(handle);
    return FT_OK;
}

FT_STATUS FT_SetDataCharacteristics(DWORD handle, unsigned char word_length, unsigned char stop_bits, unsigned char parity)
{
    CHECK_HANDLE(handle);
    if (word_length < 7 || word_length > 8 || (stop_bits != 0 && stop_bits != 2) || parity > 4)
        return FT_INVALID_PARAMETER;
    return FT_OK;
}

FT_STATUS FT_SetLatencyTimer(DWORD handle, unsigned char latency)
{
    CHECK_HANDLE(handle);
    return latency < 2 ? FT_INVALID_PARAMETER : FT_OK;
}

FT_STATUS FT_SetBitMode(DWORD handle, unsigned char mask, unsigned char mode)
{
    CHECK_HANDLE(handle);
    bit_mask = mask;
    bit_mode = mode;
    return FT_OK;
}

/* In CBUS mode the pins set as outputs (high nibble of the mask) read back their level, the inputs read high. */
FT_STATUS FT_GetBitMode(DWORD handle, unsigned char *pins)
{
    CHECK_HANDLE(handle);
    if (!pins) return FT_INVALID_PARAMETER;
    *pins = bit_mode == 0x20 ? ((bit_mask >> 4) & bit_mask) | (~(bit_mask >> 4) & 0x0F) : 0x0F;
    return FT_OK;
}
