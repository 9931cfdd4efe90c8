/* Stand-in support for the TWN4 reader stand-in (LD_PRELOAD), not part of the program.
 * Mono's SerialPort sets the modem lines (RTS/DTR) on open, which a pseudo-terminal refuses;
 * this answers those ioctls with success and passes every other ioctl on. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl( int fd, unsigned long request, ... )
{
	static int (*next_ioctl)( int, unsigned long, void * );
	va_list args;
	void *arg;

	va_start( args, request );
	arg = va_arg( args, void * );
	va_end( args );

	if (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
	{
		if (request == TIOCMGET && arg)
			*(int *)arg = 0;	// no modem line set
		return 0;
	}

	if (!next_ioctl)
		next_ioctl = (int (*)( int, unsigned long, void * ))dlsym( RTLD_NEXT, "ioctl" );
	return next_ioctl( fd, request, arg );
}
