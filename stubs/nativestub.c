/*
 * Stand-in for the Windows calls that NativeUtility makes, for Mono on Linux/X11:
 * User32.dll's ScrollWindowEx and caret functions, and msvcrt.dll's _controlfp.
 * NativeUtility.dll.config maps those DLL names to this library.
 * - ScrollWindowEx makes X repaint the scrolled rectangle of the window whose id Mono gives as
 *   Control.Handle (the program redraws it in its paint handler).
 * - The caret calls stand in for the system caret (a device): they keep its state, draw nothing.
 * - _controlfp keeps the calling thread's floating-point control word.
 */
#include <X11/Xlib.h>
#include <pthread.h>

typedef struct { int left, top, right, bottom; } RECT;

enum { SW_INVALIDATE = 0x0002, RESULT_ERROR = 0, RESULT_SIMPLEREGION = 2 };

static Display *display;
static pthread_mutex_t display_lock = PTHREAD_MUTEX_INITIALIZER;

int ScrollWindowEx(unsigned long hwnd, int dx, int dy, const RECT *scroll, const RECT *clip,
                   void *update_region, RECT *update, int flags)
{
    const RECT *area = clip ? clip : scroll;
    int ok;
    (void)dx; (void)dy; (void)update_region;
    pthread_mutex_lock(&display_lock);
    if (!display)
        display = XOpenDisplay(NULL);
    ok = display != NULL;
    if (ok && (flags & SW_INVALIDATE)) {
        if (!area)
            XClearArea(display, hwnd, 0, 0, 0, 0, True);
        else if (area->right > area->left && area->bottom > area->top)
            XClearArea(display, hwnd, area->left, area->top, area->right - area->left,
                       area->bottom - area->top, True);
        XFlush(display);
    }
    pthread_mutex_unlock(&display_lock);
    if (update && area)
        *update = *area;
    return ok ? RESULT_SIMPLEREGION : RESULT_ERROR;
}

static struct { unsigned long hwnd; int width, height, x, y, shown; } caret;

int CreateCaret(unsigned long hwnd, void *bitmap, int width, int height)
{
    (void)bitmap;
    caret.hwnd = hwnd;
    caret.width = width;
    caret.height = height;
    caret.shown = 0;
    return 1;
}

int DestroyCaret(void)
{
    caret.hwnd = 0;
    caret.shown = 0;
    return 1;
}

int ShowCaret(unsigned long hwnd)
{
    if (hwnd && hwnd != caret.hwnd)
        return 0;
    caret.shown = 1;
    return 1;
}

int HideCaret(unsigned long hwnd)
{
    if (hwnd && hwnd != caret.hwnd)
        return 0;
    caret.shown = 0;
    return 1;
}

int SetCaretPos(int x, int y)
{
    caret.x = x;
    caret.y = y;
    return 1;
}

/* Default word: round to nearest, 53-bit precision, all exceptions masked. */
static __thread unsigned int control_word = 0x0009001F;

unsigned int _controlfp(unsigned int val, unsigned int mask)
{
    control_word = (control_word & ~mask) | (val & mask);
    return control_word;
}
