/* Stand-in for coredll.dll (see coredll.c): the calls the stand-in's own parts share. */
#include <stdint.h>
#include <stddef.h>
typedef void (*pump_fn)(void);
typedef intptr_t (*deliver_fn)(intptr_t hwnd, int msg, intptr_t w, intptr_t l, int *handled);
void CoreDevicePath(const char *ce, char *out, size_t n);
int PostMessage(intptr_t hwnd, uint32_t msg, intptr_t w, intptr_t l);
