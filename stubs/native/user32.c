/* Stand-in for the user32.dll functions that the capture parts call through DllImport (Windows'
   desktop is not here). They answer as a desktop on which no window of another program, no
   clipboard owner and no device of the kind asked for exists: no window is found (NULL), window
   calls fail (FALSE / 0), input is accepted and goes nowhere, and a device notification is
   registered under a handle of its own. The windows of the parts themselves are Mono's and are
   not touched here. Plain names take UTF-8 (Mono's Ansi and Auto), names ending in W UTF-16. */
#include <stddef.h>

typedef void *HWND;
typedef struct { int x, y; } POINT;

HWND GetDesktopWindow(void) { return (HWND)0x10010; }  /* the desktop always exists */
HWND GetForegroundWindow(void) { return NULL; }
int SetForegroundWindow(HWND hwnd) { return 0; }
int ShowWindow(HWND hwnd, int command) { return 0; }  /* "was not visible" */
HWND SetFocus(HWND hwnd) { return NULL; }
HWND GetParent(HWND hwnd) { return NULL; }
HWND WindowFromPoint(POINT point) { return NULL; }
int GetClientRect(HWND hwnd, void *rect) { return 0; }
int ClientToScreen(HWND hwnd, POINT *point) { return 0; }
int MapWindowPoints(HWND from, HWND to, void *points, unsigned count) { return 0; }
long SendMessage(HWND hwnd, unsigned message, size_t wparam, size_t lparam) { return 0; }
long SendMessageW(HWND hwnd, unsigned message, size_t wparam, size_t lparam) { return 0; }
int PostMessage(HWND hwnd, unsigned message, size_t wparam, size_t lparam) { return 0; }
int PostMessageW(HWND hwnd, unsigned message, size_t wparam, size_t lparam) { return 0; }

/* Window search: there are no windows of other programs to find or enumerate. */
HWND FindWindow(const char *class_name, const char *title) { return NULL; }
HWND FindWindowW(const unsigned short *class_name, const unsigned short *title) { return NULL; }
HWND FindWindowEx(HWND parent, HWND after, const char *class_name, const char *title) { return NULL; }
HWND FindWindowExW(HWND parent, HWND after, const unsigned short *class_name, const unsigned short *title) { return NULL; }
int EnumWindows(int (*callback)(HWND, void *), void *data) { return 1; }

int GetWindowText(HWND hwnd, char *text, int size)
{
    if (text && size > 0) text[0] = 0;
    return 0;
}

int GetWindowTextW(HWND hwnd, unsigned short *text, int size)
{
    if (text && size > 0) text[0] = 0;
    return 0;
}

/* Input: accepted by the desktop, reaching no window. */
unsigned SendInput(unsigned count, void *inputs, int size) { return count; }
void keybd_event(unsigned char key, unsigned char scan, unsigned flags, size_t extra) { }
void mouse_event(unsigned flags, unsigned x, unsigned y, unsigned data, size_t extra) { }

/* Clipboard: there is none to open, so nothing is put on it. */
int OpenClipboard(HWND owner) { return 0; }
int CloseClipboard(void) { return 0; }
int EmptyClipboard(void) { return 0; }
void *SetClipboardData(unsigned format, void *data) { return NULL; }
void *CopyImage(void *image, unsigned type, int width, int height, unsigned flags) { return NULL; }

/* Device notifications: registered (nothing will arrive), each under a handle of its own. */
static size_t notifications;
void *RegisterDeviceNotification(void *recipient, void *filter, unsigned flags) { return (void *)(0x20000 + ++notifications); }
void *RegisterDeviceNotificationW(void *recipient, void *filter, unsigned flags) { return RegisterDeviceNotification(recipient, filter, flags); }
int UnregisterDeviceNotification(void *handle) { return handle != NULL; }
