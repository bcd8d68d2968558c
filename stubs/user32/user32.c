/* Stand-in for Windows' user32.dll, built as libuser32.so for Mono's DllImport("user32.dll"): the
 * window calls DesktopUtils makes, over the X display (libX11) and its X-Resource extension. */
#include <X11/Xlib.h>
#include <X11/extensions/XRes.h>
#include <stdint.h>

typedef int (*WNDENUMPROC)(intptr_t hWnd, intptr_t lParam);

static int IgnoreError(Display *display, XErrorEvent *error)
{
    return 0;
}

/* A connection of its own; errors on windows that close meanwhile are ignored while a call runs. */
static Display *Open(XErrorHandler *previous)
{
    static Display *display;
    if (!display)
        display = XOpenDisplay(NULL);
    *previous = XSetErrorHandler(IgnoreError);
    return display;
}

static void Close(Display *display, XErrorHandler previous)
{
    if (display)
        XSync(display, False);
    XSetErrorHandler(previous);
}

/* The top-level windows of the display, whatever desktop is asked for, until the callback says stop. */
int EnumDesktopWindows(intptr_t desktop, WNDENUMPROC callback, intptr_t lParam)
{
    XErrorHandler previous;
    Display *display = Open(&previous);
    Window root, parent, *children = NULL;
    unsigned int count = 0, i;
    int ok = display && XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count);
    Close(display, previous);
    for (i = 0; ok && i < count && callback((intptr_t)children[i], lParam); i++)
        ;
    if (children)
        XFree(children);
    return ok;
}

/* Mapped and viewable. */
int IsWindowVisible(intptr_t hWnd)
{
    XErrorHandler previous;
    Display *display = Open(&previous);
    XWindowAttributes attributes;
    int visible = display && XGetWindowAttributes(display, (Window)hWnd, &attributes) && attributes.map_state == IsViewable;
    Close(display, previous);
    return visible;
}

/* The process id of the window's client; X has no thread ids, so the process id is returned for both. */
uint32_t GetWindowThreadProcessId(intptr_t hWnd, uint32_t *processId)
{
    XErrorHandler previous;
    Display *display = Open(&previous);
    XResClientIdSpec spec = { (XID)hWnd, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *values = NULL;
    long count = 0, i;
    uint32_t pid = 0;
    if (display && XResQueryClientIds(display, 1, &spec, &count, &values) == Success)
    {
        for (i = 0; i < count; i++)
            if (XResGetClientIdType(&values[i]) == XRES_CLIENT_ID_PID)
                pid = (uint32_t)XResGetClientPid(&values[i]);
        XResClientIdsDestroy(count, values);
    }
    Close(display, previous);
    if (processId)
        *processId = pid;
    return pid;
}
