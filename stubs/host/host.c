/* Stand-in of the GIS host for the АС-КИ plug-in under Mono: the mapacces, mappicex, PConvert (pan*), kernel32 and user32 calls the plug-in makes, on a map document read from a text file (README.md). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))
#define NOP(n) EXPORT int n() { return 0; }
enum { HMAP = 1, MAINWND = 0x10, MAPWND = 0x20, MAPDOC = 0x30, TASKID = 0x40, PANWND = 0x100,
	MAXH = 4096, MAXX = 256, MAXS = 64, MAXL = 63, MAXC = 256, MAXP = 32, MAXB = 64, MAXT = 64,
	ALL = -1, SQUARE = 1, NEXT = 1, CMBAD = 2, CMAND = 3, IMGTEXT = 1 };

typedef struct { double X1, Y1, X2, Y2; } DFRAME;
typedef struct { double X, Y; } DPOINT;
typedef struct { int len; char name[256]; int type, proj, scale; double p[4]; } CREATESITE;
typedef struct { int msg; intptr_t hwnd, l, w, res; } MSG;
typedef struct { int len, cmd; intptr_t bmp; int sib; } BUTTONINFO;
typedef struct { int rect[4], pos, layout; } PANELPOS;

typedef struct { int n; double *p; } Sub;
typedef struct { int code; char *v; } Sem;
typedef struct { int key, ex, loc, kind, site, ns, nm; Sub *s; Sem *m; char *txt; } Obj;
typedef struct { int id, view, edit, scale, n, next; char *path, *name, *rsc; Obj **o; } Site;
typedef struct { int ex, loc, lay, img; unsigned char parm[128]; } Code;
typedef struct { int how, code; char *v; } Cond;
typedef struct { int used, site, loc, nsem, and, sample, nkey, inside, csite, ckey; uint64_t lay; unsigned char obj[MAXC]; Cond sem[32]; int *key; Obj *area; } Ctx;
typedef struct { int cmd; intptr_t bmp; } Btn;
typedef struct { int id, num, pos, nb; char *title; Btn b[MAXB]; } Panel;

static char *mpath, *mname = "", *rsc = "", *lkey[MAXL], *lname[MAXL], *evb, *evlast, path[4096];
static int scale, vtype = 1, nlay, ncode, nsite, nextsite, nsel, selcur, npan, nextpan, ntask, nact, npress;
static float vscale;
static double curx, cury;
static Code code[MAXC];
static Site *site[MAXS];
static Obj *hobj[MAXH];
static Ctx ctx[MAXX];
static struct { int site, key; } sel[4096];
static Panel pan[MAXP];
static int press[MAXB][2];
static void *task[MAXT], *act[1024];
static size_t evn;

static char *dup(const char *s) { return strdup(s ? s : ""); }

static const char *fixp(const char *p)
{
	char *c;
	snprintf(path, sizeof path, "%s", p ? p : "");
	for (c = path; *c; c++)
		if (*c == '\\')
			*c = '/';
	return path;
}

static void note(const char *f, ...)
{
	char *s;
	va_list a;
	va_start(a, f);
	int n = vasprintf(&s, f, a);
	va_end(a);
	evb = realloc(evb, evn + n + 2);
	memcpy(evb + evn, s, n);
	evn += n;
	evb[evn++] = '\n';
	evb[evn] = 0;
	free(s);
}

/* copies v into a buffer of size bytes, cut on a UTF-8 character boundary */
static void put(char *b, int size, const char *v)
{
	int n = strlen(v);
	if (size > 0 && n >= size)
		for (n = size - 1; n > 0 && (v[n] & 0xC0) == 0x80; n--);
	memmove(b, v, n);
	b[n] = 0;
}

static char *cut(const char *v, int max)
{
	char *s = dup(v);
	if (max > 0)
		put(s, max, s);
	return s;
}

/* objects */
static Obj *onew(int site, int kind)
{
	Obj *o = calloc(1, sizeof *o);
	o->site = site, o->kind = kind, o->ns = 1;
	o->s = calloc(1, sizeof(Sub));
	return o;
}

static void oclear(Obj *o)
{
	int i;
	for (i = 0; i < o->ns; i++)
		free(o->s[i].p);
	for (i = 0; i < o->nm; i++)
		free(o->m[i].v);
	free(o->s), free(o->m), free(o->txt);
}

static void ofree(Obj *o)
{
	if (o)
		oclear(o), free(o);
}

static void oset(Obj *d, const Obj *s)
{
	int i;
	oclear(d);
	*d = *s;
	d->s = malloc(s->ns * sizeof(Sub));
	d->m = malloc(s->nm * sizeof(Sem) + 1);
	d->txt = s->txt ? dup(s->txt) : NULL;
	for (i = 0; i < s->ns; i++)
		d->s[i].n = s->s[i].n, d->s[i].p = malloc(s->s[i].n * 2 * sizeof(double) + 1), memcpy(d->s[i].p, s->s[i].p, s->s[i].n * 2 * sizeof(double));
	for (i = 0; i < s->nm; i++)
		d->m[i].code = s->m[i].code, d->m[i].v = dup(s->m[i].v);
}

static void addsub(Obj *o)
{
	o->s = realloc(o->s, ++o->ns * sizeof(Sub));
	o->s[o->ns - 1] = (Sub){ 0, NULL };
}

static void addpt(Obj *o, int s, double x, double y)
{
	while (o->ns <= s)
		addsub(o);
	Sub *u = &o->s[s];
	u->p = realloc(u->p, ++u->n * 2 * sizeof(double));
	u->p[2 * u->n - 2] = x, u->p[2 * u->n - 1] = y;
}

static void addsem(Obj *o, int c, char *v)
{
	o->m = realloc(o->m, ++o->nm * sizeof(Sem));
	o->m[o->nm - 1] = (Sem){ c, v };
}

static int lookup(int ex, int loc)
{
	int i;
	for (i = 0; i < ncode; i++)
		if (code[i].ex == ex && code[i].loc == loc)
			return i + 1;
	return 0;
}

static int olayer(Obj *o)
{
	int k = lookup(o->ex, o->loc);
	return k ? code[k - 1].lay : -1;
}

static Obj *H(int h) { return h > 0 && h < MAXH ? hobj[h] : NULL; }

static int hnew(int site, int kind)
{
	int i;
	for (i = 1; i < MAXH; i++)
		if (!hobj[i])
			return hobj[i] = onew(site, kind), i;
	return 0;
}

/* sites */
static Site *findsite(int id)
{
	int i;
	for (i = 0; i < nsite; i++)
		if (site[i]->id == id)
			return site[i];
	return NULL;
}

static int findkey(Site *s, int key)
{
	int i;
	for (i = 0; i < s->n; i++)
		if (s->o[i]->key == key)
			return i;
	return -1;
}

/* stores o in s in key order; a zero key gets the next free one */
static void sput(Site *s, Obj *o)
{
	int i;
	if (!o->key)
		o->key = s->next;
	if (o->key >= s->next)
		s->next = o->key + 1;
	o->site = s->id;
	s->o = realloc(s->o, (s->n + 1) * sizeof(Obj *));
	for (i = s->n; i > 0 && s->o[i - 1]->key > o->key; i--)
		s->o[i] = s->o[i - 1];
	s->o[i] = o;
	s->n++;
}

static Site *snew(int id, const char *p)
{
	Site *s = calloc(1, sizeof *s);
	s->id = id, s->view = s->edit = 1, s->next = 1, s->path = dup(fixp(p));
	return s;
}

static void sfree(Site *s)
{
	int i;
	for (i = 0; i < s->n; i++)
		ofree(s->o[i]);
	free(s->o), free(s->path), free(s->name), free(s->rsc), free(s);
}

/* text format: see README.md */
static void owrite(FILE *f, Obj *o)
{
	int i, j;
	fprintf(f, "object %d %d %c\n", o->key, o->ex, o->loc >= 0 && o->loc < 4 ? "LSPT"[o->loc] : 'L');
	if (o->txt)
		fprintf(f, "text %s\n", o->txt);
	for (i = 0; i < o->nm; i++)
		fprintf(f, "sem %d %s\n", o->m[i].code, o->m[i].v);
	for (i = 0; i < o->ns; i++)
	{
		if (i)
			fprintf(f, "sub\n");
		for (j = 0; j < o->s[i].n; j++)
			fprintf(f, "p %.15g %.15g\n", o->s[i].p[2 * j], o->s[i].p[2 * j + 1]);
	}
}

static int locof(char c)
{
	char *p = strchr("LSPT", c);
	return p && c ? p - "LSPT" : 0;
}

/* reads header lines into s (and the classifier, for the map file) and the objects into s */
static void load(FILE *f, Site *s, int map)
{
	char *l = NULL, *r, key[64], lc;
	size_t cap = 0;
	int sub = 0, n;
	Obj *o = NULL;
	while (getline(&l, &cap, f) > 0)
	{
		l[strcspn(l, "\r\n")] = 0;
		r = strchr(l, ' ');
		r = r ? r + 1 : l + strlen(l);
		if (!strncmp(l, "object ", 7))
		{
			o = onew(s->id, 2), sub = 0;
			sscanf(r, "%d %d %c", &o->key, &o->ex, &lc);
			o->loc = locof(lc);
			sput(s, o);
		}
		else if (o && !strncmp(l, "p ", 2))
		{
			double x = 0, y = 0;
			sscanf(r, "%lf %lf", &x, &y);
			addpt(o, sub, x, y);
		}
		else if (o && !strcmp(l, "sub"))
			addsub(o), sub = o->ns - 1;
		else if (o && !strncmp(l, "sem ", 4))
			addsem(o, atoi(r), dup(strchr(r, ' ') ? strchr(r, ' ') + 1 : ""));
		else if (o && !strncmp(l, "text ", 5))
			free(o->txt), o->txt = dup(r);
		else if (!strncmp(l, "name ", 5))
			free(s->name), s->name = dup(r);
		else if (!strncmp(l, "scale ", 6))
			s->scale = atoi(r);
		else if (!strncmp(l, "rsc ", 4))
			free(s->rsc), s->rsc = dup(r);
		else if (map && nlay < MAXL && !strncmp(l, "layer ", 6) && sscanf(r, "%63s %n", key, &n) == 1)
			lkey[nlay] = dup(key), lname[nlay++] = dup(r + n);
		else if (map && ncode < MAXC - 1 && !strncmp(l, "code ", 5))
		{
			Code *c = &code[ncode++];
			int h = 0, i;
			memset(c, 0, sizeof *c);
			sscanf(r, "%d %c %63s %d", &c->ex, &lc, key, &h);
			c->loc = locof(lc), c->lay = -1;
			for (i = 0; i < nlay; i++)
				if (!strcmp(lkey[i], key))
					c->lay = i;
			if (h)
				c->img = IMGTEXT, memcpy(c->parm + 12, &h, 4);
		}
	}
	free(l);
}

static char *withext(const char *p, const char *ext)
{
	char *s;
	const char *d = strrchr(p, '.');
	asprintf(&s, "%.*s.%s", d && !strchr(d, '/') ? (int)(d - p) : (int)strlen(p), p, ext);
	return s;
}

/* the file of the classifier named by rsc (its last part) in the folder of file p */
static char *rscfile(const char *p, const char *rsc)
{
	char *s;
	const char *d = strrchr(p, '/'), *n = rsc + strlen(rsc);
	while (n > rsc && n[-1] != '/' && n[-1] != '\\')
		n--;
	asprintf(&s, "%.*s%s", d ? (int)(d - p + 1) : 0, p, n);
	return s;
}

/* writes the classifier, as the header lines of a map file, to its file beside the map */
static void rsave(void)
{
	char *b = rscfile(mpath, rsc);
	FILE *f = *rsc ? fopen(b, "w") : NULL;
	int i, h;
	for (i = 0; f && i < nlay; i++)
		fprintf(f, "layer %s %s\n", lkey[i], lname[i]);
	for (i = 0; f && i < ncode; i++)
	{
		memcpy(&h, code[i].parm + 12, 4);
		fprintf(f, code[i].img == IMGTEXT ? "code %d %c %s %d\n" : "code %d %c %s\n", code[i].ex, "LSPT"[code[i].loc & 3], code[i].lay >= 0 ? lkey[code[i].lay] : "-", h);
	}
	if (f)
		fclose(f);
	free(b);
}

/* takes the text heights of the classifier file of the site's rsc that lies beside its file */
static void rload(Site *s)
{
	char *b = rscfile(s->path, s->rsc ? s->rsc : ""), *l = NULL, lc;
	size_t cap = 0;
	int ex, h, k;
	FILE *f = s->rsc && *s->rsc ? fopen(b, "r") : NULL;
	while (f && getline(&l, &cap, f) > 0)
		if (sscanf(l, "code %d %c %*s %d", &ex, &lc, &h) == 3 && (k = lookup(ex, locof(lc))))
			code[k - 1].img = IMGTEXT, memcpy(code[k - 1].parm + 12, &h, 4);
	if (f)
		fclose(f);
	free(l), free(b);
}

/* writes the site file, its three companion files and the classifier */
static void ssave(Site *s)
{
	const char *ext[] = { "sda", "shd", "sse" };
	char *b;
	int i;
	FILE *f = fopen(s->path, "w");
	if (!f)
		return;
	fprintf(f, "name %s\nscale %d\nrsc %s\n", s->name ? s->name : "", s->scale, s->rsc ? s->rsc : "");
	for (i = 0; i < s->n; i++)
		owrite(f, s->o[i]);
	fclose(f);
	for (i = 0; i < 3; i++)
	{
		if ((f = fopen(b = withext(s->path, ext[i]), "w")))
			fprintf(f, "aski %s\n", ext[i]), fclose(f);
		free(b);
	}
	rsave();
}

/* select contexts */
static Ctx *C(int h) { return h > 0 && h < MAXX && ctx[h].used ? &ctx[h] : NULL; }

static void cclear(Ctx *c)
{
	int i;
	for (i = 0; i < c->nsem; i++)
		free(c->sem[i].v);
	free(c->key), ofree(c->area);
	memset(c, 0, sizeof *c);
}

static void cinit(Ctx *c, int site)
{
	c->used = 1, c->site = site, c->loc = ~0, c->lay = ~0ULL;
	memset(c->obj, 1, MAXC);
}

static int inkey(Ctx *c, int key)
{
	int i;
	for (i = 0; i < c->nkey; i++)
		if (c->key[i] == key)
			return i + 1;
	return 0;
}

static int hasv(Obj *o, int code, const char *v)
{
	int i;
	for (i = 0; i < o->nm; i++)
		if (o->m[i].code == code && (!v || !strcmp(o->m[i].v, v)))
			return 1;
	return 0;
}

/* even-odd rule over all sub-contours */
static int inpoly(Obj *o, double x, double y)
{
	int c = 0, s, i, j;
	for (s = 0; s < o->ns; s++)
		for (i = 0, j = o->s[s].n - 1; i < o->s[s].n; j = i++)
		{
			double *a = o->s[s].p + 2 * i, *b = o->s[s].p + 2 * j;
			if ((a[1] > y) != (b[1] > y) && x < (b[0] - a[0]) * (y - a[1]) / (b[1] - a[1]) + a[0])
				c = !c;
		}
	return c;
}

static int match(Ctx *c, Obj *o)
{
	int k = lookup(o->ex, o->loc), i, s, j, r;
	if (o->loc < 0 || o->loc > 31 || !(c->loc >> o->loc & 1) || !(c->lay >> (k ? code[k - 1].lay + 1 : 0) & 1))
		return 0;
	if (!c->obj[k] && !(c->sample && inkey(c, o->key)))
		return 0;
	for (i = 0, r = c->and || !c->nsem; i < c->nsem; i++)
		if ((c->sem[i].how == CMBAD ? !hasv(o, c->sem[i].code, NULL) : hasv(o, c->sem[i].code, c->sem[i].v)) != c->and)
		{
			r = !c->and;
			break;
		}
	if (!r)
		return 0;
	if (c->area)
	{
		int in = 0, out = 0;
		if (c->area->site == o->site && c->area->key == o->key)
			return 0;
		for (s = 0; s < o->ns; s++)
			for (j = 0; j < o->s[s].n; j++)
				inpoly(c->area, o->s[s].p[2 * j], o->s[s].p[2 * j + 1]) ? in++ : out++;
		return c->inside ? in && !out : in > 0;
	}
	return 1;
}

static double segdist(double x, double y, double *a, double *b)
{
	double dx = b[0] - a[0], dy = b[1] - a[1], l = dx * dx + dy * dy;
	double t = l > 0 ? ((x - a[0]) * dx + (y - a[1]) * dy) / l : 0;
	t = t < 0 ? 0 : t > 1 ? 1 : t;
	return hypot(x - a[0] - t * dx, y - a[1] - t * dy);
}

/* the object lies under the frame centre, within half the frame (at least 0.5 m) */
static int hit(Obj *o, DFRAME *f)
{
	double x = (f->X1 + f->X2) / 2, y = (f->Y1 + f->Y2) / 2;
	double t = fmax(fmax(fabs(f->X2 - f->X1), fabs(f->Y2 - f->Y1)) / 2, 0.5);
	int s, i;
	if (o->loc == SQUARE && inpoly(o, x, y))
		return 1;
	for (s = 0; s < o->ns; s++)
		for (i = 0; i < o->s[s].n; i++)
			if (segdist(x, y, o->s[s].p + 2 * i, o->s[s].p + 2 * (i + 1 < o->s[s].n ? i + 1 : i)) <= t)
				return 1;
	return 0;
}

/* FIRST/NEXT search over the sites (scope 0: all of them), the cursor kept in the context */
static int seek(int h, int hc, int scope, int flag, DFRAME *f)
{
	Obj *o = H(h);
	Ctx *c = C(hc);
	int i = 0, j, k = 0;
	if (!o || !c)
		return 0;
	if (flag == NEXT)
		for (k = c->ckey; i < nsite && site[i]->id != c->csite; i++);
	for (; i < nsite; i++, k = 0)
		if (!scope || site[i]->id == scope)
			for (j = 0; j < site[i]->n; j++)
			{
				Obj *x = site[i]->o[j];
				if (x->key > k && match(c, x) && (!f || hit(x, f)))
				{
					c->csite = site[i]->id, c->ckey = x->key;
					oset(o, x);
					return h;
				}
			}
	return 0;
}

static int count(int hc, int scope)
{
	Ctx *c = C(hc);
	int i, j, n = 0;
	for (i = 0; c && i < nsite; i++)
		if (!scope || site[i]->id == scope)
			for (j = 0; j < site[i]->n; j++)
				n += match(c, site[i]->o[j]);
	return n;
}

static Obj *selobj(int i)
{
	Site *s = findsite(sel[i].site);
	int k = s ? findkey(s, sel[i].key) : -1;
	return k < 0 ? NULL : s->o[k];
}

static void reset(void)
{
	int i;
	for (i = 0; i < nsite; i++)
		sfree(site[i]);
	for (i = 1; i < MAXH; i++)
		ofree(hobj[i]), hobj[i] = NULL;
	for (i = 1; i < MAXX; i++)
		cclear(&ctx[i]);
	for (i = 0; i < nlay; i++)
		free(lkey[i]), free(lname[i]);
	free(mpath);
	mpath = NULL, mname = rsc = "", nsite = nlay = ncode = nsel = 0, vtype = 1, nextsite = HMAP + 1;
}

/* ---- test and start API ---- */

/* opens a map file as the one map document; gives the main window handle */
EXPORT intptr_t aski_open_map(const char *p, intptr_t *wnd)
{
	FILE *f;
	char *a;
	reset();
	if (!(a = realpath(fixp(p), NULL)) || !(f = fopen(a, "r")))
		return free(a), 0;
	site[nsite++] = snew(HMAP, a);
	free(a);
	load(f, site[0], 1);
	fclose(f);
	mpath = dup(site[0]->path), mname = site[0]->name ? site[0]->name : "", rsc = site[0]->rsc ? site[0]->rsc : "";
	vscale = scale = site[0]->scale;
	*wnd = MAINWND;
	return MAPDOC;
}

EXPORT void aski_set_point(double x, double y) { curx = x, cury = y; }

/* adds an object of a site (0: the map) to the user selection; key 0 clears it */
EXPORT int aski_select(int hSite, int key)
{
	Site *s = findsite(hSite ? hSite : HMAP);
	if (!key)
		return nsel = 0, 1;
	if (!s || findkey(s, key) < 0 || nsel == 4096)
		return 0;
	sel[nsel].site = s->id, sel[nsel++].key = key;
	return 1;
}

/* the events (quit, destroy, restart, message, update, action) since the last call */
EXPORT const char *aski_log(void)
{
	free(evlast);
	evlast = evb ? evb : dup("");
	evb = NULL, evn = 0;
	return evlast;
}

EXPORT void *aski_task(intptr_t id) { return id > TASKID && id <= TASKID + ntask ? task[id - TASKID - 1] : NULL; }

EXPORT void *aski_action(int h) { return h > 0 && h <= nact ? act[h - 1] : NULL; }

EXPORT int aski_panel_count(void) { return npan; }

/* id of the i-th panel (from 0), the number the plug-in gave it and its position (1636) */
EXPORT int aski_panel(int i, int *number, int *pos)
{
	if (i < 0 || i >= npan)
		return 0;
	*number = pan[i].num, *pos = pan[i].pos;
	return pan[i].id;
}

static Panel *P(intptr_t id)
{
	int i;
	for (i = 0; i < npan; i++)
		if (pan[i].id == id)
			return &pan[i];
	return NULL;
}

EXPORT const char *aski_panel_title(int id) { return P(id) && P(id)->title ? P(id)->title : ""; }

EXPORT int aski_button_count(int id) { return P(id) ? P(id)->nb : 0; }

EXPORT int aski_button(int id, int i) { return P(id) && i >= 0 && i < P(id)->nb ? P(id)->b[i].cmd : 0; }
EXPORT intptr_t aski_button_face(int id, int i) { return P(id) && i >= 0 && i < P(id)->nb ? P(id)->b[i].bmp : 0; }

EXPORT int aski_pressed(int cmd)
{
	int i;
	for (i = 0; i < npress; i++)
		if (press[i][0] == cmd)
			return press[i][1];
	return 0;
}

/* ---- mapacces.dll: map and sites ---- */

EXPORT const char *mapGetMapPath(int hMap) { return mpath; }
EXPORT int mapGetMapScale(int hMap) { return scale; }
EXPORT const char *mapGetListName(int hMap, int n) { return mname; }
EXPORT int mapGetSiteCount(int hMap) { return nsite ? nsite - 1 : 0; }
EXPORT int mapGetSiteIdent(int hMap, int n) { return n == 0 ? HMAP : n > 0 && n < nsite ? site[n]->id : 0; }
EXPORT const char *mapGetSiteFileName(int hMap, int hSite) { return findsite(hSite) ? findsite(hSite)->path : NULL; }
EXPORT const char *mapGetSiteName(int hMap, int hSite) { return findsite(hSite) && findsite(hSite)->name ? findsite(hSite)->name : ""; }
EXPORT int mapGetSiteEditFlag(int hMap, int hSite) { return findsite(hSite) ? findsite(hSite)->edit : 0; }
EXPORT int mapGetSiteViewFlag(int hMap, int hSite) { return findsite(hSite) ? findsite(hSite)->view : 0; }
EXPORT int mapSetSiteEditFlag(int hMap, int hSite, int f) { return findsite(hSite) ? findsite(hSite)->edit = f, 1 : 0; }
EXPORT int mapSetSiteViewFlag(int hMap, int hSite, int f) { return findsite(hSite) ? findsite(hSite)->view = f, 1 : 0; }
EXPORT int mapSetSiteViewOrder(int hMap, int n, int order) { return 1; }
EXPORT int mapSetSiteBright(int hMap, int hSite, int bright) { return 1; }

EXPORT int mapOpenSiteForMap(int hMap, const char *name, int mode)
{
	int i;
	FILE *f;
	for (i = 1; i < nsite; i++)
		if (!strcmp(site[i]->path, fixp(name)))
			return site[i]->id;
	if (!nsite || nsite == MAXS || !(f = fopen(fixp(name), "r")))
		return 0;
	site[nsite] = snew(nextsite++, name);
	load(f, site[nsite], 0);
	fclose(f);
	rload(site[nsite]);
	return site[nsite++]->id;
}

EXPORT int mapCreateAndAppendSite(int hMap, const char *name, const char *rscname, CREATESITE *cs)
{
	Site *s;
	if (!nsite || nsite == MAXS)
		return 0;
	s = site[nsite++] = snew(nextsite++, name);
	s->name = strndup(cs->name, sizeof cs->name), s->rsc = dup(rscname), s->scale = cs->scale;
	ssave(s);
	return s->id;
}

/* the site is written to its file; the remaining sites are numbered anew */
EXPORT int mapCloseSiteForMap(int hMap, int hSite)
{
	int i;
	for (i = 1; i < nsite && site[i]->id != hSite; i++);
	if (i >= nsite)
		return 0;
	ssave(site[i]);
	sfree(site[i]);
	memmove(site + i, site + i + 1, (--nsite - i) * sizeof(Site *));
	return 1;
}

/* ---- objects ---- */

EXPORT int mapCreateObject(int hMap, int sheet, int kind, int text) { return nsite ? hnew(HMAP, kind) : 0; }
EXPORT int mapCreateSiteObject(int hMap, int hSite, int kind, int text) { return findsite(hSite) ? hnew(hSite, kind) : 0; }
EXPORT void mapFreeObject(int h) { if (H(h)) ofree(hobj[h]), hobj[h] = NULL; }
EXPORT int mapGetObjectSiteIdent(int hMap, int h) { return H(h) ? H(h)->site : 0; }
EXPORT int mapObjectKey(int h) { return H(h) ? H(h)->key : 0; }
EXPORT int mapObjectExcode(int h) { return H(h) ? H(h)->ex : 0; }
EXPORT int mapObjectLocal(int h) { return H(h) ? H(h)->loc : 0; }
EXPORT int mapGetObjectKind(int h) { return H(h) ? H(h)->kind : 0; }
EXPORT const char *mapSegmentName(int h) { return H(h) && olayer(H(h)) >= 0 ? lname[olayer(H(h))] : ""; }

EXPORT int mapRegisterObject(int h, int ex, int loc)
{
	if (!H(h))
		return 0;
	H(h)->ex = ex, H(h)->loc = loc;
	return lookup(ex, loc);
}

/* writes the handle's object to its site; the first commit gives it a key */
EXPORT int mapCommitObject(int h)
{
	Obj *o = H(h), *c;
	Site *s = o ? findsite(o->site) : NULL;
	int i;
	if (!s)
		return 0;
	oset(c = calloc(1, sizeof *c), o);
	if (o->key && (i = findkey(s, o->key)) >= 0)
		ofree(s->o[i]), s->o[i] = c;
	else
		sput(s, c), o->key = c->key;
	return 1;
}

EXPORT int mapDeleteObject(int h)
{
	Obj *o = H(h);
	Site *s = o ? findsite(o->site) : NULL;
	int i = s ? findkey(s, o->key) : -1;
	if (i < 0)
		return 0;
	ofree(s->o[i]);
	memmove(s->o + i, s->o + i + 1, (--s->n - i) * sizeof(Obj *));
	return 1;
}

EXPORT int mapObjectFrame(int h, DFRAME *f)
{
	Obj *o = H(h);
	int s, i, n = 0;
	for (s = 0; o && s < o->ns; s++)
		for (i = 0; i < o->s[s].n; i++, n++)
		{
			double x = o->s[s].p[2 * i], y = o->s[s].p[2 * i + 1];
			if (!n || x < f->X1) f->X1 = x;
			if (!n || y < f->Y1) f->Y1 = y;
			if (!n || x > f->X2) f->X2 = x;
			if (!n || y > f->Y2) f->Y2 = y;
		}
	return n > 0;
}

/* an object record is the object's text in the map file format */
static char *record(int h, size_t *n)
{
	char *b = NULL;
	FILE *f = open_memstream(&b, n);
	if (H(h))
		owrite(f, H(h));
	fclose(f);
	return b;
}

EXPORT int mapGetObjectRecordLength(int h)
{
	size_t n;
	free(record(h, &n));
	return H(h) ? n + 1 : 0;
}

EXPORT int mapGetObjectRecord(int h, char *buf, int size)
{
	size_t n;
	char *b = record(h, &n);
	if (size > 0)
		memcpy(buf, b, n < (size_t)size ? n + 1 : (size_t)size);
	free(b);
	return H(h) ? n + 1 : 0;
}

/* the record becomes a new object of the site; a handle to it is returned */
EXPORT int mapPutObjectRecord(int hMap, int hSite, char *buf, int size, int mode)
{
	Site *s = findsite(hSite), t = { 0 };
	FILE *f;
	int h;
	if (!s || size <= 0 || !(f = fmemopen(buf, size, "r")))
		return 0;
	load(f, &t, 0);
	fclose(f);
	if (!t.n || !(h = hnew(hSite, 2)))
		return free(t.o), 0;
	t.o[0]->key = 0;
	sput(s, t.o[0]);
	oset(H(h), t.o[0]);
	free(t.o);
	return h;
}

/* ---- points: subjects from 0 (0 is the main contour), points from 1 ---- */

static Sub *S(int h, int s) { return H(h) && s >= 0 && s < H(h)->ns ? &H(h)->s[s] : NULL; }
static double *pt(int h, int n, int s) { return S(h, s) && n >= 1 && n <= S(h, s)->n ? S(h, s)->p + 2 * n - 2 : NULL; }

EXPORT int mapPolyCount(int h) { return H(h) ? H(h)->ns : 0; }
EXPORT int mapPointCount(int h, int s) { return S(h, s) ? S(h, s)->n : 0; }
EXPORT double mapXPlane(int h, int n, int s) { return pt(h, n, s) ? pt(h, n, s)[0] : 0; }
EXPORT double mapYPlane(int h, int n, int s) { return pt(h, n, s) ? pt(h, n, s)[1] : 0; }

EXPORT int mapAppendPointPlane(int h, double x, double y, int s)
{
	if (!H(h) || s < 0)
		return 0;
	addpt(H(h), s, x, y);
	return H(h)->s[s].n;
}

EXPORT int mapUpdatePointPlane(int h, double x, double y, int n, int s)
{
	double *p = pt(h, n, s);
	return p ? p[0] = x, p[1] = y, 1 : 0;
}

EXPORT int mapDeletePointPlane(int h, int n, int s)
{
	double *p = pt(h, n, s);
	Sub *u = S(h, s);
	if (!p)
		return 0;
	memmove(p, p + 2, (--u->n - n + 1) * 2 * sizeof(double));
	return 1;
}

EXPORT int mapCreateSubject(int h)
{
	if (!H(h))
		return 0;
	addsub(H(h));
	return H(h)->ns - 1;
}

/* -1 leaves only an empty main contour */
EXPORT int mapDeleteSubject(int h, int n)
{
	Obj *o = H(h);
	if (!o || n < -1 || n >= o->ns)
		return 0;
	if (n == -1)
		for (n = 0; o->ns > 1;)
			free(o->s[--o->ns].p);
	free(o->s[n].p);
	if (o->ns == 1)
		o->s[0] = (Sub){ 0, NULL };
	else
		memmove(o->s + n, o->s + n + 1, (--o->ns - n) * sizeof(Sub));
	return 1;
}

EXPORT int mapGetText(int h, char *buf, int len, int s)
{
	if (!H(h) || !H(h)->txt)
		return 0;
	put(buf, len, H(h)->txt);
	return 1;
}

EXPORT const char *mapPutText(int h, const char *t, int s)
{
	if (!H(h))
		return NULL;
	free(H(h)->txt);
	return H(h)->txt = dup(t);
}

EXPORT int mapPutTextHorizontalAlign(int h, int a, int s) { return 1; }
EXPORT int mapPutTextVerticalAlign(int h, int a, int s) { return 1; }

/* ---- semantics: numbers from 1, 0 = none ---- */

static Sem *M(int h, int n) { return H(h) && n >= 1 && n <= H(h)->nm ? &H(h)->m[n - 1] : NULL; }

EXPORT int mapSemanticAmount(int h) { return H(h) ? H(h)->nm : 0; }
EXPORT double mapSemanticDoubleValue(int h, int n) { return M(h, n) ? strtod(M(h, n)->v, NULL) : 0; }

EXPORT int mapSemanticNumber(int h, int c)
{
	int i;
	for (i = 1; M(h, i); i++)
		if (M(h, i)->code == c)
			return i;
	return 0;
}

EXPORT int mapSemanticValue(int h, int n, char *buf, int size)
{
	if (!M(h, n))
		return 0;
	put(buf, size, M(h, n)->v);
	return 1;
}

EXPORT int mapAppendSemantic(int h, int c, const char *v, int max)
{
	if (!H(h))
		return 0;
	addsem(H(h), c, cut(v, max));
	return H(h)->nm;
}

EXPORT int mapSetSemanticValue(int h, int n, const char *v, int max)
{
	if (!M(h, n))
		return 0;
	free(M(h, n)->v);
	M(h, n)->v = cut(v, max);
	return n;
}

EXPORT int mapDeleteSemantic(int h, int n)
{
	Obj *o = H(h);
	if (!M(h, n))
		return 0;
	free(o->m[n - 1].v);
	memmove(o->m + n - 1, o->m + n, (--o->nm - n + 1) * sizeof(Sem));
	return 1;
}

/* ---- select contexts, searches and the user selection ---- */

static int cnew(int s)
{
	int i;
	for (i = 1; i < MAXX; i++)
		if (!ctx[i].used)
			return cinit(&ctx[i], s), i;
	return 0;
}

EXPORT int mapCreateMapSelectContext(int hMap) { return nsite ? cnew(0) : 0; }
EXPORT int mapCreateSiteSelectContext(int hMap, int hSite) { return findsite(hSite) ? cnew(hSite) : 0; }
EXPORT void mapDeleteSelectContext(int h) { if (C(h)) cclear(C(h)); }

EXPORT int mapClearSelectContext(int h)
{
	Ctx *c = C(h);
	int s = c ? c->site : 0;
	if (!c)
		return 0;
	cclear(c), cinit(c, s);
	return 1;
}

EXPORT void mapSelectLocal(int h, int loc, int check)
{
	Ctx *c = C(h);
	uint32_t b = loc == ALL ? ~0u : loc >= 0 && loc < 32 ? 1u << loc : 0;
	if (c)
		c->loc = check ? c->loc | b : c->loc & ~b;
}

/* layer -1: all layers and the objects outside the classifier */
EXPORT void mapSelectLayer(int h, int lay, int check)
{
	Ctx *c = C(h);
	uint64_t b = lay == -1 ? ~0ULL : lay >= 0 && lay < MAXL ? 1ULL << (lay + 1) : 0;
	if (c)
		c->lay = check ? c->lay | b : c->lay & ~b;
}

/* classifier objects (-1: all); objects switched off still pass while in the sample */
EXPORT void mapSelectObject(int h, int incode, int check)
{
	Ctx *c = C(h);
	if (c && incode == -1)
		memset(c->obj, check != 0, MAXC);
	else if (c && incode >= 0 && incode < MAXC)
		c->obj[incode] = check != 0;
}

EXPORT int mapSelectSample(int h, const char *list, int key)
{
	Ctx *c = C(h);
	if (!c)
		return 0;
	c->sample = 1;
	if (!inkey(c, key))
		c->key = realloc(c->key, (c->nkey + 1) * sizeof(int)), c->key[c->nkey++] = key;
	return 1;
}

EXPORT int mapUnselectSample(int h, const char *list, int key)
{
	Ctx *c = C(h);
	int i = c ? inkey(c, key) : 0;
	if (!i)
		return 0;
	c->key[i - 1] = c->key[--c->nkey];
	return 1;
}

EXPORT void mapClearSample(int h) { if (C(h)) C(h)->sample = 1, C(h)->nkey = 0; }

/* conditions are joined by OR until linked with CMAND; CMBAD: the object lacks the code */
EXPORT int mapSelectSemanticAppend(int h, int how, int code, const char *v)
{
	Ctx *c = C(h);
	if (!c || c->nsem == 32)
		return 0;
	c->sem[c->nsem++] = (Cond){ how, code, dup(v) };
	return c->nsem;
}

EXPORT void mapSelectSemanticClear(int h)
{
	Ctx *c = C(h);
	while (c && c->nsem)
		free(c->sem[--c->nsem].v);
	if (c)
		c->and = 0;
}

EXPORT void mapSelectSemanticLink(int h, int how) { if (C(h)) C(h)->and = how == CMAND; }

/* keeps the objects inside (inside = 1: wholly) the area object */
EXPORT int mapSelectSeekArea(int h, int info, double dist, int filter, int inside, int visible, int action)
{
	Ctx *c = C(h);
	if (!c || !H(info))
		return 0;
	ofree(c->area);
	oset(c->area = calloc(1, sizeof(Obj)), H(info));
	c->inside = inside;
	return 1;
}

EXPORT int mapSeekSelectObject(int hMap, int h, int hc, int flag) { return C(hc) ? seek(h, hc, C(hc)->site, flag, NULL) : 0; }
EXPORT int mapSeekSelectObjectCount(int hMap, int hc) { return C(hc) ? count(hc, C(hc)->site) : 0; }
EXPORT int mapSeekSiteSelectObject(int hMap, int hSite, int h, int hc, int flag) { return seek(h, hc, hSite, flag, NULL); }
EXPORT int mapSeekSiteSelectCount(int hMap, int hSite, int hc) { return count(hc, hSite); }
EXPORT int mapWhatObjectBySelect(int hMap, int h, DFRAME *f, int hc, int flag, int place) { return C(hc) ? seek(h, hc, C(hc)->site, flag, f) : 0; }

EXPORT int mapSeekSiteObject(int hMap, int hSite, int h, int key)
{
	Site *s = findsite(hSite);
	int i = s ? findkey(s, key) : -1;
	if (i < 0 || !H(h))
		return 0;
	oset(H(h), s->o[i]);
	return h;
}

EXPORT int mapTotalSeekObject(int hMap, int h, int flag)
{
	if (flag != NEXT)
		selcur = 0;
	for (; H(h) && selcur < nsel; selcur++)
		if (selobj(selcur))
			return oset(H(h), selobj(selcur++)), h;
	return 0;
}

EXPORT int mapTotalSeekObjectCount(int hMap)
{
	int i, n = 0;
	for (i = 0; i < nsel; i++)
		n += selobj(i) != NULL;
	return n;
}

EXPORT int mapGetTotalSelectFlag(int hMap) { return mapTotalSeekObjectCount(hMap) > 0; }

/* ---- classifier: one for the map and its sites ---- */

static Code *K(int incode) { return incode >= 1 && incode <= ncode ? &code[incode - 1] : NULL; }

EXPORT int mapGetRscIdent(int hMap, int hSite) { return findsite(hSite) ? 1 : 0; }
EXPORT const char *mapGetRscName(int hRsc) { return rsc; }
EXPORT int mapRscObjectCode(int hMap, int ex, int loc) { return lookup(ex, loc); }
EXPORT int mapGetRscObjectFunction(int hRsc, int incode) { return K(incode) ? K(incode)->img : 0; }
EXPORT void *mapGetRscObjectParameters(int hRsc, int incode) { return K(incode) ? K(incode)->parm : NULL; }
EXPORT int mapGetLayerCount(int hMap) { return nlay; }
EXPORT const char *mapGetLayerName(int hMap, int n) { return n >= 0 && n < nlay ? lname[n] : NULL; }

EXPORT int mapGetRscSegmentByKey(int hRsc, const char *key)
{
	int i;
	for (i = 0; i < nlay; i++)
		if (!strcmp(lkey[i], key))
			return i;
	return -1;
}

EXPORT int mapSetRscObjectImage(int hRsc, int incode, int len, int number, void *parm)
{
	Code *c = K(incode);
	if (!c || len < 0 || len > (int)sizeof c->parm)
		return 0;
	c->img = number;
	memcpy(c->parm, parm, len);
	return 1;
}

/* ---- view ---- */

EXPORT void mapViewSelect(int hMap, void *hwnd, DPOINT *p, int select, int color, int place) {}
EXPORT float mapGetViewScale(int hMap) { return vscale; }
EXPORT int mapSetViewScale(int hMap, int *w, int *h, float s) { return vscale = s, 1; }

EXPORT int mapSetViewType(int hMap, int type)
{
	int old = vtype;
	vtype = type;
	return old;
}

static void le32(unsigned char *b, int v) { b[0] = v, b[1] = v >> 8, b[2] = v >> 16, b[3] = v >> 24; }

static int px(double m, int scale, int dpi)
{
	int n = (int)(fabs(m) * 1000 / scale / 25.4 * dpi + 0.5);
	return n < 1 ? 1 : n;
}

/* mappicex.dll: a blank 24-bit BMP of the frame's size at the scale and resolution (X north, Y east) */
EXPORT int LoadMapToPicture(int hMap, int handle, DFRAME *f, int bits, int sc, int dpi, const char *name, int wnd)
{
	unsigned char hd[54] = { 'B', 'M' }, *row;
	int w = px(f->Y2 - f->Y1, sc > 0 ? sc : scale, dpi), h = px(f->X2 - f->X1, sc > 0 ? sc : scale, dpi), r = (w * 3 + 3) & ~3, i;
	FILE *o = fopen(fixp(name), "wb");
	if (!o)
		return 0;
	le32(hd + 2, 54 + r * h), le32(hd + 10, 54), le32(hd + 14, 40), le32(hd + 18, w), le32(hd + 22, h);
	hd[26] = 1, hd[28] = 24;
	le32(hd + 34, r * h), le32(hd + 38, dpi * 10000 / 254), le32(hd + 42, dpi * 10000 / 254);
	fwrite(hd, 1, 54, o);
	memset(row = malloc(r), 255, r);
	for (i = 0; i < h; i++)
		fwrite(row, 1, r, o);
	free(row);
	return fclose(o) == 0;
}

EXPORT int LoadMapToPictureFile(int hMap, int handle, DFRAME *f, int bits, int sc, int dpi, const char *name, int tiff, int compress, int wnd, int adjust)
{
	return LoadMapToPicture(hMap, handle, f, bits, sc, dpi, name, wnd);
}

/* ---- PConvert.dll ---- */

EXPORT intptr_t panCreateTask(intptr_t doc, void *t, const char *p)
{
	if (doc != MAPDOC || ntask == MAXT)
		return 0;
	task[ntask++] = t;
	return TASKID + ntask;
}

EXPORT int panCreateAction(intptr_t t, void *a, int ident)
{
	if (nact == 1024)
		return 0;
	act[nact++] = a;
	note("action %d", ident);
	return nact;
}

EXPORT void panQuit(intptr_t t) { note("quit"); }
EXPORT void panCloseAction(intptr_t t, int id) { note("close %d", id); }
EXPORT void panDestroyAction(intptr_t t, int id) { note("destroy %d", id); }
EXPORT void panRestartAction(intptr_t t, int id) { note("restart %d", id); }
EXPORT void panSetMessage(intptr_t doc, const char *s) { note("message %s", s ? s : ""); }
EXPORT void panUpdateWindow(intptr_t doc) { note("update"); }
EXPORT void panGetPlanePoint(intptr_t t, DPOINT *p) { p->X = curx, p->Y = cury; }
EXPORT void panGetMapPoint(intptr_t t, DPOINT *p) { p->X = curx, p->Y = cury; }
EXPORT intptr_t panGetMapWindowHandle(intptr_t doc) { return doc == MAPDOC ? MAPWND : 0; }
EXPORT int panGetMapHandle(intptr_t doc) { return doc == MAPDOC && nsite ? HMAP : 0; }
EXPORT char *panGetUserName(intptr_t doc) { return dup(getenv("USER")); }
EXPORT char *panGetDocPath(intptr_t doc) { return dup(mpath); }

EXPORT char *panGetMapIniName(intptr_t doc) { return withext(mpath ? mpath : "", "ini"); }

EXPORT void panSetSelectObject(intptr_t doc, int h)
{
	int i;
	for (i = 0; i < nsel; i++)
		if (H(h) && sel[i].site == H(h)->site && sel[i].key == H(h)->key)
			return;
	if (H(h) && H(h)->key)
		aski_select(H(h)->site, H(h)->key);
}

EXPORT void panClearSelect(intptr_t doc) { nsel = 0; }
EXPORT int panIsObjectSelected(intptr_t doc) { return mapTotalSeekObjectCount(HMAP) > 0; }

NOP(panGetGeoPoint) NOP(panIsGeoSupported) NOP(panClient2Picture) NOP(panClient2PictureRect)
NOP(panGetGeoWGS84Point) NOP(panGetMapGeoPoint) NOP(panGetPicturePoint) NOP(panSetPicturePoint)
NOP(panGetMapWindowPoint) NOP(panSetMapWindowPoint) NOP(panPicture2Client) NOP(panPlaneToClient)
NOP(panMapToClient) NOP(panViewMapPoint) NOP(panViewPlanePoint) NOP(panViewMapPointInRect)
NOP(panViewObject) NOP(panSetViewSelect) NOP(panLoadString) NOP(panGetClientRect)
NOP(panGetMainClientRect) NOP(panChangeScale) NOP(panClearMarker) NOP(panSetMarker)

/* ---- kernel32.dll: PConvert.dll is this library ---- */

EXPORT void *LoadLibrary(const char *name)
{
	Dl_info i;
	const char *b = strrchr(fixp(name), '/');
	if (strcasecmp(b ? b + 1 : name, "PConvert.dll"))
		return dlopen(name, RTLD_NOW);
	dladdr((void *)LoadLibrary, &i);
	return dlopen(i.dli_fname, RTLD_NOW);
}

EXPORT void *GetProcAddress(void *h, const char *name) { return h ? dlsym(h, name) : NULL; }
EXPORT int FreeLibrary(void *h) { return h && !dlclose(h); }

/* ---- user32.dll: the main window keeps the panels and their buttons ---- */

EXPORT intptr_t SendMessage(MSG m)
{
	Panel *p = P(m.w);
	BUTTONINFO *b = (BUTTONINFO *)m.l;
	int i;
	switch (m.msg)
	{
	case 1610:
		if (npan == MAXP)
			return 0;
		p = &pan[npan++];
		memset(p, 0, sizeof *p);
		p->id = ++nextpan, p->num = m.l;
		return p->id;
	case 1611:
		if (!p)
			return 0;
		free(p->title);
		memmove(p, p + 1, (pan + --npan - p) * sizeof(Panel));
		return 1;
	case 1613:
		return p != NULL;
	case 1640:
		return p ? PANWND + p->id : 0;
	case 1634:
		if (!p || p->nb == MAXB)
			return 0;
		p->b[p->nb++] = (Btn){ b->cmd, b->bmp };
		return 1;
	case 1637:
		for (i = 0; p && i < p->nb; i++)
			if (p->b[i].cmd == b->cmd)
				return p->b[i].bmp = b->bmp, 1;
		return 0;
	case 1636:
		return p ? p->pos = ((PANELPOS *)m.l)->pos, 1 : 0;
	case 1602:
		for (i = 0; i < npress && press[i][0] != m.w; i++);
		if (i == MAXB)
			return 0;
		npress += i == npress;
		press[i][0] = m.w, press[i][1] = m.l;
		return 1;
	}
	return 0;
}

EXPORT int SetWindowText(intptr_t hwnd, const char *s)
{
	Panel *p = P(hwnd - PANWND);
	if (!p)
		return 0;
	free(p->title);
	p->title = dup(s);
	return 1;
}

EXPORT int WinHelp(intptr_t hwnd, const char *help, int cmd, int data) { note("help %s %d %d", help, cmd, data); return 1; }
EXPORT int IsWindowEnabled(intptr_t hwnd) { return 0; }
EXPORT int SetForegroundWindow(intptr_t hwnd) { return 1; }
