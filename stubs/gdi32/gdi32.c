/*
 * Stand-in for Windows' gdi32.dll under Mono, which has no Windows GDI.
 * It implements exactly the GDI calls that Bratalin.Forms.Win32.GDI
 * (001_BratalinForms/src/Win32/GDI.cs) declares, written from those declarations and their
 * callers (the item renderers and Scaling), and draws through libgdiplus.
 *
 * Under Mono an HDC from Graphics.GetHdc() is libgdiplus's GpGraphics*, which refuses to draw
 * while the HDC is held; GdipCreateFromHDC(hdc) gives a second graphics on the same surface,
 * and every drawing call here works on such a graphics and deletes it again. On a real printer
 * surface (StandardPrintController, e.g. PrintToFile) libgdiplus hands back the HDC's own
 * graphics instead, which refuses to draw (and to be deleted) while the HDC is held, so the
 * printer gets a blank page: under Mono FormPrinter draws into a PreviewPrintController page
 * only. Device units are pixels (the MM_TEXT mapping). Pens, brushes and fonts are objects
 * made here; each DC's selected objects, current position and text settings are kept here,
 * keyed by the HDC.
 *
 * The build of 001_BratalinForms compiles this into libgdi32.so next to Bratalin.Forms.dll, and
 * the <dllmap> in Bratalin.Forms.dll.config points "gdi32.dll" at it. On Windows the real
 * gdi32.dll is used.
 */
#include <stdint.h>
#include <stdlib.h>

/* ---- libgdiplus (flat API; its strings are UTF-16) ---- */

typedef int GpStatus;
typedef uint16_t WCHAR;
typedef struct { float X, Y, Width, Height; } RectF;

#define UnitPixel 2
#define DashStyleDash 1
#define DashStyleDot 2
#define StringAlignmentNear 0
#define StringAlignmentCenter 1
#define StringAlignmentFar 2
#define StringFormatFlagsNoWrap 0x1000
#define CombineModeReplace 0

GpStatus GdipCreateFromHDC(void *hdc, void **graphics);
GpStatus GdipDeleteGraphics(void *graphics);
GpStatus GdipGetDpiX(void *graphics, float *dpi);
GpStatus GdipGetDpiY(void *graphics, float *dpi);
GpStatus GdipGetVisibleClipBounds(void *graphics, RectF *rect);
GpStatus GdipGetClipBounds(void *graphics, RectF *rect);
GpStatus GdipSetClipRectI(void *graphics, int x, int y, int width, int height, int combineMode);
GpStatus GdipCreatePen1(uint32_t argb, float width, int unit, void **pen);
GpStatus GdipSetPenDashStyle(void *pen, int dashStyle);
GpStatus GdipDeletePen(void *pen);
GpStatus GdipCreateSolidFill(uint32_t argb, void **brush);
GpStatus GdipDeleteBrush(void *brush);
GpStatus GdipDrawLineI(void *graphics, void *pen, int x1, int y1, int x2, int y2);
GpStatus GdipDrawRectangleI(void *graphics, void *pen, int x, int y, int width, int height);
GpStatus GdipFillRectangleI(void *graphics, void *brush, int x, int y, int width, int height);
GpStatus GdipCreateFontFamilyFromName(const WCHAR *name, void *fontCollection, void **family);
GpStatus GdipGetGenericFontFamilySansSerif(void **family);
GpStatus GdipDeleteFontFamily(void *family);
GpStatus GdipCreateFont(void *family, float emSize, int style, int unit, void **font);
GpStatus GdipDeleteFont(void *font);
GpStatus GdipCreateStringFormat(int formatFlags, int language, void **format);
GpStatus GdipSetStringFormatAlign(void *format, int align);
GpStatus GdipDeleteStringFormat(void *format);
GpStatus GdipDrawString(void *graphics, const WCHAR *string, int length, void *font,
	const RectF *layoutRect, void *format, void *brush);

/* ---- Win32 types and values ---- */

typedef int BOOL;
typedef uint32_t COLORREF;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct { uint32_t lopnStyle; POINT lopnWidth; COLORREF lopnColor; } LOGPEN;

#define PS_SOLID 0
#define PS_DASH 1
#define PS_DOT 2
#define NULL_BRUSH 5
#define LOGPIXELSX 88
#define LOGPIXELSY 90
#define NULLREGION 1
#define SIMPLEREGION 2
#define TA_LEFT 0
#define TA_RIGHT 2
#define TA_CENTER 6
#define OPAQUE 2
#define ETO_OPAQUE 2
#define ETO_CLIPPED 4
#define FW_SEMIBOLD 600

/* ---- GDI objects ---- */

enum { OBJ_PEN = 1, OBJ_BRUSH, OBJ_FONT };

typedef struct {
	int kind;
	int stock;          /* stock objects are never freed */
	LOGPEN pen;         /* OBJ_PEN */
	int hollow;         /* OBJ_BRUSH: draws nothing */
	COLORREF color;     /* OBJ_BRUSH */
	void *font;         /* OBJ_FONT: GpFont*, in pixels */
} GdiObject;

/* A new DC holds a black pen, a white brush and a font, as a Windows DC does; the renderers
   select their own font before any text, so that font has no face here. */
static GdiObject s_oBlackPen = { OBJ_PEN, 1, { PS_SOLID, { 0, 0 }, 0 }, 0, 0, NULL };
static GdiObject s_oWhiteBrush = { OBJ_BRUSH, 1, { 0, { 0, 0 }, 0 }, 0, 0x00FFFFFF, NULL };
static GdiObject s_oNullBrush = { OBJ_BRUSH, 1, { 0, { 0, 0 }, 0 }, 1, 0, NULL };
static GdiObject s_oSystemFont = { OBJ_FONT, 1, { 0, { 0, 0 }, 0 }, 0, 0, NULL };

/* ---- DC state ---- */

typedef struct {
	void *hdc;
	GdiObject *pen, *brush, *font;
	int x, y;
	uint32_t textAlign;
	COLORREF textColor, bkColor;
	int bkMode;
} DcState;

#define MAX_DCS 32
static DcState s_aDcs[MAX_DCS];
static int s_iNextDc;

static DcState *dc_state(void *hdc)
{
	int i;
	DcState *dc;

	for (i = 0; i < MAX_DCS; i++)
		if (s_aDcs[i].hdc == hdc)
			return &s_aDcs[i];
	/* a DC seen for the first time takes the oldest slot, with a new DC's defaults */
	dc = &s_aDcs[s_iNextDc];
	s_iNextDc = (s_iNextDc + 1) % MAX_DCS;
	dc->hdc = hdc;
	dc->pen = &s_oBlackPen;
	dc->brush = &s_oWhiteBrush;
	dc->font = &s_oSystemFont;
	dc->x = dc->y = 0;
	dc->textAlign = TA_LEFT;
	dc->textColor = 0;
	dc->bkColor = 0x00FFFFFF;
	dc->bkMode = OPAQUE;
	return dc;
}

/* The graphics to draw on for an HDC; delete it with GdipDeleteGraphics. */
static void *begin_draw(void *hdc)
{
	void *g = NULL;

	if (hdc == NULL || GdipCreateFromHDC(hdc, &g) != 0)
		return NULL;
	return g;
}

static uint32_t argb(COLORREF c)
{
	return 0xFF000000u | ((c & 0xFF) << 16) | (c & 0xFF00) | ((c >> 16) & 0xFF);
}

/* A GDI+ pen for a GDI pen; width 0 draws one pixel wide. */
static void *make_pen(const GdiObject *p)
{
	void *pen = NULL;
	int width = p->pen.lopnWidth.x > 0 ? p->pen.lopnWidth.x : 1;

	if (GdipCreatePen1(argb(p->pen.lopnColor), (float)width, UnitPixel, &pen) != 0)
		return NULL;
	if (p->pen.lopnStyle == PS_DASH)
		GdipSetPenDashStyle(pen, DashStyleDash);
	else if (p->pen.lopnStyle == PS_DOT)
		GdipSetPenDashStyle(pen, DashStyleDot);
	return pen;
}

/* ---- the GDI calls ---- */

int GetDeviceCaps(void *hdc, int index)
{
	void *g = begin_draw(hdc);
	float dpi = 0;

	if (g == NULL)
		return 0;
	if (index == LOGPIXELSX)
		GdipGetDpiX(g, &dpi);
	else if (index == LOGPIXELSY)
		GdipGetDpiY(g, &dpi);
	GdipDeleteGraphics(g);
	return (int)(dpi + 0.5f);
}

/* The visible clip of the HDC's surface. libgdiplus knows no size for a surface on an X drawable
   (a window's paint), so its visible clip is empty there; the clip itself, unbounded, is the box then. */
int GetClipBox(void *hdc, RECT *rect)
{
	void *g = begin_draw(hdc);
	RectF r;
	GpStatus status;

	if (g == NULL)
		return 0;
	status = GdipGetVisibleClipBounds(g, &r);
	if (status == 0 && (r.Width <= 0 || r.Height <= 0))
		status = GdipGetClipBounds(g, &r);
	GdipDeleteGraphics(g);
	if (status != 0)
		return 0;
	rect->left = (int32_t)r.X;
	rect->top = (int32_t)r.Y;
	rect->right = (int32_t)(r.X + r.Width);
	rect->bottom = (int32_t)(r.Y + r.Height);
	return (rect->right > rect->left && rect->bottom > rect->top) ? SIMPLEREGION : NULLREGION;
}

void *GetStockObject(int index)
{
	return index == NULL_BRUSH ? &s_oNullBrush : NULL;
}

void *CreatePenIndirect(const LOGPEN *logPen)
{
	GdiObject *o = calloc(1, sizeof(GdiObject));

	if (o != NULL) {
		o->kind = OBJ_PEN;
		o->pen = *logPen;
	}
	return o;
}

void *CreateSolidBrush(COLORREF color)
{
	GdiObject *o = calloc(1, sizeof(GdiObject));

	if (o != NULL) {
		o->kind = OBJ_BRUSH;
		o->color = color;
	}
	return o;
}

/* The height in pixels is the em height when negative and the cell height when positive;
   both are taken as the em size here. Weight from FW_SEMIBOLD on is bold. */
void *CreateFont(int height, int width, int escapement, int orientation, int weight,
	uint32_t italic, uint32_t underline, uint32_t strikeOut, uint32_t charSet,
	uint32_t outPrecision, uint32_t clipPrecision, uint32_t quality, uint32_t pitchAndFamily,
	const WCHAR *face)
{
	GdiObject *o;
	void *family = NULL;
	int style = (weight >= FW_SEMIBOLD ? 1 : 0) | (italic ? 2 : 0) | (underline ? 4 : 0);
	float size = (float)(height < 0 ? -height : height);

	(void)width; (void)escapement; (void)orientation; (void)strikeOut; (void)charSet;
	(void)outPrecision; (void)clipPrecision; (void)quality; (void)pitchAndFamily;
	if (size == 0)
		size = 16.0f;
	/* a face this machine lacks is drawn in its sans-serif face */
	if (face == NULL || face[0] == 0 || GdipCreateFontFamilyFromName(face, NULL, &family) != 0)
		if (GdipGetGenericFontFamilySansSerif(&family) != 0)
			return NULL;
	o = calloc(1, sizeof(GdiObject));
	if (o == NULL)
		return NULL;
	o->kind = OBJ_FONT;
	if (GdipCreateFont(family, size, style, UnitPixel, &o->font) != 0) {
		free(o);
		o = NULL;
	}
	GdipDeleteFontFamily(family);
	return o;
}

void *SelectObject(void *hdc, void *obj)
{
	DcState *dc = dc_state(hdc);
	GdiObject *o = obj, *old;

	if (o == NULL)
		return NULL;
	switch (o->kind) {
	case OBJ_PEN:
		old = dc->pen;
		dc->pen = o;
		return old;
	case OBJ_BRUSH:
		old = dc->brush;
		dc->brush = o;
		return old;
	case OBJ_FONT:
		old = dc->font;
		dc->font = o;
		return old;
	}
	return NULL;
}

BOOL DeleteObject(void *obj)
{
	GdiObject *o = obj;

	if (o == NULL)
		return 0;
	if (o->stock)
		return 1;
	if (o->kind == OBJ_FONT && o->font != NULL)
		GdipDeleteFont(o->font);
	free(o);
	return 1;
}

BOOL MoveToEx(void *hdc, int x, int y, POINT *previous)
{
	DcState *dc = dc_state(hdc);

	(void)previous;
	dc->x = x;
	dc->y = y;
	return 1;
}

BOOL LineTo(void *hdc, int x, int y)
{
	DcState *dc = dc_state(hdc);
	void *g = begin_draw(hdc);
	void *pen;

	if (g == NULL)
		return 0;
	pen = make_pen(dc->pen);
	if (pen != NULL) {
		GdipDrawLineI(g, pen, dc->x, dc->y, x, y);
		GdipDeletePen(pen);
	}
	GdipDeleteGraphics(g);
	dc->x = x;
	dc->y = y;
	return 1;
}

/* Fills the inside with the selected brush and outlines it with the selected pen; like GDI, the
   right and bottom edges lie one pixel inside right and bottom. */
BOOL Rectangle(void *hdc, int left, int top, int right, int bottom)
{
	DcState *dc = dc_state(hdc);
	void *g = begin_draw(hdc);
	void *pen, *brush = NULL;

	if (g == NULL)
		return 0;
	if (!dc->brush->hollow && GdipCreateSolidFill(argb(dc->brush->color), &brush) == 0) {
		GdipFillRectangleI(g, brush, left, top, right - left, bottom - top);
		GdipDeleteBrush(brush);
	}
	pen = make_pen(dc->pen);
	if (pen != NULL) {
		GdipDrawRectangleI(g, pen, left, top, right - left - 1, bottom - top - 1);
		GdipDeletePen(pen);
	}
	GdipDeleteGraphics(g);
	return 1;
}

uint32_t SetTextAlign(void *hdc, uint32_t align)
{
	DcState *dc = dc_state(hdc);
	uint32_t old = dc->textAlign;

	dc->textAlign = align;
	return old;
}

COLORREF SetTextColor(void *hdc, COLORREF color)
{
	DcState *dc = dc_state(hdc);
	COLORREF old = dc->textColor;

	dc->textColor = color;
	return old;
}

COLORREF SetBkColor(void *hdc, COLORREF color)
{
	DcState *dc = dc_state(hdc);
	COLORREF old = dc->bkColor;

	dc->bkColor = color;
	return old;
}

int SetBkMode(void *hdc, int mode)
{
	DcState *dc = dc_state(hdc);
	int old = dc->bkMode;

	dc->bkMode = mode;
	return old;
}

/* One line of text whose top edge is at y and which starts at, is centred on or ends at x as the
   DC's text alignment says (TA_LEFT, TA_CENTER, TA_RIGHT). ETO_OPAQUE fills rect with the
   background colour first, ETO_CLIPPED keeps the text inside rect. The renderer sets the
   TRANSPARENT background mode for its text, so the mode is kept but not read here. Per-character
   spacing (dx) is not used. */
BOOL ExtTextOut(void *hdc, int x, int y, uint32_t options, const RECT *rect, const WCHAR *text,
	uint32_t count, const int *dx)
{
	DcState *dc = dc_state(hdc);
	void *g, *font, *format = NULL, *brush = NULL;
	uint32_t align = dc->textAlign & TA_CENTER;
	RectF layout;

	(void)dx;
	g = begin_draw(hdc);
	if (g == NULL)
		return 0;
	if (rect != NULL && (options & ETO_OPAQUE) && GdipCreateSolidFill(argb(dc->bkColor), &brush) == 0) {
		GdipFillRectangleI(g, brush, rect->left, rect->top, rect->right - rect->left, rect->bottom - rect->top);
		GdipDeleteBrush(brush);
	}
	font = dc->font->font;
	if (count > 0 && text != NULL && font != NULL && GdipCreateStringFormat(StringFormatFlagsNoWrap, 0, &format) == 0) {
		if (rect != NULL && (options & ETO_CLIPPED))
			GdipSetClipRectI(g, rect->left, rect->top, rect->right - rect->left, rect->bottom - rect->top, CombineModeReplace);
		/* a layout box wide enough for any line, anchored at x as the alignment says */
		layout.Y = (float)y;
		layout.Height = 1e5f;
		layout.Width = 2e5f;
		if (align == TA_CENTER) {
			layout.X = x - 1e5f;
			GdipSetStringFormatAlign(format, StringAlignmentCenter);
		} else if (align == TA_RIGHT) {
			layout.X = x - 2e5f;
			GdipSetStringFormatAlign(format, StringAlignmentFar);
		} else {
			layout.X = (float)x;
			GdipSetStringFormatAlign(format, StringAlignmentNear);
		}
		if (GdipCreateSolidFill(argb(dc->textColor), &brush) == 0) {
			GdipDrawString(g, text, (int)count, font, &layout, format, brush);
			GdipDeleteBrush(brush);
		}
		GdipDeleteStringFormat(format);
	}
	GdipDeleteGraphics(g);
	return 1;
}
