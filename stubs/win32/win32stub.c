/*
 * Stand-in for the few Windows API functions (user32, kernel32, gdi32) that the add-in and the
 * other stand-ins import. Mono maps those DLL names here through the <dllmap> entries of the
 * assemblies' .dll.config files. Windows made with CreateWindowEx are plain entries in a table
 * (a handle and a class name); WM_CREATE and WM_DESTROY of those windows go to the hooks that
 * SetWindowsHookEx installed, the way Windows passes them to WH_CALLWNDPROC hooks.
 */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>
#include <sys/syscall.h>

#define WM_CREATE 0x0001
#define WM_DESTROY 0x0002
#define MAX_ITEMS 256

typedef intptr_t (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);
typedef void (*ENABLEPROC)(intptr_t hwnd, int enable);

typedef struct { intptr_t lParam; intptr_t wParam; unsigned int message; intptr_t hwnd; } CWPSTRUCT;
typedef struct { intptr_t handle; char className[64]; } WINDOW;
typedef struct { intptr_t handle; HOOKPROC proc; } HOOK;

static WINDOW windows[MAX_ITEMS];
static HOOK hooks[MAX_ITEMS];        /* newest hook first, as Windows calls them */
static int hookCount;
static char messages[MAX_ITEMS][128];
static int messageCount;
static intptr_t nextHandle = 0x7E0000;
static ENABLEPROC enableProc;

unsigned int GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned int)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

static void ToUnixPath(const char *path, char *buffer, size_t size)
{
    size_t i, j = 0;
    /* \\a\b\c is how a Linux path /a/b/c is written in Windows form */
    if (path[0] == '\\' && path[1] == '\\')
        path++;
    for (i = 0; path[i] && j + 1 < size; i++)
        buffer[j++] = path[i] == '\\' ? '/' : path[i];
    buffer[j] = 0;
}

int GetFileAttributes(const char *fileName)
{
    char path[4096];
    struct stat st;
    if (fileName == NULL)
        return -1;
    ToUnixPath(fileName, path, sizeof(path));
    if (stat(path, &st) != 0)
        return -1;
    return S_ISDIR(st.st_mode) ? 0x10 : 0x80;
}

int GetCurrentThreadId(void)
{
    return (int)syscall(SYS_gettid);
}

void win32stub_set_enable_handler(ENABLEPROC proc)
{
    enableProc = proc;
}

int EnableWindow(intptr_t hwnd, int enable)
{
    if (enableProc != NULL)
        enableProc(hwnd, enable);
    return 0;
}

intptr_t GetDC(intptr_t hwnd)
{
    return hwnd != 0 ? hwnd : 1;
}

/* The device contexts that GetDC hands out hold nothing: releasing one always succeeds (1) */
int ReleaseDC(intptr_t hwnd, intptr_t hdc)
{
    return 1;
}

int GetDeviceCaps(intptr_t hdc, int index)
{
    /* LOGPIXELSX and LOGPIXELSY: a 96 dpi display */
    return (index == 88 || index == 90) ? 96 : 0;
}

static WINDOW *FindByHandle(intptr_t hwnd)
{
    int i;
    for (i = 0; i < MAX_ITEMS; i++)
        if (hwnd != 0 && windows[i].handle == hwnd)
            return &windows[i];
    return NULL;
}

intptr_t FindWindowA(const char *className, intptr_t windowName)
{
    int i;
    for (i = 0; i < MAX_ITEMS; i++)
        if (windows[i].handle != 0 && className != NULL && strcmp(windows[i].className, className) == 0)
            return windows[i].handle;
    return 0;
}

int SetForegroundWindow(intptr_t hwnd)
{
    return FindByHandle(hwnd) != NULL;
}

unsigned int RegisterWindowMessage(const char *name)
{
    int i;
    for (i = 0; i < messageCount; i++)
        if (strcmp(messages[i], name) == 0)
            return 0xC000 + i;
    if (messageCount == MAX_ITEMS)
        return 0;
    strncpy(messages[messageCount], name, sizeof(messages[0]) - 1);
    return 0xC000 + messageCount++;
}

intptr_t SetWindowsHookEx(int idHook, HOOKPROC proc, intptr_t module, int threadId)
{
    /* WH_CALLWNDPROC is the only hook kind these windows send to */
    if (idHook != 4 || proc == NULL || hookCount == MAX_ITEMS)
        return 0;
    memmove(&hooks[1], &hooks[0], sizeof(HOOK) * hookCount);
    hooks[0].handle = nextHandle++;
    hooks[0].proc = proc;
    hookCount++;
    return hooks[0].handle;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    int i;
    for (i = 0; i < hookCount; i++)
    {
        if (hooks[i].handle == hook)
        {
            memmove(&hooks[i], &hooks[i + 1], sizeof(HOOK) * (hookCount - i - 1));
            hookCount--;
            return 1;
        }
    }
    return 0;
}

static intptr_t CallHookFrom(int index, int code, intptr_t wParam, intptr_t lParam)
{
    return index < hookCount ? hooks[index].proc(code, wParam, lParam) : 0;
}

intptr_t CallNextHookEx(intptr_t hook, int code, intptr_t wParam, intptr_t lParam)
{
    int i;
    for (i = 0; i < hookCount; i++)
        if (hooks[i].handle == hook)
            return CallHookFrom(i + 1, code, wParam, lParam);
    return 0;
}

static void SendToHooks(intptr_t hwnd, unsigned int message)
{
    CWPSTRUCT cwp;
    cwp.lParam = 0;
    cwp.wParam = 0;
    cwp.message = message;
    cwp.hwnd = hwnd;
    CallHookFrom(0, 0, 0, (intptr_t)&cwp);
}

int GetClassName(intptr_t hwnd, char *buffer, int maxCount)
{
    WINDOW *w = FindByHandle(hwnd);
    if (w == NULL || maxCount <= 0)
        return 0;
    strncpy(buffer, w->className, maxCount - 1);
    buffer[maxCount - 1] = 0;
    return (int)strlen(buffer);
}

intptr_t CreateWindowEx(int exStyle, const char *className, const char *windowName, int style,
    int x, int y, int width, int height, intptr_t parent, intptr_t menu, intptr_t instance, intptr_t param)
{
    WINDOW *w = NULL;
    int i;
    for (i = 0; i < MAX_ITEMS && w == NULL; i++)
        if (windows[i].handle == 0)
            w = &windows[i];
    if (w == NULL || className == NULL)
        return 0;
    w->handle = nextHandle++;
    strncpy(w->className, className, sizeof(w->className) - 1);
    SendToHooks(w->handle, WM_CREATE);
    return w->handle;
}

int DestroyWindow(intptr_t hwnd)
{
    WINDOW *w = FindByHandle(hwnd);
    if (w == NULL)
        return 0;
    SendToHooks(hwnd, WM_DESTROY);
    memset(w, 0, sizeof(WINDOW));
    return 1;
}
