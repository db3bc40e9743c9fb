/*
 * Stand-in for the Windows desktop (user32.dll and gdi32.dll) over the X display, for running
 * Blur under Mono on Linux. Only the functions Blur imports are here. Window messages are
 * posted into the Mono WinForms loop as _SWF_PostMessageAtom client messages; hot keys are key
 * grabs on the root window; the clipboard viewer watches the CLIPBOARD selection's owner
 * (XFixes). X has no layered windows, so the drawing calls accept the call and succeed.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/Xfixes.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

typedef int (*EnumWindowsProc)(Window hwnd, intptr_t lparam);

#define WM_DRAWCLIPBOARD 0x0308
#define WM_HOTKEY 0x0312
#define MOD_ALT 0x1
#define MOD_CONTROL 0x2
#define MOD_SHIFT 0x4
#define MOD_WIN 0x8
#define MAX_HOTKEYS 16

struct hotkey { Window hwnd; int id; KeyCode code; unsigned int mods; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static Atom post_atom, active_atom;
static int xfixes_event_base = -1;
static Window clipboard_viewer;
static struct hotkey hotkeys[MAX_HOTKEYS];
static int hotkey_count;
static int (*previous_error_handler)(Display *, XErrorEvent *);

/* Errors on this connection (a window gone meanwhile) are ignored; others go to Mono's handler. */
static int on_error(Display *d, XErrorEvent *e)
{
    if (d == dpy || previous_error_handler == NULL)
        return 0;
    return previous_error_handler(d, e);
}

static void post(Window hwnd, long msg, long wparam, long lparam)
{
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.display = dpy;
    ev.xclient.window = hwnd;
    ev.xclient.message_type = post_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wparam;
    ev.xclient.data.l[3] = lparam;
    XSendEvent(dpy, hwnd, False, 0, &ev);
    XFlush(dpy);
}

static unsigned int lock_variants[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

/* What a window manager does on activation: raise, focus and name it the active window. */
static void activate(Window hwnd)
{
    XRaiseWindow(dpy, hwnd);
    XSetInputFocus(dpy, hwnd, RevertToParent, CurrentTime);
    XChangeProperty(dpy, DefaultRootWindow(dpy), active_atom, XA_WINDOW, 32, PropModeReplace, (unsigned char *)&hwnd, 1);
    XFlush(dpy);
}

static void *listen_loop(void *unused)
{
    (void)unused;
    for (;;) {
        pthread_mutex_lock(&lock);
        while (XPending(dpy)) {
            XEvent ev;
            XNextEvent(dpy, &ev);
            if (ev.type == KeyPress) {
                unsigned int mods = ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
                for (int i = 0; i < hotkey_count; i++)
                    if (hotkeys[i].code == ev.xkey.keycode && hotkeys[i].mods == mods)
                        post(hotkeys[i].hwnd, WM_HOTKEY, hotkeys[i].id, 0);
            } else if (ev.type == ClientMessage && ev.xclient.message_type == active_atom) {
                activate(ev.xclient.window);
            } else if (ev.type == xfixes_event_base + XFixesSelectionNotify && clipboard_viewer) {
                post(clipboard_viewer, WM_DRAWCLIPBOARD, 0, 0);
            }
        }
        pthread_mutex_unlock(&lock);
        usleep(20000);
    }
    return NULL;
}

/* Takes the lock, the first time opening the stand-in's own display connection and starting its
 * listening thread; 0, with the lock released, when there is no display. */
static int enter(void)
{
    pthread_mutex_lock(&lock);
    if (dpy == NULL) {
        dpy = XOpenDisplay(NULL);
        if (dpy == NULL) {
            pthread_mutex_unlock(&lock);
            return 0;
        }
        previous_error_handler = XSetErrorHandler(on_error);
        post_atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
        active_atom = XInternAtom(dpy, "_NET_ACTIVE_WINDOW", False);
        /* Activation requests (_NET_ACTIVE_WINDOW client messages) reach the root's listeners. */
        XSelectInput(dpy, DefaultRootWindow(dpy), SubstructureNotifyMask);
        int error_base;
        if (XFixesQueryExtension(dpy, &xfixes_event_base, &error_base))
            XFixesSelectSelectionInput(dpy, DefaultRootWindow(dpy), XInternAtom(dpy, "CLIPBOARD", False),
                                       XFixesSetSelectionOwnerNotifyMask);
        pthread_t thread;
        pthread_create(&thread, NULL, listen_loop, NULL);
        pthread_detach(thread);
    }
    return 1;
}

static void leave(void)
{
    XFlush(dpy);
    pthread_mutex_unlock(&lock);
}

/* Windows virtual-key codes to X key symbols. */
static KeySym keysym_of(unsigned int vk)
{
    if (vk >= 'A' && vk <= 'Z')
        return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9')
        return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x87)
        return XK_F1 + (vk - 0x70);
    switch (vk) {
    case 0x08: return XK_BackSpace;
    case 0x09: return XK_Tab;
    case 0x0D: return XK_Return;
    case 0x13: return XK_Pause;
    case 0x14: return XK_Caps_Lock;
    case 0x1B: return XK_Escape;
    case 0x20: return XK_space;
    case 0x21: return XK_Prior;
    case 0x22: return XK_Next;
    case 0x23: return XK_End;
    case 0x24: return XK_Home;
    case 0x25: return XK_Left;
    case 0x26: return XK_Up;
    case 0x27: return XK_Right;
    case 0x28: return XK_Down;
    case 0x2D: return XK_Insert;
    case 0x2E: return XK_Delete;
    case 0x91: return XK_Scroll_Lock;
    }
    return NoSymbol;
}

int RegisterHotKey(Window hwnd, int id, unsigned int modifiers, unsigned int vk)
{
    if (!enter())
        return 0;
    KeySym sym = keysym_of(vk);
    KeyCode code = sym == NoSymbol ? 0 : XKeysymToKeycode(dpy, sym);
    if (code == 0 || hotkey_count == MAX_HOTKEYS) {
        leave();
        return 0;
    }
    unsigned int mods = 0;
    if (modifiers & MOD_ALT) mods |= Mod1Mask;
    if (modifiers & MOD_CONTROL) mods |= ControlMask;
    if (modifiers & MOD_SHIFT) mods |= ShiftMask;
    if (modifiers & MOD_WIN) mods |= Mod4Mask;
    for (int i = 0; i < 4; i++)
        XGrabKey(dpy, code, mods | lock_variants[i], DefaultRootWindow(dpy), False, GrabModeAsync, GrabModeAsync);
    hotkeys[hotkey_count++] = (struct hotkey){ hwnd, id, code, mods };
    leave();
    return 1;
}

int UnregisterHotKey(Window hwnd, int id)
{
    if (!enter())
        return 0;
    int found = 0;
    for (int i = 0; i < hotkey_count; i++) {
        if (hotkeys[i].hwnd != hwnd || hotkeys[i].id != id)
            continue;
        for (int v = 0; v < 4; v++)
            XUngrabKey(dpy, hotkeys[i].code, hotkeys[i].mods | lock_variants[v], DefaultRootWindow(dpy));
        hotkeys[i--] = hotkeys[--hotkey_count];
        found = 1;
    }
    leave();
    return found;
}

/* Joins the window to the clipboard viewers: it gets WM_DRAWCLIPBOARD at each change. */
Window SetClipboardViewer(Window hwnd)
{
    if (enter()) {
        clipboard_viewer = hwnd;
        leave();
    }
    return 0;
}

int ChangeClipboardChain(Window remove, Window next)
{
    (void)next;
    pthread_mutex_lock(&lock);
    if (clipboard_viewer == remove)
        clipboard_viewer = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

intptr_t SendMessage(Window hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    if (hwnd == 0 || !enter())
        return 0;
    post(hwnd, msg, wparam, lparam);
    leave();
    return 0;
}

int EnumWindows(EnumWindowsProc callback, intptr_t lparam)
{
    if (!enter())
        return 0;
    Window root, parent, *children = NULL;
    unsigned int count = 0;
    XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &count);
    leave();
    /* Top of the stacking order first, as Windows lists them. */
    for (unsigned int i = count; i > 0; i--)
        if (!callback(children[i - 1], lparam))
            break;
    if (children)
        XFree(children);
    return 1;
}

int GetWindowText(Window hwnd, uint16_t *buffer, int max)
{
    if (max <= 0 || !enter())
        return 0;
    Atom type;
    int format;
    unsigned long items, after;
    unsigned char *name = NULL;
    XGetWindowProperty(dpy, hwnd, XInternAtom(dpy, "_NET_WM_NAME", False), 0, 1024, False,
                       XInternAtom(dpy, "UTF8_STRING", False), &type, &format, &items, &after, &name);
    if (name == NULL)
        XGetWindowProperty(dpy, hwnd, XA_WM_NAME, 0, 1024, False, AnyPropertyType, &type, &format, &items, &after, &name);
    leave();

    /* UTF-8 to UTF-16, as much as fits with its terminating zero. */
    int length = 0;
    for (unsigned char *p = name; p && *p && length < max - 1; ) {
        unsigned int c = *p++;
        if (c >= 0xC0) {
            int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
            c &= 0x3F >> extra;
            while (extra-- && (*p & 0xC0) == 0x80)
                c = (c << 6) | (*p++ & 0x3F);
        }
        if (c >= 0x10000) {
            if (length + 2 > max - 1)
                break;
            c -= 0x10000;
            buffer[length++] = 0xD800 + (c >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        buffer[length++] = c;
    }
    buffer[length] = 0;
    if (name)
        XFree(name);
    return length;
}

int IsWindowVisible(Window hwnd)
{
    XWindowAttributes attributes;
    int visible = 0;
    if (enter()) {
        if (XGetWindowAttributes(dpy, hwnd, &attributes))
            visible = attributes.map_state == IsViewable;
        leave();
    }
    return visible;
}

/* The first item of a 32-bit window property, 0 when the window has none. */
static unsigned long property_value(Window hwnd, const char *name, Atom type)
{
    unsigned long value = 0;
    if (enter()) {
        Atom actual;
        int format;
        unsigned long items, after;
        unsigned char *data = NULL;
        if (XGetWindowProperty(dpy, hwnd, XInternAtom(dpy, name, False), 0, 1, False, type, &actual, &format,
                               &items, &after, &data) == Success && data && items == 1)
            value = *(unsigned long *)data;
        if (data)
            XFree(data);
        leave();
    }
    return value;
}

/* The process id from _NET_WM_PID, 0 when the window has none; returns it as the thread id too. */
unsigned int GetWindowThreadProcessId(Window hwnd, unsigned int *process_id)
{
    unsigned int pid = property_value(hwnd, "_NET_WM_PID", XA_CARDINAL);
    if (process_id)
        *process_id = pid;
    return pid;
}

Window GetForegroundWindow(void)
{
    Window focus = 0;
    int revert;
    if (enter()) {
        XGetInputFocus(dpy, &focus, &revert);
        leave();
    }
    return focus > PointerRoot ? focus : 0;
}

int SetForegroundWindow(Window hwnd)
{
    if (hwnd == 0 || !enter())
        return 0;
    activate(hwnd);
    leave();
    return 1;
}

/* Minimised: the window's WM_STATE says IconicState. */
int IsIconic(Window hwnd)
{
    return property_value(hwnd, "WM_STATE", AnyPropertyType) == IconicState;
}

/* Blur only restores minimised windows with it: map and raise. */
int ShowWindow(Window hwnd, int command)
{
    (void)command;
    if (!enter())
        return 0;
    XMapRaised(dpy, hwnd);
    leave();
    return 1;
}

/* Drawing: X has no layered windows, so these accept the call and report success. */
void *GetDC(Window hwnd) { (void)hwnd; return (void *)1; }
int ReleaseDC(Window hwnd, void *dc) { (void)hwnd; (void)dc; return 1; }
int UpdateLayeredWindow(Window hwnd, void *dst, void *point, void *size, void *src, void *src_point,
                        unsigned int key, void *blend, unsigned int flags)
{
    (void)hwnd; (void)dst; (void)point; (void)size; (void)src; (void)src_point; (void)key; (void)blend; (void)flags;
    return 1;
}
void *CreateCompatibleDC(void *dc) { (void)dc; return (void *)1; }
void *SelectObject(void *dc, void *object) { (void)dc; return object; }
int DeleteObject(void *object) { (void)object; return 1; }
int DeleteDC(void *dc) { (void)dc; return 1; }
