/* Stand-in for the DalvorioUnity CAD library (the real one reads DGN files and can't be had): it reads a model
 * in the text format of DESIGN.md section 3 and calls back into the managed side (DalvorioNative) as the real
 * library would. Plain C99; the only global state is the log callback given at dalvorioAdmin_initialize. */
#include <errno.h>
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { LOG_ERROR = 1, LOG_WARNING = 2, LOG_INFO = 3 };           /* DalvorioLogger.LogLevel */
enum { MODE_SEPARATE, MODE_COMBINE, MODE_IGNORE };               /* ElementImportMode */
enum { SIDED_AUTO, SIDED_SINGLE, SIDED_DOUBLE };                 /* DoubleSidedMode */

typedef float Vec3[3];                                           /* InteropVector3 */
typedef struct { unsigned char r, g, b, a; } Color;              /* InteropColor */
typedef struct { int importMode, doubleSidedMode; short generateTangents, allowDecimation; float chordTolerance, angleTolerance; } Options;

/* Callbacks into the managed side. Element, view and level handles stay valid while their session lives. */
typedef void (*LogCb)(int level, const char *message);
typedef int (*ProgressCb)(const char *message, float fraction);                  /* non-zero: cancel */
typedef void (*RangeCb)(void *element, Vec3 *rangeMin, Vec3 *rangeMax, int *importMode);
typedef void (*SymbologyCb)(void *element, Options *options);                    /* options: dalvorioElementOptions_set* */
typedef void (*ElementCb)(void *element);                                         /* begin and end element */
typedef void (*BeginCombinedCb)(const char *level, const Color *color);
typedef void (*EndCombinedCb)(void);
typedef void (*VertexCb)(Vec3 *position, Vec3 *normal, float u, float v, const float *tangent); /* tangent: x,y,z,w or NULL */
typedef void (*IndicesCb)(const int *indices, int count);
typedef void (*HandleCb)(void *handle);                                           /* a view or a level */
typedef void (*ColorCb)(const Color *color);
typedef void (*SchemaClassCb)(const char *itemClass);
typedef void (*SchemaPropertyCb)(const char *category, const char *name);
typedef void (*ItemClassCb)(const char *itemClass, const char *description);
typedef void (*ItemPropertyCb)(const char *category, const char *name, const char *value);

struct Session;
typedef struct { double p[3]; float n[3], uv[2]; } Vertex;
typedef struct { char *category, *name, *value; } Property;
typedef struct {
	struct Session *s; long long id, provFile, provElement; char *level, *cell, *itemClass, *description; Color color;
	Property *props; int nprops; Vertex *verts; int nverts; int *tris; int ntris; double lo[3], hi[3];
} Element;
typedef struct { struct Session *s; char *name, *levels; double pos[3]; Vec3 fwd, up; short ortho; float orthoSize, fov; } View;
typedef struct { char *name; } Level;
typedef struct { char *itemClass, *category, *name; } SchemaEntry;              /* a class (itemClass set) or a property */
typedef struct Session {
	char *text;                                                  /* the file's text: every string points into it */
	long long shift[3];
	Element *elems; int nelems;
	View *views; int nviews, activeView;
	Level *levels; int nlevels;
	Color *colors; int ncolors;
	SchemaEntry *schema; int nschema;
	short filter;
	Options defaults;
	RangeCb range; SymbologyCb symbology; ElementCb beginElement, endElement;
	BeginCombinedCb beginCombined; EndCombinedCb endCombined; VertexCb vertex; IndicesCb indices;
	ProgressCb progress;
} Session;

typedef struct { Vec3 p, n; float uv[2], t[4]; } MeshVertex;
typedef struct { MeshVertex *v; int nv; int *idx; int ni; short tangents; } Mesh;
typedef struct { const char *level; Color color; Mesh mesh; } Group;

#define PUSH(arr, n) ((arr) = realloc((arr), ((n) + 1) * sizeof *(arr)), &(arr)[(n)++])

static LogCb g_log;

static void logMsg(int level, const char *fmt, ...)
{
	char buf[1024];
	va_list ap;
	if (!g_log) return;
	va_start(ap, fmt);
	vsnprintf(buf, sizeof buf, fmt, ap);
	va_end(ap);
	g_log(level, buf);
}

/* ---- reading the model ---- */

static int parseNums(const char *t, double *out, int n)          /* exactly n comma-separated numbers */
{
	for (int i = 0; i < n; i++) {
		char *end;
		errno = 0;
		out[i] = strtod(t, &end);
		if (end == t || errno || *end != (i + 1 < n ? ',' : '\0')) return 0;
		t = end + 1;
	}
	return 1;
}

static int parseInt(const char *t, long long *out)
{
	char *end;
	errno = 0;
	*out = strtoll(t, &end, 10);
	return end != t && !*end && !errno;
}

static int parseColor(const char *t, Color *c)
{
	double d[4];
	if (!parseNums(t, d, 4)) return 0;
	for (int k = 0; k < 4; k++) if (d[k] < 0 || d[k] > 255 || d[k] != floor(d[k])) return 0;
	*c = (Color){ (unsigned char)d[0], (unsigned char)d[1], (unsigned char)d[2], (unsigned char)d[3] };
	return 1;
}

static void freeSession(Session *s)
{
	for (int i = 0; i < s->nelems; i++) { free(s->elems[i].props); free(s->elems[i].verts); free(s->elems[i].tris); }
	free(s->elems); free(s->views); free(s->levels); free(s->colors); free(s->schema); free(s->text); free(s);
}

static const struct { const char *name; int fields; } kRecords[] = {
	{ "origin", 4 }, { "view", 9 }, { "activeview", 2 }, { "level", 2 }, { "color", 2 }, { "schemaclass", 2 },
	{ "schemaproperty", 3 }, { "element", 9 }, { "property", 4 }, { "vertex", 4 }, { "triangle", 2 } };

static const char *parseRecord(Session *s, char **f, int nf, const char **activeName)
{
	int kind = -1;
	double d[9];
	long long ll[3];
	Element *e = s->nelems ? &s->elems[s->nelems - 1] : NULL;
	for (int k = 0; k < (int)(sizeof kRecords / sizeof *kRecords); k++) if (!strcmp(f[0], kRecords[k].name)) kind = k;
	if (kind < 0) return "unknown record";
	if (nf != kRecords[kind].fields) return "wrong number of fields";
	if (kind >= 8 && !e) return "geometry or property before any element";
	switch (kind) {
	case 0:
		for (int k = 0; k < 3; k++) if (!parseInt(f[1 + k], &s->shift[k])) return "origin needs whole numbers";
		break;
	case 1: {
		View *v = PUSH(s->views, s->nviews);
		*v = (View){ .s = s, .name = f[1], .levels = f[8] };
		if (!parseNums(f[2], v->pos, 3) || !parseNums(f[3], d, 3) || !parseNums(f[4], d + 3, 3) || !parseInt(f[5], ll)
			|| (ll[0] != 0 && ll[0] != 1) || !parseNums(f[6], d + 6, 1) || !parseNums(f[7], d + 7, 1)) return "bad view";
		for (int k = 0; k < 3; k++) { v->fwd[k] = (float)d[k]; v->up[k] = (float)d[3 + k]; }
		v->ortho = (short)ll[0]; v->orthoSize = (float)d[6]; v->fov = (float)d[7];
		break;
	}
	case 2: *activeName = f[1]; break;
	case 3: *PUSH(s->levels, s->nlevels) = (Level){ f[1] }; break;
	case 4: if (!parseColor(f[1], PUSH(s->colors, s->ncolors))) return "bad color"; break;
	case 5: *PUSH(s->schema, s->nschema) = (SchemaEntry){ f[1], NULL, NULL }; break;
	case 6: *PUSH(s->schema, s->nschema) = (SchemaEntry){ NULL, f[1], f[2] }; break;
	case 7:
		e = PUSH(s->elems, s->nelems);
		*e = (Element){ .s = s, .level = f[2], .cell = f[4], .itemClass = f[7], .description = f[8] };
		if (!parseInt(f[1], &e->id) || e->id == 0 || !parseColor(f[3], &e->color) || !parseInt(f[5], &e->provFile)
			|| !parseInt(f[6], &e->provElement)) return "bad element";
		break;
	case 8: *PUSH(e->props, e->nprops) = (Property){ f[1], f[2], f[3] }; break;
	case 9: {
		Vertex *v = PUSH(e->verts, e->nverts);
		if (!parseNums(f[1], v->p, 3) || !parseNums(f[2], d, 3) || !parseNums(f[3], d + 3, 2)) return "bad vertex";
		for (int k = 0; k < 3; k++) v->n[k] = (float)d[k];
		v->uv[0] = (float)d[3]; v->uv[1] = (float)d[4];
		break;
	}
	case 10:
		if (!parseNums(f[1], d, 3)) return "bad triangle";
		for (int k = 0; k < 3; k++) {
			if (d[k] < 0 || d[k] >= e->nverts || d[k] != floor(d[k])) return "triangle index is not one of the element's vertices";
			*PUSH(e->tris, e->ntris) = (int)d[k];
		}
		break;
	}
	return NULL;
}

static Session *readModel(const char *fileName)
{
	FILE *fp = fopen(fileName, "rb");
	char *text = NULL;
	size_t got = 0, n = 0;
	while (fp && (text = realloc(text, got + 65537)) && (n = fread(text + got, 1, 65536, fp)) == 65536) got += n;
	got += n;
	if (!fp || ferror(fp)) {
		logMsg(LOG_ERROR, "Could not open %s: %s", fileName, strerror(errno));
		if (fp) fclose(fp);
		free(text);
		return NULL;
	}
	fclose(fp);
	Session *s = calloc(1, sizeof *s);
	s->text = text;
	s->text[got] = '\0';
	const char *err = memchr(s->text, '\0', got) ? "binary data" : NULL, *activeName = NULL;
	int lineNo = 0, records = 0;
	for (char *line = s->text, *next; line && !err; line = next) {
		char *f[10];
		int nf = 0;
		lineNo++;
		if ((next = strchr(line, '\n'))) *next++ = '\0';
		if (*line && line[strlen(line) - 1] == '\r') line[strlen(line) - 1] = '\0';
		if (!*line || *line == '#') continue;
		for (char *p = line; p && nf < 10; nf++) {
			f[nf] = p;
			if ((p = strchr(p, '|'))) *p++ = '\0';
		}
		records++;
		err = parseRecord(s, f, nf, &activeName);
	}
	if (!err && !records) { err = "no model records"; lineNo = 0; }
	s->activeView = s->nviews ? 0 : -1;
	if (!err && activeName) {
		for (s->activeView = s->nviews - 1; s->activeView >= 0 && strcmp(s->views[s->activeView].name, activeName); s->activeView--) {}
		if (s->activeView < 0) { err = "active view is not a view of the model"; lineNo = 0; }
	}
	if (err) {
		logMsg(LOG_ERROR, "Could not open %s: not a DalvorioUnity model (%s%.0d%s%s)", fileName, lineNo ? "line " : "", lineNo, lineNo ? ": " : "", err);
		freeSession(s);
		return NULL;
	}
	for (int i = 0; i < s->nelems; i++) {
		Element *e = &s->elems[i];
		for (int k = 0; k < 3; k++) {
			e->lo[k] = e->nverts ? INFINITY : 0; e->hi[k] = e->nverts ? -INFINITY : 0;
			for (int j = 0; j < e->nverts; j++) { e->lo[k] = fmin(e->lo[k], e->verts[j].p[k]); e->hi[k] = fmax(e->hi[k], e->verts[j].p[k]); }
		}
	}
	s->defaults = (Options){ MODE_SEPARATE, SIDED_AUTO, 0, 1, 0.01f, 30.0f };
	return s;
}

/* ---- meshes ---- */

static void meshAdd(Mesh *m, const Element *e, const Options *o, const double origin[3])
{
	int base = m->nv, copies = o->doubleSidedMode == SIDED_DOUBLE ? 2 : 1;
	for (int c = 0; c < copies; c++) {
		for (int i = 0; i < e->nverts; i++) {
			const Vertex *v = &e->verts[i];
			MeshVertex *mv = PUSH(m->v, m->nv);
			for (int k = 0; k < 3; k++) { mv->p[k] = (float)(v->p[k] - origin[k]); mv->n[k] = c ? 0.0f - v->n[k] : v->n[k]; }
			mv->uv[0] = v->uv[0]; mv->uv[1] = v->uv[1];
		}
		for (int i = 0; i + 2 < e->ntris; i += 3) {                 /* the copy's triangles are reversed */
			int off = base + c * e->nverts;
			*PUSH(m->idx, m->ni) = off + e->tris[i];
			*PUSH(m->idx, m->ni) = off + e->tris[c ? i + 2 : i + 1];
			*PUSH(m->idx, m->ni) = off + e->tris[c ? i + 1 : i + 2];
		}
	}
	m->tangents |= o->generateTangents != 0;
}

static void computeTangents(Mesh *m)                               /* from the uv layout of each triangle */
{
	double (*acc)[6] = calloc(m->nv ? m->nv : 1, sizeof *acc);        /* tangent, bitangent */
	for (int i = 0; i + 2 < m->ni; i += 3) {
		MeshVertex *a = &m->v[m->idx[i]], *b = &m->v[m->idx[i + 1]], *c = &m->v[m->idx[i + 2]];
		double du1 = b->uv[0] - a->uv[0], dv1 = b->uv[1] - a->uv[1], du2 = c->uv[0] - a->uv[0], dv2 = c->uv[1] - a->uv[1];
		double det = du1 * dv2 - du2 * dv1;
		if (fabs(det) < 1e-12) continue;
		for (int k = 0; k < 3; k++) {
			double e1 = b->p[k] - a->p[k], e2 = c->p[k] - a->p[k];
			for (int j = 0; j < 3; j++) {
				acc[m->idx[i + j]][k] += (e1 * dv2 - e2 * dv1) / det;
				acc[m->idx[i + j]][3 + k] += (e2 * du1 - e1 * du2) / det;
			}
		}
	}
	for (int i = 0; i < m->nv; i++) {
		float *n = m->v[i].n, *t = m->v[i].t;
		double *ta = acc[i], *bt = acc[i] + 3, dn = ta[0] * n[0] + ta[1] * n[1] + ta[2] * n[2], len = 0;
		for (int k = 0; k < 3; k++) { t[k] = (float)(ta[k] - n[k] * dn); len += (double)t[k] * t[k]; }
		if (len < 1e-20) { t[0] = fabsf(n[0]) < 0.9f ? 1 : 0; t[1] = 1 - t[0]; t[2] = 0; len = 1; }   /* no uv layout */
		for (int k = 0; k < 3; k++) t[k] = (float)(t[k] / sqrt(len));
		double handed = (n[1] * t[2] - n[2] * t[1]) * bt[0] + (n[2] * t[0] - n[0] * t[2]) * bt[1] + (n[0] * t[1] - n[1] * t[0]) * bt[2];
		t[3] = handed < 0 ? -1.0f : 1.0f;
	}
	free(acc);
}

static void emitMesh(Session *s, Mesh *m)
{
	if (m->tangents) computeTangents(m);
	for (int i = 0; i < m->nv && s->vertex; i++) {
		MeshVertex *v = &m->v[i];
		s->vertex(&v->p, &v->n, v->uv[0], v->uv[1], m->tangents ? v->t : NULL);
	}
	if (s->indices) s->indices(m->idx, m->ni);
}

/* ---- processing elements ---- */

static int shownByView(const Session *s, const char *level)
{
	if (!s->filter || s->activeView < 0 || !*s->views[s->activeView].levels) return 1;
	size_t n = strlen(level);
	for (const char *p = s->views[s->activeView].levels; p; p = strchr(p, ','), p = p ? p + 1 : NULL)
		if (!strncmp(p, level, n) && (p[n] == ',' || !p[n])) return 1;
	return 0;
}

static void processElements(Session *s, int first, int count)
{
	Group *groups = NULL;
	int ngroups = 0, cancelled = 0;
	for (int i = 0; i < count && !cancelled; i++) {
		Element *e = &s->elems[first + i];
		if (s->progress && s->progress("Processing elements", (float)i / count)) { cancelled = 1; break; }
		if (!shownByView(s, e->level)) continue;
		Options o = s->defaults;
		double centre[3], shift[3];
		Vec3 lo, hi;
		for (int k = 0; k < 3; k++) {
			centre[k] = (e->lo[k] + e->hi[k]) / 2; shift[k] = (double)s->shift[k];
			lo[k] = (float)(e->lo[k] - shift[k]); hi[k] = (float)(e->hi[k] - shift[k]);
		}
		if (s->range) s->range(e, &lo, &hi, &o.importMode);
		if (o.importMode == MODE_IGNORE) continue;
		if (s->symbology) s->symbology(e, &o);
		if (o.importMode == MODE_SEPARATE) {
			if (s->beginElement) s->beginElement(e);
			if (e->ntris) {
				Mesh m = { 0 };
				meshAdd(&m, e, &o, centre);
				emitMesh(s, &m);
				free(m.v); free(m.idx);
			}
			if (s->endElement) s->endElement(e);
		} else if (o.importMode == MODE_COMBINE && e->ntris) {
			Group *g = groups;
			while (g < groups + ngroups && (strcmp(g->level, e->level) || memcmp(&g->color, &e->color, sizeof(Color)))) g++;
			if (g == groups + ngroups) *(g = PUSH(groups, ngroups)) = (Group){ .level = e->level, .color = e->color };
			meshAdd(&g->mesh, e, &o, shift);
		}
	}
	for (int i = 0; i < ngroups; i++) {
		if (!cancelled) {
			if (s->beginCombined) s->beginCombined(groups[i].level, &groups[i].color);
			emitMesh(s, &groups[i].mesh);
			if (s->endCombined) s->endCombined();
		}
		free(groups[i].mesh.v); free(groups[i].mesh.idx);
	}
	free(groups);
	if (cancelled) logMsg(LOG_INFO, "Element processing cancelled");
	else if (s->progress) s->progress("Processing elements", 1.0f);
}

/* ---- exports (DalvorioNative) ---- */

short dalvorioAdmin_initialize(const char *dgnAssetsDirectory, LogCb logCallback) { (void)dgnAssetsDirectory; g_log = logCallback; return 1; }
void dalvorioAdmin_clearCacheDirectory(void) { logMsg(LOG_INFO, "DalvorioUnity cache directory cleared"); }

void *dalvorioSession_createFileSession(const char *fileName) { return readModel(fileName ? fileName : ""); }
void dalvorioSession_destroyFileSession(Session *s) { if (s) freeSession(s); }

void dalvorioSession_getGlobalOriginShift(Session *s, long long *x, long long *y, long long *z) { *x = s->shift[0]; *y = s->shift[1]; *z = s->shift[2]; }
void dalvorioSession_setGlobalOriginShift(Session *s, long long x, long long y, long long z) { s->shift[0] = x; s->shift[1] = y; s->shift[2] = z; }

void dalvorioSession_setActiveView(Session *s, const char *viewName)
{
	for (int i = 0; i < s->nviews; i++) if (viewName && !strcmp(s->views[i].name, viewName)) { s->activeView = i; return; }
	if (viewName && *viewName) logMsg(LOG_WARNING, "No view named %s: the active view stays %s", viewName, s->activeView < 0 ? "unset" : s->views[s->activeView].name);
}
const char *dalvorioSession_getActiveView(Session *s) { return s->activeView < 0 ? "" : s->views[s->activeView].name; }
void dalvorioSession_setFilterBasedOnActiveView(Session *s, short doFilter) { s->filter = doFilter; }

Options *dalvorioSession_getDefaultElementOptions(Session *s) { return &s->defaults; }
void dalvorioElementOptions_setElementImportMode(Options *o, int mode) { o->importMode = mode; }
void dalvorioElementOptions_setDoubleSidedMode(Options *o, int mode) { o->doubleSidedMode = mode; }
void dalvorioElementOptions_setGenerateTangents(Options *o, short doGenerate) { o->generateTangents = doGenerate; }
void dalvorioElementOptions_setChordTolerance(Options *o, float tolerance) { o->chordTolerance = tolerance; }
void dalvorioElementOptions_setAngleTolerance(Options *o, float tolerance) { o->angleTolerance = tolerance; }
void dalvorioElementOptions_setAllowDecimation(Options *o, short allowDecimation) { o->allowDecimation = allowDecimation; }

void dalvorioSession_processAllElements(Session *s) { processElements(s, 0, s->nelems); }
void dalvorioSession_processElement(Session *s, long long elementId)
{
	for (int i = 0; i < s->nelems; i++) if (s->elems[i].id == elementId) { processElements(s, i, 1); return; }
	logMsg(LOG_WARNING, "No element with id %lld", elementId);
}

void dalvorioSession_setElementCallbacks(Session *s, RangeCb range, SymbologyCb symbology, ElementCb beginElement, ElementCb endElement,
	BeginCombinedCb beginCombined, EndCombinedCb endCombined, VertexCb vertex, IndicesCb indices)
{
	s->range = range; s->symbology = symbology; s->beginElement = beginElement; s->endElement = endElement;
	s->beginCombined = beginCombined; s->endCombined = endCombined; s->vertex = vertex; s->indices = indices;
}
void dalvorioSession_clearElementCallbacks(Session *s) { dalvorioSession_setElementCallbacks(s, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL); }
void dalvorioSession_setProgressCallback(Session *s, ProgressCb progress) { s->progress = progress; }
void dalvorioSession_clearProgressCallback(Session *s) { s->progress = NULL; }

void dalvorioSession_processViews(Session *s, HandleCb cb) { for (int i = 0; i < s->nviews; i++) cb(&s->views[i]); }
void dalvorioSession_processLevels(Session *s, HandleCb cb) { for (int i = 0; i < s->nlevels; i++) cb(&s->levels[i]); }
void dalvorioSession_processColors(Session *s, ColorCb cb) { for (int i = 0; i < s->ncolors; i++) cb(&s->colors[i]); }
void dalvorioSession_processECSchemas(Session *s, SchemaClassCb classCb, SchemaPropertyCb propertyCb)
{
	for (int i = 0; i < s->nschema; i++) {
		if (s->progress && s->progress("Reading item schema", (float)i / s->nschema)) { logMsg(LOG_INFO, "Item schema reading cancelled"); return; }
		if (s->schema[i].itemClass) classCb(s->schema[i].itemClass);
		else propertyCb(s->schema[i].category, s->schema[i].name);
	}
}

void dalvorioSession_getElementIdFromProvenance(Session *s, long long *elementId, long long fileId, long long provElementId)
{
	*elementId = 0;
	for (int i = 0; i < s->nelems && !*elementId; i++)
		if (s->elems[i].provFile == fileId && s->elems[i].provElement == provElementId) *elementId = s->elems[i].id;
}

void dalvorioElement_getCenter(Element *e, Vec3 *center)
{
	for (int k = 0; k < 3; k++) (*center)[k] = (float)((e->lo[k] + e->hi[k]) / 2 - (double)e->s->shift[k]);
}
void dalvorioElement_getID(Element *e, long long *elementId) { *elementId = e->id; }
void dalvorioElement_getProvenance(Element *e, long long *fileId, long long *elementId) { *fileId = e->provFile; *elementId = e->provElement; }
const char *dalvorioElement_getLevelName(Element *e) { return e->level; }
const char *dalvorioElement_getCellName(Element *e) { return e->cell; }
void dalvorioElement_getColor(Element *e, Color *color) { *color = e->color; }
void dalvorioElement_processECInstanceData(Element *e, ItemClassCb classCb, ItemPropertyCb propertyCb)
{
	if (classCb) classCb(e->itemClass, e->description);
	for (int i = 0; i < e->nprops && propertyCb; i++) propertyCb(e->props[i].category, e->props[i].name, e->props[i].value);
}

const char *dalvorioView_getName(View *v) { return v->name; }
void dalvorioView_getTransform(View *v, Vec3 *position, Vec3 *forward, Vec3 *up)
{
	for (int k = 0; k < 3; k++) { (*position)[k] = (float)(v->pos[k] - (double)v->s->shift[k]); (*forward)[k] = v->fwd[k]; (*up)[k] = v->up[k]; }
}
void dalvorioView_getLensInfo(View *v, short *isOrthographic, float *orthographicSize, float *fieldOfView)
{
	*isOrthographic = v->ortho; *orthographicSize = v->orthoSize; *fieldOfView = v->fov;
}
const char *dalvorioLevel_getName(Level *l) { return l->name; }
