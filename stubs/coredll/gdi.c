/* Stand-in for the GDI and window-manager part of coredll.dll (Windows CE): device contexts,
 * bitmaps, pens, brushes, fonts and icons exist as handles with their sizes, text extents follow
 * the selected font's height, and nothing is drawn (drawing into the phone's screen is not rebuilt;
 * Mono's WinForms paints the programs' forms). Screen size from DEVICE_SCREEN ("240x320"). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;
typedef uint32_t DWORD;

enum { G_DC = 1, G_BITMAP, G_PEN, G_BRUSH, G_FONT, G_PALETTE };

typedef struct gobj {
	int kind, w, h, bpp, font_height;
	void *bits;
	struct gobj *sel[7], *next;
} gobj;

static pthread_mutex_t glock = PTHREAD_MUTEX_INITIALIZER;
static gobj *objects;
static gobj stock[20];

static gobj *make(int kind)
{
	gobj *o = calloc(1, sizeof *o);
	o->kind = kind;
	o->font_height = 13;
	pthread_mutex_lock(&glock);
	o->next = objects; objects = o;
	pthread_mutex_unlock(&glock);
	return o;
}

static gobj *find(void *h)
{
	gobj *o;
	if (h >= (void *)stock && h < (void *)(stock + 20)) return h;
	pthread_mutex_lock(&glock);
	for (o = objects; o && o != h; o = o->next);
	pthread_mutex_unlock(&glock);
	return o;
}

static BOOL destroy(void *h)
{
	gobj **pp, *o = NULL;
	pthread_mutex_lock(&glock);
	for (pp = &objects; *pp; pp = &(*pp)->next)
		if (*pp == h) { o = *pp; *pp = o->next; break; }
	pthread_mutex_unlock(&glock);
	if (!o) return h >= (void *)stock && h < (void *)(stock + 20);
	free(o->bits);
	free(o);
	return 1;
}

static int screen(int i)
{
	int w = 240, h = 320;
	const char *s = getenv("DEVICE_SCREEN");
	if (s) sscanf(s, "%dx%d", &w, &h);
	return i ? h : w;
}

EXPORT void *GetDC(intptr_t hwnd) { (void)hwnd; return make(G_DC); }
EXPORT BOOL ReleaseDC(intptr_t hwnd, void *dc) { (void)hwnd; return find(dc) && find(dc)->kind == G_DC ? destroy(dc) : 0; }
EXPORT void *CreateCompatibleDC(void *dc) { (void)dc; return make(G_DC); }
EXPORT BOOL DeleteDC(void *dc) { return destroy(dc); }
EXPORT BOOL DeleteObject(void *h) { return destroy(h); }
EXPORT int GetDeviceCaps(void *dc, int i) { (void)dc; return i == 88 || i == 90 ? 96 : i == 8 ? screen(0) : i == 10 ? screen(1) : i == 12 ? 16 : 0; }

EXPORT int GetSystemMetrics(int i)
{
	switch (i) {
	case 0: case 1: return screen(i);
	case 11: case 12: return 32;
	case 49: case 50: return 16;
	default: return 0;
	}
}

EXPORT DWORD GetSysColor(int i)
{
	switch (i & 0xFF) {
	case 5: return 0xFFFFFF;
	case 13: return 0x6A240A;
	case 14: return 0xFFFFFF;
	case 8: case 18: return 0;
	default: return 0xC0C0C0;
	}
}

EXPORT void *CreateCompatibleBitmap(void *dc, int w, int h)
{
	(void)dc;
	gobj *b = make(G_BITMAP);
	b->w = w; b->h = h; b->bpp = 16;
	return b;
}

EXPORT void *CreateDIBSection(void *dc, const uint8_t *bi, DWORD usage, void **bits, void *section, DWORD offset)
{
	int32_t w, h;
	uint16_t bpp;
	uint32_t size;
	(void)dc; (void)usage; (void)section; (void)offset;
	memcpy(&w, bi + 4, 4); memcpy(&h, bi + 8, 4); memcpy(&bpp, bi + 14, 2); memcpy(&size, bi + 20, 4);
	uint32_t need = (uint32_t)(((w * bpp + 31) / 32) * 4 * (h < 0 ? -h : h));
	gobj *b = make(G_BITMAP);
	b->w = w; b->h = h < 0 ? -h : h; b->bpp = bpp;
	b->bits = calloc(1, size > need ? size : need ? need : 1);
	if (bits) *bits = b->bits;
	return b;
}

EXPORT int GetObjectW(void *h, int cb, uint8_t *out)
{
	gobj *o = find(h);
	if (!o || o->kind != G_BITMAP || !out) return 0;
	uint8_t bm[32] = {0};
	int32_t v[4] = { 0, o->w, o->h, ((o->w * o->bpp + 15) / 16) * 2 };
	uint16_t pb[2] = { 1, (uint16_t)o->bpp };
	memcpy(bm, v, 16); memcpy(bm + 16, pb, 4); memcpy(bm + 24, &o->bits, 8);
	if (cb > 32) cb = 32;
	memcpy(out, bm, (size_t)cb);
	return cb;
}

EXPORT void *GetStockObject(int i)
{
	if (i < 0 || i >= 20) return NULL;
	stock[i].kind = i <= 5 ? G_BRUSH : i <= 8 ? G_PEN : i == 15 ? G_PALETTE : G_FONT;
	stock[i].font_height = 13;
	return &stock[i];
}

EXPORT void *SelectObject(void *dc, void *h)
{
	gobj *d = find(dc), *o = find(h);
	if (!d || !o || o->kind > 6) return NULL;
	gobj *prev = d->sel[o->kind];
	d->sel[o->kind] = o;
	if (o->kind == G_FONT) d->font_height = o->font_height;
	return prev ? prev : GetStockObject(o->kind == G_BRUSH ? 0 : o->kind == G_PEN ? 7 : o->kind == G_FONT ? 13 : 15);
}

EXPORT void *CreatePen(int style, int width, DWORD color) { (void)style; (void)width; (void)color; return make(G_PEN); }
EXPORT void *CreateSolidBrush(DWORD color) { (void)color; return make(G_BRUSH); }

EXPORT void *CreateFontIndirectW(const int32_t *logfont)
{
	gobj *f = make(G_FONT);
	if (logfont && logfont[0]) f->font_height = logfont[0] < 0 ? -logfont[0] : logfont[0];
	return f;
}

EXPORT DWORD SetTextColor(void *dc, DWORD c) { (void)dc; (void)c; return 0; }
EXPORT DWORD SetBkColor(void *dc, DWORD c) { (void)dc; (void)c; return 0xFFFFFF; }
EXPORT int SetBkMode(void *dc, int m) { (void)dc; (void)m; return 2; }

EXPORT BOOL GetTextExtentExPointW(void *dc, const void *text, int cch, int max, int *fit, int *dx, int32_t *size)
{
	gobj *d = find(dc);
	int fh = d ? d->font_height : 13, cw = fh / 2 > 0 ? fh / 2 : 1;
	(void)text;
	if (fit) *fit = max > 0 && cch * cw > max ? max / cw : cch;
	if (dx) for (int i = 0; i < cch; i++) dx[i] = (i + 1) * cw;
	if (size) { size[0] = cch * cw; size[1] = fh; }
	return 1;
}

EXPORT int DrawTextW(void *dc, const void *text, int cch, void *rect, DWORD fmt)
{
	gobj *d = find(dc);
	(void)text; (void)cch; (void)rect; (void)fmt;
	return d ? d->font_height : 13;
}

EXPORT BOOL BitBlt(void *d, int x, int y, int w, int h, void *s, int sx, int sy, DWORD rop)
{ (void)d; (void)x; (void)y; (void)w; (void)h; (void)s; (void)sx; (void)sy; (void)rop; return 1; }
EXPORT BOOL TransparentImage(void *d, int x, int y, int w, int h, void *s, int sx, int sy, int sw, int sh, DWORD key)
{ (void)d; (void)x; (void)y; (void)w; (void)h; (void)s; (void)sx; (void)sy; (void)sw; (void)sh; (void)key; return 1; }
EXPORT DWORD GetPixel(void *dc, int x, int y) { (void)dc; (void)x; (void)y; return 0; }
EXPORT BOOL Rectangle(void *dc, int l, int t, int r, int b) { (void)dc; (void)l; (void)t; (void)r; (void)b; return 1; }

EXPORT DWORD GetPaletteEntries(void *pal, DWORD start, DWORD n, void *entries)
{
	(void)pal; (void)start;
	if (entries) memset(entries, 0, (size_t)n * 4);
	return n;
}

EXPORT BOOL DrawIconEx(void *dc, int x, int y, void *icon, int w, int h, DWORD step, void *brush, DWORD flags)
{ (void)dc; (void)x; (void)y; (void)icon; (void)w; (void)h; (void)step; (void)brush; (void)flags; return 1; }
EXPORT BOOL DestroyIcon(void *icon) { (void)icon; return 1; }
EXPORT void *LoadIcon(void *inst, const char *name) { (void)inst; (void)name; return NULL; }
EXPORT void *LoadImage(void *inst, const char *name, DWORD type, int w, int h, DWORD flags)
{ (void)inst; (void)name; (void)type; (void)w; (void)h; (void)flags; return NULL; }

/* Window-manager calls: the phone's shell state is not rebuilt here. */
EXPORT intptr_t GetCapture(void) { return 0; }
EXPORT intptr_t GetActiveWindow(void) { return 0; }
EXPORT intptr_t GetForegroundWindow(void) { return 0; }
EXPORT intptr_t GetWindow(intptr_t h, int cmd) { (void)h; (void)cmd; return 0; }
EXPORT BOOL MoveWindow(intptr_t h, int x, int y, int w, int ht, BOOL r) { (void)h; (void)x; (void)y; (void)w; (void)ht; (void)r; return 1; }
EXPORT intptr_t ShowWindow(intptr_t h, int cmd) { (void)h; (void)cmd; return 0; }
EXPORT BOOL SetForegroundWindow(intptr_t h) { (void)h; return 1; }
EXPORT BOOL GetMouseMovePoints(void *pts, DWORD n, DWORD *got) { (void)pts; (void)n; if (got) *got = 0; return 0; }
