/*
 * STAND-IN for the Windows native API (user32, gdi32, Msimg32), which Linux lacks.
 * brariZa's desktop branches import these functions; brariZa.dll.config sends those DLL names
 * here under Mono. There is no Windows GDI or window manager behind it: drawing calls draw
 * nothing and report success, window calls act on no real window, so that the callers go on.
 * Handles given out are small counters, never real objects.
 */
#include <stdint.h>
#include <string.h>

typedef intptr_t HANDLE;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef int (*WNDPROC)(HANDLE, int, int, int);

static intptr_t next_handle = 0x100;
static HANDLE new_handle(void) { return next_handle++; }

/* No display device context can be had: GetDC fails with NULL, as Windows does. */
HANDLE GetDC(HANDLE hwnd) { return 0; }
/* Gives back a device context; none was given out, so there is nothing to free. */
int ReleaseDC(HANDLE hwnd, HANDLE hdc) { return hdc != 0; }

/* gdi32 */
int RoundRect(HANDLE hdc, int l, int t, int r, int b, int w, int h) { return 1; }
HANDLE CreateSolidBrush(int color) { return new_handle(); }
HANDLE CreatePen(int style, int width, int color) { return new_handle(); }
HANDLE GetStockObject(int object) { return new_handle(); }
HANDLE SelectObject(HANDLE hdc, HANDLE object) { return 0; }
int DeleteObject(HANDLE object) { return 1; }
int Ellipse(HANDLE hdc, int l, int t, int r, int b) { return 1; }
int BitBlt(HANDLE dest, int x, int y, int w, int h, HANDLE src, int sx, int sy, uint32_t rop) { return 1; }
int GdiAlphaBlend(HANDLE dest, int x, int y, int w, int h, HANDLE src, int sx, int sy, int sw, int sh, uint32_t blend) { return 1; }

/* Msimg32 */
int GradientFill(HANDLE hdc, void *vertex, uint32_t nvertex, void *mesh, uint32_t nmesh, uint32_t mode) { return 1; }

/* user32 */
#define MAX_MESSAGES 64
static uint16_t message_names[MAX_MESSAGES][64];
static int message_count = 0;

/* Each distinct name gets its own message number from 0xC000 on, the same number every time. */
int RegisterWindowMessageW(const uint16_t *name)
{
    int i, n = 0;
    while (name[n] && n < 63) n++;
    for (i = 0; i < message_count; i++)
        if (memcmp(message_names[i], name, n * 2) == 0 && message_names[i][n] == 0)
            return 0xC000 + i;
    if (message_count == MAX_MESSAGES) return 0;
    memcpy(message_names[message_count], name, n * 2);
    message_names[message_count][n] = 0;
    return 0xC000 + message_count++;
}

/* No window calls the new procedure; the previous one given back is none. */
HANDLE SetWindowLongW(HANDLE hwnd, int index, WNDPROC proc) { return 0; }
int CallWindowProcW(WNDPROC proc, HANDLE hwnd, int msg, int wparam, int lparam) { return proc ? proc(hwnd, msg, wparam, lparam) : 0; }
int SendMessageW(HANDLE hwnd, int msg, int wparam, int lparam) { return 0; }
HANDLE GetForegroundWindow(void) { return 1; }
/* The foreground window is taken to fill a 240 x 320 screen, the device size the forms are made for. */
int GetWindowRect(HANDLE hwnd, RECT *rect) { rect->left = 0; rect->top = 0; rect->right = 240; rect->bottom = 320; return 1; }
int MessageBeep(int type) { return 1; }
