/* Stand-in for user32.dll on Linux: the three calls NativeMethods declares, over X11. EnumWindows
   walks the root window's children, GetWindowTextW gives a window's name and ShowWindow with
   SW_HIDE (0) unmaps it. Built as libuser32.so beside the exe, where Mono finds it. */
#include <X11/Xlib.h>
#include <stdint.h>

typedef int (*EnumWindowsProc)(intptr_t window, intptr_t lParam);

/* A window that closes while it is looked at must not end the launcher. */
static int ignore_error(Display *display, XErrorEvent *error) { return 0; }

static Display *display(void)
{
    static Display *shared;
    if (!shared && (shared = XOpenDisplay(NULL))) XSetErrorHandler(ignore_error);
    return shared;
}

int EnumWindows(EnumWindowsProc callback, intptr_t lParam)
{
    Window root, parent, *children = NULL;
    unsigned int count, i;
    if (!display() || !XQueryTree(display(), DefaultRootWindow(display()), &root, &parent, &children, &count)) return 0;
    for (i = 0; i < count && callback(children[i], lParam); i++) {}
    if (children) XFree(children);
    return 1;
}

int GetWindowTextW(intptr_t window, uint16_t *text, int maxCount)
{
    char *name = NULL;
    int length = 0;
    if (maxCount <= 0) return 0;
    if (display() && XFetchName(display(), window, &name) && name)
        for (; name[length] && length < maxCount - 1; length++) text[length] = (unsigned char)name[length];
    text[length] = 0;
    if (name) XFree(name);
    return length;
}

int ShowWindow(intptr_t window, int command)
{
    if (command != 0 || !display()) return 0;
    XUnmapWindow(display(), window);
    XFlush(display());
    return 1;
}
