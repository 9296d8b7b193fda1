/*
 * ptyserial.c - LD_PRELOAD shim so Mono's System.IO.Ports.SerialPort can open a
 * pseudo-terminal (used by the device stand-in in stubs/DeviceStandIn, which serves
 * simulated modules on ptys because this machine has no real serial hardware).
 *
 * A pty has no modem lines and no UART, so the kernel answers TIOCMGET/TIOCMSET
 * and TIOCGSERIAL/TIOCSSERIAL with ENOTTY ("Inappropriate ioctl for device"),
 * which makes SerialPort.Open fail. For a pty fd and exactly those four requests
 * this library pretends to be a UART: DTR/RTS are remembered per fd (CTS, DSR
 * and CD always read as on), and TIOCGSERIAL returns a zeroed serial_struct
 * whose baud_base divides the usual high rates exactly; TIOCSSERIAL is accepted.
 * Every other call goes to the real ioctl.
 *
 * Build: make -C stubs/ptyserial   (gcc -shared -fPIC -o libptyserial.so ptyserial.c -ldl)
 * Use:   LD_PRELOAD=/path/to/libptyserial.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <linux/serial.h>

#define MAX_FDS 4096
#define FAKE_BAUD_BASE 72000000 /* 72 MHz: exact divisor for 1M, 3M, 4M, 8M, 9M ... */

typedef int (*ioctl_fn)(int, unsigned long, ...);
static int modem_bits[MAX_FDS];        /* DTR/RTS as last set; 0 = never set */

static int is_pty(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned maj = major(st.st_rdev);
    /* 136..143: Unix98 pty slaves; 5/2: /dev/ptmx masters */
    return (maj >= 136 && maj <= 143) || (maj == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long req, ...)
{
    static ioctl_fn real_ioctl;
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

    int known = req == TIOCMGET || req == TIOCMSET || req == TIOCGSERIAL || req == TIOCSSERIAL;
    if (!known || fd < 0 || fd >= MAX_FDS || !is_pty(fd))
        return real_ioctl(fd, req, arg);

    if (req == TIOCMSET) {
        modem_bits[fd] = *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
        modem_bits[fd] |= 0x40000000; /* mark as set */
    } else if (req == TIOCMGET) {
        int set = modem_bits[fd];
        int out = (set ? (set & (TIOCM_DTR | TIOCM_RTS)) : (TIOCM_DTR | TIOCM_RTS));
        *(int *)arg = out | TIOCM_CTS | TIOCM_DSR | TIOCM_CD; /* far end always present */
    } else if (req == TIOCGSERIAL) {
        struct serial_struct *s = arg;
        memset(s, 0, sizeof *s);
        s->type = PORT_16550A;
        s->baud_base = FAKE_BAUD_BASE; /* never 0: callers divide by it */
        s->xmit_fifo_size = 16;
    } /* TIOCSSERIAL: accepted and ignored, a pty has no clock to set */
    return 0;
}
