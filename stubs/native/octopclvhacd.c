/* Stand-in for the native octopclvhacd convex decomposition (not the product): plain, it gives
   one hull per run, the bounding box of the cloud handed in. Runs finish at once, also the
   "async" ones. Meshes are handed out with malloc, which Marshal.FreeCoTaskMem releases on Mono. */
#include "geom.h"

typedef struct { uint64_t uid; int vertexCount; float *vertices; int triangleCount; int *triangles; } UnityMesh;
typedef struct { int n, finished; float lo[3], hi[3]; } vhacd_t;

void *octopclvhacd_create_convex_decomposition(void) { return calloc(1, sizeof(vhacd_t)); }
void *octopclvhacd_async_create_convex_decomposition(void) { return calloc(1, sizeof(vhacd_t)); }
void octopclvhacd_delete_convex_decomposition(vhacd_t *v) { free(v); }

static void run(vhacd_t *v, const pc_t *p) {
  pc_bounds(p, v->lo, v->hi);
  v->n = p->n > 0;
  v->finished = 1;
}
void octopclvhacd_run(vhacd_t *v, pc_t *p, int res, int max_hulls, int outliers, int nn, float sd) { (void)res; (void)max_hulls; (void)outliers; (void)nn; (void)sd; run(v, p); }
void octopclvhacd_run_nested(vhacd_t *v, pc_t *p, int res, int max_hulls, int f, int outliers, int nn, float sd) { (void)f; octopclvhacd_run(v, p, res, max_hulls, outliers, nn, sd); }
void octopclvhacd_octree_run(vhacd_t *v, pc_t *p, int depth, int outliers, int nn, float sd) { (void)depth; octopclvhacd_run(v, p, 0, 1, outliers, nn, sd); }
void octopclvhacd_octree_run_nested(vhacd_t *v, pc_t *p, int depth, int res, int max_hulls, int f, int outliers, int nn, float sd) { (void)depth; octopclvhacd_run_nested(v, p, res, max_hulls, f, outliers, nn, sd); }
void octopclvhacd_octree_server_run(vhacd_t *v, pc_t *p, int depth, int res, int max_hulls, int outliers, int nn, float sd) { (void)depth; octopclvhacd_run(v, p, res, max_hulls, outliers, nn, sd); }
void octopclvhacd_octree_server_run_nested(vhacd_t *v, pc_t *p, int depth, int res, int max_hulls, int f, int outliers, int nn, float sd) { (void)depth; octopclvhacd_run_nested(v, p, res, max_hulls, f, outliers, nn, sd); }
int octopclvhacd_get_nb_convexes(vhacd_t *v) { return v->n; }
int octopclvhacd_is_finished(vhacd_t *v) { return v->finished; }
float octopclvhacd_progress(vhacd_t *v) { return v->finished ? 100.0f : 0.0f; }

void octopclvhacd_get_mesh(vhacd_t *v, int index, UnityMesh **out) {
  static const int tris[36] = { 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6 };
  UnityMesh *m = malloc(sizeof(UnityMesh));
  int i;
  m->uid = (uint64_t)index; m->vertexCount = 8; m->triangleCount = 12;
  m->vertices = malloc(8 * 3 * sizeof(float));
  m->triangles = malloc(sizeof tris);
  for (i = 0; i < 8; i++) {
    m->vertices[3 * i] = i & 1 ? v->hi[0] : v->lo[0];
    m->vertices[3 * i + 1] = i & 2 ? v->hi[1] : v->lo[1];
    m->vertices[3 * i + 2] = i & 4 ? v->hi[2] : v->lo[2];
  }
  memcpy(m->triangles, tris, sizeof tris);
  *out = m;
}
