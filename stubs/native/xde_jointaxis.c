/* Stand-in for the native xde_jointaxis mesh feature detection (not the product). The face
   adjacency graph joins triangles that share an edge (vertices welded by position) and bend by
   less than 30 degrees. A face's shapes (type 1 plane, 2 circle, 3 axis) come from its geometry:
   a flat face is a plane; a boundary loop of at least min_circle_primitives vertices lying on a
   circle is a circle; a curved face with two parallel circles has their common axis. */
#include "geom.h"

typedef struct { uint64_t uid; int vertexCount; float *vertices; int triangleCount; int *triangles; int lineCount; int *lines; } UnityMesh;
typedef struct { int type; float c[3], a[3], r; int nl; float *line; } shape_t;
typedef struct { int nt, nb, ns; int *tris, *blen; float **bl; shape_t *s; UnityMesh *mesh; float n[3]; } face_t;
typedef struct { int minc, threads, nv, nt, nl, nf; float *v, *tn; int *t, *l, *weld, *tface; face_t *f; } ja_t;

void *create_manager(void) { ja_t *m = calloc(1, sizeof(ja_t)); m->minc = 8; return m; }
static void clear_faces(ja_t *m) {
  int i, j;
  for (i = 0; i < m->nf; i++) {
    face_t *f = &m->f[i];
    for (j = 0; j < f->nb; j++) free(f->bl[j]);
    for (j = 0; j < f->ns; j++) free(f->s[j].line);
    if (f->mesh) { free(f->mesh->vertices); free(f->mesh->triangles); free(f->mesh); }
    free(f->tris); free(f->blen); free(f->bl); free(f->s);
  }
  free(m->f); free(m->tface); m->f = NULL; m->tface = NULL; m->nf = 0;
}
void delete_manager(ja_t *m) { if (!m) return; clear_faces(m); free(m->v); free(m->tn); free(m->t); free(m->l); free(m->weld); free(m); }
void set_params(ja_t *m, int min_circle) { m->minc = min_circle; }
void set_number_of_threads(ja_t *m, int n) { m->threads = n; }
void set_mesh(ja_t *m, int uid, const char *name, int nv, const float *v, int nt, const int *t, int nl, const int *l) {
  (void)uid; (void)name;
  free(m->v); free(m->t); free(m->l);
  m->nv = nv; m->nt = nt; m->nl = nl;
  m->v = malloc(12 * (size_t)nv + 1); memcpy(m->v, v, 12 * (size_t)nv);
  m->t = malloc(12 * (size_t)nt + 1); memcpy(m->t, t, 12 * (size_t)nt);
  m->l = malloc(8 * (size_t)nl + 1); if (l) memcpy(m->l, l, 8 * (size_t)nl);
}

static const float *g_v;
static int cmp_pos(const void *a, const void *b) { const float *p = g_v + 3 * *(const int *)a, *q = g_v + 3 * *(const int *)b; int k; for (k = 0; k < 3; k++) if (p[k] != q[k]) return p[k] < q[k] ? -1 : 1; return 0; }
typedef struct { int u, v, tri; } edge_t;
static int cmp_edge(const void *a, const void *b) { const edge_t *x = a, *y = b; return x->u != y->u ? (x->u < y->u ? -1 : 1) : x->v != y->v ? (x->v < y->v ? -1 : 1) : 0; }

static void add_shape(face_t *f, int type, const float *c, const float *a, float r, int nl, const float *line) {
  f->s = realloc(f->s, sizeof(shape_t) * (size_t)(f->ns + 1));
  shape_t *s = &f->s[f->ns++];
  s->type = type; memcpy(s->c, c, 12); memcpy(s->a, a, 12); s->r = r; s->nl = nl;
  s->line = malloc(12 * (size_t)nl + 1); memcpy(s->line, line, 12 * (size_t)nl);
}

static void face_shapes(ja_t *m, face_t *f) {
  int i, j, k, planar = 1, best = -1, circles[2], nc = 0;
  float c[3] = { 0, 0, 0 }, area = 0;
  for (i = 0; i < f->nt; i++) {
    const int *t = m->t + 3 * f->tris[i];
    float e1[3], e2[3], x[3]; v_sub(m->v + 3 * t[1], m->v + 3 * t[0], e1); v_sub(m->v + 3 * t[2], m->v + 3 * t[0], e2); v_cross(e1, e2, x);
    float a = v_len(x) / 2;
    for (k = 0; k < 3; k++) c[k] += a * (m->v[3 * t[0] + k] + m->v[3 * t[1] + k] + m->v[3 * t[2] + k]) / 3;
    area += a;
    if (v_dot(m->tn + 3 * f->tris[i], f->n) < 0.9998f) planar = 0;
  }
  for (k = 0; k < 3; k++) c[k] /= area > 0 ? area : 1;
  for (i = 0; i < f->nb; i++) if (best < 0 || f->blen[i] > f->blen[best]) best = i;
  if (planar) add_shape(f, 1, c, f->n, 0, best < 0 ? 0 : f->blen[best], best < 0 ? NULL : f->bl[best]);
  for (i = 0; i < f->nb; i++) {
    float lc[3], ax[9], r = 0, dev = 0;
    if (f->blen[i] < m->minc || f->blen[i] < 3) continue;
    pca(f->bl[i], (unsigned)f->blen[i], lc, NULL, ax);
    for (j = 0; j < f->blen[i]; j++) { float d[3]; v_sub(f->bl[i] + 3 * j, lc, d); r += v_len(d) / f->blen[i]; }
    for (j = 0; j < f->blen[i]; j++) { float d[3]; v_sub(f->bl[i] + 3 * j, lc, d); dev = fmaxf(dev, fabsf(v_len(d) - r)); }
    if (r <= 0 || dev > 0.02f * r) continue;
    float *a = ax + 6;
    if (v_dot(a, f->n) < 0) { a[0] = -a[0]; a[1] = -a[1]; a[2] = -a[2]; }
    add_shape(f, 2, lc, a, r, f->blen[i], f->bl[i]);
    if (nc < 2) circles[nc++] = f->ns - 1;
  }
  if (!planar && nc == 2 && fabsf(v_dot(f->s[circles[0]].a, f->s[circles[1]].a)) > 0.99f) {
    shape_t *s0 = &f->s[circles[0]], *s1 = &f->s[circles[1]];
    float ends[6], mid[3], a[3];
    memcpy(ends, s0->c, 12); memcpy(ends + 3, s1->c, 12);
    v_sub(s1->c, s0->c, a); v_norm(a);
    for (k = 0; k < 3; k++) mid[k] = (s0->c[k] + s1->c[k]) / 2;
    add_shape(f, 3, mid, a, (s0->r + s1->r) / 2, 2, ends);
  }
}

/* boundary loops: edges of the face used by one of its triangles, chained head to tail */
static void face_boundaries(ja_t *m, face_t *f) {
  int i, j, k, ne = 0;
  edge_t *e = malloc(sizeof(edge_t) * 3 * (size_t)f->nt + 1), *b = malloc(sizeof(edge_t) * 3 * (size_t)f->nt + 1);
  int *used = calloc(3 * (size_t)f->nt + 1, sizeof(int)), nb = 0;
  for (i = 0; i < f->nt; i++) for (k = 0; k < 3; k++) {
    int u = m->weld[m->t[3 * f->tris[i] + k]], v = m->weld[m->t[3 * f->tris[i] + (k + 1) % 3]];
    e[ne].u = u < v ? u : v; e[ne].v = u < v ? v : u; e[ne].tri = u; ne++; /* tri holds the edge's first vertex here */
  }
  qsort(e, (size_t)ne, sizeof(edge_t), cmp_edge);
  for (i = 0; i < ne; i = j) {
    for (j = i + 1; j < ne && !cmp_edge(&e[i], &e[j]); j++) {}
    if (j - i == 1) { b[nb].u = e[i].tri; b[nb].v = e[i].tri == e[i].u ? e[i].v : e[i].u; nb++; }
  }
  for (i = 0; i < nb; i++) {
    if (used[i]) continue;
    int len = 0, cur = i;
    float *line = malloc(12 * (size_t)nb + 1);
    while (cur >= 0 && !used[cur]) {
      used[cur] = 1;
      memcpy(line + 3 * len++, m->v + 3 * b[cur].u, 12);
      int nx = -1;
      for (k = 0; k < nb; k++) if (!used[k] && b[k].u == b[cur].v) { nx = k; break; }
      cur = nx;
    }
    f->bl = realloc(f->bl, sizeof(float *) * (size_t)(f->nb + 1)); f->blen = realloc(f->blen, sizeof(int) * (size_t)(f->nb + 1));
    f->bl[f->nb] = line; f->blen[f->nb] = len; f->nb++;
  }
  free(e); free(b); free(used);
}

void compute_FAG(ja_t *m) {
  int i, j, k, ne = 0;
  clear_faces(m);
  free(m->weld); free(m->tn);
  m->weld = malloc(sizeof(int) * (size_t)m->nv + 1); m->tn = malloc(12 * (size_t)m->nt + 1);
  int *order = malloc(sizeof(int) * (size_t)m->nv + 1);
  for (i = 0; i < m->nv; i++) order[i] = i;
  g_v = m->v; qsort(order, (size_t)m->nv, sizeof(int), cmp_pos);
  for (i = 0; i < m->nv; i++) m->weld[order[i]] = i && !cmp_pos(&order[i], &order[i - 1]) ? m->weld[order[i - 1]] : order[i];
  free(order);
  for (i = 0; i < m->nt; i++) {
    float e1[3], e2[3]; const int *t = m->t + 3 * i;
    v_sub(m->v + 3 * t[1], m->v + 3 * t[0], e1); v_sub(m->v + 3 * t[2], m->v + 3 * t[0], e2); v_cross(e1, e2, m->tn + 3 * i); v_norm(m->tn + 3 * i);
  }
  edge_t *e = malloc(sizeof(edge_t) * 3 * (size_t)m->nt + 1);
  for (i = 0; i < m->nt; i++) for (k = 0; k < 3; k++) {
    int u = m->weld[m->t[3 * i + k]], v = m->weld[m->t[3 * i + (k + 1) % 3]];
    e[ne].u = u < v ? u : v; e[ne].v = u < v ? v : u; e[ne].tri = i; ne++;
  }
  qsort(e, (size_t)ne, sizeof(edge_t), cmp_edge);
  m->tface = malloc(sizeof(int) * (size_t)m->nt + 1);
  for (i = 0; i < m->nt; i++) m->tface[i] = -1;
  int *stack = malloc(sizeof(int) * (size_t)m->nt + 1);
  for (i = 0; i < m->nt; i++) {
    if (m->tface[i] >= 0) continue;
    m->f = realloc(m->f, sizeof(face_t) * (size_t)(m->nf + 1));
    face_t *f = &m->f[m->nf]; memset(f, 0, sizeof *f);
    int cap = 16;
    f->tris = malloc(sizeof(int) * (size_t)cap);
    int sp = 0; stack[sp++] = i; m->tface[i] = m->nf;
    while (sp) {
      int t = stack[--sp];
      if (f->nt == cap) f->tris = realloc(f->tris, sizeof(int) * (size_t)(cap *= 2));
      f->tris[f->nt++] = t;
      for (k = 0; k < 3; k++) f->n[k] += m->tn[3 * t + k];
      for (j = 0; j < 3; j++) { /* neighbours across each edge */
        int u = m->weld[m->t[3 * t + j]], v = m->weld[m->t[3 * t + (j + 1) % 3]];
        edge_t key = { u < v ? u : v, u < v ? v : u, 0 };
        edge_t *hit = bsearch(&key, e, (size_t)ne, sizeof(edge_t), cmp_edge);
        if (!hit) continue;
        while (hit > e && !cmp_edge(hit - 1, &key)) hit--;
        for (; hit < e + ne && !cmp_edge(hit, &key); hit++) {
          int o = hit->tri;
          if (m->tface[o] >= 0 || v_dot(m->tn + 3 * o, m->tn + 3 * t) < 0.866f) continue;
          m->tface[o] = m->nf; stack[sp++] = o;
        }
      }
    }
    v_norm(f->n);
    m->nf++;
  }
  free(stack); free(e);
  for (i = 0; i < m->nf; i++) { face_boundaries(m, &m->f[i]); face_shapes(m, &m->f[i]); }
}

static face_t *face(ja_t *m, int id) { return id >= 0 && id < m->nf ? &m->f[id] : NULL; }
int get_FAG_face_count(ja_t *m) { return m->nf; }
int get_FAG_triangle_face_id(ja_t *m, int t) { return m->tface && t >= 0 && t < m->nt ? m->tface[t] : -1; }
void get_FAG_triangle_face_ids(ja_t *m, int *out) { int i; for (i = 0; i < m->nt; i++) out[i] = get_FAG_triangle_face_id(m, i); }
int get_FAG_face_boundary_count(ja_t *m, int id) { face_t *f = face(m, id); return f ? f->nb : 0; }
int get_FAG_face_boundary_line_length(ja_t *m, int id, int l) { face_t *f = face(m, id); return f && l >= 0 && l < f->nb ? f->blen[l] : 0; }
void get_FAG_face_boundary_line(ja_t *m, int id, int l, float *out) { face_t *f = face(m, id); if (f && l >= 0 && l < f->nb) memcpy(out, f->bl[l], 12 * (size_t)f->blen[l]); }
int get_FAG_face_shape_count(ja_t *m, int id) { face_t *f = face(m, id); return f ? f->ns : 0; }
int get_FAG_face_shape_line_length(ja_t *m, int id, int s) { face_t *f = face(m, id); return f && s >= 0 && s < f->ns ? f->s[s].nl : 0; }
void get_FAG_face_shape_line(ja_t *m, int id, int s, float *out) { face_t *f = face(m, id); if (f && s >= 0 && s < f->ns) memcpy(out, f->s[s].line, 12 * (size_t)f->s[s].nl); }
void get_FAG_face_shape_params(ja_t *m, int id, int s, int *type, float *c, float *a, float *r) {
  face_t *f = face(m, id);
  if (!f || s < 0 || s >= f->ns) return;
  *type = f->s[s].type; memcpy(c, f->s[s].c, 12); memcpy(a, f->s[s].a, 12); *r = f->s[s].r;
}
int get_FAG_face_closest_boundary(ja_t *m, int id, float x, float y, float z, float thr) {
  face_t *f = face(m, id); float p[3] = { x, y, z }, best = thr; int i, j, bi = -1;
  if (!f) return -1;
  for (i = 0; i < f->nb; i++) for (j = 0; j < f->blen[i]; j++) {
    float d[3]; v_sub(p, f->bl[i] + 3 * j, d);
    if (v_len(d) <= best) { best = v_len(d); bi = i; }
  }
  return bi;
}
static float shape_dist(const shape_t *s, const float *p) {
  float d[3], x[3]; v_sub(p, s->c, d);
  float h = v_dot(d, s->a);
  if (s->type == 1) return fabsf(h);
  v_cross(d, s->a, x);
  if (s->type == 2) return sqrtf(h * h + (v_len(x) - s->r) * (v_len(x) - s->r));
  return v_len(x);
}
void get_FAG_face_closest_shape(ja_t *m, int id, float x, float y, float z, float thr, int *of, int *os) {
  float p[3] = { x, y, z }, best = thr; int i, j;
  *of = -1; *os = -1;
  for (i = 0; i < m->nf; i++) {
    if (id >= 0 && i != id) continue;
    for (j = 0; j < m->f[i].ns; j++) { float d = shape_dist(&m->f[i].s[j], p); if (d <= best) { best = d; *of = i; *os = j; } }
  }
}
void get_FAG_face_mesh(ja_t *m, int id, UnityMesh **out) {
  face_t *f = face(m, id); int i, k;
  *out = NULL;
  if (!f) return;
  if (!f->mesh) {
    int *map = malloc(sizeof(int) * (size_t)m->nv + 1);
    for (i = 0; i < m->nv; i++) map[i] = -1;
    UnityMesh *u = calloc(1, sizeof(UnityMesh));
    u->uid = (uint64_t)id; u->triangleCount = f->nt;
    u->vertices = malloc(36 * (size_t)f->nt + 1); u->triangles = malloc(12 * (size_t)f->nt + 1);
    for (i = 0; i < f->nt; i++) for (k = 0; k < 3; k++) {
      int v = m->t[3 * f->tris[i] + k];
      if (map[v] < 0) { map[v] = u->vertexCount; memcpy(u->vertices + 3 * u->vertexCount++, m->v + 3 * v, 12); }
      u->triangles[3 * i + k] = map[v];
    }
    free(map);
    f->mesh = u;
  }
  *out = f->mesh;
}
