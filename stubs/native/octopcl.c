/* Stand-in for the native octopcl point-cloud engine (not the product): the functions the
   cysario.unity bindings declare, plain where the work is an engine's (one octree node per cloud,
   every node visible within the budget, brute-force searches) but computed from the data handed
   in. The licence check always refuses. */
#include "geom.h"
#include <strings.h>

#define SUB 65535u /* points per sub cloud of a node, so that 16-bit index meshes can hold one */

typedef struct { uint64_t key; unsigned off, cnt; int visible; } node_t;

/* Octrees and servers: the cloud first, so every library can read a handle as a pc_t. */
typedef struct {
  pc_t pc;
  float origin[3], extend, smin, smax;
  int nn; node_t *nodes;
  float fov, aspect, ortho_size, cnear, cfar, cam[7]; int ortho, px_h, px_w;
  int field, colormap, limited, ncustom; float dmin, dmax, scmin, scmax, custom[4 * 64];
} oct_t;

static float fmaxf3(const float *v) { return fmaxf(v[0], fmaxf(v[1], v[2])); }

static void scalar_range(const pc_t *p, float *mn, float *mx) {
  unsigned i;
  *mn = p->n ? p->scalar[0] : 0; *mx = *mn;
  for (i = 1; i < p->n; i++) { if (p->scalar[i] < *mn) *mn = p->scalar[i]; if (p->scalar[i] > *mx) *mx = p->scalar[i]; }
}

/* One node, key 1, holding every point; the octree cube starts at the cloud's lower corner. */
static void oct_single(oct_t *o) {
  float mn[3], mx[3], e[3];
  pc_bounds(&o->pc, mn, mx);
  v_sub(mx, mn, e);
  memcpy(o->origin, mn, sizeof mn);
  o->extend = fmaxf3(e) > 0 ? fmaxf3(e) : 1e-3f;
  free(o->nodes);
  o->nn = o->pc.n ? 1 : 0;
  o->nodes = calloc(1, sizeof(node_t));
  o->nodes[0].key = 1; o->nodes[0].cnt = o->pc.n; o->nodes[0].visible = 1;
  scalar_range(&o->pc, &o->smin, &o->smax);
}

static void touched(pc_t *p) {
  if (p->kind != PC_CLOUD) oct_single((oct_t *)p);
  if (p->kind == PC_SERVER && p->path[0]) pc_write_db(p->path, p);
}

static node_t *find_node(oct_t *o, uint64_t key) {
  int i;
  for (i = 0; i < o->nn; i++) if (o->nodes[i].key == key) return &o->nodes[i];
  return NULL;
}

/* range of sub cloud id of a node */
static int sub_range(oct_t *o, uint64_t key, int id, unsigned *off, unsigned *cnt) {
  node_t *nd = find_node(o, key);
  if (!nd || id < 0 || (unsigned)id * SUB >= nd->cnt) { *off = 0; *cnt = 0; return 0; }
  *off = nd->off + id * SUB;
  *cnt = nd->cnt - id * SUB < SUB ? nd->cnt - id * SUB : SUB;
  return 1;
}

/* ---- colour maps ---- */
static const struct { int n; float c[5][3]; } CMAPS[7] = {
  { 4, { { 0, 0, 1 }, { 0, 1, 0 }, { 1, 1, 0 }, { 1, 0, 0 } } },                                       /* BGYR */
  { 2, { { 0, 0, 0 }, { 1, 1, 1 } } },                                                                 /* GREY */
  { 5, { { .267f, .005f, .329f }, { .231f, .322f, .545f }, { .129f, .569f, .549f }, { .369f, .788f, .384f }, { .992f, .906f, .145f } } },
  { 5, { { 0, 0, .016f }, { .318f, .071f, .486f }, { .718f, .216f, .475f }, { .988f, .537f, .380f }, { .988f, .992f, .749f } } },
  { 5, { { .051f, .031f, .529f }, { .494f, .012f, .659f }, { .800f, .278f, .471f }, { .973f, .584f, .251f }, { .941f, .976f, .129f } } },
  { 5, { { 0, 0, .016f }, { .337f, .063f, .431f }, { .733f, .216f, .329f }, { .976f, .557f, .035f }, { .988f, 1, .643f } } },
  { 4, { { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 0, 1 } } },                                       /* RYGB */
};
enum { CM_THRESHOLD = 7, CM_CUSTOM = 8 };

static void put(unsigned char *o, float r, float g, float b, unsigned char a) {
  o[0] = (unsigned char)(fminf(fmaxf(r, 0), 1) * 255 + .5f); o[1] = (unsigned char)(fminf(fmaxf(g, 0), 1) * 255 + .5f);
  o[2] = (unsigned char)(fminf(fmaxf(b, 0), 1) * 255 + .5f); o[3] = a;
}

/* stops: n entries of position, r, g, b */
static void stops_color(const float *st, int n, float t, unsigned char *o) {
  int i;
  if (n <= 0) { put(o, t, t, t, 255); return; }
  if (t <= st[0]) { put(o, st[1], st[2], st[3], 255); return; }
  for (i = 1; i < n; i++)
    if (t <= st[4 * i]) {
      float a = st[4 * (i - 1)], b = st[4 * i], u = b > a ? (t - a) / (b - a) : 1;
      put(o, st[4 * i - 3] + u * (st[4 * i + 1] - st[4 * i - 3]), st[4 * i - 2] + u * (st[4 * i + 2] - st[4 * i - 2]),
          st[4 * i - 1] + u * (st[4 * i + 3] - st[4 * i - 1]), 255);
      return;
    }
  put(o, st[4 * n - 3], st[4 * n - 2], st[4 * n - 1], 255);
}

/* Colours n values v[i]; limited narrows [lo, hi] to the values' own range. */
static void map_values(const float *v, unsigned n, int cmap, float lo, float hi, int limited, const float *custom, int ncustom, unsigned char *out) {
  unsigned i; int k;
  if (limited && n) {
    float mn = v[0], mx = v[0];
    for (i = 1; i < n; i++) { mn = fminf(mn, v[i]); mx = fmaxf(mx, v[i]); }
    lo = fmaxf(lo, mn); hi = fminf(hi, mx);
  }
  float st[4 * 5];
  if (cmap >= 0 && cmap < 7) {
    for (k = 0; k < CMAPS[cmap].n; k++) {
      st[4 * k] = (float)k / (CMAPS[cmap].n - 1);
      memcpy(st + 4 * k + 1, CMAPS[cmap].c[k], 3 * sizeof(float));
    }
  }
  for (i = 0; i < n; i++) {
    float t = hi > lo ? (v[i] - lo) / (hi - lo) : 0;
    if (cmap == CM_THRESHOLD) { if (v[i] >= lo && v[i] <= hi) put(out + 4 * i, 0, 1, 0, 255); else put(out + 4 * i, .5f, .5f, .5f, 0); continue; }
    t = fminf(fmaxf(t, 0), 1);
    if (cmap == CM_CUSTOM) stops_color(custom, ncustom, t, out + 4 * i);
    else stops_color(st, cmap >= 0 && cmap < 7 ? CMAPS[cmap].n : 2, t, out + 4 * i);
  }
}

static void dist_colors(const pc_t *p, unsigned off, unsigned n, int cmap, float lo, float hi, int limited, const float *custom, int ncustom, unsigned char *out) {
  if (!p->dist) { memcpy(out, p->rgba + 4 * off, 4 * (size_t)n); return; }
  map_values(p->dist + off, n, cmap, lo, hi, limited, custom, ncustom, out);
}

static void ambient_colors(const pc_t *p, unsigned off, unsigned n, unsigned char *out) {
  unsigned i; int k;
  memcpy(out, p->rgba + 4 * off, 4 * (size_t)n);
  if (p->amb) for (i = 0; i < n; i++) for (k = 0; k < 3; k++) out[4 * i + k] = (unsigned char)(out[4 * i + k] * fminf(fmaxf(p->amb[off + i], 0), 1));
}

/* ---- licence: always refused ---- */
int octopcl_check_licence(void) { return 0; }
const char *octopcl_get_licence_error_msg(void) { return "no octopcl licence available"; }

/* ---- point cloud manager ---- */
void *octopcl_create_pointcloud_manager(void) { return calloc(1, sizeof(pc_t)); }
void octopcl_delete_pointcloud_manager(pc_t *p) { if (p) { pc_free(p); free(p); } }
int octopcl_pointcloud_is_instantiated(pc_t *p) { return p->n > 0; }
unsigned octopcl_pointcloud_get_size(pc_t *p) { return p->n; }
void octopcl_pointcloud_get_points(pc_t *p, float *o) { memcpy(o, p->pts, 12 * (size_t)p->n); }
int octopcl_pointcloud_has_normals(pc_t *p) { return p->nrm != NULL; }
void octopcl_pointcloud_get_normals(pc_t *p, float *o) { if (p->nrm) memcpy(o, p->nrm, 12 * (size_t)p->n); }
int octopcl_pointcloud_has_distance_field(pc_t *p) { return p->dist != NULL; }
void octopcl_pointcloud_get_RGBA32(pc_t *p, unsigned char *o) { memcpy(o, p->rgba, 4 * (size_t)p->n); }
void octopcl_pointcloud_get_scalarfield(pc_t *p, float *o) { memcpy(o, p->scalar, 4 * (size_t)p->n); }
void octopcl_pointcloud_get_scalarfield_min_max(pc_t *p, float *mn, float *mx) { scalar_range(p, mn, mx); }
void octopcl_pointcloud_get_scalarRGBA32(pc_t *p, float lo, float hi, unsigned char *o) { map_values(p->scalar, p->n, 1, lo, hi, 0, NULL, 0, o); }
void octopcl_pointcloud_get_distanceRGBA32(pc_t *p, int cmap, float lo, float hi, int limited, unsigned char *o) { dist_colors(p, 0, p->n, cmap, lo, hi, limited, NULL, 0, o); }
void octopcl_pointcloud_get_distanceCustomRGBA32(pc_t *p, float lo, float hi, int limited, int n, const float *stops, unsigned char *o) { dist_colors(p, 0, p->n, CM_CUSTOM, lo, hi, limited, stops, n, o); }

void octopcl_pointcloud_import(pc_t *p, unsigned n, const float *pts, const unsigned char *rgba, const float *scalars) {
  pc_alloc(p, n, 0, 0, 0);
  memcpy(p->pts, pts, 12 * (size_t)n);
  if (rgba) memcpy(p->rgba, rgba, 4 * (size_t)n);
  if (scalars) memcpy(p->scalar, scalars, 4 * (size_t)n);
}
void octopcl_pointcloud_import_normals(pc_t *p, unsigned n, const float *nrm) {
  if (n != p->n) return;
  free(p->nrm); p->nrm = malloc(12 * (size_t)n + 1); memcpy(p->nrm, nrm, 12 * (size_t)n);
}

/* ---- octree and server managers ---- */
static oct_t *oct_new(int kind) { oct_t *o = calloc(1, sizeof(oct_t)); o->pc.kind = kind; o->field = 1; return o; }
static void oct_delete(oct_t *o) { if (o) { pc_free(&o->pc); free(o->nodes); free(o); } }
void *octopcl_create_octree_manager(void) { return oct_new(PC_OCTREE); }
void octopcl_delete_octree_manager(oct_t *o) { oct_delete(o); }
void octopcl_octree_origin(oct_t *o, float *x, float *y, float *z) { *x = o->origin[0]; *y = o->origin[1]; *z = o->origin[2]; }
void octopcl_octree_top(oct_t *o, float *x, float *y, float *z) { *x = o->origin[0] + o->extend; *y = o->origin[1] + o->extend; *z = o->origin[2] + o->extend; }
float octopcl_octree_extend(oct_t *o) { return o->extend; }
void octopcl_octree_pc_origin(oct_t *o, float *x, float *y, float *z) { float mn[3], mx[3]; pc_bounds(&o->pc, mn, mx); *x = mn[0]; *y = mn[1]; *z = mn[2]; }
void octopcl_octree_pc_top(oct_t *o, float *x, float *y, float *z) { float mn[3], mx[3]; pc_bounds(&o->pc, mn, mx); *x = mx[0]; *y = mx[1]; *z = mx[2]; }
void octopcl_octree_pc_extend(oct_t *o, float *x, float *y, float *z) { float mn[3], mx[3]; pc_bounds(&o->pc, mn, mx); *x = mx[0] - mn[0]; *y = mx[1] - mn[1]; *z = mx[2] - mn[2]; }
uint64_t octopcl_octree_get_size(oct_t *o) { return o->pc.n; }
int octopcl_octree_has_normal_field(oct_t *o) { return o->pc.nrm != NULL; }
int octopcl_octree_has_normals(oct_t *o, uint64_t key) { return o->pc.nrm != NULL && find_node(o, key) != NULL; }
int octopcl_octree_has_distance_field(oct_t *o) { return o->pc.dist != NULL; }
int octopcl_octree_has_ambient_field(oct_t *o) { return o->pc.amb != NULL; }
void octopcl_octree_get_scalarfield_min_max(oct_t *o, float *mn, float *mx) { *mn = o->smin; *mx = o->smax; }
unsigned octopcl_octree_get_nb_keys(oct_t *o) { return (unsigned)o->nn; }
void octopcl_octree_get_keys(oct_t *o, uint64_t *keys) { int i; for (i = 0; i < o->nn; i++) keys[i] = o->nodes[i].key; }
unsigned octopcl_octree_node_get_nb_pc(oct_t *o, uint64_t key) { node_t *n = find_node(o, key); return n ? (n->cnt + SUB - 1) / SUB : 0; }
unsigned octopcl_octree_node_get_pc_size(oct_t *o, uint64_t key, int id) { unsigned off, cnt; sub_range(o, key, id, &off, &cnt); return cnt; }

/* Node points are given relative to the octree origin, where the node meshes are placed. */
void octopcl_octree_node_get_pc_point(oct_t *o, uint64_t key, int id, float *out) {
  unsigned off, cnt, i; int k;
  sub_range(o, key, id, &off, &cnt);
  for (i = 0; i < cnt; i++) for (k = 0; k < 3; k++) out[3 * i + k] = o->pc.pts[3 * (off + i) + k] - o->origin[k];
}
void octopcl_octree_node_get_pc_normal(oct_t *o, uint64_t key, int id, float *out) {
  unsigned off, cnt;
  if (sub_range(o, key, id, &off, &cnt) && o->pc.nrm) memcpy(out, o->pc.nrm + 3 * off, 12 * (size_t)cnt);
}
void octopcl_octree_node_get_pc_RGBA32(oct_t *o, uint64_t key, int id, unsigned char *out) {
  unsigned off, cnt;
  if (sub_range(o, key, id, &off, &cnt)) memcpy(out, o->pc.rgba + 4 * off, 4 * (size_t)cnt);
}
void octopcl_octree_node_get_pc_ambientRGBA32(oct_t *o, uint64_t key, int id, unsigned char *out) {
  unsigned off, cnt;
  if (sub_range(o, key, id, &off, &cnt)) ambient_colors(&o->pc, off, cnt, out);
}
void octopcl_octree_node_get_pc_scalarRGBA32(oct_t *o, uint64_t key, int id, float lo, float hi, unsigned char *out) {
  unsigned off, cnt;
  if (sub_range(o, key, id, &off, &cnt)) map_values(o->pc.scalar + off, cnt, 1, lo, hi, 0, NULL, 0, out);
}
void octopcl_octree_node_get_pc_distanceRGBA32(oct_t *o, uint64_t key, int id, int cmap, float lo, float hi, int limited, unsigned char *out) {
  unsigned off, cnt;
  if (sub_range(o, key, id, &off, &cnt)) dist_colors(&o->pc, off, cnt, cmap, lo, hi, limited, NULL, 0, out);
}
void octopcl_octree_node_get_pc_distanceCustomRGBA32(oct_t *o, uint64_t key, int id, float lo, float hi, int limited, int n, const float *stops, unsigned char *out) {
  unsigned off, cnt;
  if (sub_range(o, key, id, &off, &cnt)) dist_colors(&o->pc, off, cnt, CM_CUSTOM, lo, hi, limited, stops, n, out);
}
void octopcl_octree_node_get_pc_scalar(oct_t *o, uint64_t key, float *out) {
  node_t *n = find_node(o, key);
  if (n) memcpy(out, o->pc.scalar + n->off, 4 * (size_t)n->cnt);
}
/* The stand-in keeps the node data, so nothing has to be pushed back before the next query. */
void octopcl_octree_node_free_pc(oct_t *o, uint64_t key) { (void)o; (void)key; }

/* aabb: centre (relative to the origin) and one edge length of the node's points. */
void octopcl_octree_get_aabb(oct_t *o, uint64_t key, float *out) {
  node_t *n = find_node(o, key);
  float mn[3] = { 0, 0, 0 }, mx[3] = { 0, 0, 0 }, e[3];
  unsigned i; int k;
  if (n && n->cnt) {
    memcpy(mn, o->pc.pts + 3 * n->off, 12); memcpy(mx, mn, 12);
    for (i = n->off; i < n->off + n->cnt; i++) for (k = 0; k < 3; k++) { mn[k] = fminf(mn[k], o->pc.pts[3 * i + k]); mx[k] = fmaxf(mx[k], o->pc.pts[3 * i + k]); }
  }
  v_sub(mx, mn, e);
  for (k = 0; k < 3; k++) out[k] = (mn[k] + mx[k]) / 2 - o->origin[k];
  out[3] = fmaxf3(e);
}

void octopcl_octree_import_octree(oct_t *o, float ox, float oy, float oz, float extend, float smin, float smax, int nb_keys, const uint64_t *keys, const uint64_t *nb_pcs) {
  int i; unsigned total = 0;
  o->origin[0] = ox; o->origin[1] = oy; o->origin[2] = oz; o->extend = extend; o->smin = smin; o->smax = smax;
  free(o->nodes);
  o->nn = nb_keys; o->nodes = calloc((size_t)nb_keys + 1, sizeof(node_t));
  for (i = 0; i < nb_keys; i++) { o->nodes[i].key = keys[i]; o->nodes[i].off = total; o->nodes[i].cnt = (unsigned)nb_pcs[i]; o->nodes[i].visible = 1; total += (unsigned)nb_pcs[i]; }
  pc_alloc(&o->pc, total, 0, 0, 0);
}
/* Node points arrive relative to the origin, as they were handed out. */
void octopcl_octree_import_node(oct_t *o, uint64_t key, unsigned n, const float *pts, const unsigned char *rgba, const float *scalars) {
  node_t *nd = find_node(o, key);
  unsigned i; int k;
  if (!nd || n != nd->cnt) return;
  for (i = 0; i < n; i++) for (k = 0; k < 3; k++) o->pc.pts[3 * (nd->off + i) + k] = pts[3 * i + k] + o->origin[k];
  memcpy(o->pc.rgba + 4 * nd->off, rgba, 4 * (size_t)n);
  if (scalars) memcpy(o->pc.scalar + nd->off, scalars, 4 * (size_t)n);
}
void octopcl_octree_import_node_normals(oct_t *o, uint64_t key, unsigned n, const float *nrm) {
  node_t *nd = find_node(o, key);
  if (!nd || n != nd->cnt) return;
  if (!o->pc.nrm) o->pc.nrm = calloc(3 * (size_t)o->pc.n + 1, sizeof(float));
  memcpy(o->pc.nrm + 3 * nd->off, nrm, 12 * (size_t)n);
}

/* Every node is visible while the point budget lasts, in key order. */
void octopcl_octree_build_visibility(oct_t *o, int budget, float min_projected_size) {
  int i; long left = budget;
  (void)min_projected_size;
  for (i = 0; i < o->nn; i++) { o->nodes[i].visible = left > 0 && o->nodes[i].cnt > 0; left -= o->nodes[i].cnt; }
}
int octopcl_octree_is_visible_node(oct_t *o, uint64_t key) { node_t *n = find_node(o, key); return n ? n->visible : 0; }
/* two floats per node: visible flag and edge length, in key order */
void octopcl_octree_get_visible_hierarchy(oct_t *o, float *out) {
  int i;
  for (i = 0; i < o->nn; i++) { out[2 * i] = (float)o->nodes[i].visible; out[2 * i + 1] = o->extend; }
}

/* camera of an octree or server manager */
void octopcl_view_frustum_set_camera_intrinsics(oct_t *o, float fov, float aspect) { o->fov = fov; o->aspect = aspect; }
void octopcl_view_frustum_set_camera_orthographic(oct_t *o, int on) { o->ortho = on; }
void octopcl_view_frustum_set_camera_orthographic_size(oct_t *o, float s) { o->ortho_size = s; }
void octopcl_view_frustum_set_camera_clip_plane(oct_t *o, float n, float f) { o->cnear = n; o->cfar = f; }
void octopcl_view_frustum_set_camera_pixel_size(oct_t *o, int h, int w) { o->px_h = h; o->px_w = w; }
void octopcl_view_frustum_set_camera_position(oct_t *o, float x, float y, float z, float qx, float qy, float qz, float qw) {
  float c[7] = { x, y, z, qx, qy, qz, qw }; memcpy(o->cam, c, sizeof c);
}

/* server: the cloud of a .db file, written back whenever it changes */
void *octopcl_create_octree_server_manager(void) { return oct_new(PC_SERVER); }
void octopcl_delete_octree_server_manager(oct_t *o) { oct_delete(o); }
int octopcl_octree_server_load_file(oct_t *o, const char *path) {
  if (!pc_read_db(path, &o->pc)) return 0;
  snprintf(o->pc.path, sizeof o->pc.path, "%s", path);
  oct_single(o);
  return 1;
}
void octopcl_octree_server_vacuum(oct_t *o) { if (o->pc.path[0]) pc_write_db(o->pc.path, &o->pc); }
void octopcl_octree_server_set_custom_colormap(oct_t *o, int n, const float *stops) {
  o->ncustom = n < 64 ? n : 64; memcpy(o->custom, stops, 16 * (size_t)o->ncustom);
}
void octopcl_octree_server_set_display(oct_t *o, int field, int cmap, float dmin, float dmax, int limited, float smin, float smax) {
  o->field = field; o->colormap = cmap; o->dmin = dmin; o->dmax = dmax; o->limited = limited; o->scmin = smin; o->scmax = smax;
}
/* colours of a server node in the field chosen by set_display (1 colour, 2 scalar, 3 distance, 4 ambient) */
void octopcl_octree_server_node_get_pc_colors(oct_t *o, uint64_t key, int id, unsigned char *out) {
  unsigned off, cnt;
  if (!sub_range(o, key, id, &off, &cnt)) return;
  if (o->field == 2) map_values(o->pc.scalar + off, cnt, 1, o->scmin, o->scmax, 0, NULL, 0, out);
  else if (o->field == 3) dist_colors(&o->pc, off, cnt, o->colormap, o->dmin, o->dmax, o->limited, o->custom, o->ncustom, out);
  else if (o->field == 4) ambient_colors(&o->pc, off, cnt, out);
  else memcpy(out, o->pc.rgba + 4 * off, 4 * (size_t)cnt);
}

/* ---- box selection ---- */
typedef struct { float lo[3], hi[3], pose[7]; } box_t;
void *octopcl_create_box_selection(void) { box_t *b = calloc(1, sizeof(box_t)); b->pose[6] = 1; return b; }
void octopcl_delete_box_selection(box_t *b) { free(b); }
void octopcl_box_selection_set_box(box_t *b, float ox, float oy, float oz, float tx, float ty, float tz, float cx, float cy, float cz, float qx, float qy, float qz, float qw) {
  float o[3] = { ox, oy, oz }, t[3] = { tx, ty, tz }, p[7] = { cx, cy, cz, qx, qy, qz, qw };
  int k;
  for (k = 0; k < 3; k++) { b->lo[k] = fminf(o[k], t[k]); b->hi[k] = fmaxf(o[k], t[k]); }
  memcpy(b->pose, p, sizeof p);
}
static unsigned char *box_flags(const box_t *b, const pc_t *p, int inside) {
  unsigned char *f = malloc(p->n + 1);
  unsigned i;
  for (i = 0; i < p->n; i++) {
    float l[3];
    pose_inv_apply(b->pose, p->pts + 3 * i, l);
    int in = l[0] >= b->lo[0] && l[0] <= b->hi[0] && l[1] >= b->lo[1] && l[1] <= b->hi[1] && l[2] >= b->lo[2] && l[2] <= b->hi[2];
    f[i] = in == inside;
  }
  return f;
}
static void box_keep(pc_t *dst, pc_t *src, box_t *b, int inside) {
  unsigned char *f = box_flags(b, src, inside);
  pc_filter(dst, src, f);
  free(f);
  touched(dst);
}
void octopcl_box_selection_crop(pc_t *dst, pc_t *src, box_t *b) { box_keep(dst, src, b, 1); }
void octopcl_box_selection_octree_crop(pc_t *dst, pc_t *src, box_t *b) { box_keep(dst, src, b, 1); }
void octopcl_box_selection_remove_points(pc_t *p, box_t *b) { box_keep(p, p, b, 0); }
void octopcl_box_selection_octree_remove_points(pc_t *p, box_t *b) { box_keep(p, p, b, 0); }
void octopcl_box_selection_server_remove_points(pc_t *p, box_t *b) { box_keep(p, p, b, 0); }
void octopcl_box_selection_server_crop(const char *file, pc_t *src, box_t *b) {
  pc_t t; memset(&t, 0, sizeof t);
  unsigned char *f = box_flags(b, src, 1);
  pc_filter(&t, src, f);
  pc_write_db(file, &t);
  pc_free(&t); free(f);
}

/* ---- distance selection: the band [dmin, dmax] of the distance field ---- */
void *octopcl_create_distance_selection(void) { return calloc(1, 1); }
void octopcl_delete_distance_selection(void *s) { free(s); }
static unsigned char *band_flags(const pc_t *p, float lo, float hi, int inside) {
  unsigned char *f = malloc(p->n + 1);
  unsigned i;
  for (i = 0; i < p->n; i++) f[i] = p->dist ? ((p->dist[i] >= lo && p->dist[i] <= hi) == inside) : !inside;
  return f;
}
static void band_keep(pc_t *dst, const char *file, pc_t *src, float lo, float hi, int inside) {
  pc_t t; memset(&t, 0, sizeof t);
  unsigned char *f = band_flags(src, lo, hi, inside);
  if (dst) { pc_filter(dst, src, f); touched(dst); }
  else { pc_filter(&t, src, f); pc_write_db(file, &t); pc_free(&t); }
  free(f);
}
void octopcl_distance_crop(pc_t *dst, pc_t *src, void *s, float lo, float hi) { (void)s; band_keep(dst, NULL, src, lo, hi, 1); }
void octopcl_octree_distance_crop(pc_t *dst, pc_t *src, void *s, float lo, float hi) { (void)s; band_keep(dst, NULL, src, lo, hi, 1); }
void octopcl_server_distance_crop_file(const char *file, pc_t *src, void *s, float lo, float hi) { (void)s; band_keep(NULL, file, src, lo, hi, 1); }
void octopcl_distance_remove(pc_t *dst, pc_t *src, void *s, float lo, float hi) { (void)s; band_keep(dst, NULL, src, lo, hi, 0); }
void octopcl_octree_distance_remove(pc_t *dst, pc_t *src, void *s, float lo, float hi) { (void)s; band_keep(dst, NULL, src, lo, hi, 0); }
void octopcl_server_distance_remove_file(const char *file, pc_t *src, void *s, float lo, float hi) { (void)s; band_keep(NULL, file, src, lo, hi, 0); }

/* ---- distance statistics shared by the cloud and mesh tools ---- */
static void stats(const pc_t *p, float *mn, float *mx, float *mean, float *var) {
  unsigned i; double s = 0, s2 = 0;
  *mn = *mx = *mean = *var = 0;
  if (!p || !p->dist || !p->n) return;
  *mn = *mx = p->dist[0];
  for (i = 0; i < p->n; i++) { float d = p->dist[i]; *mn = fminf(*mn, d); *mx = fmaxf(*mx, d); s += d; s2 += (double)d * d; }
  *mean = (float)(s / p->n); *var = (float)(s2 / p->n - (s / p->n) * (s / p->n));
}
static void histogram(const pc_t *p, int n, float *out) {
  float mn, mx, mean, var; unsigned i;
  memset(out, 0, sizeof(float) * (size_t)n);
  stats(p, &mn, &mx, &mean, &var);
  if (!p || !p->dist || n <= 0) return;
  for (i = 0; i < p->n; i++) {
    int c = mx > mn ? (int)((p->dist[i] - mn) / (mx - mn) * n) : 0;
    out[c >= n ? n - 1 : c] += 1;
  }
}
/* distance field value at world point w: mean over the points within grid, else the nearest one's */
static float field_at(const pc_t *p, const float *pose, const float *w, float grid) {
  float l[3], d[3], best = INFINITY, bestv = 0; double s = 0; unsigned i, c = 0;
  if (!p || !p->dist) return 0;
  pose_inv_apply(pose, w, l);
  for (i = 0; i < p->n; i++) {
    v_sub(p->pts + 3 * i, l, d);
    float e = v_len(d);
    if (e <= grid) { s += p->dist[i]; c++; }
    if (e < best) { best = e; bestv = p->dist[i]; }
  }
  return c ? (float)(s / c) : bestv;
}

/* ---- cloud to cloud: distance of each point of slot 1 to the nearest point of slot 0 ---- */
typedef struct { pc_t *slot[2]; float g0, g1, pose1[7]; } c2c_t;
void *octopcl_create_cloud2cloud_manager(void) { c2c_t *m = calloc(1, sizeof(c2c_t)); m->pose1[6] = 1; return m; }
void octopcl_delete_cloud2cloud_manager(c2c_t *m) { free(m); }
void octopcl_cloud2cloud_set_pointcloud(c2c_t *m, pc_t *p, int slot) { if (slot == 0 || slot == 1) m->slot[slot] = p; }
void octopcl_cloud2cloud_init(c2c_t *m, float g0, float g1) { m->g0 = g0; m->g1 = g1; }
void octopcl_cloud2cloud_distance(c2c_t *m, pc_t *server, float x0, float y0, float z0, float qx0, float qy0, float qz0, float qw0,
                                  float x1, float y1, float z1, float qx1, float qy1, float qz1, float qw1) {
  float p0[7] = { x0, y0, z0, qx0, qy0, qz0, qw0 }, p1[7] = { x1, y1, z1, qx1, qy1, qz1, qw1 };
  pc_t *a = m->slot[0], *b = server ? server : m->slot[1];
  unsigned i, j;
  if (!a || !b) return;
  memcpy(m->pose1, p1, sizeof p1);
  float *wa = malloc(12 * (size_t)a->n + 1);
  for (j = 0; j < a->n; j++) pose_apply(p0, a->pts + 3 * j, wa + 3 * j);
  free(b->dist); b->dist = malloc(4 * (size_t)b->n + 1);
  for (i = 0; i < b->n; i++) {
    float w[3], d[3], best = INFINITY;
    pose_apply(p1, b->pts + 3 * i, w);
    for (j = 0; j < a->n; j++) { v_sub(wa + 3 * j, w, d); float e = v_dot(d, d); if (e < best) best = e; }
    b->dist[i] = a->n ? sqrtf(best) : 0;
  }
  free(wa);
  if (b->kind == PC_SERVER && b->path[0]) pc_write_db(b->path, b);
}
void octopcl_cloud2cloud_report(c2c_t *m, float *mn, float *mx, float *mean, float *var) { stats(m->slot[1], mn, mx, mean, var); }
void octopcl_cloud2cloud_histogram(c2c_t *m, int n, float *out) { histogram(m->slot[1], n, out); }
void octopcl_cloud2cloud_percentage_points_distance_below_threshold(c2c_t *m, float thr, float *pct) {
  pc_t *p = m->slot[1]; unsigned i, c = 0;
  *pct = 0;
  if (!p || !p->dist || !p->n) return;
  for (i = 0; i < p->n; i++) c += p->dist[i] <= thr;
  *pct = 100.0f * c / p->n;
}
float octopcl_cloud2cloud_get_distance_at_point(c2c_t *m, float x, float y, float z, float grid, float px, float py, float pz, float qx, float qy, float qz, float qw) {
  float w[3] = { x, y, z }, pose[7] = { px, py, pz, qx, qy, qz, qw };
  return field_at(m->slot[1], pose, w, grid);
}

/* ---- cloud to mesh ---- */
typedef struct { mesh_t mesh; pc_t *pc; float grid; } c2m_t;
void *octopcl_create_cloud2mesh_manager(void) { return calloc(1, sizeof(c2m_t)); }
void octopcl_cloud2mesh_clear(c2m_t *m) { free(m->mesh.v); free(m->mesh.t); memset(&m->mesh, 0, sizeof m->mesh); }
void octopcl_delete_cloud2mesh_manager(c2m_t *m) { if (m) { octopcl_cloud2mesh_clear(m); free(m); } }
void octopcl_cloud2mesh_add_mesh(c2m_t *m, int nv, const float *v, const float *nrm, int nt, const int *t,
                                 float x, float y, float z, float qx, float qy, float qz, float qw, float sx, float sy, float sz) {
  float pose[7] = { x, y, z, qx, qy, qz, qw }, s[3] = { sx, sy, sz };
  (void)nrm;
  mesh_add(&m->mesh, nv, v, nt, t, pose, s);
}
void octopcl_cloud2mesh_set_pointcloud(c2m_t *m, pc_t *p) { m->pc = p; }
void octopcl_cloud2mesh_init(c2m_t *m, float grid) { m->grid = grid; }
void octopcl_cloud2mesh_distance(c2m_t *m, pc_t *server, int is_signed, float x, float y, float z, float qx, float qy, float qz, float qw) {
  float pose[7] = { x, y, z, qx, qy, qz, qw };
  pc_t *p = server ? server : m->pc;
  unsigned i;
  if (!p) return;
  free(p->dist); p->dist = malloc(4 * (size_t)p->n + 1);
  for (i = 0; i < p->n; i++) {
    float w[3], c[3] = { 0, 0, 0 }, nrm[3] = { 0, 0, 0 }, d[3];
    pose_apply(pose, p->pts + 3 * i, w);
    float e = m->mesh.nt ? mesh_distance(&m->mesh, w, c, nrm) : 0;
    v_sub(w, c, d);
    p->dist[i] = is_signed && m->mesh.nt && v_dot(d, nrm) < 0 ? -e : e;
  }
  if (p->kind == PC_SERVER && p->path[0]) pc_write_db(p->path, p);
}
void octopcl_cloud2mesh_report(c2m_t *m, float *mn, float *mx, float *mean, float *var) { stats(m->pc, mn, mx, mean, var); }
void octopcl_cloud2mesh_histogram(c2m_t *m, int n, float *out) { histogram(m->pc, n, out); }
float octopcl_cloud2mesh_get_distance_at_point(c2m_t *m, float x, float y, float z, float grid, float px, float py, float pz, float qx, float qy, float qz, float qw) {
  float w[3] = { x, y, z }, pose[7] = { px, py, pz, qx, qy, qz, qw };
  return field_at(m->pc, pose, w, grid);
}

/* ---- raycast scene: points are spheres of diameter resolution ---- */
typedef struct { int uid; pc_t *pc; int owned; float pose[7]; } entry_t;
typedef struct { int ne; entry_t *e; float res; } scene_t;

static void entry_free(entry_t *e) { if (e->owned && e->pc) { pc_free(e->pc); free(e->pc); } }
static entry_t *scene_slot(scene_t *s, int uid) {
  int i;
  for (i = 0; i < s->ne; i++) if (s->e[i].uid == uid) { entry_free(&s->e[i]); return &s->e[i]; }
  s->e = realloc(s->e, sizeof(entry_t) * (size_t)(s->ne + 1));
  return &s->e[s->ne++];
}
static void scene_add(scene_t *s, int uid, pc_t *pc, int owned) {
  entry_t *e = scene_slot(s, uid);
  memset(e, 0, sizeof *e); e->uid = uid; e->pc = pc; e->owned = owned; e->pose[6] = 1;
}
static pc_t *load_owned(const char *file) { pc_t *p = calloc(1, sizeof(pc_t)); pc_read_db(file, p); return p; }

void *octopcl_create_raycast_scene(void) { scene_t *s = calloc(1, sizeof(scene_t)); s->res = 0.1f; return s; }
void octopcl_delete_raycast_scene(scene_t *s) { int i; if (!s) return; for (i = 0; i < s->ne; i++) entry_free(&s->e[i]); free(s->e); free(s); }
void octopcl_raycast_scene_set_resolution(scene_t *s, float r) { s->res = r; }
void octopcl_raycast_scene_add_octree(scene_t *s, int uid, pc_t *o) { scene_add(s, uid, o, 0); }
void octopcl_raycast_scene_add_octree_server(scene_t *s, int uid, const char *file) { scene_add(s, uid, load_owned(file), 1); }
/* A WAN octree streams from a remote server, which the stand-in cannot reach: it adds no points. */
void octopcl_raycast_scene_add_octree_wan(scene_t *s, int uid, const char *file, const char *ep, const char *realm) {
  (void)file; (void)ep; (void)realm; scene_add(s, uid, calloc(1, sizeof(pc_t)), 1);
}
void octopcl_raycast_scene_remove_octree(scene_t *s, int uid) {
  int i;
  for (i = 0; i < s->ne; i++) if (s->e[i].uid == uid) { entry_free(&s->e[i]); s->e[i] = s->e[--s->ne]; return; }
}
void octopcl_raycast_scene_set_octree_position(scene_t *s, int uid, float x, float y, float z, float qx, float qy, float qz, float qw) {
  int i; float p[7] = { x, y, z, qx, qy, qz, qw };
  for (i = 0; i < s->ne; i++) if (s->e[i].uid == uid) memcpy(s->e[i].pose, p, sizeof p);
}

/* hit: uid, point (3), normal (3), distance */
typedef struct { int uid; float h[7]; } hit_t;
static int cast(scene_t *s, const float *o, const float *dir, float maxd, hit_t *hit) {
  float d[3] = { dir[0], dir[1], dir[2] }, r = s->res * 0.5f, best = INFINITY;
  int i, found = 0; unsigned j;
  v_norm(d);
  for (i = 0; i < s->ne; i++) {
    entry_t *e = &s->e[i];
    float lo[3], ld[3];
    pose_inv_apply(e->pose, o, lo); q_inv_rot(e->pose + 3, d, ld);
    for (j = 0; j < e->pc->n; j++) {
      float v[3]; v_sub(e->pc->pts + 3 * j, lo, v);
      float t = v_dot(v, ld);
      if (t < 0 || t > maxd || t >= best || v_dot(v, v) - t * t > r * r) continue;
      best = t; found = 1; hit->uid = e->uid;
      if (e->pc->nrm) q_rot(e->pose + 3, e->pc->nrm + 3 * j, hit->h + 3);
      else { hit->h[3] = -d[0]; hit->h[4] = -d[1]; hit->h[5] = -d[2]; }
    }
  }
  if (found) { hit->h[0] = o[0] + best * d[0]; hit->h[1] = o[1] + best * d[1]; hit->h[2] = o[2] + best * d[2]; hit->h[6] = best; }
  return found;
}
/* along the segments of a polyline; the distance is measured along it */
static int cast_polyline(scene_t *s, int n, const float *pts, float maxd, hit_t *hit) {
  float run = 0; int i;
  for (i = 0; i + 1 < n && run < maxd; i++) {
    float d[3]; v_sub(pts + 3 * i + 3, pts + 3 * i, d);
    float l = v_len(d);
    if (l > 0 && cast(s, pts + 3 * i, d, fminf(l, maxd - run), hit)) { hit->h[6] += run; return 1; }
    run += l;
  }
  return 0;
}
static int out_hit(int found, const hit_t *h, int *uid, float *hx, float *hy, float *hz, float *nx, float *ny, float *nz, float *hd) {
  if (found) { *uid = h->uid; *hx = h->h[0]; *hy = h->h[1]; *hz = h->h[2]; *nx = h->h[3]; *ny = h->h[4]; *nz = h->h[5]; *hd = h->h[6]; }
  return found;
}
int octopcl_raycast_scene_raycast(scene_t *s, float ox, float oy, float oz, float dx, float dy, float dz, float maxd, int *uid,
                                  float *hx, float *hy, float *hz, float *nx, float *ny, float *nz, float *hd) {
  float o[3] = { ox, oy, oz }, d[3] = { dx, dy, dz }; hit_t h;
  return out_hit(cast(s, o, d, maxd, &h), &h, uid, hx, hy, hz, nx, ny, nz, hd);
}
int octopcl_raycast_scene_raycast_polyline(scene_t *s, int n, const float *pts, float maxd, int *uid,
                                           float *hx, float *hy, float *hz, float *nx, float *ny, float *nz, float *hd) {
  hit_t h;
  return out_hit(cast_polyline(s, n, pts, maxd, &h), &h, uid, hx, hy, hz, nx, ny, nz, hd);
}

/* The manager casts its registered rays when raycast is called (no thread in the stand-in). */
typedef struct { int uid, np, found; float *pts, maxd; hit_t hit; } ray_t;
typedef struct { scene_t *s; int nr; ray_t *r; int running, paused; } rman_t;
void *octopcl_create_raycast_manager(scene_t *s) { rman_t *m = calloc(1, sizeof(rman_t)); m->s = s; return m; }
void octopcl_delete_raycast_manager(rman_t *m) { int i; if (!m) return; for (i = 0; i < m->nr; i++) free(m->r[i].pts); free(m->r); free(m); }
void octopcl_raycast_manager_set_resolution(rman_t *m, float r) { m->s->res = r; }
void octopcl_raycast_manager_start(rman_t *m) { m->running = 1; }
void octopcl_raycast_manager_stop(rman_t *m) { m->running = 0; }
void octopcl_raycast_manager_pause(rman_t *m) { m->paused = 1; }
void octopcl_raycast_manager_resume(rman_t *m) { m->paused = 0; }
void octopcl_raycast_manager_add_octree(rman_t *m, int uid, pc_t *o) { octopcl_raycast_scene_add_octree(m->s, uid, o); }
void octopcl_raycast_manager_add_octree_server(rman_t *m, int uid, const char *f) { octopcl_raycast_scene_add_octree_server(m->s, uid, f); }
void octopcl_raycast_manager_add_octree_wan(rman_t *m, int uid, const char *f, const char *ep, const char *r) { octopcl_raycast_scene_add_octree_wan(m->s, uid, f, ep, r); }
void octopcl_raycast_manager_remove_octree(rman_t *m, int uid) { octopcl_raycast_scene_remove_octree(m->s, uid); }
void octopcl_raycast_manager_set_octree_position(rman_t *m, int uid, float x, float y, float z, float qx, float qy, float qz, float qw) {
  octopcl_raycast_scene_set_octree_position(m->s, uid, x, y, z, qx, qy, qz, qw);
}
static ray_t *ray_slot(rman_t *m, int uid, int np) {
  int i;
  ray_t *r = NULL;
  for (i = 0; i < m->nr; i++) if (m->r[i].uid == uid) r = &m->r[i];
  if (!r) { m->r = realloc(m->r, sizeof(ray_t) * (size_t)(m->nr + 1)); r = &m->r[m->nr++]; memset(r, 0, sizeof *r); r->uid = uid; }
  free(r->pts); r->pts = malloc(12 * (size_t)np + 1); r->np = np;
  return r;
}
/* a ray is kept as a two-point polyline of its origin and origin + direction (cast without length limit) */
void octopcl_raycast_manager_set_ray(rman_t *m, int uid, float ox, float oy, float oz, float dx, float dy, float dz, float maxd) {
  ray_t *r = ray_slot(m, uid, 2);
  float p[6] = { ox, oy, oz, dx, dy, dz };
  memcpy(r->pts, p, sizeof p); r->maxd = maxd; r->np = -2;
}
int octopcl_raycast_manager_set_polyline(rman_t *m, int uid, int n, const float *pts, float maxd) {
  ray_t *r = ray_slot(m, uid, n);
  memcpy(r->pts, pts, 12 * (size_t)n); r->maxd = maxd;
  return 1;
}
int octopcl_raycast_manager_raycast(rman_t *m) {
  int i, any = 0;
  for (i = 0; i < m->nr; i++) {
    ray_t *r = &m->r[i];
    r->found = r->np == -2 ? cast(m->s, r->pts, r->pts + 3, r->maxd, &r->hit) : cast_polyline(m->s, r->np, r->pts, r->maxd, &r->hit);
    any |= r->found;
  }
  return any;
}
int octopcl_raycast_manager_get_hit(rman_t *m, int uid, int *ouid, float *hx, float *hy, float *hz, float *nx, float *ny, float *nz, float *hd) {
  int i;
  for (i = 0; i < m->nr; i++) if (m->r[i].uid == uid) return out_hit(m->r[i].found, &m->r[i].hit, ouid, hx, hy, hz, nx, ny, nz, hd);
  return 0;
}

/* ---- interference scene: a cloud touches a mesh when enough points lie within resolution ---- */
typedef struct { int uid; mesh_t local; float scale[3], pose[7]; } imesh_t;
typedef struct { int cuid, muid, on, hit; } query_t;
typedef struct { scene_t clouds; int nm, nq, minpts; imesh_t *m; query_t *q; } iscene_t;
void *octopcl_create_interference_scene_manager(void) { iscene_t *s = calloc(1, sizeof(iscene_t)); s->clouds.res = 0.1f; s->minpts = 1; return s; }
void octopcl_delete_interference_scene_manager(iscene_t *s) {
  int i; if (!s) return;
  for (i = 0; i < s->clouds.ne; i++) entry_free(&s->clouds.e[i]);
  for (i = 0; i < s->nm; i++) { free(s->m[i].local.v); free(s->m[i].local.t); }
  free(s->clouds.e); free(s->m); free(s->q); free(s);
}
void octopcl_interference_scene_set_params(iscene_t *s, float res, int minpts) { s->clouds.res = res; s->minpts = minpts; }
void octopcl_interference_scene_add_octree(iscene_t *s, int uid, pc_t *o) { scene_add(&s->clouds, uid, o, 0); }
void octopcl_interference_scene_add_octree_server(iscene_t *s, int uid, const char *f) { scene_add(&s->clouds, uid, load_owned(f), 1); }
void octopcl_interference_scene_add_octree_server_wan(iscene_t *s, int uid, const char *f, const char *ep, const char *r) { octopcl_raycast_scene_add_octree_wan(&s->clouds, uid, f, ep, r); }
void octopcl_interference_scene_add_mesh(iscene_t *s, int uid, int nv, const float *v, int nt, const int *t, float sx, float sy, float sz) {
  float id[7] = { 0, 0, 0, 0, 0, 0, 1 }, one[3] = { 1, 1, 1 };
  s->m = realloc(s->m, sizeof(imesh_t) * (size_t)(s->nm + 1));
  imesh_t *m = &s->m[s->nm++];
  memset(m, 0, sizeof *m); m->uid = uid; m->scale[0] = sx; m->scale[1] = sy; m->scale[2] = sz; m->pose[6] = 1;
  mesh_add(&m->local, nv, v, nt, t, id, one);
}
void octopcl_interference_scene_set_intersection_query(iscene_t *s, int cuid, int muid, int on) {
  int i;
  for (i = 0; i < s->nq; i++) if (s->q[i].cuid == cuid && s->q[i].muid == muid) { s->q[i].on = on; return; }
  s->q = realloc(s->q, sizeof(query_t) * (size_t)(s->nq + 1));
  s->q[s->nq].cuid = cuid; s->q[s->nq].muid = muid; s->q[s->nq].on = on; s->q[s->nq].hit = 0; s->nq++;
}
void octopcl_interference_scene_set_mesh_position(iscene_t *s, int uid, float x, float y, float z, float qx, float qy, float qz, float qw) {
  int i; float p[7] = { x, y, z, qx, qy, qz, qw };
  for (i = 0; i < s->nm; i++) if (s->m[i].uid == uid) memcpy(s->m[i].pose, p, sizeof p);
}
void octopcl_interference_scene_set_octree_position(iscene_t *s, int uid, float x, float y, float z, float qx, float qy, float qz, float qw) {
  octopcl_raycast_scene_set_octree_position(&s->clouds, uid, x, y, z, qx, qy, qz, qw);
}
void octopcl_interference_scene_update(iscene_t *s) {
  int i, j, k;
  for (i = 0; i < s->nq; i++) {
    query_t *q = &s->q[i];
    entry_t *e = NULL; imesh_t *m = NULL;
    q->hit = 0;
    for (j = 0; j < s->clouds.ne; j++) if (s->clouds.e[j].uid == q->cuid) e = &s->clouds.e[j];
    for (j = 0; j < s->nm; j++) if (s->m[j].uid == q->muid) m = &s->m[j];
    if (!q->on || !e || !m) continue;
    mesh_t w; memset(&w, 0, sizeof w);
    mesh_add(&w, m->local.nv, m->local.v, m->local.nt, m->local.t, m->pose, m->scale);
    for (k = 0, j = 0; j < (int)e->pc->n && k < s->minpts; j++) {
      float p[3]; pose_apply(e->pose, e->pc->pts + 3 * j, p);
      k += mesh_distance(&w, p, NULL, NULL) <= s->clouds.res;
    }
    q->hit = k >= s->minpts;
    free(w.v); free(w.t);
  }
}
int octopcl_interference_scene_is_intersected(iscene_t *s, int cuid, int muid) {
  int i;
  for (i = 0; i < s->nq; i++) if (s->q[i].cuid == cuid && s->q[i].muid == muid) return s->q[i].hit;
  return 0;
}

/* ---- ambient occlusion: share of N directions around up not blocked by other points within dmax ---- */
void *octopcl_create_ambient_occlusion_manager(void) { return calloc(1, 1); }
void octopcl_delete_ambient_occlusion_manager(void *m) { free(m); }
static void ambient(pc_t *p, float ux, float uy, float uz, int hemi, float grid, int N, float dmax) {
  float up[3] = { ux, uy, uz }, a[3], b[3];
  unsigned i, j; int k;
  if (N < 1) N = 1;
  v_norm(up);
  a[0] = fabsf(up[0]) < .9f ? 1 : 0; a[1] = a[0] ? 0 : 1; a[2] = 0;
  v_cross(up, a, a); v_norm(a); v_cross(up, a, b);
  float *dirs = malloc(12 * (size_t)N);
  for (k = 0; k < N; k++) { /* Fibonacci directions on the (hemi)sphere around up */
    float h = hemi ? 1 - (k + .5f) / N : 1 - 2 * (k + .5f) / N, r = sqrtf(fmaxf(0, 1 - h * h)), phi = 2.39996323f * k;
    int c; for (c = 0; c < 3; c++) dirs[3 * k + c] = h * up[c] + r * cosf(phi) * a[c] + r * sinf(phi) * b[c];
  }
  free(p->amb); p->amb = malloc(4 * (size_t)p->n + 1);
  for (i = 0; i < p->n; i++) {
    int open = 0;
    for (k = 0; k < N; k++) {
      int blocked = 0;
      for (j = 0; j < p->n && !blocked; j++) {
        float v[3]; if (j == i) continue;
        v_sub(p->pts + 3 * j, p->pts + 3 * i, v);
        float t = v_dot(v, dirs + 3 * k);
        blocked = t > 0 && t <= dmax && v_dot(v, v) - t * t <= grid * grid;
      }
      open += !blocked;
    }
    p->amb[i] = (float)open / N;
  }
  free(dirs);
}
void octopcl_ambient_occlusion_manager_compute_octree(void *m, pc_t *o, float ux, float uy, float uz, int hemi, float grid_rt, float grid_n, int N, float dmax) {
  (void)m; (void)grid_n;
  ambient(o, ux, uy, uz, hemi, grid_rt, N, dmax);
}
void octopcl_ambient_occlusion_manager_compute_octree_server(void *m, pc_t *o, float ux, float uy, float uz, int hemi, float grid_rt, float grid_n, int N, float dmax) {
  octopcl_ambient_occlusion_manager_compute_octree(m, o, ux, uy, uz, hemi, grid_rt, grid_n, N, dmax);
  if (o->path[0]) pc_write_db(o->path, o);
}

/* ---- voxelization: centres of the voxels the meshes' surfaces cross ---- */
typedef struct { mesh_t mesh; } vox_t;
void *octopclvoxel_create_voxelization_manager(void) { return calloc(1, sizeof(vox_t)); }
void octopclvoxel_clear(vox_t *m) { free(m->mesh.v); free(m->mesh.t); memset(&m->mesh, 0, sizeof m->mesh); }
void octopclvoxel_delete_voxelization_manager(vox_t *m) { if (m) { octopclvoxel_clear(m); free(m); } }
void octopclvoxel_add_mesh(vox_t *m, int nv, const float *v, int nt, const int *t, float x, float y, float z, float qx, float qy, float qz, float qw, float sx, float sy, float sz) {
  float pose[7] = { x, y, z, qx, qy, qz, qw }, s[3] = { sx, sy, sz };
  mesh_add(&m->mesh, nv, v, nt, t, pose, s);
}
static int cmp_u64(const void *a, const void *b) { uint64_t x = *(const uint64_t *)a, y = *(const uint64_t *)b; return x < y ? -1 : x > y; }
static void voxelize(vox_t *m, int nb, pc_t *out) {
  float mn[3], mx[3], e = 0; int i, k;
  size_t cap = 1024, nc = 0;
  uint64_t *cells = malloc(cap * sizeof(uint64_t));
  pc_t tmp; memset(&tmp, 0, sizeof tmp);
  if (nb < 1) nb = 1;
  tmp.n = (unsigned)m->mesh.nv; tmp.pts = m->mesh.v;
  pc_bounds(&tmp, mn, mx);
  for (k = 0; k < 3; k++) e = fmaxf(e, mx[k] - mn[k]);
  float vs = e > 0 ? e / nb : 1, step = vs / 2;
  for (i = 0; i < m->mesh.nt; i++) {
    const float *a = m->mesh.v + 3 * m->mesh.t[3 * i], *b = m->mesh.v + 3 * m->mesh.t[3 * i + 1], *c = m->mesh.v + 3 * m->mesh.t[3 * i + 2];
    float ab[3], ac[3]; v_sub(b, a, ab); v_sub(c, a, ac);
    int s = (int)ceilf(fmaxf(v_len(ab), v_len(ac)) / step) + 1, u, w;
    for (u = 0; u <= s; u++) for (w = 0; w <= s - u; w++) {
      uint64_t key = 0;
      for (k = 0; k < 3; k++) {
        float p = a[k] + ab[k] * u / s + ac[k] * w / s;
        int q = (int)((p - mn[k]) / vs); if (q >= nb) q = nb - 1; if (q < 0) q = 0;
        key = key << 21 | (uint64_t)q;
      }
      if (nc == cap) cells = realloc(cells, (cap *= 2) * sizeof(uint64_t));
      cells[nc++] = key;
    }
  }
  qsort(cells, nc, sizeof(uint64_t), cmp_u64);
  size_t j, nu = 0;
  for (j = 0; j < nc; j++) if (!j || cells[j] != cells[j - 1]) cells[nu++] = cells[j];
  pc_alloc(out, (unsigned)nu, 0, 0, 0);
  for (j = 0; j < nu; j++) {
    for (k = 0; k < 3; k++) out->pts[3 * j + k] = mn[k] + ((cells[j] >> (21 * (2 - k)) & 0x1FFFFF) + .5f) * vs;
    memset(out->rgba + 4 * j, 200, 3); out->rgba[4 * j + 3] = 255;
  }
  free(cells);
}
void octopclvoxel_voxelize_point_cloud(vox_t *m, pc_t *p, int nb, int chunk) { (void)chunk; voxelize(m, nb, p); touched(p); }
void octopclvoxel_voxelize_octree(vox_t *m, pc_t *p, int nb, int chunk) { (void)chunk; voxelize(m, nb, p); touched(p); }
void octopclvoxel_voxelize_octree_server(vox_t *m, const char *file, int nb, int chunk) {
  pc_t t; memset(&t, 0, sizeof t); (void)chunk;
  voxelize(m, nb, &t); pc_write_db(file, &t); pc_free(&t);
}

/* ---- importer: .pts text files (x y z [intensity] [r g b]); other formats give no points ---- */
typedef struct { int type, invert, normals, nn, bilateral, distances; float progress; char stage[64]; } imp_t;
static int read_pts(const char *path, int invert, pc_t *p) {
  FILE *f = fopen(path, "r");
  char line[512];
  unsigned cap = 1024, n = 0;
  size_t len = strlen(path);
  if (!f) return 0;
  if (len < 4 || strcasecmp(path + len - 4, ".pts")) { fclose(f); pc_alloc(p, 0, 0, 0, 0); return 0; }
  float *pts = malloc(12 * cap), *sc = malloc(4 * cap); unsigned char *col = malloc(4 * cap);
  while (fgets(line, sizeof line, f)) {
    float v[7]; int k = sscanf(line, "%f %f %f %f %f %f %f", v, v + 1, v + 2, v + 3, v + 4, v + 5, v + 6);
    if (k < 3) continue;
    if (n == cap) { cap *= 2; pts = realloc(pts, 12 * cap); sc = realloc(sc, 4 * cap); col = realloc(col, 4 * cap); }
    pts[3 * n] = v[0]; pts[3 * n + 1] = invert ? v[2] : v[1]; pts[3 * n + 2] = invert ? v[1] : v[2];
    sc[n] = k == 4 || k == 7 ? v[3] : 0;
    const float *rgb = k == 6 ? v + 3 : k == 7 ? v + 4 : NULL;
    col[4 * n] = rgb ? (unsigned char)rgb[0] : 255; col[4 * n + 1] = rgb ? (unsigned char)rgb[1] : 255;
    col[4 * n + 2] = rgb ? (unsigned char)rgb[2] : 255; col[4 * n + 3] = 255;
    n++;
  }
  fclose(f);
  pc_alloc(p, n, 0, 0, 0);
  memcpy(p->pts, pts, 12 * (size_t)n); memcpy(p->scalar, sc, 4 * (size_t)n); memcpy(p->rgba, col, 4 * (size_t)n);
  free(pts); free(sc); free(col);
  return 1;
}
static imp_t *imp_new(int type) { imp_t *i = calloc(1, sizeof(imp_t)); i->type = type; i->invert = 1; snprintf(i->stage, sizeof i->stage, "waiting"); return i; }
void *octopcl_create_importer(void) { return imp_new(0); }
void *octopcl_create_octree_importer(void) { return imp_new(1); }
void *octopcl_create_octree_db_importer(void) { return imp_new(2); }
void octopcl_delete_importer(imp_t *i) { free(i); }
void octopcl_importer_invert_yz(imp_t *i, int on) { i->invert = on; }
void octopcl_importer_compute_normals(imp_t *i, int on, int nn) { i->normals = on; i->nn = nn; }
void octopcl_importer_bilateral_filter(imp_t *i, int on, float radius, float sigma, int nn) { i->bilateral = on; (void)radius; (void)sigma; (void)nn; }
void octopcl_importer_compute_distances(imp_t *i, int on) { i->distances = on; }
void octopcl_importer_import_file_path(imp_t *i, pc_t *p, const char *path) {
  read_pts(path, i->invert, p);
  touched(p);
  i->progress = 1; snprintf(i->stage, sizeof i->stage, "finished");
}
void octopcl_importer_create_db_file_path(imp_t *i, const char *path, const char *db) {
  pc_t t; memset(&t, 0, sizeof t);
  snprintf(i->stage, sizeof i->stage, "reading");
  read_pts(path, i->invert, &t);
  snprintf(i->stage, sizeof i->stage, "writing");
  pc_write_db(db, &t); pc_free(&t);
  i->progress = 1; snprintf(i->stage, sizeof i->stage, "finished");
}
float octopcl_importer_create_db_progress(imp_t *i, char *stage, int cap) {
  if (cap > 0) snprintf(stage, (size_t)cap, "%s", i->stage);
  return i->progress;
}

/* ---- legacy LOD manager: LOD l keeps every 2^l-th point, one key (1) ---- */
typedef struct { pc_t pc; float res; int nl; int lods[32]; } lods_t;
void *octopcl_lods_create_manager(void) { lods_t *m = calloc(1, sizeof(lods_t)); m->res = 0.01f; return m; }
void octopcl_lods_delete_manager(lods_t *m) { if (m) { pc_free(&m->pc); free(m); } }
void octopcl_lods_set_resolution(lods_t *m, float r) { m->res = r; }
void octopcl_lods_build(lods_t *m, int root, int n, const int *lods) { (void)root; m->nl = n < 32 ? n : 32; memcpy(m->lods, lods, 4 * (size_t)m->nl); }
unsigned octopcl_lods_get_nb_keys(lods_t *m) { return m->pc.n ? 1 : 0; }
void octopcl_lods_get_keys(lods_t *m, uint64_t *keys) { if (m->pc.n) keys[0] = 1; }
static unsigned lod_count(lods_t *m, int lod) { unsigned s = 1u << (lod < 0 ? 0 : lod > 20 ? 20 : lod); return (m->pc.n + s - 1) / s; }
unsigned octopcl_lods_get_nb_subLODs(lods_t *m, uint64_t key, int lod) { unsigned c = lod_count(m, lod); (void)key; return c ? (c + SUB - 1) / SUB : 1; }
unsigned octopcl_lods_get_subLOD_size(lods_t *m, uint64_t key, int lod, int id) {
  unsigned c = lod_count(m, lod); (void)key;
  return (unsigned)id * SUB >= c ? 0 : c - id * SUB < SUB ? c - id * SUB : SUB;
}
void octopcl_lods_get_subLOD_point(lods_t *m, uint64_t key, int lod, int id, float *out) {
  unsigned i, n = octopcl_lods_get_subLOD_size(m, key, lod, id), s = 1u << lod;
  for (i = 0; i < n; i++) memcpy(out + 3 * i, m->pc.pts + 3 * (size_t)((id * SUB + i) * s), 12);
}
void octopcl_lods_get_subLOD_RGBAcolor(lods_t *m, uint64_t key, int lod, int id, float *out) {
  unsigned i, n = octopcl_lods_get_subLOD_size(m, key, lod, id), s = 1u << lod; int k;
  for (i = 0; i < n; i++) for (k = 0; k < 4; k++) out[4 * i + k] = m->pc.rgba[4 * (size_t)((id * SUB + i) * s) + k] / 255.0f;
}
void octopcl_lods_get_aabb(lods_t *m, uint64_t key, float *out) {
  float mn[3], mx[3]; int k; (void)key;
  pc_bounds(&m->pc, mn, mx);
  for (k = 0; k < 3; k++) out[k] = (mn[k] + mx[k]) / 2;
  out[3] = fmaxf(mx[0] - mn[0], fmaxf(mx[1] - mn[1], mx[2] - mn[2]));
}
float octopcl_lods_get_splatsize(lods_t *m, int lod) { return m->res * (float)(1u << lod); }
float octopcl_lods_get_subLOD_splatsize(lods_t *m, uint64_t key, int lod) { (void)key; return octopcl_lods_get_splatsize(m, lod); }
void octopcl_lods_import_file(lods_t *m, const char *path, int invert) { read_pts(path, invert, &m->pc); }
