/* Stand-in for user32.dll's FindWindow and PostMessage on Linux, for Mono's DllImport: a window is
 * a top-level X11 window on $DISPLAY found by its title, and a posted message is an X11
 * ClientMessage (type "WM_POSTMESSAGE", format 32) carrying msg, wParam and lParam. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>

static Window find(Display *d, Window w, const char *title)
{
    char *name = NULL;
    if (XFetchName(d, w, &name) && name) {
        int same = strcmp(name, title) == 0;
        XFree(name);
        if (same)
            return w;
    }
    Window root, parent, *children = NULL, found = 0;
    unsigned int n = 0;
    if (XQueryTree(d, w, &root, &parent, &children, &n)) {
        for (unsigned int i = 0; i < n && !found; i++)
            found = find(d, children[i], title);
        if (children)
            XFree(children);
    }
    return found;
}

intptr_t FindWindow(const char *className, const char *title)
{
    Display *d = title ? XOpenDisplay(NULL) : NULL;
    if (!d)
        return 0;
    Window w = find(d, DefaultRootWindow(d), title);
    XCloseDisplay(d);
    return (intptr_t)w;
}

int PostMessage(intptr_t hwnd, int msg, int wParam, int lParam)
{
    Display *d = hwnd ? XOpenDisplay(NULL) : NULL;
    if (!d)
        return 0;
    XEvent e;
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.window = (Window)hwnd;
    e.xclient.message_type = XInternAtom(d, "WM_POSTMESSAGE", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = msg;
    e.xclient.data.l[1] = wParam;
    e.xclient.data.l[2] = lParam;
    Status ok = XSendEvent(d, (Window)hwnd, False, NoEventMask, &e);
    XCloseDisplay(d);
    return ok != 0;
}
