/*
 * Stand-in for Windows' user32.dll on Linux with X11, built as libuser32.so, where Mono looks for
 * the DllImport("user32.dll") calls of Ctrlvc.Core.NativeMethods. Only the members NativeMethods
 * declares are here, doing the real work on X11: the clipboard listener with XFixes, the global
 * hotkey with XGrabKey, the focus with XGetInputFocus/XSetInputFocus and key presses with XTest.
 * Window messages reach Mono's WinForms windows as an X ClientMessage of the atom
 * _SWF_PostMessageAtom, which Mono hands to that window's WndProc as a posted message.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/Xfixes.h>
#include <X11/extensions/XTest.h>
#include <pthread.h>
#include <stdint.h>

#define WM_ACTIVATE 0x0006
#define WA_ACTIVE 1
#define WM_HOTKEY 0x0312
#define WM_CLIPBOARDUPDATE 0x031D
#define MOD_ALT 0x1
#define MOD_CONTROL 0x2
#define MOD_SHIFT 0x4
#define MOD_WIN 0x8
#define VK_CONTROL 0x11
#define KEYEVENTF_KEYUP 0x2
#define MAX_ENTRIES 64
#define SAME_CHANGE_MS 50

typedef struct {
    Window hwnd;
    int id;
    KeyCode code;
    unsigned int mask;
} Hotkey;

/* One connection of our own, read by one thread of our own, so nothing waits on Mono's. */
static Display *dpy;
static Window root;
static Atom post_atom;
static int fixes_event_base;
static unsigned int sequence;
static Time last_taken;
static Window listeners[MAX_ENTRIES];
static int listener_count;
static Hotkey hotkeys[MAX_ENTRIES];
static int hotkey_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static int (*previous_handler)(Display *, XErrorEvent *);
static int trapped_error;

/* Windows ignores Caps Lock and Num Lock for hotkeys, so each grab is made with both on and off. */
static const unsigned int lock_masks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static void post(Window hwnd, long msg, long wparam)
{
    XEvent ev = { 0 };
    ev.xclient.type = ClientMessage;
    ev.xclient.window = hwnd;
    ev.xclient.message_type = post_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wparam;
    XSendEvent(dpy, hwnd, False, NoEventMask, &ev);
    XFlush(dpy);
}

static void *read_events(void *unused)
{
    (void)unused;
    for (;;) {
        XEvent ev;
        XNextEvent(dpy, &ev);
        pthread_mutex_lock(&lock);
        if (ev.type == fixes_event_base + XFixesSelectionNotify) {
            /* A program that copies may take the selection several times at once (Mono empties
               it, then takes it once per format): as on Windows, that is one change. */
            Time taken = ((XFixesSelectionNotifyEvent *)&ev)->selection_timestamp;
            if (sequence == 0 || taken - last_taken > SAME_CHANGE_MS) {
                sequence++;
                for (int i = 0; i < listener_count; i++)
                    post(listeners[i], WM_CLIPBOARDUPDATE, 0);
            }
            last_taken = taken;
        } else if (ev.type == KeyPress) {
            unsigned int state = ev.xkey.state & ~(LockMask | Mod2Mask);
            for (int i = 0; i < hotkey_count; i++)
                if (hotkeys[i].code == ev.xkey.keycode && hotkeys[i].mask == state)
                    post(hotkeys[i].hwnd, WM_HOTKEY, hotkeys[i].id);
        }
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

static void open_display(void)
{
    XInitThreads();
    dpy = XOpenDisplay(NULL);
    if (!dpy)
        return;
    root = DefaultRootWindow(dpy);
    post_atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
    int error_base;
    XFixesQueryExtension(dpy, &fixes_event_base, &error_base);
    XFixesSelectSelectionInput(dpy, root, XInternAtom(dpy, "CLIPBOARD", False),
                               XFixesSetSelectionOwnerNotifyMask);
    XFlush(dpy);
    pthread_t thread;
    pthread_create(&thread, NULL, read_events, NULL);
    pthread_detach(thread);
}

static int connected(void)
{
    pthread_once(&once, open_display);
    return dpy != NULL;
}

static KeyCode keycode_of(unsigned int vk)
{
    KeySym sym = vk == VK_CONTROL ? XK_Control_L : (vk >= 'A' && vk <= 'Z') ? XK_a + (vk - 'A') : NoSymbol;
    return XKeysymToKeycode(dpy, sym);
}

uint32_t GetClipboardSequenceNumber(void)
{
    connected();
    return sequence;
}

int AddClipboardFormatListener(void *hwnd)
{
    if (!connected())
        return 0;
    pthread_mutex_lock(&lock);
    int added = listener_count < MAX_ENTRIES;
    if (added)
        listeners[listener_count++] = (Window)hwnd;
    pthread_mutex_unlock(&lock);
    return added;
}

int RemoveClipboardFormatListener(void *hwnd)
{
    if (!connected())
        return 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < listener_count; i++)
        if (listeners[i] == (Window)hwnd)
            listeners[i--] = listeners[--listener_count];
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Notes the errors of our own requests; every other error goes on to Mono's handler. */
static int on_error(Display *display, XErrorEvent *error)
{
    if (display != dpy)
        return previous_handler ? previous_handler(display, error) : 0;
    trapped_error = error->error_code;
    return 0;
}

/* Called under the lock around requests that may fail, such as a grab that another client holds
   (BadAccess) or the focus on a window that is gone; untrap_errors returns the error, or Success. */
static void trap_errors(void)
{
    XSync(dpy, False);
    trapped_error = Success;
    previous_handler = XSetErrorHandler(on_error);
}

static int untrap_errors(void)
{
    XSync(dpy, False);
    XSetErrorHandler(previous_handler);
    return trapped_error;
}

static void grab(KeyCode code, unsigned int mask, int on)
{
    for (int i = 0; i < 4; i++) {
        if (on)
            XGrabKey(dpy, code, mask | lock_masks[i], root, False, GrabModeAsync, GrabModeAsync);
        else
            XUngrabKey(dpy, code, mask | lock_masks[i], root);
    }
}

/* As on Windows, a combination already registered, here or by another program, is refused. */
int RegisterHotKey(void *hwnd, int id, uint32_t modifiers, uint32_t vk)
{
    if (!connected() || hotkey_count == MAX_ENTRIES)
        return 0;
    Hotkey hotkey = { (Window)hwnd, id, keycode_of(vk),
                      (modifiers & MOD_CONTROL ? ControlMask : 0) | (modifiers & MOD_SHIFT ? ShiftMask : 0) |
                      (modifiers & MOD_ALT ? Mod1Mask : 0) | (modifiers & MOD_WIN ? Mod4Mask : 0) };
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hotkey_count; i++) {
        if (hotkeys[i].code == hotkey.code && hotkeys[i].mask == hotkey.mask) {
            pthread_mutex_unlock(&lock);
            return 0;
        }
    }
    trap_errors();
    grab(hotkey.code, hotkey.mask, 1);
    int refused = untrap_errors() != Success;
    if (refused)
        grab(hotkey.code, hotkey.mask, 0);
    else
        hotkeys[hotkey_count++] = hotkey;
    XFlush(dpy);
    pthread_mutex_unlock(&lock);
    return !refused;
}

int UnregisterHotKey(void *hwnd, int id)
{
    if (!connected())
        return 0;
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hotkey_count; i++) {
        if (hotkeys[i].hwnd == (Window)hwnd && hotkeys[i].id == id) {
            grab(hotkeys[i].code, hotkeys[i].mask, 0);
            hotkeys[i--] = hotkeys[--hotkey_count];
            found = 1;
        }
    }
    XFlush(dpy);
    pthread_mutex_unlock(&lock);
    return found;
}

void *GetForegroundWindow(void)
{
    if (!connected())
        return NULL;
    Window focus, root_return, child = None;
    int revert, x, y;
    unsigned int mask;
    XGetInputFocus(dpy, &focus, &revert);
    /* Without a window manager the focus follows the pointer (PointerRoot): the window in front
       is then the top-level window under the pointer. */
    if (focus == PointerRoot && XQueryPointer(dpy, root, &root_return, &child, &x, &y, &x, &y, &mask) && child != None)
        focus = child;
    return (void *)focus;
}

int SetForegroundWindow(void *hwnd)
{
    if (!connected())
        return 0;
    pthread_mutex_lock(&lock);
    trap_errors();
    XSetInputFocus(dpy, (Window)hwnd, RevertToParent, CurrentTime);
    /* PointerRoot and None are focus modes, not windows. A window is raised and, as Windows does,
       sent WM_ACTIVATE, on which a WinForms form gives the focus back to its active control. */
    if ((Window)hwnd > PointerRoot) {
        XRaiseWindow(dpy, (Window)hwnd);
        post((Window)hwnd, WM_ACTIVATE, WA_ACTIVE);
    }
    int failed = untrap_errors() != Success;
    pthread_mutex_unlock(&lock);
    return !failed;
}

void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extra)
{
    (void)scan;
    (void)extra;
    if (!connected())
        return;
    XTestFakeKeyEvent(dpy, keycode_of(vk), !(flags & KEYEVENTF_KEYUP), CurrentTime);
    XFlush(dpy);
}
