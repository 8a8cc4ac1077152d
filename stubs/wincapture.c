/*
 * Stand-in for the Windows calls that ScreenCheck makes (user32.dll: GetDC, ReleaseDC,
 * GetClientRect, ClientToScreen; gdi32.dll: BitBlt), for Mono on Linux. It does the real work
 * on the X display named by DISPLAY. Handle 0 stands for the whole screen, as GetDC(NULL) does
 * on Windows: under Mono Process.MainWindowHandle is always 0, so that is the only handle
 * ScreenCheck ever passes. A "DC" from GetDC is an X connection; the destination DC that BitBlt
 * gets is what Mono's Graphics.GetHdc returns, a libgdiplus GpGraphics pointer.
 * dol_speed.exe.config beside the exe maps user32.dll and gdi32.dll to this library.
 */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

/* libgdiplus (flat GDI+ API) */
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
extern int GdipDrawImageI(void *graphics, void *image, int x, int y);
extern int GdipDisposeImage(void *image);
extern int GdipGetDC(void *graphics, void **hdc);
extern int GdipReleaseDC(void *graphics, void *hdc);

#define PixelFormat32bppRGB 0x00022009

intptr_t GetDC(intptr_t hwnd)
{
    return (intptr_t)XOpenDisplay(NULL);
}

intptr_t ReleaseDC(intptr_t hwnd, intptr_t hdc)
{
    if (hdc == 0)
    {
        return 0;
    }
    XCloseDisplay((Display *)hdc);
    return 1;
}

int GetClientRect(intptr_t hwnd, RECT *rect)
{
    Display *display = XOpenDisplay(NULL);
    if (display == NULL)
    {
        return 0;
    }
    rect->left = 0;
    rect->top = 0;
    rect->right = DisplayWidth(display, DefaultScreen(display));
    rect->bottom = DisplayHeight(display, DefaultScreen(display));
    XCloseDisplay(display);
    return 1;
}

/* The screen's client area starts at the screen's origin. */
int ClientToScreen(intptr_t hwnd, POINT *point)
{
    return 1;
}

/* Copies the source rectangle of the screen into the destination Graphics at (x, y). */
int BitBlt(void *dest_dc, int x, int y, int width, int height, intptr_t src_dc, int x_src, int y_src, int rop)
{
    Display *display = (Display *)src_dc;
    int screen;
    XImage *image;
    uint32_t *pixels;
    void *bitmap = NULL;
    void *again = NULL;
    int row, col, status;

    if (display == NULL)
    {
        return 0;
    }
    screen = DefaultScreen(display);
    /* Xlib ends the process on a failed XGetImage, so a rectangle off the screen fails here. */
    if (x_src < 0 || y_src < 0 || width <= 0 || height <= 0
        || x_src + width > DisplayWidth(display, screen) || y_src + height > DisplayHeight(display, screen))
    {
        return 0;
    }
    image = XGetImage(display, RootWindow(display, screen), x_src, y_src, width, height, AllPlanes, ZPixmap);
    if (image == NULL)
    {
        return 0;
    }
    pixels = malloc((size_t)width * height * 4);
    for (row = 0; row < height; row++)
    {
        for (col = 0; col < width; col++)
        {
            pixels[row * width + col] = (uint32_t)XGetPixel(image, col, row) | 0xff000000u;
        }
    }
    XDestroyImage(image);

    status = GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppRGB, (unsigned char *)pixels, &bitmap);
    if (status == 0)
    {
        /* GetHdc left the Graphics busy; free it for the draw, then take the DC back for ReleaseHdc. */
        GdipReleaseDC(dest_dc, dest_dc);
        status = GdipDrawImageI(dest_dc, bitmap, x, y);
        GdipGetDC(dest_dc, &again);
        GdipDisposeImage(bitmap);
    }
    free(pixels);
    return status == 0;
}
