/* Stand-in for the native FBX loader unity_mesh_importer (called by GARTATRO.FbxImporter.Sdk).
 * It reads a small ASCII FBX (Model, Geometry and Material objects, their Connections, the Lcl
 * transforms and DiffuseColor) on a worker thread and serves it through the entry points the C#
 * side imports. Binary FBX and anything else it can't parse end the load with FAILED and an error
 * text. Textures, normals, UVs, axis conversion and mesh optimisation are not done (the flags are
 * kept). Struct layouts follow FbxImporter/SdkStructs.cs. */
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*progress_cb)(void *sdk, float progress);
typedef void (*ended_cb)(void *sdk, signed char result); /* SdkResult: FAILED -1, SUCCEED 0, CANCELED 1 */

typedef struct { int id; char *name; int root_count; int *root_ids; } SdkScene;
typedef struct {
    int id; char *name; int parent_id; int children_count; int *children_ids;
    float px, py, pz, rw, rx, ry, rz, sx, sy, sz; int mesh_id;
} SdkNode;
typedef struct {
    int id; char *name; int submesh_count; int material_count; int *material_ids;
    int index_count; int vertex_count; bool has_normals; int uv_count; bool has_tangents; bool has_colors;
} SdkMesh;
typedef struct { int index_start, index_count, vertex_start, vertex_count; float min[3], max[3]; } SdkSubmesh;
typedef struct {
    int id; char *name; float metallic, smoothness, r, g, b, a; int base_texture_id, normal_texture_id;
    float normal_texture_scale; int alpha_mode; float alpha_cutoff;
} SdkMaterial;
typedef struct { int id; char *name; char *path; int width, height, format, filter_mode, wrap_mode, is_linear; } SdkTexture;
typedef struct { char *version; } SdkMetadata;

/* ---- a generic ASCII FBX node tree ---- */
typedef struct { int is_str; double num; char *str; } Prop;
typedef struct Node { char name[64]; int nprops, cprops; Prop *props; int nchild, cchild; struct Node *children; } Node;

typedef struct {
    long long fbx_id; char *name; long long geometry; long long parent; int material;
    float t[3], r[3], s[3];
} Model;
typedef struct { long long fbx_id; char *name; int nverts; float *verts; int nidx; int *idx; int material; } Geometry;
typedef struct { long long fbx_id; char *name; float color[4]; } Material;

typedef struct Sdk {
    char path[4096]; char error[4608]; char version[32];
    double scale; int y_up, merge_materials, weld_vertices;
    volatile int cancel; int loading;
    progress_cb progress; ended_cb ended;
    Model *models; int nmodels; Geometry *geoms; int ngeoms; Material *mats; int nmats;
} Sdk;

static __thread const char *p_src;

static void skip_space(void)
{
    for (;;) {
        while (*p_src && isspace((unsigned char)*p_src)) p_src++;
        if (*p_src == ';') { while (*p_src && *p_src != '\n') p_src++; continue; }
        return;
    }
}

static void add_prop(Node *n, Prop p)
{
    if (n->nprops == n->cprops) { n->cprops = n->cprops ? n->cprops * 2 : 8; n->props = realloc(n->props, n->cprops * sizeof(Prop)); }
    n->props[n->nprops++] = p;
}

static Node *add_child(Node *n)
{
    if (n->nchild == n->cchild) { n->cchild = n->cchild ? n->cchild * 2 : 4; n->children = realloc(n->children, n->cchild * sizeof(Node)); }
    Node *c = &n->children[n->nchild++];
    memset(c, 0, sizeof(Node));
    return c;
}

static void free_node(Node *n)
{
    for (int i = 0; i < n->nprops; i++) free(n->props[i].str);
    for (int i = 0; i < n->nchild; i++) free_node(&n->children[i]);
    free(n->props); free(n->children);
}

/* Parses the children of p until '}' (or the end when top level); returns 0 on a syntax error. */
static int parse_children(Node *parent, int top)
{
    for (;;) {
        skip_space();
        if (!*p_src) return top;
        if (*p_src == '}') { if (top) return 0; p_src++; return 1; }
        Node *n = add_child(parent);
        int len = 0;
        while (*p_src && (isalnum((unsigned char)*p_src) || *p_src == '_' || *p_src == '|')) {
            if (len < 63) n->name[len++] = *p_src;
            p_src++;
        }
        if (len == 0 || *p_src != ':') return 0;
        p_src++;
        for (;;) {
            while (*p_src == ' ' || *p_src == '\t' || *p_src == '\r') p_src++;
            if (*p_src == '\n' || !*p_src) break;
            if (*p_src == '{') { p_src++; if (!parse_children(n, 0)) return 0; break; }
            if (*p_src == ',') { p_src++; continue; }
            Prop p = {0};
            if (*p_src == '"') {
                const char *s = ++p_src;
                while (*p_src && *p_src != '"') p_src++;
                if (!*p_src) return 0;
                p.is_str = 1; p.str = strndup(s, p_src - s); p_src++;
            } else if (*p_src == '*') {          /* array length: the values follow in "a:" */
                p_src++; strtod(p_src, (char **)&p_src); continue;
            } else {
                char *end; p.num = strtod(p_src, &end);
                if (end == p_src) {               /* a bare word such as Y or T */
                    const char *s = p_src;
                    while (*p_src && !isspace((unsigned char)*p_src) && *p_src != ',' && *p_src != '{') p_src++;
                    p.is_str = 1; p.str = strndup(s, p_src - s);
                } else p_src = end;
            }
            add_prop(n, p);
            while (*p_src == ' ' || *p_src == '\t' || *p_src == '\r') p_src++;
            if (*p_src == ',') { p_src++; while (isspace((unsigned char)*p_src)) p_src++; } /* values may wrap */
        }
    }
}

static Node *find(Node *n, const char *name)
{
    for (int i = 0; i < n->nchild; i++) if (!strcmp(n->children[i].name, name)) return &n->children[i];
    return NULL;
}

static char *object_name(Node *n)
{
    const char *s = n->nprops > 1 && n->props[1].is_str ? n->props[1].str : "";
    const char *c = strstr(s, "::");
    return strdup(c ? c + 2 : s);
}

static Node *values(Node *n, const char *name) { Node *v = find(n, name); return v ? find(v, "a") : NULL; }

static void read_p70(Node *obj, const char *key, float *out, int count)
{
    Node *p70 = find(obj, "Properties70");
    if (!p70) return;
    for (int i = 0; i < p70->nchild; i++) {
        Node *p = &p70->children[i];
        if (strcmp(p->name, "P") || p->nprops < 4 + count || !p->props[0].is_str || strcmp(p->props[0].str, key)) continue;
        for (int k = 0; k < count; k++) out[k] = (float)p->props[4 + k].num;
    }
}

static int index_of_model(Sdk *s, long long id) { for (int i = 0; i < s->nmodels; i++) if (s->models[i].fbx_id == id) return i; return -1; }
static int index_of_geom(Sdk *s, long long id) { for (int i = 0; i < s->ngeoms; i++) if (s->geoms[i].fbx_id == id) return i; return -1; }
static int index_of_mat(Sdk *s, long long id) { for (int i = 0; i < s->nmats; i++) if (s->mats[i].fbx_id == id) return i; return -1; }

static int build_scene(Sdk *s, Node *root)
{
    Node *objects = find(root, "Objects");
    if (!objects) { snprintf(s->error, sizeof s->error, "No Objects section in %s", s->path); return 0; }
    Node *hdr = find(root, "FBXHeaderExtension");
    Node *ver = hdr ? find(hdr, "FBXVersion") : NULL;
    snprintf(s->version, sizeof s->version, "%d", ver && ver->nprops ? (int)ver->props[0].num : 0);
    s->models = calloc(objects->nchild, sizeof(Model));
    s->geoms = calloc(objects->nchild, sizeof(Geometry));
    s->mats = calloc(objects->nchild, sizeof(Material));
    for (int i = 0; i < objects->nchild; i++) {
        Node *o = &objects->children[i];
        long long id = o->nprops ? (long long)o->props[0].num : 0;
        if (!strcmp(o->name, "Model")) {
            Model *m = &s->models[s->nmodels++];
            m->fbx_id = id; m->name = object_name(o); m->material = -1; m->geometry = 0; m->parent = 0;
            m->s[0] = m->s[1] = m->s[2] = 1;
            read_p70(o, "Lcl Translation", m->t, 3);
            read_p70(o, "Lcl Rotation", m->r, 3);
            read_p70(o, "Lcl Scaling", m->s, 3);
        } else if (!strcmp(o->name, "Geometry")) {
            Node *v = values(o, "Vertices"), *pi = values(o, "PolygonVertexIndex");
            if (!v || !pi) continue;
            Geometry *g = &s->geoms[s->ngeoms++];
            g->fbx_id = id; g->name = object_name(o); g->material = -1;
            g->nverts = v->nprops / 3;
            g->verts = malloc(sizeof(float) * 3 * (g->nverts + 1));
            for (int k = 0; k < g->nverts * 3; k++) g->verts[k] = (float)(v->props[k].num * s->scale);
            g->idx = malloc(sizeof(int) * 3 * (pi->nprops + 1));
            int start = 0;
            for (int k = 0; k < pi->nprops; k++) {   /* a negative index ends a polygon: fan it into triangles */
                if (pi->props[k].num >= 0) continue;
                int first = (int)pi->props[start].num;
                for (int j = start + 1; j + 1 <= k; j++) {
                    int b = (int)pi->props[j].num, c = (int)pi->props[j + 1].num;
                    if (c < 0) c = -c - 1;
                    if (first >= g->nverts || b >= g->nverts || c >= g->nverts) {
                        snprintf(s->error, sizeof s->error, "Polygon index out of range in geometry %s", g->name);
                        return 0;
                    }
                    g->idx[g->nidx++] = first; g->idx[g->nidx++] = b; g->idx[g->nidx++] = c;
                }
                start = k + 1;
            }
        } else if (!strcmp(o->name, "Material")) {
            Material *m = &s->mats[s->nmats++];
            m->fbx_id = id; m->name = object_name(o);
            m->color[0] = m->color[1] = m->color[2] = 0.8f; m->color[3] = 1;
            read_p70(o, "DiffuseColor", m->color, 3);
        }
    }
    Node *conns = find(root, "Connections");
    for (int i = 0; conns && i < conns->nchild; i++) {
        Node *c = &conns->children[i];
        if (strcmp(c->name, "C") || c->nprops < 3) continue;
        long long child = (long long)c->props[1].num, parent = (long long)c->props[2].num;
        int pm = index_of_model(s, parent), cm = index_of_model(s, child), g = index_of_geom(s, child), m = index_of_mat(s, child);
        if (cm >= 0) s->models[cm].parent = pm >= 0 ? parent : 0;
        else if (g >= 0 && pm >= 0) s->models[pm].geometry = child;
        else if (m >= 0 && pm >= 0) s->models[pm].material = m;
    }
    for (int i = 0; i < s->nmodels; i++) {    /* a geometry takes the material of its model */
        int g = index_of_geom(s, s->models[i].geometry);
        if (g >= 0 && s->geoms[g].material < 0) s->geoms[g].material = s->models[i].material;
    }
    if (s->nmodels == 0) { snprintf(s->error, sizeof s->error, "No Model in %s", s->path); return 0; }
    return 1;
}

static void *load_thread(void *arg)
{
    Sdk *s = arg;
    signed char result = -1;
    FILE *f = fopen(s->path, "rb");
    char *text = NULL;
    if (f) {
        fseek(f, 0, SEEK_END); long size = ftell(f); fseek(f, 0, SEEK_SET);
        text = malloc(size + 1);
        text[fread(text, 1, size, f)] = 0;
        fclose(f);
    }
    if (!text) snprintf(s->error, sizeof s->error, "Cannot read %s", s->path);
    else if (!strncmp(text, "Kaydara FBX Binary", 18)) snprintf(s->error, sizeof s->error, "Binary FBX is not supported: %s", s->path);
    else {
        if (s->progress) s->progress(s, 10.f);
        Node root; memset(&root, 0, sizeof root);
        p_src = text;
        if (!parse_children(&root, 1)) snprintf(s->error, sizeof s->error, "Syntax error in %s", s->path);
        else if (s->cancel) result = 1;
        else {
            if (s->progress) s->progress(s, 60.f);
            if (build_scene(s, &root)) result = s->cancel ? 1 : 0;
            if (result == 0 && s->progress) s->progress(s, 100.f);
        }
        free_node(&root);
    }
    free(text);
    s->loading = 0;
    if (s->ended) s->ended(s, result);
    return NULL;
}

void *create_sdk_fbx(void) { Sdk *s = calloc(1, sizeof(Sdk)); s->scale = 1; return s; }

static void free_scene(Sdk *s)
{
    for (int i = 0; i < s->nmodels; i++) free(s->models[i].name);
    for (int i = 0; i < s->ngeoms; i++) { free(s->geoms[i].name); free(s->geoms[i].verts); free(s->geoms[i].idx); }
    for (int i = 0; i < s->nmats; i++) free(s->mats[i].name);
    free(s->models); free(s->geoms); free(s->mats);
    s->models = NULL; s->geoms = NULL; s->mats = NULL; s->nmodels = s->ngeoms = s->nmats = 0;
}

void destroy_sdk(Sdk *s)
{
    if (!s) return;
    free_scene(s);
    free(s);
}

int load(Sdk *s, const char *path, progress_cb progress, ended_cb ended)
{
    FILE *f = fopen(path, "rb");
    if (!f) { snprintf(s->error, sizeof s->error, "File not found: %s", path); return 0; }
    fclose(f);
    free_scene(s);
    snprintf(s->path, sizeof s->path, "%s", path);
    s->progress = progress; s->ended = ended; s->cancel = 0; s->loading = 1; s->error[0] = 0;
    pthread_t thread;
    if (pthread_create(&thread, NULL, load_thread, s)) { snprintf(s->error, sizeof s->error, "Cannot start the loader"); s->loading = 0; return 0; }
    pthread_detach(thread);
    return 1;
}

void cancel(Sdk *s) { s->cancel = 1; }
const char *get_error(Sdk *s) { return s->error; }
void scale_factor(Sdk *s, double factor) { s->scale = factor; }
void set_y_up_axis(Sdk *s, int y_up) { s->y_up = y_up; }
void optimize_mesh_merge_materials(Sdk *s, int flag) { s->merge_materials = flag; }
void optimize_mesh_weld_vertices(Sdk *s, int flag) { s->weld_vertices = flag; }

SdkMetadata *get_metadata(Sdk *s) { SdkMetadata *m = calloc(1, sizeof *m); m->version = strdup(s->version); return m; }
void release_metadata(Sdk *s, SdkMetadata *m) { (void)s; free(m->version); free(m); }

int scene_count(Sdk *s) { return s->nmodels > 0 ? 1 : 0; }
SdkScene *get_scene(Sdk *s, int id)
{
    SdkScene *sc = calloc(1, sizeof *sc);
    sc->id = id; sc->name = strdup(s->path[0] ? strrchr(s->path, '/') ? strrchr(s->path, '/') + 1 : s->path : "");
    sc->root_ids = malloc(sizeof(int) * (s->nmodels + 1));
    for (int i = 0; i < s->nmodels; i++) if (index_of_model(s, s->models[i].parent) < 0) sc->root_ids[sc->root_count++] = i;
    return sc;
}
void release_scene(Sdk *s, SdkScene *sc) { (void)s; free(sc->name); free(sc->root_ids); free(sc); }

int node_count(Sdk *s) { return s->nmodels; }
SdkNode *get_node(Sdk *s, int id)
{
    Model *m = &s->models[id];
    SdkNode *n = calloc(1, sizeof *n);
    n->id = id; n->name = strdup(m->name); n->parent_id = index_of_model(s, m->parent);
    n->children_ids = malloc(sizeof(int) * (s->nmodels + 1));
    for (int i = 0; i < s->nmodels; i++) if (s->models[i].parent == m->fbx_id) n->children_ids[n->children_count++] = i;
    n->px = (float)(m->t[0] * s->scale); n->py = (float)(m->t[1] * s->scale); n->pz = (float)(m->t[2] * s->scale);
    double d = M_PI / 360.0, cx = cos(m->r[0] * d), sx = sin(m->r[0] * d), cy = cos(m->r[1] * d), sy = sin(m->r[1] * d),
           cz = cos(m->r[2] * d), sz = sin(m->r[2] * d);     /* Euler XYZ in degrees to a quaternion */
    n->rw = (float)(cx * cy * cz + sx * sy * sz); n->rx = (float)(sx * cy * cz - cx * sy * sz);
    n->ry = (float)(cx * sy * cz + sx * cy * sz); n->rz = (float)(cx * cy * sz - sx * sy * cz);
    n->sx = m->s[0]; n->sy = m->s[1]; n->sz = m->s[2];
    n->mesh_id = index_of_geom(s, m->geometry);
    return n;
}
void release_node(Sdk *s, SdkNode *n) { (void)s; free(n->name); free(n->children_ids); free(n); }

int material_count(Sdk *s) { return s->nmats; }
SdkMaterial *get_material(Sdk *s, int id)
{
    Material *m = &s->mats[id];
    SdkMaterial *r = calloc(1, sizeof *r);
    r->id = id; r->name = strdup(m->name); r->smoothness = 0.5f;
    r->r = m->color[0]; r->g = m->color[1]; r->b = m->color[2]; r->a = m->color[3];
    r->base_texture_id = r->normal_texture_id = -1; r->normal_texture_scale = 1; r->alpha_mode = 0; r->alpha_cutoff = 0.5f;
    return r;
}
void release_material(Sdk *s, SdkMaterial *m) { (void)s; free(m->name); free(m); }

int texture_count(Sdk *s) { (void)s; return 0; }
SdkTexture *get_texture(Sdk *s, int id) { (void)s; SdkTexture *t = calloc(1, sizeof *t); t->id = id; t->name = strdup(""); t->path = strdup(""); return t; }
void release_texture(Sdk *s, SdkTexture *t) { (void)s; free(t->name); free(t->path); free(t); }
void get_texture_data(Sdk *s, SdkTexture *t, void *data) { (void)s; (void)t; (void)data; }

int mesh_count(Sdk *s) { return s->ngeoms; }
SdkMesh *get_mesh(Sdk *s, int id)
{
    Geometry *g = &s->geoms[id];
    SdkMesh *m = calloc(1, sizeof *m);
    m->id = id; m->name = strdup(g->name); m->submesh_count = 1; m->material_count = 1;
    m->material_ids = malloc(sizeof(int)); m->material_ids[0] = g->material;
    m->index_count = g->nidx; m->vertex_count = g->nverts;
    return m;
}
void release_mesh(Sdk *s, SdkMesh *m) { (void)s; free(m->name); free(m->material_ids); free(m); }

SdkSubmesh *get_submesh(Sdk *s, SdkMesh *m, int id, int compute_bounds)
{
    Geometry *g = &s->geoms[m->id];
    SdkSubmesh *sm = calloc(1, sizeof *sm);
    (void)id;
    sm->index_count = g->nidx; sm->vertex_count = g->nverts;
    for (int k = 0; compute_bounds && k < 3; k++) {
        sm->min[k] = g->nverts ? g->verts[k] : 0; sm->max[k] = sm->min[k];
        for (int v = 1; v < g->nverts; v++) {
            float x = g->verts[v * 3 + k];
            if (x < sm->min[k]) sm->min[k] = x;
            if (x > sm->max[k]) sm->max[k] = x;
        }
    }
    return sm;
}
void release_submesh(Sdk *s, SdkSubmesh *sm) { (void)s; free(sm); }

void get_mesh_indices(Sdk *s, SdkMesh *m, void *indices) { Geometry *g = &s->geoms[m->id]; memcpy(indices, g->idx, sizeof(int) * g->nidx); }
void get_mesh_vertices(Sdk *s, SdkMesh *m, void *buffer, int offset, int stride)
{
    Geometry *g = &s->geoms[m->id];
    for (int v = 0; v < g->nverts; v++) memcpy((char *)buffer + offset + (size_t)v * stride, &g->verts[v * 3], sizeof(float) * 3);
}
void get_mesh_normals(Sdk *s, SdkMesh *m, void *b, int o, int st) { (void)s; (void)m; (void)b; (void)o; (void)st; }
void get_mesh_uvs(Sdk *s, SdkMesh *m, int ch, void *b, int o, int st) { (void)s; (void)m; (void)ch; (void)b; (void)o; (void)st; }
void get_mesh_tangents(Sdk *s, SdkMesh *m, void *b, int o, int st) { (void)s; (void)m; (void)b; (void)o; (void)st; }
void get_mesh_colors(Sdk *s, SdkMesh *m, void *b, int o, int st) { (void)s; (void)m; (void)b; (void)o; (void)st; }
