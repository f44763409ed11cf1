/* Stand-in for the native dio-hw-spacemouse library, the SpaceMouse 6-DOF input device driver (a device,
   not the product): no device is connected, so the count is 0 and no device can be opened. */
#include <stddef.h>

int get_spacemouse_count(void) { return 0; }
int get_spacemouse_info(int index, char *str, int len) { (void)index; if (str && len > 0) str[0] = 0; return 0; }
void *spacemouse_new(int *number, char *str, int len) { (void)number; if (str && len > 0) str[0] = 0; return NULL; }
int spacemouse_destroy(void *p) { (void)p; return 0; }
void get_twist(void *p, double *vx, double *vy, double *vz, double *ax, double *ay, double *az)
{ (void)p; *vx = *vy = *vz = *ax = *ay = *az = 0; }
int get_num_buttons(void *p) { (void)p; return 0; }
int get_buttons(void *p) { (void)p; return 0; }
void set_dominating_mode_on(void *p, int v) { (void)p; (void)v; }
void set_translation_on(void *p, int v) { (void)p; (void)v; }
void set_rotation_on(void *p, int v) { (void)p; (void)v; }
