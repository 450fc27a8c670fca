/*
 * Stand-in for four Win32 functions that GOB calls and that Mono on Linux lacks: user32's
 * GetKeyState and gdi32's GetGlyphOutline, SelectObject and DeleteObject. gob.exe.config maps
 * user32.dll and gdi32.dll to this library.
 *
 * GetKeyState reads the key's state on the X display in $DISPLAY. The glyph functions work on
 * the fonts of Mono's System.Drawing: Font.ToHfont() gives libgdiplus's GpFont*, whose family,
 * style and size come from libgdiplus; the font file is the one fontconfig matches, and
 * FreeType gives the glyph's outline, which is written in the layout of GGO_NATIVE.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <ft2build.h>
#include FT_FREETYPE_H
#include <fontconfig/fontconfig.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define VK_SHIFT 0x10
#define VK_CONTROL 0x11
#define VK_MENU 0x12
#define GGO_NATIVE 2
#define TT_POLYGON_TYPE 24
#define TT_PRIM_LINE 1
#define TT_PRIM_QSPLINE 2

typedef struct { uint16_t fract; int16_t value; } FIXED;
typedef struct { FIXED x, y; } POINTFX;
typedef struct { uint32_t cb; uint32_t dwType; POINTFX pfxStart; } TTPOLYGONHEADER;
typedef struct { uint16_t wType; uint16_t cpfx; } TTPOLYCURVEHEADER;
typedef struct { int32_t x, y; } POINTL;
typedef struct {
	uint32_t gmBlackBoxX, gmBlackBoxY;
	POINTL gmptGlyphOrigin;
	int16_t gmCellIncX, gmCellIncY;
} GLYPHMETRICS;

short GetKeyState(int vk)
{
	static Display *dpy = NULL;
	KeySym syms[2];
	char keys[32];
	int i;
	switch (vk) {
	case VK_MENU: syms[0] = XK_Alt_L; syms[1] = XK_Alt_R; break;
	case VK_CONTROL: syms[0] = XK_Control_L; syms[1] = XK_Control_R; break;
	case VK_SHIFT: syms[0] = XK_Shift_L; syms[1] = XK_Shift_R; break;
	default: return 0;
	}
	if (!dpy && !(dpy = XOpenDisplay(NULL)))
		return 0;
	XQueryKeymap(dpy, keys);
	for (i = 0; i < 2; i++) {
		KeyCode kc = XKeysymToKeycode(dpy, syms[i]);
		if (kc && (keys[kc >> 3] & (1 << (kc & 7))))
			return (short)0x8000;
	}
	return 0;
}

/* the font selected into each device context */
#define MAXDC 64
static struct { void *hdc, *font; } selected[MAXDC];

void *SelectObject(void *hdc, void *obj)
{
	int i, free_slot = -1;
	void *prev;
	for (i = 0; i < MAXDC; i++) {
		if (selected[i].hdc == hdc) {
			prev = selected[i].font;
			selected[i].font = obj;
			return prev;
		}
		if (!selected[i].hdc && free_slot < 0)
			free_slot = i;
	}
	if (free_slot < 0)
		free_slot = 0;
	selected[free_slot].hdc = hdc;
	selected[free_slot].font = obj;
	return NULL;
}

/* the font belongs to System.Drawing, which frees it */
int DeleteObject(void *obj)
{
	return 1;
}

typedef int (*GetFamilyFn)(void *, void **);
typedef int (*GetFamilyNameFn)(void *, uint16_t *, int);
typedef int (*GetStyleFn)(void *, int *);
typedef int (*GetSizeFn)(void *, float *);
typedef int (*DeleteFamilyFn)(void *);

/* Loads the FreeType face of a GpFont at its size; NULL when it can't be had. */
static FT_Face load_face(void *font)
{
	static FT_Library lib = NULL;
	static void *gdip = NULL;
	void *family = NULL;
	uint16_t wname[32];
	char name[128];
	int style = 0, i, n = 0, index = 0;
	float size = 0;
	FcPattern *pat, *match;
	FcResult res;
	FcChar8 *file = NULL;
	FT_Face face = NULL;

	if (!gdip && !(gdip = dlopen("libgdiplus.so.0", RTLD_LAZY)))
		return NULL;
	if (!lib && FT_Init_FreeType(&lib))
		return NULL;
	if (((GetFamilyFn)dlsym(gdip, "GdipGetFamily"))(font, &family) != 0)
		return NULL;
	memset(wname, 0, sizeof(wname));
	((GetFamilyNameFn)dlsym(gdip, "GdipGetFamilyName"))(family, wname, 0);
	((DeleteFamilyFn)dlsym(gdip, "GdipDeleteFontFamily"))(family);
	((GetStyleFn)dlsym(gdip, "GdipGetFontStyle"))(font, &style);
	((GetSizeFn)dlsym(gdip, "GdipGetFontSize"))(font, &size);
	for (i = 0; i < 32 && wname[i] && n < (int)sizeof(name) - 4; i++) {
		/* UTF-16 to UTF-8, basic plane */
		uint16_t c = wname[i];
		if (c < 0x80) name[n++] = (char)c;
		else if (c < 0x800) { name[n++] = 0xC0 | (c >> 6); name[n++] = 0x80 | (c & 0x3F); }
		else { name[n++] = 0xE0 | (c >> 12); name[n++] = 0x80 | ((c >> 6) & 0x3F); name[n++] = 0x80 | (c & 0x3F); }
	}
	name[n] = 0;

	pat = FcPatternCreate();
	FcPatternAddString(pat, FC_FAMILY, (const FcChar8 *)name);
	FcPatternAddInteger(pat, FC_WEIGHT, (style & 1) ? FC_WEIGHT_BOLD : FC_WEIGHT_REGULAR);
	FcPatternAddInteger(pat, FC_SLANT, (style & 2) ? FC_SLANT_ITALIC : FC_SLANT_ROMAN);
	FcPatternAddBool(pat, FC_OUTLINE, FcTrue);
	FcConfigSubstitute(NULL, pat, FcMatchPattern);
	FcDefaultSubstitute(pat);
	match = FcFontMatch(NULL, pat, &res);
	FcPatternDestroy(pat);
	if (!match)
		return NULL;
	if (FcPatternGetString(match, FC_FILE, 0, &file) == FcResultMatch) {
		FcPatternGetInteger(match, FC_INDEX, 0, &index);
		if (FT_New_Face(lib, (const char *)file, index, &face))
			face = NULL;
	}
	FcPatternDestroy(match);
	if (face && FT_Set_Pixel_Sizes(face, 0, (FT_UInt)(size + 0.5f))) {
		FT_Done_Face(face);
		face = NULL;
	}
	return face;
}

/* Writer of the GGO_NATIVE buffer; with buf NULL it only counts the bytes. */
typedef struct {
	unsigned char *buf;
	uint32_t size, len;
	uint32_t curve;   /* offset of the open curve record, or (uint32_t)-1 */
	int curvetype;
} Out;

static FIXED fixed(FT_Pos v) /* 26.6 to 16.16 */
{
	int32_t f = (int32_t)(v * 1024);
	FIXED r;
	r.fract = (uint16_t)(f & 0xFFFF);
	r.value = (int16_t)(f >> 16);
	return r;
}

static void put(Out *o, const void *p, uint32_t n)
{
	if (o->buf && o->len + n <= o->size)
		memcpy(o->buf + o->len, p, n);
	o->len += n;
}

static void add_point(Out *o, int type, FT_Vector v)
{
	POINTFX p;
	if (o->curve == (uint32_t)-1 || o->curvetype != type) {
		TTPOLYCURVEHEADER h = { (uint16_t)type, 0 };
		o->curve = o->len;
		o->curvetype = type;
		put(o, &h, sizeof(h));
	}
	if (o->buf && o->curve + sizeof(TTPOLYCURVEHEADER) <= o->size)
		((TTPOLYCURVEHEADER *)(o->buf + o->curve))->cpfx++;
	p.x = fixed(v.x);
	p.y = fixed(v.y);
	put(o, &p, sizeof(p));
}

static FT_Vector mid(FT_Vector a, FT_Vector b)
{
	FT_Vector m = { (a.x + b.x) / 2, (a.y + b.y) / 2 };
	return m;
}

static void write_outline(Out *o, FT_Outline *ol)
{
	int c, first = 0;
	for (c = 0; c < ol->n_contours; first = ol->contours[c] + 1, c++) {
		int last = ol->contours[c], n = last - first + 1, i, s = -1;
		uint32_t head = o->len;
		TTPOLYGONHEADER ph;
		FT_Vector start, cur;
		if (n < 2)
			continue;
		for (i = 0; i < n && s < 0; i++)
			if (FT_CURVE_TAG(ol->tags[first + i]) == FT_CURVE_TAG_ON)
				s = i;
		start = s >= 0 ? ol->points[first + s] : mid(ol->points[first], ol->points[first + 1]);
		if (s < 0)
			s = 0;
		ph.cb = 0;
		ph.dwType = TT_POLYGON_TYPE;
		ph.pfxStart.x = fixed(start.x);
		ph.pfxStart.y = fixed(start.y);
		put(o, &ph, sizeof(ph));
		o->curve = (uint32_t)-1;
		cur = start;
		/* walk once round from the start point back to it */
		for (i = 1; i <= n; i++) {
			int k = first + (s + i) % n;
			char tag = FT_CURVE_TAG(ol->tags[k]);
			FT_Vector p = i == n ? start : ol->points[k];
			if (i == n || tag == FT_CURVE_TAG_ON) {
				if (o->curvetype == TT_PRIM_QSPLINE && o->curve != (uint32_t)-1) {
					add_point(o, TT_PRIM_QSPLINE, p);   /* the spline's end point */
					o->curve = (uint32_t)-1;
				} else
					add_point(o, TT_PRIM_LINE, p);
			} else if (tag == FT_CURVE_TAG_CONIC) {
				add_point(o, TT_PRIM_QSPLINE, p);
			} else {
				/* a cubic: its two controls and end point, flattened into lines */
				FT_Vector c1 = p, c2 = ol->points[first + (s + i + 1) % n];
				FT_Vector e = i + 2 >= n ? start : ol->points[first + (s + i + 2) % n];
				int t;
				o->curve = (uint32_t)-1;
				for (t = 1; t <= 8; t++) {
					double u = t / 8.0, v = 1 - u;
					FT_Vector q;
					q.x = (FT_Pos)(v*v*v*cur.x + 3*v*v*u*c1.x + 3*v*u*u*c2.x + u*u*u*e.x);
					q.y = (FT_Pos)(v*v*v*cur.y + 3*v*v*u*c1.y + 3*v*u*u*c2.y + u*u*u*e.y);
					add_point(o, TT_PRIM_LINE, q);
				}
				o->curve = (uint32_t)-1;
				i += 2;
				p = e;
			}
			cur = p;
		}
		ph.cb = o->len - head;
		if (o->buf && head + sizeof(ph) <= o->size)
			((TTPOLYGONHEADER *)(o->buf + head))->cb = ph.cb;
	}
}

uint32_t GetGlyphOutline(void *hdc, uint32_t ch, uint32_t format, GLYPHMETRICS *gm,
	uint32_t cbBuffer, void *buffer, void *mat2)
{
	void *font = NULL;
	FT_Face face;
	Out o;
	int i;
	for (i = 0; i < MAXDC; i++)
		if (selected[i].hdc == hdc)
			font = selected[i].font;
	if (!font || format != GGO_NATIVE || !(face = load_face(font)))
		return (uint32_t)-1;
	if (FT_Load_Char(face, ch, FT_LOAD_NO_BITMAP | FT_LOAD_NO_HINTING) ||
		face->glyph->format != FT_GLYPH_FORMAT_OUTLINE) {
		FT_Done_Face(face);
		return (uint32_t)-1;
	}
	if (gm) {
		FT_Glyph_Metrics *m = &face->glyph->metrics;
		gm->gmBlackBoxX = (uint32_t)(m->width >> 6);
		gm->gmBlackBoxY = (uint32_t)(m->height >> 6);
		gm->gmptGlyphOrigin.x = (int32_t)(m->horiBearingX >> 6);
		gm->gmptGlyphOrigin.y = (int32_t)(m->horiBearingY >> 6);
		gm->gmCellIncX = (int16_t)(face->glyph->advance.x >> 6);
		gm->gmCellIncY = 0;
	}
	memset(&o, 0, sizeof(o));
	o.buf = cbBuffer ? (unsigned char *)buffer : NULL;
	o.size = cbBuffer;
	write_outline(&o, &face->glyph->outline);
	FT_Done_Face(face);
	if (cbBuffer && o.len > cbBuffer)
		return (uint32_t)-1;
	return o.len;
}
