/* Stand-in in front of Mono's libgdiplus (the GDI+ of System.Drawing). libgdiplus 6.1 reads a
   24-bit bitmap made over the caller's memory (new Bitmap(w, h, stride, Format24bppRgb, scan0),
   as the capture forms make their still and snapshot frames) as 4 bytes a pixel, and crashes when
   saving it. Here such a bitmap gets memory of its own and the caller's pixels are copied in, as
   Windows' GDI+ shows them; every other function goes on to the real library (forward.sh). */
#include <dlfcn.h>
#include <string.h>

#define PixelFormat24bppRGB 0x00021808
#define ImageLockModeWrite 2

/* The public part of libgdiplus' BitmapData; room is left for the rest of its record. */
typedef struct { unsigned Width, Height; int Stride; int PixelFormat; void *Scan0; char rest[256]; } BitmapData;
typedef struct { int X, Y, Width, Height; } GpRect;

extern void *standin_real;

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap)
{
    static int (*create)(int, int, int, int, unsigned char *, void **);
    static int (*lock)(void *, const GpRect *, unsigned, int, BitmapData *);
    static int (*unlock)(void *, BitmapData *);
    if (!create) {
        lock = dlsym(standin_real, "GdipBitmapLockBits");
        unlock = dlsym(standin_real, "GdipBitmapUnlockBits");
        create = dlsym(standin_real, "GdipCreateBitmapFromScan0");
    }
    if (!scan0 || format != PixelFormat24bppRGB) return create(width, height, stride, format, scan0, bitmap);
    int status = create(width, height, 0, format, NULL, bitmap);
    if (status) return status;
    GpRect rect = { 0, 0, width, height };
    BitmapData data;
    status = lock(*bitmap, &rect, ImageLockModeWrite, format, &data);
    if (status) return status;
    for (int y = 0; y < height; y++)
        memcpy((unsigned char *)data.Scan0 + (long)y * data.Stride, scan0 + (long)y * stride, (size_t)width * 3);
    return unlock(*bitmap, &data);
}
