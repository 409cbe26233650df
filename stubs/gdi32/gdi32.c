/* Stand-in for Windows' gdi32 under Mono: the three calls QAPConverter makes, with figures from libgdiplus.
   Under Mono an HDC is the GDI+ graphics object and an HFONT the Font's own GDI+ font object. */
#include <stdint.h>

typedef struct { int i[11]; unsigned char chars[4], italic, underlined, struckOut, pitchAndFamily, charSet; } TEXTMETRIC;

int GdipGetFontHeight(void *font, void *graphics, float *height);
int GdipGetFamily(void *font, void **family);
int GdipDeleteFontFamily(void *family);
int GdipGetFontStyle(void *font, int *style);
int GdipGetEmHeight(void *family, int style, uint16_t *value);
int GdipGetCellAscent(void *family, int style, uint16_t *value);
int GdipGetCellDescent(void *family, int style, uint16_t *value);
int GdipGetLineSpacing(void *family, int style, uint16_t *value);

#define SLOTS 64
static void *dcs[SLOTS], *fonts[SLOTS];

void *SelectObject(void *hdc, void *obj)
{
    int i, free = -1;
    for (i = 0; i < SLOTS; i++)
    {
        if (dcs[i] == hdc)
        {
            void *old = fonts[i];
            fonts[i] = obj;
            if (!obj)
                dcs[i] = 0; /* the DC's own font is back: free its slot */
            return old;
        }
        if (!dcs[i] && free < 0)
            free = i;
    }
    if (free >= 0)
    {
        dcs[free] = hdc;
        fonts[free] = obj;
    }
    return 0;
}

int DeleteObject(void *obj)
{
    return 1; /* the Font that handed out this object still owns it */
}

int GetTextMetricsW(void *hdc, TEXTMETRIC *tm)
{
    void *font = 0, *family;
    int i, style, lineSpacing;
    float pixels;
    uint16_t em, ascent, descent, spacing;
    for (i = 0; i < SLOTS; i++)
        if (dcs[i] == hdc)
            font = fonts[i];
    if (!font || GdipGetFontHeight(font, 0, &pixels) || GdipGetFamily(font, &family) || GdipGetFontStyle(font, &style))
        return 0;
    GdipGetEmHeight(family, style, &em);
    GdipGetCellAscent(family, style, &ascent);
    GdipGetCellDescent(family, style, &descent);
    GdipGetLineSpacing(family, style, &spacing);
    GdipDeleteFontFamily(family);
    *tm = (TEXTMETRIC) { 0 };
    tm->i[1] = (int) (pixels * ascent / spacing + 0.5f);
    tm->i[2] = (int) (pixels * descent / spacing + 0.5f);
    tm->i[0] = tm->i[1] + tm->i[2];
    tm->i[3] = tm->i[0] - (int) (pixels * em / spacing + 0.5f);
    lineSpacing = (int) (pixels + 0.5f);
    tm->i[4] = lineSpacing > tm->i[0] ? lineSpacing - tm->i[0] : 0;
    tm->i[7] = style & 1 ? 700 : 400;
    tm->italic = (style & 2) != 0;
    tm->underlined = (style & 4) != 0;
    tm->struckOut = (style & 8) != 0;
    return 1;
}
