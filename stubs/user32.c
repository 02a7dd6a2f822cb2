/* Stand-in for Windows' user32.dll on X11: the two functions that user32.getWindowsByTitle
   imports. The top-level windows are the root window's children, a window's handle is its X
   window id and its title is its WM_NAME (Chromium writes it as UTF-8, which XFetchName does
   not read). Built as libuser32.so beside the library's assembly:
   gcc -shared -fPIC -o libuser32.so user32.c -lX11 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>

typedef int (*WNDENUMPROC)(intptr_t hwnd, intptr_t lparam);

/* A window can close between the listing and the read; Xlib's default handler would exit. */
static int ignore_error(Display *display, XErrorEvent *error)
{
    return 0;
}

static Display *display(void)
{
    static Display *opened;
    if (!opened) {
        opened = XOpenDisplay(NULL);
        XSetErrorHandler(ignore_error);
    }
    return opened;
}

int EnumWindows(WNDENUMPROC callback, intptr_t lparam)
{
    Window root, parent, *children = NULL;
    unsigned int count, i;
    if (!display() || !XQueryTree(display(), DefaultRootWindow(display()), &root, &parent, &children, &count)) return 0;
    for (i = 0; i < count && callback((intptr_t)children[i], lparam); i++);
    if (children) XFree(children);
    return 1;
}

int GetWindowText(intptr_t hwnd, char *text, int max)
{
    XTextProperty name;
    int length = 0;
    if (max <= 0) return 0;
    if (display() && XGetWMName(display(), (Window)hwnd, &name) && name.value) {
        length = (int)name.nitems < max - 1 ? (int)name.nitems : max - 1;
        memcpy(text, name.value, length);
        XFree(name.value);
    }
    text[length] = 0;
    return length;
}
