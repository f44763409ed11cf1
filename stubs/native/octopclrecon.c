/* Stand-in for the native octopclrecon surface reconstruction (not the product): plain, both
   methods mesh the cloud as a height field over its best-fit plane, one vertex per occupied grid
   cell (the mean of its points), joined across neighbouring cells. Poisson's depth sets the grid
   (2^(depth/2) cells a side), FSSR's scale sets the cell size. */
#include "geom.h"

typedef struct { pc_t *pc; float res; int nv, nt; float *v; int *t; } recon_t;

void *octopclrecon_create_recon_manager(void) { return calloc(1, sizeof(recon_t)); }
void octopclrecon_delete_recon_manager(recon_t *r) { if (r) { free(r->v); free(r->t); free(r); } }
void octopclrecon_set_pointcloud(recon_t *r, pc_t *p) { r->pc = p; r->res = 0; }
void octopclrecon_set_octree(recon_t *r, pc_t *p, float res) { r->pc = p; r->res = res; }
void octopclrecon_set_octree_server(recon_t *r, pc_t *p, float res) { r->pc = p; r->res = res; }

static int height_field(recon_t *r, int g) {
  pc_t *p = r->pc;
  float c[3], ax[9], lo[2] = { INFINITY, INFINITY }, hi[2] = { -INFINITY, -INFINITY };
  unsigned i; int k, x, y;
  free(r->v); free(r->t); r->v = NULL; r->t = NULL; r->nv = r->nt = 0;
  if (!p || p->n < 3) return 0;
  if (g < 2) g = 2;
  if (g > 256) g = 256;
  pca(p->pts, p->n, c, NULL, ax);
  float *uv = malloc(8 * (size_t)p->n);
  for (i = 0; i < p->n; i++) {
    float d[3]; v_sub(p->pts + 3 * i, c, d);
    for (k = 0; k < 2; k++) { uv[2 * i + k] = v_dot(d, ax + 3 * k); lo[k] = fminf(lo[k], uv[2 * i + k]); hi[k] = fmaxf(hi[k], uv[2 * i + k]); }
  }
  float cell = fmaxf(hi[0] - lo[0], hi[1] - lo[1]) / g;
  if (cell <= 0) { free(uv); return 0; }
  double *sum = calloc((size_t)g * g * 3, sizeof(double));
  int *cnt = calloc((size_t)g * g, sizeof(int)), *idx = malloc(sizeof(int) * (size_t)g * g);
  for (i = 0; i < p->n; i++) {
    x = (int)((uv[2 * i] - lo[0]) / cell); y = (int)((uv[2 * i + 1] - lo[1]) / cell);
    if (x >= g) x = g - 1;
    if (y >= g) y = g - 1;
    for (k = 0; k < 3; k++) sum[3 * (y * g + x) + k] += p->pts[3 * i + k];
    cnt[y * g + x]++;
  }
  r->v = malloc(12 * (size_t)g * g); r->t = malloc(24 * (size_t)g * g);
  for (x = 0; x < g * g; x++) {
    idx[x] = -1;
    if (!cnt[x]) continue;
    for (k = 0; k < 3; k++) r->v[3 * r->nv + k] = (float)(sum[3 * x + k] / cnt[x]);
    idx[x] = r->nv++;
  }
  for (y = 0; y + 1 < g; y++) for (x = 0; x + 1 < g; x++) {
    int a = idx[y * g + x], b = idx[y * g + x + 1], cc = idx[(y + 1) * g + x], d = idx[(y + 1) * g + x + 1];
    int q[6], cyc[4] = { a, cc, d, b }, n = 0; /* cyc: the corners in winding order */
    if (a >= 0 && b >= 0 && cc >= 0 && d >= 0) { q[0] = a; q[1] = cc; q[2] = b; q[3] = b; q[4] = cc; q[5] = d; n = 6; }
    else for (k = 0; k < 4; k++) if (cyc[k] >= 0) q[n++] = cyc[k];
    if (n < 3) continue;
    memcpy(r->t + 3 * r->nt, q, sizeof(int) * (size_t)n); r->nt += n / 3;
  }
  free(uv); free(sum); free(cnt); free(idx);
  return r->nt > 0;
}
int octopclrecon_poisson_meshing(recon_t *r, int depth, float relative_density) { (void)relative_density; return height_field(r, 1 << (depth / 2)); }
int octopclrecon_fssr_meshing(recon_t *r, float scale) {
  float mn[3], mx[3];
  if (!r->pc || scale <= 0) return 0;
  pc_bounds(r->pc, mn, mx);
  return height_field(r, (int)ceilf(fmaxf(mx[0] - mn[0], fmaxf(mx[1] - mn[1], mx[2] - mn[2])) / scale));
}
unsigned octopclrecon_get_nb_vertex(recon_t *r) { return (unsigned)r->nv; }
void octopclrecon_get_mesh_vertices(recon_t *r, float *out) { memcpy(out, r->v, 12 * (size_t)r->nv); }
unsigned octopclrecon_get_nb_triangles(recon_t *r) { return (unsigned)r->nt; }
void octopclrecon_get_mesh_triangles(recon_t *r, int *out) { memcpy(out, r->t, 12 * (size_t)r->nt); }
