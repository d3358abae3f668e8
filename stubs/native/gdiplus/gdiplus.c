/* Stand-in in front of Mono's libgdiplus (the GDI+ of System.Drawing). libgdiplus 6.1 reads a
   24-bit bitmap made over the caller's memory (new Bitmap(w, h, stride, Format24bppRgb, scan0),
   as the capture forms make their still and snapshot frames) as 4 bytes a pixel, and crashes when
   saving it. Here such a bitmap gets memory of its own and the caller's pixels are copied in, as
   Windows' GDI+ shows them. libgdiplus reads a JPEG's EXIF properties (the orientation the
   imports turn their photos by) only from a named file: a JPEG loaded from a stream is read here
   through a file of its own. Every other function goes on to the real library (forward.sh). */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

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

typedef int (*GetBytes)(unsigned char *, int, int);
typedef int (*Seek)(int, int);

int GdipLoadImageFromDelegate_linux(void *header, GetBytes get, void *put, Seek seek, void *closer, void *size, void **image)
{
    static int (*load)(void *, GetBytes, void *, Seek, void *, void *, void **);
    static int (*load_file)(const unsigned short *, void **);
    if (!load) {
        load_file = dlsym(standin_real, "GdipLoadImageFromFile");
        load = dlsym(standin_real, "GdipLoadImageFromDelegate_linux");
    }
    int start = seek(0, SEEK_CUR);
    unsigned char first[2];
    if (start < 0) return load(header, get, put, seek, closer, size, image);
    if (get(first, 2, 0) != 2 || first[0] != 0xFF || first[1] != 0xD8) {
        seek(start, SEEK_SET);
        return load(header, get, put, seek, closer, size, image);
    }
    char name[] = "/tmp/gdiplus-jpeg-XXXXXX";
    int fd = mkstemp(name);
    if (fd < 0 || write(fd, first, 2) != 2) return 7; /* Win32Error */
    unsigned char buffer[65536];
    int count;
    while ((count = get(buffer, sizeof buffer, 0)) > 0)
        if (write(fd, buffer, count) != count) break;
    close(fd);
    unsigned short wide[sizeof name];
    for (size_t i = 0; i < sizeof name; i++) wide[i] = (unsigned char)name[i];
    int status = load_file(wide, image);
    unlink(name);
    return status;
}
