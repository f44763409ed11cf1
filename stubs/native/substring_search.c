/* Stand-in for the native substring_search library (not the product): labelled strings, found by
   case-insensitive substring; the ordered search sorts by a weighted score of the entry's length,
   the match position and the label (lowest first). */
#include <ctype.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *s; unsigned label; } entry_t;
typedef struct { int n, nr; entry_t *e; unsigned *res; float *score; } search_t;

void *create_substring_search(void) { return calloc(1, sizeof(search_t)); }
void delete_substring_search(search_t *s) {
  int i;
  if (!s) return;
  for (i = 0; i < s->n; i++) free(s->e[i].s);
  free(s->e); free(s->res); free(s->score); free(s);
}
void add(search_t *s, const char *str, unsigned label) {
  s->e = realloc(s->e, sizeof(entry_t) * (size_t)(s->n + 1));
  s->e[s->n].s = strdup(str); s->e[s->n].label = label; s->n++;
}
static int pos_of(const char *h, const char *n) {
  size_t i, j, hl = strlen(h), nl = strlen(n);
  for (i = 0; i + nl <= hl; i++) {
    for (j = 0; j < nl && tolower((unsigned char)h[i + j]) == tolower((unsigned char)n[j]); j++) {}
    if (j == nl) return (int)i;
  }
  return -1;
}
static void search(search_t *s, const char *str, float lw, float fw, float labw, int ordered) {
  int i, j;
  free(s->res); free(s->score);
  s->res = malloc(sizeof(unsigned) * (size_t)(s->n + 1)); s->score = malloc(sizeof(float) * (size_t)(s->n + 1)); s->nr = 0;
  for (i = 0; i < s->n; i++) {
    int p = pos_of(s->e[i].s, str);
    if (p < 0) continue;
    float sc = ordered ? lw * strlen(s->e[i].s) + fw * p + labw * s->e[i].label : 0;
    for (j = s->nr; j > 0 && s->score[j - 1] > sc; j--) { s->score[j] = s->score[j - 1]; s->res[j] = s->res[j - 1]; }
    s->score[j] = sc; s->res[j] = s->e[i].label; s->nr++;
  }
}
void find(search_t *s, const char *str) { search(s, str, 0, 0, 0, 0); }
void find_ordered(search_t *s, const char *str, float lw, float fw, float labw) { search(s, str, lw, fw, labw, 1); }
unsigned occurrence_count(search_t *s) { return (unsigned)s->nr; }
unsigned occurrence_labels(search_t *s, unsigned *labels) { memcpy(labels, s->res, sizeof(unsigned) * (size_t)s->nr); return (unsigned)s->nr; }
