/* Stand-in for the native xde_medialaxis cable extraction (not the product). Each connected part
   of the mesh (vertices welded by position) is one cable: its centre line runs along the part's
   main axis through the centres of slices across it, with the mean distance to that line as the
   radius of each slice. skip_meshes leaves out parts that are not elongated (main spread under
   twice the next). Remesh returns the mesh with duplicate vertices welded. */
#include "geom.h"

typedef struct { int n_points; float *coordinates; float radius; int n_radii; int *radii_indices; float *radii; } CableResult;
typedef struct { int n_points, n_triangles; float *vertices; int *indices; } MeshResult;
typedef struct { int n; CableResult *c; } manager_t;

void *CreateManager(void) { return calloc(1, sizeof(manager_t)); }
void DestroyCable(CableResult *c) { if (c) { free(c->coordinates); free(c->radii_indices); free(c->radii); free(c); } }
void DestroyManager(manager_t *m) {
  int i;
  if (!m) return;
  for (i = 0; i < m->n; i++) { free(m->c[i].coordinates); free(m->c[i].radii_indices); free(m->c[i].radii); }
  free(m->c); free(m);
}
void DestroyMesh(MeshResult *r) { if (r) { free(r->vertices); free(r->indices); free(r); } }

static const float *g_v;
static int cmp_pos(const void *a, const void *b) { const float *p = g_v + 3 * *(const int *)a, *q = g_v + 3 * *(const int *)b; int k; for (k = 0; k < 3; k++) if (p[k] != q[k]) return p[k] < q[k] ? -1 : 1; return 0; }
/* weld[i]: the first vertex at the same position as i */
static int *weld(const float *v, int n) {
  int i, *o = malloc(sizeof(int) * (size_t)n + 1), *w = malloc(sizeof(int) * (size_t)n + 1);
  for (i = 0; i < n; i++) o[i] = i;
  g_v = v; qsort(o, (size_t)n, sizeof(int), cmp_pos);
  for (i = 0; i < n; i++) w[o[i]] = i && !cmp_pos(&o[i], &o[i - 1]) ? w[o[i - 1]] : o[i];
  free(o);
  return w;
}
static int root(int *p, int i) { while (p[i] != i) i = p[i] = p[p[i]]; return i; }

static void add_cable(manager_t *m, const float *pts, int n) {
  float c[3], var[3], ax[9], lo = INFINITY, hi = -INFINITY;
  int i, k, slices = n / 16 < 2 ? 2 : n / 16 > 64 ? 64 : n / 16;
  pca(pts, (unsigned)n, c, var, ax);
  for (i = 0; i < n; i++) { float d[3]; v_sub(pts + 3 * i, c, d); float t = v_dot(d, ax); lo = fminf(lo, t); hi = fmaxf(hi, t); }
  double *sum = calloc(4 * (size_t)slices, sizeof(double));
  int *cnt = calloc((size_t)slices, sizeof(int));
  for (i = 0; i < n; i++) {
    float d[3]; v_sub(pts + 3 * i, c, d);
    int s = hi > lo ? (int)((v_dot(d, ax) - lo) / (hi - lo) * slices) : 0;
    if (s >= slices) s = slices - 1;
    for (k = 0; k < 3; k++) sum[4 * s + k] += pts[3 * i + k];
    cnt[s]++;
  }
  m->c = realloc(m->c, sizeof(CableResult) * (size_t)(m->n + 1));
  CableResult *r = &m->c[m->n++];
  memset(r, 0, sizeof *r);
  r->coordinates = malloc(12 * (size_t)slices); r->radii = malloc(4 * (size_t)slices); r->radii_indices = malloc(4 * (size_t)slices);
  for (i = 0; i < slices; i++) if (cnt[i]) { for (k = 0; k < 3; k++) r->coordinates[3 * r->n_points + k] = (float)(sum[4 * i + k] / cnt[i]); r->n_points++; }
  /* radius of a slice: mean distance of its vertices to the axis through the slice centre */
  int *slot = calloc((size_t)slices, sizeof(int));
  for (i = 0, k = 0; i < slices; i++) slot[i] = cnt[i] ? k++ : -1;
  for (i = 0; i < n; i++) {
    float d[3], x[3]; v_sub(pts + 3 * i, c, d);
    int s = hi > lo ? (int)((v_dot(d, ax) - lo) / (hi - lo) * slices) : 0;
    if (s >= slices) s = slices - 1;
    v_sub(pts + 3 * i, r->coordinates + 3 * slot[s], d); v_cross(d, ax, x);
    sum[4 * s + 3] += v_len(x);
  }
  double total = 0;
  for (i = 0; i < slices; i++) if (cnt[i]) {
    r->radii[r->n_radii] = (float)(sum[4 * i + 3] / cnt[i]); r->radii_indices[r->n_radii] = slot[i];
    total += r->radii[r->n_radii++];
  }
  r->radius = r->n_radii ? (float)(total / r->n_radii) : 0;
  free(sum); free(cnt); free(slot);
}

static int *g_root;
static int cmp_root(const void *a, const void *b) { int x = g_root[*(const int *)a], y = g_root[*(const int *)b]; return x < y ? -1 : x > y; }
int BuildCables(manager_t *m, const float *v, int nv, const int *t, int nt, int skip_meshes) {
  int i, j, k, nc = 0, *w = weld(v, nv), *p = malloc(sizeof(int) * (size_t)nv + 1), *idx = malloc(sizeof(int) * (size_t)nv + 1);
  for (i = 0; i < nv; i++) p[i] = i;
  for (i = 0; i < nt; i++) for (k = 1; k < 3; k++) { int a = root(p, w[t[3 * i]]), b = root(p, w[t[3 * i + k]]); if (a != b) p[a] = b; }
  for (i = 0; i < nv; i++) { p[i] = root(p, i); if (w[i] == i) idx[nc++] = i; }
  g_root = p; qsort(idx, (size_t)nc, sizeof(int), cmp_root);
  float *pts = malloc(12 * (size_t)nv + 1);
  for (i = 0; i < nc; i = j) { /* one group of welded vertices per connected part */
    int n = 0;
    for (j = i; j < nc && p[idx[j]] == p[idx[i]]; j++) memcpy(pts + 3 * n++, v + 3 * idx[j], 12);
    float c[3], var[3], ax[9];
    pca(pts, (unsigned)n, c, var, ax);
    if (n >= 2 && !(skip_meshes && var[0] < 4 * var[1])) add_cable(m, pts, n);
  }
  free(pts); free(w); free(p); free(idx);
  return m->n;
}

CableResult *GetCable(manager_t *m, int id) {
  if (id < 0 || id >= m->n) return NULL;
  CableResult *s = &m->c[id], *r = malloc(sizeof(CableResult));
  *r = *s;
  r->coordinates = malloc(12 * (size_t)s->n_points + 1); memcpy(r->coordinates, s->coordinates, 12 * (size_t)s->n_points);
  r->radii = malloc(4 * (size_t)s->n_radii + 1); memcpy(r->radii, s->radii, 4 * (size_t)s->n_radii);
  r->radii_indices = malloc(4 * (size_t)s->n_radii + 1); memcpy(r->radii_indices, s->radii_indices, 4 * (size_t)s->n_radii);
  return r;
}

MeshResult *Remesh(manager_t *m, const float *v, int nv, const int *t, int nt) {
  int i, *w = weld(v, nv), *map = malloc(sizeof(int) * (size_t)nv + 1);
  MeshResult *r = calloc(1, sizeof(MeshResult));
  (void)m;
  r->vertices = malloc(12 * (size_t)nv + 1); r->indices = malloc(12 * (size_t)nt + 1); r->n_triangles = nt;
  for (i = 0; i < nv; i++) if (w[i] == i) { map[i] = r->n_points; memcpy(r->vertices + 3 * r->n_points++, v + 3 * i, 12); }
  for (i = 0; i < 3 * nt; i++) r->indices[i] = map[w[t[i]]];
  free(w); free(map);
  return r;
}
