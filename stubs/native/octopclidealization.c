/* Stand-in for the native octopclidealization primitive fitting (not the product): least-squares
   fits of the cloud handed in (plane by principal axes, sphere algebraically, cylinder about the
   main axis), fitness as the share of points within the threshold, and plain meshes of the fits.
   A plane is a x + b y + c z + d = 0. */
#include "geom.h"

#define SLOTS 16
typedef struct { int nv, nt; float *v; int *t; } tmesh_t;
typedef struct { pc_t *pc; float plane[4], cyl[7], sph[4]; tmesh_t m[SLOTS]; } ideal_t;

void *octopclideal_create_idealization_manager(void) { return calloc(1, sizeof(ideal_t)); }
void octopclideal_delete_idealization_manager(ideal_t *m) {
  int i;
  if (!m) return;
  for (i = 0; i < SLOTS; i++) { free(m->m[i].v); free(m->m[i].t); }
  free(m);
}
void octopclideal_set_pointcloud(ideal_t *m, pc_t *p) { m->pc = p; }
void octopclideal_set_octree(ideal_t *m, pc_t *p, float res) { (void)res; m->pc = p; }
void octopclideal_set_octree_server(ideal_t *m, pc_t *p, float res) { (void)res; m->pc = p; }

int octopclideal_compute_plane_idealization(ideal_t *m, float thr, float *a, float *b, float *c, float *d, float *fit) {
  float ctr[3], ax[9]; unsigned i, in = 0;
  if (!m->pc || m->pc->n < 3) return 0;
  pca(m->pc->pts, m->pc->n, ctr, NULL, ax);
  memcpy(m->plane, ax + 6, 12);
  m->plane[3] = -v_dot(ax + 6, ctr);
  for (i = 0; i < m->pc->n; i++) in += fabsf(v_dot(m->plane, m->pc->pts + 3 * i) + m->plane[3]) <= thr;
  *a = m->plane[0]; *b = m->plane[1]; *c = m->plane[2]; *d = m->plane[3]; *fit = (float)in / m->pc->n;
  return 1;
}

/* solves the 4x4 system A x = y by Gaussian elimination */
static int solve4(double *A, double *y, double *x) {
  int i, j, k;
  for (i = 0; i < 4; i++) {
    int p = i;
    for (j = i + 1; j < 4; j++) if (fabs(A[j * 4 + i]) > fabs(A[p * 4 + i])) p = j;
    if (fabs(A[p * 4 + i]) < 1e-12) return 0;
    for (k = 0; k < 4; k++) { double t = A[i * 4 + k]; A[i * 4 + k] = A[p * 4 + k]; A[p * 4 + k] = t; }
    double t = y[i]; y[i] = y[p]; y[p] = t;
    for (j = i + 1; j < 4; j++) {
      double f = A[j * 4 + i] / A[i * 4 + i];
      for (k = i; k < 4; k++) A[j * 4 + k] -= f * A[i * 4 + k];
      y[j] -= f * y[i];
    }
  }
  for (i = 3; i >= 0; i--) {
    double s = y[i];
    for (k = i + 1; k < 4; k++) s -= A[i * 4 + k] * x[k];
    x[i] = s / A[i * 4 + i];
  }
  return 1;
}

/* |p|^2 = 2 c.p + k, least squares over the points */
int octopclideal_compute_sphere_idealization(ideal_t *m, float thr, float *cx, float *cy, float *cz, float *r, float *fit) {
  double A[16] = { 0 }, y[4] = { 0 }, x[4];
  unsigned i, in = 0; int j, k;
  if (!m->pc || m->pc->n < 4) return 0;
  for (i = 0; i < m->pc->n; i++) {
    const float *p = m->pc->pts + 3 * i;
    double row[4] = { 2 * p[0], 2 * p[1], 2 * p[2], 1 }, rhs = (double)p[0] * p[0] + (double)p[1] * p[1] + (double)p[2] * p[2];
    for (j = 0; j < 4; j++) { for (k = 0; k < 4; k++) A[j * 4 + k] += row[j] * row[k]; y[j] += row[j] * rhs; }
  }
  if (!solve4(A, y, x)) return 0;
  double rr = x[3] + x[0] * x[0] + x[1] * x[1] + x[2] * x[2];
  if (rr <= 0) return 0;
  m->sph[0] = (float)x[0]; m->sph[1] = (float)x[1]; m->sph[2] = (float)x[2]; m->sph[3] = (float)sqrt(rr);
  for (i = 0; i < m->pc->n; i++) { float d[3]; v_sub(m->pc->pts + 3 * i, m->sph, d); in += fabsf(v_len(d) - m->sph[3]) <= thr; }
  *cx = m->sph[0]; *cy = m->sph[1]; *cz = m->sph[2]; *r = m->sph[3]; *fit = (float)in / m->pc->n;
  return 1;
}

/* axis: the main principal axis through the centroid; radius: mean distance to it */
static float axis_dist(const float *c, const float *a, const float *p) { float d[3], x[3]; v_sub(p, c, d); v_cross(d, a, x); return v_len(x); }
int octopclideal_compute_cylinder_idealization(ideal_t *m, float thr, float *cx, float *cy, float *cz, float *ax, float *ay, float *az, float *r, float *fit) {
  float c[3], axes[9]; double s = 0; unsigned i, in = 0;
  if (!m->pc || m->pc->n < 3) return 0;
  pca(m->pc->pts, m->pc->n, c, NULL, axes);
  for (i = 0; i < m->pc->n; i++) s += axis_dist(c, axes, m->pc->pts + 3 * i);
  float rad = (float)(s / m->pc->n);
  for (i = 0; i < m->pc->n; i++) in += fabsf(axis_dist(c, axes, m->pc->pts + 3 * i) - rad) <= thr;
  memcpy(m->cyl, c, 12); memcpy(m->cyl + 3, axes, 12); m->cyl[6] = rad;
  *cx = c[0]; *cy = c[1]; *cz = c[2]; *ax = axes[0]; *ay = axes[1]; *az = axes[2]; *r = rad; *fit = (float)in / m->pc->n;
  return 1;
}

static tmesh_t *slot(ideal_t *m, int id, int nv, int nt) {
  tmesh_t *t = &m->m[id < 0 || id >= SLOTS ? 0 : id];
  free(t->v); free(t->t);
  t->nv = nv; t->nt = nt; t->v = calloc(3 * (size_t)nv + 1, sizeof(float)); t->t = calloc(3 * (size_t)nt + 1, sizeof(int));
  return t;
}
/* grid of rings x sides along two frame axes; wrap joins the last side to the first */
static void grid_tris(tmesh_t *t, int rings, int sides, int wrap) {
  int i, j, n = 0, cols = wrap ? sides : sides - 1;
  for (i = 0; i + 1 < rings; i++) for (j = 0; j < cols; j++) {
    int a = i * sides + j, b = i * sides + (j + 1) % sides, c = a + sides, d = b + sides;
    int q[6] = { a, c, b, b, c, d };
    memcpy(t->t + 3 * n, q, sizeof q); n += 2;
  }
  t->nt = n;
}
/* Full: the rectangle spanning the points in the plane; Alphashape is the same plain rectangle. */
void octopclideal_mesh_plane(ideal_t *m, int id, float res, int contour) {
  float c[3], ax[9], lo[2] = { INFINITY, INFINITY }, hi[2] = { -INFINITY, -INFINITY };
  unsigned i; int k, j;
  (void)res; (void)contour;
  if (!m->pc || !m->pc->n) return;
  pca(m->pc->pts, m->pc->n, c, NULL, ax);
  for (i = 0; i < m->pc->n; i++) {
    float d[3]; v_sub(m->pc->pts + 3 * i, c, d);
    for (k = 0; k < 2; k++) { float u = v_dot(d, ax + 3 * k); lo[k] = fminf(lo[k], u); hi[k] = fmaxf(hi[k], u); }
  }
  tmesh_t *t = slot(m, id, 4, 2);
  float off = v_dot(m->plane, c) + m->plane[3];
  for (j = 0; j < 4; j++) for (k = 0; k < 3; k++)
    t->v[3 * j + k] = c[k] - off * m->plane[k] + (j & 1 ? hi[0] : lo[0]) * ax[k] + (j & 2 ? hi[1] : lo[1]) * ax[3 + k];
  grid_tris(t, 2, 2, 0);
}
static int sides_for(float radius, float res) { int n = res > 0 ? (int)ceilf(6.2831853f * radius / res) : 16; return n < 8 ? 8 : n > 64 ? 64 : n; }
void octopclideal_mesh_sphere(ideal_t *m, int id, float res, int contour) {
  int s = sides_for(m->sph[3], res), rings = s / 2 + 1, i, j;
  (void)contour;
  tmesh_t *t = slot(m, id, rings * s, 2 * (rings - 1) * s);
  for (i = 0; i < rings; i++) for (j = 0; j < s; j++) {
    float th = 3.14159265f * i / (rings - 1), ph = 6.2831853f * j / s;
    float *v = t->v + 3 * (i * s + j);
    v[0] = m->sph[0] + m->sph[3] * sinf(th) * cosf(ph); v[1] = m->sph[1] + m->sph[3] * cosf(th); v[2] = m->sph[2] + m->sph[3] * sinf(th) * sinf(ph);
  }
  grid_tris(t, rings, s, 1);
}
void octopclideal_mesh_cylinder(ideal_t *m, int id, float res, int contour) {
  float *c = m->cyl, *a = m->cyl + 3, u[3], w[3], lo = INFINITY, hi = -INFINITY;
  unsigned i; int j, k, s = sides_for(m->cyl[6], res);
  (void)contour;
  if (!m->pc || !m->pc->n) return;
  for (i = 0; i < m->pc->n; i++) { float d[3]; v_sub(m->pc->pts + 3 * i, c, d); float h = v_dot(d, a); lo = fminf(lo, h); hi = fmaxf(hi, h); }
  u[0] = fabsf(a[0]) < .9f ? 1 : 0; u[1] = u[0] ? 0 : 1; u[2] = 0;
  v_cross(a, u, u); v_norm(u); v_cross(a, u, w);
  tmesh_t *t = slot(m, id, 2 * s, 2 * s);
  for (i = 0; i < 2; i++) for (j = 0; j < s; j++) for (k = 0; k < 3; k++) {
    float ph = 6.2831853f * j / s;
    t->v[3 * (i * s + j) + k] = c[k] + (i ? hi : lo) * a[k] + m->cyl[6] * (cosf(ph) * u[k] + sinf(ph) * w[k]);
  }
  grid_tris(t, 2, s, 1);
}
unsigned octopclideal_get_nb_vertex(ideal_t *m, int id) { return id >= 0 && id < SLOTS ? (unsigned)m->m[id].nv : 0; }
void octopclideal_get_mesh_vertices(ideal_t *m, int id, float *out) { if (id >= 0 && id < SLOTS) memcpy(out, m->m[id].v, 12 * (size_t)m->m[id].nv); }
unsigned octopclideal_get_nb_triangles(ideal_t *m, int id) { return id >= 0 && id < SLOTS ? (unsigned)m->m[id].nt : 0; }
void octopclideal_get_mesh_triangles(ideal_t *m, int id, int *out) { if (id >= 0 && id < SLOTS) memcpy(out, m->m[id].t, 12 * (size_t)m->m[id].nt); }
