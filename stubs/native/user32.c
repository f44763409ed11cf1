/* Stand-in for the Windows user32 calls of the window control (a host window system, not the product):
   there is no native window to find, so FindWindow finds none and moving or focusing it does nothing. */
#include <stddef.h>

void *FindWindow(const char *class_name, const char *window_name) { (void)class_name; (void)window_name; return NULL; }
int SetWindowPos(void *hwnd, int insert_after, int x, int y, int cx, int cy, int flags)
{ (void)hwnd; (void)insert_after; (void)x; (void)y; (void)cx; (void)cy; (void)flags; return 0; }
void *SetFocus(void *hwnd) { (void)hwnd; return NULL; }
