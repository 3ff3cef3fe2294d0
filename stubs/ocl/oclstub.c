/*
 * Stand-in for the OpenCL libraries copybufferkernel.dll and binaries.dll, which can't be had
 * here (a GPU renderer). One library exports every entry point that ocl_sup's copyImp and binimp
 * import, cdecl, and does plain CPU work on 32-bit pixels (4 bytes, rows of w * 4 bytes).
 * The platform and device ids are accepted and not used; the kernel text is kept, not compiled.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char byte;

static char *kprogram;        /* kernel text given by getKprogram */
static float aumento[2];      /* size returned by calcolaAumento */
static float *poligono;       /* points returned by barrellpoligono */
static byte *tutto;           /* image returned by performAlltrasformation */

int getKprogram(int plataformid, int deviceid, byte *ks, int len)
{
    free(kprogram);
    kprogram = malloc(len + 1);
    memcpy(kprogram, ks, len);
    kprogram[len] = 0;
    return 0;
}

/* the w x h image at the top left of a wout x hout image of the fill colour */
int emptyBlackimage(int plataformid, int deviceid, byte *ini, byte *outi, int w, int h, int wout, int hout,
                    int fillR, int fillG, int fillB, int fillA)
{
    for (int i = 0; i < wout * hout; i++) {
        outi[i * 4] = fillB; outi[i * 4 + 1] = fillG; outi[i * 4 + 2] = fillR; outi[i * 4 + 3] = fillA;
    }
    for (int y = 0; y < h && y < hout; y++)
        memcpy(outi + (long)y * wout * 4, ini + (long)y * w * 4, (size_t)(w < wout ? w : wout) * 4);
    return 0;
}

/* nearest neighbour from w x h to wout x hout */
static void scala(const byte *ini, byte *outi, int w, int h, int wout, int hout)
{
    for (int y = 0; y < hout; y++)
        for (int x = 0; x < wout; x++) {
            int sx = (int)((long)x * w / wout), sy = (int)((long)y * h / hout);
            memcpy(outi + ((long)y * wout + x) * 4, ini + ((long)sy * w + sx) * 4, 4);
        }
}

/* correzionex is a sub-pixel shift of the GPU kernel; nearest neighbour has no use for it */
int scalewh(int plataformid, int deviceid, byte *ini, byte *outi, int w, int h, int wout, int hout,
            float scalex, float scaley, float correzionex)
{
    scala(ini, outi, w, h, wout, hout);
    return 0;
}

int interop(int plataformid, int deviceid, byte *ini, byte *outi, int w, int h, int wout, int hout, float scale)
{
    scala(ini, outi, w, h, wout, hout);
    return 0;
}

/* the grown size: the margins param[27] and param[28] on each side */
float *calcolaAumento(int plataformid, int deviceid, int w, int h, float *param)
{
    aumento[0] = w + (int)param[27] * 2;
    aumento[1] = h + (int)param[28] * 2;
    return aumento;
}

/* the image centred in the larger wout x hout, the rest transparent black */
int barrellrgb(int plataformid, int deviceid, byte *ini, byte *outi, float *param, int w, int h, int wout, int hout)
{
    int ox = (wout - w) / 2, oy = (hout - h) / 2;
    memset(outi, 0, (size_t)wout * hout * 4);
    for (int y = 0; y < h; y++)
        if (y + oy >= 0 && y + oy < hout)
            for (int x = 0; x < w; x++)
                if (x + ox >= 0 && x + ox < wout)
                    memcpy(outi + ((long)(y + oy) * wout + x + ox) * 4, ini + ((long)y * w + x) * 4, 4);
    return 0;
}

/* w * h points, interleaved x,y, moved as barrellrgb moves the pixels: by the margins */
float *barrellpoligono(int plataformid, int deviceid, float *ini, float *param, int w, int h)
{
    int n = w * h;
    free(poligono);
    poligono = malloc(sizeof(float) * 2 * (n > 0 ? n : 1));
    for (int i = 0; i < n; i++) {
        poligono[2 * i] = ini[2 * i] + (int)param[27];
        poligono[2 * i + 1] = ini[2 * i + 1] + (int)param[28];
    }
    return poligono;
}

/* each pixel the average of itself and its neighbours inside the image, every channel */
int antialiasing(int plataformid, int deviceid, byte *ini, byte *outi, int w, int h, int wout, int hout)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            for (int c = 0; c < 4; c++) {
                int somma = 0, n = 0;
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                        if (x + dx >= 0 && x + dx < w && y + dy >= 0 && y + dy < h) {
                            somma += ini[((long)(y + dy) * w + x + dx) * 4 + c];
                            n++;
                        }
                outi[((long)y * w + x) * 4 + c] = (byte)((somma + n / 2) / n);
            }
    return 0;
}

int antialiasing2(int plataformid, int deviceid, byte *ini, byte *outi, int w, int h, int wout, int hout)
{
    return antialiasing(plataformid, deviceid, ini, outi, w, h, wout, hout);
}

/* the bounding box of the w x h image turned by angle degrees */
float *calcolaAumentoDopoRotazione(int plataformid, int deviceid, int w, int h, float angle, float *newsize)
{
    double a = angle * M_PI / 180.0, c = fabs(cos(a)), s = fabs(sin(a));
    newsize[0] = (float)(round((w * c + h * s) * 1000) / 1000);
    newsize[1] = (float)(round((w * s + h * c) * 1000) / 1000);
    return newsize;
}

/* turns the image by angle degrees about its centre into wout x hout, the rest in the fill colour */
int rotazionergb(int plataformid, int deviceid, byte *ini, byte *outi, float angle, int w, int h, int wout, int hout,
                 int fillR, int fillG, int fillB, int fillA)
{
    double a = angle * M_PI / 180.0, c = cos(a), s = sin(a);
    emptyBlackimage(plataformid, deviceid, ini, outi, 0, 0, wout, hout, fillR, fillG, fillB, fillA);
    for (int y = 0; y < hout; y++)
        for (int x = 0; x < wout; x++) {
            double dx = x + 0.5 - wout / 2.0, dy = y + 0.5 - hout / 2.0;
            int sx = (int)floor(dx * c + dy * s + w / 2.0), sy = (int)floor(-dx * s + dy * c + h / 2.0);
            if (sx >= 0 && sx < w && sy >= 0 && sy < h)
                memcpy(outi + ((long)y * wout + x) * 4, ini + ((long)sy * w + sx) * 4, 4);
        }
    return 0;
}

/* margins, scale, antialiasing (conantialiasing 1) and rotation in one call; the output size goes
   into param[29] and param[30] */
byte *performAlltrasformation(int plataformid, int deviceid, byte *ini, float *param, int w, int h, float angle,
                              int conantialiasing, float scale)
{
    float *g = calcolaAumento(plataformid, deviceid, w, h, param);
    int w1 = (int)g[0], h1 = (int)g[1];
    byte *a = malloc((size_t)w1 * h1 * 4);
    barrellrgb(plataformid, deviceid, ini, a, param, w, h, w1, h1);
    int w2 = (int)round(w1 * scale), h2 = (int)round(h1 * scale);
    byte *b = malloc((size_t)w2 * h2 * 4);
    scala(a, b, w1, h1, w2, h2);
    if (conantialiasing == 1) {
        a = realloc(a, (size_t)w2 * h2 * 4);
        antialiasing(plataformid, deviceid, b, a, w2, h2, w2, h2);
        free(b);
    } else {
        free(a);
        a = b;
    }
    int w3 = w2, h3 = h2;
    if (angle != 0) {
        float size[2];
        calcolaAumentoDopoRotazione(plataformid, deviceid, w2, h2, angle, size);
        w3 = (int)size[0];
        h3 = (int)size[1];
        b = malloc((size_t)w3 * h3 * 4);
        rotazionergb(plataformid, deviceid, a, b, angle, w2, h2, w3, h3, 0, 0, 0, 0);
        free(a);
        a = b;
    }
    free(tutto);
    tutto = a;
    param[29] = w3;
    param[30] = h3;
    return tutto;
}

int clean_up(int plataformid, int deviceid)
{
    free(kprogram); kprogram = NULL;
    free(poligono); poligono = NULL;
    free(tutto); tutto = NULL;
    return 0;
}
