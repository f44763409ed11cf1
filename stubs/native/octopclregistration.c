/* Stand-in for the native octopclregistration library (not the product). The transforms it
   returns act in world space (p' = q p + t). Rigid transforms of point pairs use Horn's closed
   form; ICP is plain point-to-point (every ICP type) on brute-force nearest neighbours; the
   global registration is plain, moving the source centroid onto the target centroid. */
#include "geom.h"

typedef struct { pc_t *src, *tgt; } reg_t;

void *octocpclregist_create_registration_manager(void) { return calloc(1, sizeof(reg_t)); }
void octocpclregist_delete_registration_manager(reg_t *r) { free(r); }
void octocpclregist_set_point_clouds(reg_t *r, pc_t *s, pc_t *t) { r->src = s; r->tgt = t; }
void octocpclregist_set_octree(reg_t *r, pc_t *o, int role) { if (role == 0) r->src = o; else r->tgt = o; }
void octocpclregist_set_octree_server(reg_t *r, pc_t *o, int role) { octocpclregist_set_octree(r, o, role); }

/* world copy of a cloud, at most max points (taken evenly) */
static float *world(const pc_t *p, const float *pose, unsigned max, unsigned *n) {
  unsigned i, step = p->n > max ? (p->n + max - 1) / max : 1;
  float *w = malloc(12 * (size_t)(p->n / step + 1));
  for (*n = 0, i = 0; i < p->n; i += step, (*n)++) pose_apply(pose, p->pts + 3 * i, w + 3 * *n);
  return w;
}

/* Horn: rotation q and translation t taking a[i] onto b[i] */
static int horn(const float *a, const float *b, unsigned n, float *q, float *t) {
  double ca[3] = { 0 }, cb[3] = { 0 }, S[9] = { 0 }, N[16], val[4], vec[16];
  unsigned i; int j, k;
  if (n < 3) return 0;
  for (i = 0; i < n; i++) for (k = 0; k < 3; k++) { ca[k] += a[3 * i + k] / n; cb[k] += b[3 * i + k] / n; }
  for (i = 0; i < n; i++) for (j = 0; j < 3; j++) for (k = 0; k < 3; k++) S[j * 3 + k] += (a[3 * i + j] - ca[j]) * (b[3 * i + k] - cb[k]);
  double xx = S[0], xy = S[1], xz = S[2], yx = S[3], yy = S[4], yz = S[5], zx = S[6], zy = S[7], zz = S[8];
  double M[16] = { xx + yy + zz, yz - zy, zx - xz, xy - yx,
                   yz - zy, xx - yy - zz, xy + yx, zx + xz,
                   zx - xz, xy + yx, -xx + yy - zz, yz + zy,
                   xy - yx, zx + xz, yz + zy, -xx - yy + zz };
  memcpy(N, M, sizeof M);
  jacobi(4, N, val, vec);
  q[0] = (float)vec[1]; q[1] = (float)vec[2]; q[2] = (float)vec[3]; q[3] = (float)vec[0];
  float l = sqrtf(q[0] * q[0] + q[1] * q[1] + q[2] * q[2] + q[3] * q[3]);
  for (k = 0; k < 4; k++) q[k] /= l;
  float c[3] = { (float)ca[0], (float)ca[1], (float)ca[2] }, rc[3];
  q_rot(q, c, rc);
  for (k = 0; k < 3; k++) t[k] = (float)cb[k] - rc[k];
  return 1;
}

static void out7(const float *q, const float *t, float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  *tx = t[0]; *ty = t[1]; *tz = t[2]; *qx = q[0]; *qy = q[1]; *qz = q[2]; *qw = q[3];
}

static void global(pc_t *s, pc_t *g, const float *ps, const float *pt, float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  unsigned ns, nt, i; int k; double cs[3] = { 0 }, ct[3] = { 0 };
  float q[4] = { 0, 0, 0, 1 }, t[3] = { 0, 0, 0 };
  if (s && g && s->n && g->n) {
    float *a = world(s, ps, 1u << 30, &ns), *b = world(g, pt, 1u << 30, &nt);
    for (i = 0; i < ns; i++) for (k = 0; k < 3; k++) cs[k] += a[3 * i + k] / ns;
    for (i = 0; i < nt; i++) for (k = 0; k < 3; k++) ct[k] += b[3 * i + k] / nt;
    for (k = 0; k < 3; k++) t[k] = (float)(ct[k] - cs[k]);
    free(a); free(b);
  }
  out7(q, t, tx, ty, tz, qx, qy, qz, qw);
}

static int icp(pc_t *s, pc_t *g, const float *ps, const float *pt, float maxd, float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  float Q[4] = { 0, 0, 0, 1 }, T[3] = { 0, 0, 0 };
  unsigned ns, nt, i, j, m; int it, k, ok = 0;
  if (!s || !g || !s->n || !g->n) { out7(Q, T, tx, ty, tz, qx, qy, qz, qw); return 0; }
  float *a = world(s, ps, 2000, &ns), *b = world(g, pt, 20000, &nt);
  float *pa = malloc(12 * (size_t)ns + 1), *pb = malloc(12 * (size_t)ns + 1);
  for (it = 0; it < 30; it++) {
    for (m = 0, i = 0; i < ns; i++) {
      float best = INFINITY, d[3]; unsigned bj = 0;
      for (j = 0; j < nt; j++) { v_sub(b + 3 * j, a + 3 * i, d); float e = v_dot(d, d); if (e < best) { best = e; bj = j; } }
      if (sqrtf(best) > maxd) continue;
      memcpy(pa + 3 * m, a + 3 * i, 12); memcpy(pb + 3 * m, b + 3 * bj, 12); m++;
    }
    float q[4], t[3];
    if (!horn(pa, pb, m, q, t)) break;
    ok = 1;
    for (i = 0; i < ns; i++) { q_rot(q, a + 3 * i, a + 3 * i); for (k = 0; k < 3; k++) a[3 * i + k] += t[k]; }
    float nq[4] = { q[3] * Q[0] + q[0] * Q[3] + q[1] * Q[2] - q[2] * Q[1], q[3] * Q[1] - q[0] * Q[2] + q[1] * Q[3] + q[2] * Q[0],
                    q[3] * Q[2] + q[0] * Q[1] - q[1] * Q[0] + q[2] * Q[3], q[3] * Q[3] - q[0] * Q[0] - q[1] * Q[1] - q[2] * Q[2] };
    memcpy(Q, nq, sizeof nq);
    q_rot(q, T, T); for (k = 0; k < 3; k++) T[k] += t[k];
    if (v_len(t) < 1e-7f && fabsf(q[3]) > 1 - 1e-9f) break;
  }
  free(a); free(b); free(pa); free(pb);
  out7(Q, T, tx, ty, tz, qx, qy, qz, qw);
  return ok;
}

void octocpclregist_compute_global_registration(reg_t *r, pc_t *s, pc_t *g, float sx, float sy, float sz, float sqx, float sqy, float sqz, float sqw,
    float gx, float gy, float gz, float gqx, float gqy, float gqz, float gqw, int method, float voxel,
    float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  float ps[7] = { sx, sy, sz, sqx, sqy, sqz, sqw }, pt[7] = { gx, gy, gz, gqx, gqy, gqz, gqw };
  (void)r; (void)method; (void)voxel;
  global(s, g, ps, pt, tx, ty, tz, qx, qy, qz, qw);
}
void octocpclregist_compute_global_registration_octree_octree(reg_t *r, float sx, float sy, float sz, float sqx, float sqy, float sqz, float sqw,
    float gx, float gy, float gz, float gqx, float gqy, float gqz, float gqw, int method, float voxel,
    float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  octocpclregist_compute_global_registration(r, r->src, r->tgt, sx, sy, sz, sqx, sqy, sqz, sqw, gx, gy, gz, gqx, gqy, gqz, gqw, method, voxel, tx, ty, tz, qx, qy, qz, qw);
}
int octocpclregist_compute_icp(reg_t *r, pc_t *s, pc_t *g, float sx, float sy, float sz, float sqx, float sqy, float sqz, float sqw,
    float gx, float gy, float gz, float gqx, float gqy, float gqz, float gqw, int type, float maxd, float nbd, float voxel,
    float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  float ps[7] = { sx, sy, sz, sqx, sqy, sqz, sqw }, pt[7] = { gx, gy, gz, gqx, gqy, gqz, gqw };
  (void)r; (void)type; (void)nbd; (void)voxel;
  return icp(s, g, ps, pt, maxd, tx, ty, tz, qx, qy, qz, qw);
}
int octocpclregist_compute_icp_octree_octree(reg_t *r, float sx, float sy, float sz, float sqx, float sqy, float sqz, float sqw,
    float gx, float gy, float gz, float gqx, float gqy, float gqz, float gqw, int type, float maxd, float nbd, float voxel,
    float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  return octocpclregist_compute_icp(r, r->src, r->tgt, sx, sy, sz, sqx, sqy, sqz, sqw, gx, gy, gz, gqx, gqy, gqz, gqw, type, maxd, nbd, voxel, tx, ty, tz, qx, qy, qz, qw);
}
int octocpclregist_compute_rigid_transformation(reg_t *r, int ns, const float *s, int nt, const float *t,
    float *tx, float *ty, float *tz, float *qx, float *qy, float *qz, float *qw) {
  float q[4], tr[3];
  (void)r;
  if (ns != nt || !horn(s, t, (unsigned)ns, q, tr)) return 0;
  out7(q, tr, tx, ty, tz, qx, qy, qz, qw);
  return 1;
}
/* centre of a sphere of the given radius whose surface the ray meets first (points within radius/4 of the ray) */
int octocpclregist_compute_sphere_center(reg_t *r, int is_source, float ox, float oy, float oz, float dx, float dy, float dz, float radius,
    float x, float y, float z, float qx, float qy, float qz, float qw, float *cx, float *cy, float *cz) {
  float pose[7] = { x, y, z, qx, qy, qz, qw }, o[3] = { ox, oy, oz }, d[3] = { dx, dy, dz }, best = INFINITY;
  pc_t *p = is_source ? r->src : r->tgt;
  unsigned i;
  if (!p) return 0;
  v_norm(d);
  for (i = 0; i < p->n; i++) {
    float w[3], v[3];
    pose_apply(pose, p->pts + 3 * i, w); v_sub(w, o, v);
    float t = v_dot(v, d);
    if (t >= 0 && t < best && v_dot(v, v) - t * t <= radius * radius / 16) best = t;
  }
  if (best == INFINITY) return 0;
  *cx = o[0] + (best + radius) * d[0]; *cy = o[1] + (best + radius) * d[1]; *cz = o[2] + (best + radius) * d[2];
  return 1;
}
