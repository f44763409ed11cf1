/* Stand-in support for the C stand-ins of the octopcl libraries (not a product header): the point
   cloud record that every octopcl handle begins with, its .db file, and the small geometry the
   stand-ins compute with. Booleans cross the DllImport boundary as 4-byte ints. */
#ifndef STUB_GEOM_H
#define STUB_GEOM_H
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

enum { PC_CLOUD = 0, PC_OCTREE = 1, PC_SERVER = 2 };

/* Points are in the owning component's local frame. rgba, scalar are always there when n > 0. */
typedef struct {
  int kind;
  unsigned n;
  float *pts;          /* 3n */
  unsigned char *rgba; /* 4n */
  float *scalar;       /* n */
  float *nrm;          /* 3n or NULL */
  float *dist;         /* n or NULL */
  float *amb;          /* n or NULL */
  char path[1024];     /* the .db file of a server */
} pc_t;

static inline void pc_free(pc_t *p) {
  free(p->pts); free(p->rgba); free(p->scalar); free(p->nrm); free(p->dist); free(p->amb);
  p->pts = p->scalar = p->nrm = p->dist = p->amb = NULL; p->rgba = NULL; p->n = 0;
}

static inline void pc_alloc(pc_t *p, unsigned n, int nrm, int dist, int amb) {
  pc_free(p);
  p->n = n;
  p->pts = calloc(3 * (size_t)n + 1, sizeof(float));
  p->rgba = calloc(4 * (size_t)n + 1, 1);
  p->scalar = calloc((size_t)n + 1, sizeof(float));
  if (nrm) p->nrm = calloc(3 * (size_t)n + 1, sizeof(float));
  if (dist) p->dist = calloc((size_t)n + 1, sizeof(float));
  if (amb) p->amb = calloc((size_t)n + 1, sizeof(float));
}

/* dst (which may be src) gets the points of src whose keep flag is set, with all their fields. */
static inline void pc_filter(pc_t *dst, const pc_t *src, const unsigned char *keep) {
  pc_t t; memset(&t, 0, sizeof t);
  unsigned m = 0, i, j = 0;
  for (i = 0; i < src->n; i++) m += keep[i] != 0;
  pc_alloc(&t, m, src->nrm != NULL, src->dist != NULL, src->amb != NULL);
  for (i = 0; i < src->n; i++) {
    if (!keep[i]) continue;
    memcpy(t.pts + 3 * j, src->pts + 3 * i, 3 * sizeof(float));
    memcpy(t.rgba + 4 * j, src->rgba + 4 * i, 4);
    t.scalar[j] = src->scalar[i];
    if (t.nrm) memcpy(t.nrm + 3 * j, src->nrm + 3 * i, 3 * sizeof(float));
    if (t.dist) t.dist[j] = src->dist[i];
    if (t.amb) t.amb[j] = src->amb[i];
    j++;
  }
  pc_free(dst);
  dst->n = t.n; dst->pts = t.pts; dst->rgba = t.rgba; dst->scalar = t.scalar;
  dst->nrm = t.nrm; dst->dist = t.dist; dst->amb = t.amb;
}

static inline void pc_bounds(const pc_t *p, float mn[3], float mx[3]) {
  unsigned i; int k;
  for (k = 0; k < 3; k++) { mn[k] = p->n ? p->pts[k] : 0; mx[k] = mn[k]; }
  for (i = 0; i < p->n; i++)
    for (k = 0; k < 3; k++) {
      float v = p->pts[3 * i + k];
      if (v < mn[k]) mn[k] = v;
      if (v > mx[k]) mx[k] = v;
    }
}

/* The .db file: "OPCDB1", count, field flags, then points, colours, scalars and optional fields. */
static inline int pc_write_db(const char *path, const pc_t *p) {
  FILE *f = fopen(path, "wb");
  if (!f) return 0;
  uint32_t n = p->n, flags = (p->nrm ? 1 : 0) | (p->dist ? 2 : 0) | (p->amb ? 4 : 0);
  fwrite("OPCDB1", 1, 6, f); fwrite(&n, 4, 1, f); fwrite(&flags, 4, 1, f);
  fwrite(p->pts, sizeof(float), 3 * (size_t)n, f); fwrite(p->rgba, 1, 4 * (size_t)n, f);
  fwrite(p->scalar, sizeof(float), n, f);
  if (p->nrm) fwrite(p->nrm, sizeof(float), 3 * (size_t)n, f);
  if (p->dist) fwrite(p->dist, sizeof(float), n, f);
  if (p->amb) fwrite(p->amb, sizeof(float), n, f);
  fclose(f);
  return 1;
}

static inline int pc_read_db(const char *path, pc_t *p) {
  FILE *f = fopen(path, "rb");
  char magic[6]; uint32_t n = 0, flags = 0;
  if (!f) return 0;
  if (fread(magic, 1, 6, f) != 6 || memcmp(magic, "OPCDB1", 6) || fread(&n, 4, 1, f) != 1 || fread(&flags, 4, 1, f) != 1) { fclose(f); return 0; }
  pc_alloc(p, n, flags & 1, flags & 2, flags & 4);
  size_t ok = fread(p->pts, sizeof(float), 3 * (size_t)n, f) == 3 * (size_t)n;
  ok &= fread(p->rgba, 1, 4 * (size_t)n, f) == 4 * (size_t)n;
  ok &= fread(p->scalar, sizeof(float), n, f) == n;
  if (p->nrm) ok &= fread(p->nrm, sizeof(float), 3 * (size_t)n, f) == 3 * (size_t)n;
  if (p->dist) ok &= fread(p->dist, sizeof(float), n, f) == n;
  if (p->amb) ok &= fread(p->amb, sizeof(float), n, f) == n;
  fclose(f);
  if (!ok) pc_free(p);
  return (int)ok;
}

/* ---- vectors, quaternions (x, y, z, w) and poses ---- */
static inline float v_dot(const float *a, const float *b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
static inline void v_sub(const float *a, const float *b, float *o) { o[0] = a[0] - b[0]; o[1] = a[1] - b[1]; o[2] = a[2] - b[2]; }
static inline void v_cross(const float *a, const float *b, float *o) {
  float t[3] = { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
  memcpy(o, t, sizeof t);
}
static inline float v_len(const float *a) { return sqrtf(v_dot(a, a)); }
static inline void v_norm(float *a) { float l = v_len(a); if (l > 0) { a[0] /= l; a[1] /= l; a[2] /= l; } }

static inline void q_rot(const float *q, const float *v, float *o) {
  float t[3], u[3], r[3];
  v_cross(q, v, t); t[0] *= 2; t[1] *= 2; t[2] *= 2;
  v_cross(q, t, u);
  r[0] = v[0] + q[3] * t[0] + u[0]; r[1] = v[1] + q[3] * t[1] + u[1]; r[2] = v[2] + q[3] * t[2] + u[2];
  memcpy(o, r, sizeof r);
}
static inline void q_inv_rot(const float *q, const float *v, float *o) { float c[4] = { -q[0], -q[1], -q[2], q[3] }; q_rot(c, v, o); }
/* pose = position (3) then quaternion (4) */
static inline void pose_apply(const float *pose, const float *v, float *o) { q_rot(pose + 3, v, o); o[0] += pose[0]; o[1] += pose[1]; o[2] += pose[2]; }
static inline void pose_inv_apply(const float *pose, const float *v, float *o) { float d[3]; v_sub(v, pose, d); q_inv_rot(pose + 3, d, o); }

/* Jacobi eigen decomposition of a symmetric n x n matrix (n <= 4): values descending, vectors as rows. */
static inline void jacobi(int n, const double *in, double *val, double *vec) {
  double a[16], v[16];
  int i, j, k, it, p, q;
  memcpy(a, in, sizeof(double) * n * n);
  for (i = 0; i < n * n; i++) v[i] = (i % (n + 1)) == 0;
  for (it = 0; it < 60; it++) {
    double off = 0;
    for (p = 0; p < n; p++) for (q = p + 1; q < n; q++) off += a[p * n + q] * a[p * n + q];
    if (off < 1e-30) break;
    for (p = 0; p < n; p++) for (q = p + 1; q < n; q++) {
      double apq = a[p * n + q];
      if (fabs(apq) < 1e-300) continue;
      double th = (a[q * n + q] - a[p * n + p]) / (2 * apq);
      double t = (th >= 0 ? 1 : -1) / (fabs(th) + sqrt(th * th + 1)), c = 1 / sqrt(t * t + 1), s = t * c;
      for (k = 0; k < n; k++) {
        double akp = a[k * n + p], akq = a[k * n + q];
        a[k * n + p] = c * akp - s * akq; a[k * n + q] = s * akp + c * akq;
      }
      for (k = 0; k < n; k++) {
        double apk = a[p * n + k], aqk = a[q * n + k];
        a[p * n + k] = c * apk - s * aqk; a[q * n + k] = s * apk + c * aqk;
      }
      for (k = 0; k < n; k++) {
        double vkp = v[k * n + p], vkq = v[k * n + q];
        v[k * n + p] = c * vkp - s * vkq; v[k * n + q] = s * vkp + c * vkq;
      }
    }
  }
  int idx[4] = { 0, 1, 2, 3 };
  for (i = 0; i < n; i++) for (j = i + 1; j < n; j++)
    if (a[idx[j] * n + idx[j]] > a[idx[i] * n + idx[i]]) { int t = idx[i]; idx[i] = idx[j]; idx[j] = t; }
  for (i = 0; i < n; i++) {
    val[i] = a[idx[i] * n + idx[i]];
    for (k = 0; k < n; k++) vec[i * n + k] = v[k * n + idx[i]];
  }
}

/* Centroid and principal axes (rows of axes, by decreasing variance) of n points. */
static inline void pca(const float *pts, unsigned n, float *c, float *var, float *axes) {
  double m[3] = { 0, 0, 0 }, cov[9] = { 0 }, val[3], vec[9];
  unsigned i; int a, b;
  for (i = 0; i < n; i++) for (a = 0; a < 3; a++) m[a] += pts[3 * i + a];
  for (a = 0; a < 3; a++) m[a] /= n ? n : 1;
  for (i = 0; i < n; i++) for (a = 0; a < 3; a++) for (b = 0; b < 3; b++)
    cov[a * 3 + b] += (pts[3 * i + a] - m[a]) * (pts[3 * i + b] - m[b]);
  jacobi(3, cov, val, vec);
  for (a = 0; a < 3; a++) { c[a] = (float)m[a]; if (var) var[a] = (float)(val[a] / (n ? n : 1)); }
  for (a = 0; a < 9; a++) axes[a] = (float)vec[a];
}

/* Closest point to p on triangle abc. */
static inline void closest_on_tri(const float *p, const float *a, const float *b, const float *c, float *o) {
  float ab[3], ac[3], ap[3], bp[3], cp[3];
  int k;
  v_sub(b, a, ab); v_sub(c, a, ac); v_sub(p, a, ap);
  float d1 = v_dot(ab, ap), d2 = v_dot(ac, ap);
  if (d1 <= 0 && d2 <= 0) { memcpy(o, a, 12); return; }
  v_sub(p, b, bp);
  float d3 = v_dot(ab, bp), d4 = v_dot(ac, bp);
  if (d3 >= 0 && d4 <= d3) { memcpy(o, b, 12); return; }
  float vc = d1 * d4 - d3 * d2;
  if (vc <= 0 && d1 >= 0 && d3 <= 0) { float v = d1 / (d1 - d3); for (k = 0; k < 3; k++) o[k] = a[k] + v * ab[k]; return; }
  v_sub(p, c, cp);
  float d5 = v_dot(ab, cp), d6 = v_dot(ac, cp);
  if (d6 >= 0 && d5 <= d6) { memcpy(o, c, 12); return; }
  float vb = d5 * d2 - d1 * d6;
  if (vb <= 0 && d2 >= 0 && d6 <= 0) { float w = d2 / (d2 - d6); for (k = 0; k < 3; k++) o[k] = a[k] + w * ac[k]; return; }
  float va = d3 * d6 - d5 * d4;
  if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) {
    float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
    for (k = 0; k < 3; k++) o[k] = b[k] + w * (c[k] - b[k]);
    return;
  }
  float den = 1 / (va + vb + vc), v = vb * den, w = vc * den;
  for (k = 0; k < 3; k++) o[k] = a[k] + ab[k] * v + ac[k] * w;
}

/* Triangle meshes placed in the world: vertices already transformed, 3 ints per triangle. */
typedef struct { int nv, nt; float *v; int *t; } mesh_t;

static inline void mesh_add(mesh_t *m, int nv, const float *v, int nt, const int *t, const float *pose, const float *scale) {
  int i, base = m->nv;
  m->v = realloc(m->v, sizeof(float) * 3 * (size_t)(m->nv + nv + 1));
  m->t = realloc(m->t, sizeof(int) * 3 * (size_t)(m->nt + nt + 1));
  for (i = 0; i < nv; i++) {
    float s[3] = { v[3 * i] * scale[0], v[3 * i + 1] * scale[1], v[3 * i + 2] * scale[2] };
    pose_apply(pose, s, m->v + 3 * (base + i));
  }
  for (i = 0; i < 3 * nt; i++) m->t[3 * m->nt + i] = t[i] + base;
  m->nv += nv; m->nt += nt;
}

/* Distance from p to the mesh; the closest point and the normal of its triangle are returned too. */
static inline float mesh_distance(const mesh_t *m, const float *p, float *closest, float *normal) {
  float best = INFINITY, q[3], d[3];
  int i;
  for (i = 0; i < m->nt; i++) {
    const float *a = m->v + 3 * m->t[3 * i], *b = m->v + 3 * m->t[3 * i + 1], *c = m->v + 3 * m->t[3 * i + 2];
    closest_on_tri(p, a, b, c, q);
    v_sub(p, q, d);
    float l = v_len(d);
    if (l < best) {
      best = l;
      if (closest) memcpy(closest, q, 12);
      if (normal) { float e1[3], e2[3]; v_sub(b, a, e1); v_sub(c, a, e2); v_cross(e1, e2, normal); v_norm(normal); }
    }
  }
  return best;
}
#endif
