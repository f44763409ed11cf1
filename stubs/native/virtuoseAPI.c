/* Stand-in for the native virtuoseAPI library, the driver of the Virtuose haptic arm (a device, not the
   product): no arm is connected, so no address can be opened and virtOpen gives no context. */
#include <stddef.h>

void *virtOpen(const char *address) { (void)address; return NULL; }
int virtClose(void *ctx) { return ctx ? 0 : -1; }
