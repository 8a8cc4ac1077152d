/*
 * Stand-in for the game client, built as an executable named GVOnline.bin so that ScreenCheck's
 * Process.GetProcessesByName finds it. It opens a black window filling the screen at (0,0) and
 * draws, in the 80x11 strip that ScreenCheck reads (screen right - 80, screen bottom - 273), the
 * coordinate readout: the comma marker, x right-aligned in five digit cells from column 8 and y
 * right-aligned in four from column 44, each digit as the five sample pixels of its MOJI_INT
 * code. The ship follows a route file given as the argument, lines "ms x y" with ms counted
 * from this program's start: between two lines the position is interpolated linearly and
 * truncated, the last line holds to the end, and a line with x and y both -1 hides the readout
 * until the next line.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define CAPTURE_WIDTH 80
#define CAPTURE_HEIGHT 11
#define MAX_LINES 1000

/* Pixel index (row * 80 + column) of the marker and the value it must hold (ScreenCheck's
   checkbyte_list / 3 and cc_data_list). */
static const int marker_pixel[] = { 599, 600, 601, 678, 679, 680, 681, 682, 759, 760, 761, 762, 838, 839, 840, 841 };
static const int marker_value[] = { 0, 0, 0, 0, 255, 255, 255, 0, 0, 0, 255, 0, 0, 255, 255, 0 };
/* The five sample pixels inside a digit cell (CHECK_PIXEL_1..5) and the code of each digit. */
static const int sample_pixel[] = { 243, 321, 324, 402, 481 };
static const int moji_int[] = { 422, 532, 357, 361, 618, 405, 410, 276, 426, 425 };

static int route_ms[MAX_LINES], route_x[MAX_LINES], route_y[MAX_LINES];
static int route_count;

static void put(XImage *image, int pixel, int value)
{
    XPutPixel(image, pixel % CAPTURE_WIDTH, pixel / CAPTURE_WIDTH, (unsigned long)value * 0x010101);
}

/* Writes value right-aligned into cells column first_column + 6k, k < cells. */
static void put_number(XImage *image, int value, int first_column, int cells)
{
    int cell = cells - 1;
    do
    {
        int code = moji_int[value % 10];
        int k;
        for (k = 0; k < 5; k++)
        {
            int bits = (code >> (2 * (4 - k))) & 3;
            put(image, sample_pixel[k] + first_column + 6 * cell, bits == 2 ? 255 : bits == 1 ? 0 : 128);
        }
        value /= 10;
        cell--;
    } while (value > 0 && cell >= 0);
}

/* Position at ms; returns 0 where the readout is hidden. */
static int position(long ms, int *x, int *y)
{
    int i = 0;
    while (i + 1 < route_count && route_ms[i + 1] <= ms)
    {
        i++;
    }
    if (route_x[i] == -1 && route_y[i] == -1)
    {
        return 0;
    }
    *x = route_x[i];
    *y = route_y[i];
    if (i + 1 < route_count && ms > route_ms[i] && !(route_x[i + 1] == -1 && route_y[i + 1] == -1))
    {
        double f = (double)(ms - route_ms[i]) / (route_ms[i + 1] - route_ms[i]);
        *x = (int)(route_x[i] + (route_x[i + 1] - route_x[i]) * f);
        *y = (int)(route_y[i] + (route_y[i + 1] - route_y[i]) * f);
    }
    return 1;
}

static long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

int main(int argc, char **argv)
{
    FILE *file;
    Display *display;
    int screen, width, height, x, y, k;
    Window window;
    GC gc;
    XImage *image;
    long start;

    if (argc < 2 || (file = fopen(argv[1], "r")) == NULL)
    {
        fprintf(stderr, "usage: GVOnline.bin ROUTE (lines: ms x y)\n");
        return 2;
    }
    while (route_count < MAX_LINES
           && fscanf(file, "%d %d %d", &route_ms[route_count], &route_x[route_count], &route_y[route_count]) == 3)
    {
        route_count++;
    }
    fclose(file);
    if (route_count == 0)
    {
        fprintf(stderr, "%s: no route lines\n", argv[1]);
        return 2;
    }

    display = XOpenDisplay(NULL);
    if (display == NULL)
    {
        fprintf(stderr, "cannot open display\n");
        return 1;
    }
    start = now_ms();
    screen = DefaultScreen(display);
    width = DisplayWidth(display, screen);
    height = DisplayHeight(display, screen);
    window = XCreateSimpleWindow(display, RootWindow(display, screen), 0, 0, width, height, 0,
                                 BlackPixel(display, screen), BlackPixel(display, screen));
    XStoreName(display, window, "GVOnline.bin");
    XMapWindow(display, window);
    gc = XCreateGC(display, window, 0, NULL);
    image = XCreateImage(display, DefaultVisual(display, screen), DefaultDepth(display, screen), ZPixmap, 0,
                         calloc(CAPTURE_WIDTH * CAPTURE_HEIGHT, 4), CAPTURE_WIDTH, CAPTURE_HEIGHT, 32, 0);

    for (;;)
    {
        memset(image->data, 0, CAPTURE_WIDTH * CAPTURE_HEIGHT * 4);
        if (position(now_ms() - start, &x, &y))
        {
            for (k = 0; k < (int)(sizeof marker_pixel / sizeof marker_pixel[0]); k++)
            {
                put(image, marker_pixel[k], marker_value[k]);
            }
            put_number(image, x, 8, 5);
            put_number(image, y, 44, 4);
        }
        /* One request, so a capture never sees half a readout. */
        XPutImage(display, window, gc, image, 0, 0, width - CAPTURE_WIDTH, height - 273, CAPTURE_WIDTH, CAPTURE_HEIGHT);
        XFlush(display);
        usleep(5000);
    }
}
