/* Stand-in for Windows' user32.dll (windows, messages, keyboard hooks, hotkeys, system metrics),
 * built as libuser32.so, which Mono loads for DllImport("user32.dll"). The windows live in a table
 * (owner process, class, title, style, position, size, show state, foreground, window procedure)
 * that the user's processes share: a file mapped by each, "user32.windows" in the user's folder
 * (GAME_DATA_DIR, else $HOME/.config/unity3d), so FindWindow finds another process's window by its
 * title. The engine's main window is there from the start of each process; the windows of a process
 * that has ended are gone. A message to a window of this process is delivered by calling the window
 * procedure directly, on the calling thread; one to another process's window (WM_COPYDATA with a
 * copy of its data) waits in the table until that process's main thread takes it (stub_pump, each
 * frame, or while it waits on its own SendMessage) and returns its result. The screen is 1920x1080. Errors are left in errno
 * (Mono's GetLastWin32Error). Entries for the player, not part of Windows: stub_key (a key event for
 * the key state, the keyboard hooks and the hotkeys), stub_mouse (a mouse move with the left button
 * down or up), stub_pick and stub_take_pick (the answers for comdlg32's and shell32's dialogs),
 * stub_pump (the messages from other processes), stub_size and stub_dpi (a window resized by its
 * corner, the display's scaling changed). */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <stdio.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <time.h>

typedef intptr_t (*WNDPROC)(void *, unsigned, intptr_t, intptr_t);
typedef intptr_t (*HOOKPROC)(int, intptr_t, intptr_t);
typedef int (*WNDENUMPROC)(void *, intptr_t);
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;

#define MAXW 64
#define SCREEN_W 1920
#define SCREEN_H 1080
#define WS_CHILD 0x40000000
#define WS_VISIBLE 0x10000000
#define WS_EX_TOPMOST 0x8

typedef struct
{
    int used, visible, state; /* state: 1 normal, 2 minimized, 3 maximized */
    int pid;
    char cls[64], title[256];
    int x, y, w, h;
    intptr_t style, exstyle, userdata;
    WNDPROC proc;
    int parent;
} Win;

/* A message sent to another process's window: 1 waiting, 2 taken, 3 answered. */
typedef struct
{
    volatile int state;
    int to, from;
    unsigned msg;
    intptr_t wp, lp, dwData, result;
    int cb;
    unsigned char data[65536];
} Msg;

#define MAXM 4

static struct Table
{
    Win wins[MAXW];
    int fg; /* foreground window: index + 1, 0 = none */
    Msg msgs[MAXM];
} *table;
#define wins (table->wins)
#define fg (table->fg)
static int table_fd;
static pthread_t main_thread;
static HOOKPROC hooks[16];
static int hook_ids[16], hook_type[16], nhooks, next_hook_id = 1;
static unsigned char keys[256];
static volatile int button, drag_dx, drag_dy;
static char *picks[32];
static int pick_head, pick_count;

intptr_t DefWindowProcA(void *h, unsigned msg, intptr_t wp, intptr_t lp);
int DestroyWindow(void *h);
int SetForegroundWindow(void *h);

static void *H(int i) { return (void *)(intptr_t)(0x10000 + 2 * i); }

static int alive(int pid) { return pid == getpid() || kill(pid, 0) == 0 || errno != ESRCH; }

/* Still running: neither gone nor ended and not yet reaped by its parent. */
static int running(int pid)
{
    char path[64], buf[512];
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    FILE *f = fopen(path, "r");
    if (!f)
        return alive(pid);
    size_t n = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[n] = 0;
    char *p = strrchr(buf, ')');
    return !(p && p[1] == ' ' && p[2] == 'Z');
}

static int live(Win *w) { return w->used && alive(w->pid); }

static Win *W(void *h)
{
    intptr_t i = ((intptr_t)h - 0x10000) / 2;
    if ((intptr_t)h < 0x10000 || ((intptr_t)h & 1) || i >= MAXW || !live(&wins[i]))
        return 0;
    return &wins[i];
}

static void lock(void) { flock(table_fd, LOCK_EX); }
static void unlock(void) { flock(table_fd, LOCK_UN); }

static int I(Win *w) { return (int)(w - wins); }

static void *create(const char *cls, const char *title, intptr_t style, intptr_t exstyle, int x, int y, int cx, int cy, void *parent)
{
    lock();
    for (int i = 0; i < MAXW; i++)
    {
        Win *w = &wins[i];
        if (live(w))
            continue;
        memset(w, 0, sizeof *w);
        w->used = 1;
        w->pid = getpid();
        strncpy(w->cls, cls ? cls : "", sizeof w->cls - 1);
        strncpy(w->title, title ? title : "", sizeof w->title - 1);
        w->style = style;
        w->exstyle = exstyle;
        w->x = x, w->y = y, w->w = cx, w->h = cy;
        w->visible = (style & WS_VISIBLE) != 0;
        w->state = 1;
        w->parent = W(parent) ? I(W(parent)) + 1 : 0;
        unlock();
        return H(i);
    }
    unlock();
    return 0;
}

/* The user's window table, then the engine's main window, which exists from the start of the
 * process: 1280x720, centred, active. */
__attribute__((constructor)) static void init(void)
{
    char path[4096];
    const char *dir = getenv("GAME_DATA_DIR"), *home = getenv("HOME");
    if (dir && *dir)
        snprintf(path, sizeof path, "%s", dir);
    else
        snprintf(path, sizeof path, "%s/.config/unity3d", home ? home : "/tmp");
    mkdir(path, 0777);
    strncat(path, "/user32.windows", sizeof path - strlen(path) - 1);
    table_fd = open(path, O_RDWR | O_CREAT, 0666);
    lock();
    struct stat st;
    if (fstat(table_fd, &st) == 0 && st.st_size < (off_t)sizeof *table)
        ftruncate(table_fd, sizeof *table);
    unlock();
    table = mmap(0, sizeof *table, PROT_READ | PROT_WRITE, MAP_SHARED, table_fd, 0);
    if (table == MAP_FAILED) /* no folder to share it in: this process's own table */
        table = mmap(0, sizeof *table, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    main_thread = pthread_self();
    fg = I(W(create("UnityWndClass", "Game", 0x00CF0000 | WS_VISIBLE, 0, 320, 180, 1280, 720, 0))) + 1;
}

static intptr_t cross(Win *w, unsigned msg, intptr_t wp, intptr_t lp);

static intptr_t call(Win *w, unsigned msg, intptr_t wp, intptr_t lp)
{
    if (w->pid != getpid())
        return cross(w, msg, wp, lp);
    WNDPROC p = w->proc ? w->proc : DefWindowProcA;
    return p(H(I(w)), msg, wp, lp);
}

typedef struct { intptr_t dwData; int cbData; void *lpData; } COPYDATASTRUCT;

/* Delivers the messages that wait for this process's windows (on its main thread only). */
void stub_pump(void)
{
    if (!pthread_equal(pthread_self(), main_thread))
        return;
    for (int i = 0; i < MAXM; i++)
    {
        Msg *m = &table->msgs[i];
        lock();
        int mine = m->state == 1 && wins[m->to].used && wins[m->to].pid == getpid();
        if (mine)
            m->state = 2;
        unlock();
        if (!mine)
            continue;
        COPYDATASTRUCT cds = {m->dwData, m->cb, m->data};
        m->result = call(&wins[m->to], m->msg, m->wp, m->msg == 0x004A ? (intptr_t)&cds : m->lp);
        __sync_synchronize();
        m->state = 3;
    }
}

/* SendMessage to another process's window: waits for a free slot, then for the answer, taking the
 * messages sent to this process meanwhile; 0 when that process ends first. */
static intptr_t cross(Win *w, unsigned msg, intptr_t wp, intptr_t lp)
{
    int pid = w->pid;
    Msg *m = 0;
    while (!m)
    {
        lock();
        for (int i = 0; i < MAXM && !m; i++)
            if (table->msgs[i].state == 0 || !alive(table->msgs[i].from))
                m = &table->msgs[i];
        if (m)
        {
            m->state = -1;
            m->to = I(w), m->from = getpid(), m->msg = msg, m->wp = wp, m->lp = lp, m->dwData = 0, m->cb = 0;
            if (msg == 0x004A && lp) /* WM_COPYDATA */
            {
                COPYDATASTRUCT *c = (COPYDATASTRUCT *)lp;
                m->dwData = c->dwData;
                m->cb = c->cbData < 0 || c->cbData > (int)sizeof m->data ? (int)sizeof m->data : c->cbData;
                memcpy(m->data, c->lpData, m->cb);
            }
            __sync_synchronize();
            m->state = 1;
        }
        unlock();
        if (!m)
        {
            if (!running(pid))
                return 0;
            stub_pump();
            usleep(1000);
        }
    }
    while (m->state != 3 && running(pid))
    {
        stub_pump();
        usleep(1000);
    }
    intptr_t r = m->state == 3 ? m->result : 0;
    m->state = 0;
    return r;
}

void *CreateWindowExA(unsigned exstyle, const char *cls, const char *title, unsigned style, int x, int y, int cx, int cy,
                      void *parent, void *menu, void *inst, void *param)
{
    return create(cls, title, style, exstyle, x, y, cx, cy, parent);
}

int DestroyWindow(void *h)
{
    Win *w = W(h);
    if (!w)
        return 0;
    for (int i = 0; i < MAXW; i++)
        if (live(&wins[i]) && wins[i].parent == I(w) + 1)
            DestroyWindow(H(i));
    call(w, 0x0002, 0, 0); /* WM_DESTROY */
    call(w, 0x0082, 0, 0); /* WM_NCDESTROY */
    w->used = 0;
    if (fg == I(w) + 1) /* the owner comes back to the front */
    {
        fg = 0;
        if (w->parent)
            SetForegroundWindow(H(w->parent - 1));
    }
    return 1;
}

void *GetParent(void *h)
{
    Win *w = W(h);
    return w && w->parent ? H(w->parent - 1) : 0;
}

static int toplevel(Win *w) { return live(w) && !(w->style & WS_CHILD); }

void *FindWindowA(const char *cls, const char *title)
{
    for (int i = 0; i < MAXW; i++)
        if (toplevel(&wins[i]) && (!cls || !strcmp(cls, wins[i].cls)) && (!title || !strcmp(title, wins[i].title)))
            return H(i);
    return 0;
}

int EnumWindows(WNDENUMPROC proc, intptr_t lp)
{
    for (int i = 0; i < MAXW; i++)
        if (toplevel(&wins[i]) && !proc(H(i), lp))
            break;
    return 1;
}

int GetWindowTextA(void *h, char *buf, int max)
{
    if (!W(h) || !buf || max < 1)
        return 0;
    strncpy(buf, W(h)->title, max - 1);
    buf[max - 1] = 0;
    return (int)strlen(buf);
}

int GetClassNameA(void *h, char *buf, int max)
{
    if (!W(h) || !buf || max < 1)
        return 0;
    strncpy(buf, W(h)->cls, max - 1);
    buf[max - 1] = 0;
    return (int)strlen(buf);
}

int IsWindowVisible(void *h) { return W(h) && W(h)->visible; }

unsigned GetWindowThreadProcessId(void *h, unsigned *pid)
{
    if (!W(h))
        return 0;
    if (pid)
        *pid = (unsigned)W(h)->pid;
    return (unsigned)W(h)->pid;
}

int SetWindowTextA(void *h, const char *text)
{
    Win *w = W(h);
    if (!w)
        return 0;
    strncpy(w->title, text ? text : "", sizeof w->title - 1);
    return 1;
}

/* Show commands: 0 hide, 1/4/9/10 normal, 2/6/7/11 minimized, 3 maximized, 5/8 show as it was. */
int ShowWindow(void *h, int cmd)
{
    Win *w = W(h);
    if (!w)
        return 0;
    int was = w->visible;
    w->visible = cmd != 0;
    if (cmd == 1 || cmd == 4 || cmd == 9 || cmd == 10)
        w->state = 1;
    else if (cmd == 2 || cmd == 6 || cmd == 7 || cmd == 11)
        w->state = 2;
    else if (cmd == 3)
        w->state = 3;
    if ((cmd == 0 || w->state == 2) && fg == I(w) + 1)
        fg = 0;
    else if (cmd == 1 || cmd == 3 || cmd == 5 || cmd == 9)
        fg = I(w) + 1;
    return was;
}

int ShowWindowAsync(void *h, int cmd) { return W(h) ? (ShowWindow(h, cmd), 1) : 0; }
int IsIconic(void *h) { return W(h) && W(h)->state == 2; }
int IsZoomed(void *h) { return W(h) && W(h)->state == 3; }

void *GetForegroundWindow(void) { return fg ? H(fg - 1) : 0; }

/* The window that comes to the front gets WM_SETFOCUS, with the window that lost it as wParam. */
int SetForegroundWindow(void *h)
{
    Win *w = W(h);
    if (!w)
        return 0;
    if (fg != I(w) + 1)
    {
        void *old = GetForegroundWindow();
        fg = I(w) + 1;
        call(w, 0x0007, (intptr_t)old, 0);
    }
    return 1;
}

int GetWindowRect(void *h, RECT *r)
{
    Win *w = W(h);
    if (!w || !r)
        return 0;
    if (w->state == 3)
        *r = (RECT){0, 0, SCREEN_W, SCREEN_H};
    else if (w->state == 2)
        *r = (RECT){-32000, -32000, -32000 + 160, -32000 + 28};
    else
        *r = (RECT){w->x, w->y, w->x + w->w, w->y + w->h};
    return 1;
}

/* Flags: 1 NOSIZE, 2 NOMOVE, 4 NOZORDER, 0x40 SHOWWINDOW, 0x80 HIDEWINDOW. After: -1 TOPMOST, -2 NOTOPMOST. */
int SetWindowPos(void *h, void *after, int x, int y, int cx, int cy, unsigned flags)
{
    Win *w = W(h);
    if (!w)
        return 0;
    if (!(flags & 2))
        w->x = x, w->y = y;
    if (!(flags & 1))
        w->w = cx, w->h = cy;
    if (!(flags & 3) && w->state == 3)
        w->state = 1;
    if (!(flags & 4) && (intptr_t)after == -1)
        w->exstyle |= WS_EX_TOPMOST;
    if (!(flags & 4) && (intptr_t)after == -2)
        w->exstyle &= ~WS_EX_TOPMOST;
    if (flags & 0x40)
        w->visible = 1;
    if (flags & 0x80)
        w->visible = 0;
    return 1;
}

/* Indexes: -4 window procedure, -16 style, -20 extended style, -21 user data. The procedure of a
 * window that was never subclassed is DefWindowProcA. */
intptr_t GetWindowLongPtrA(void *h, int idx)
{
    Win *w = W(h);
    if (!w)
        return 0;
    switch (idx)
    {
    case -4: return (intptr_t)(w->proc ? w->proc : DefWindowProcA);
    case -16: return (w->style & ~(intptr_t)WS_VISIBLE) | (w->visible ? WS_VISIBLE : 0);
    case -20: return w->exstyle;
    case -21: return w->userdata;
    }
    return 0;
}

intptr_t SetWindowLongPtrA(void *h, int idx, intptr_t v)
{
    Win *w = W(h);
    intptr_t old = GetWindowLongPtrA(h, idx);
    if (!w)
        return 0;
    switch (idx)
    {
    case -4: w->proc = (WNDPROC)v; break;
    case -16: w->style = v; w->visible = (v & WS_VISIBLE) != 0; break;
    case -20: w->exstyle = v; break;
    case -21: w->userdata = v; break;
    default: return 0;
    }
    return old;
}

int SetWindowLongA(void *h, int idx, int v) { return (int)SetWindowLongPtrA(h, idx, v); }

intptr_t CallWindowProcA(WNDPROC prev, void *h, unsigned msg, intptr_t wp, intptr_t lp)
{
    return (prev ? prev : DefWindowProcA)(h, msg, wp, lp);
}

/* wParam is an int, as the scripts declare it (64-bit values are not sent). */
intptr_t SendMessageA(void *h, unsigned msg, int wp, intptr_t lp)
{
    Win *w = W(h);
    return w ? call(w, msg, wp, lp) : 0;
}

/* WM_SYSCOMMAND SC_MOVE (0xF010, with HTCAPTION 0xF012) is the move loop: the window follows what
 * the cursor moved with the left button held since the press, then the loop waits a moment, as a
 * modal loop does. stub_drag_pending tells whether a move waits for it. */
intptr_t DefWindowProcA(void *h, unsigned msg, intptr_t wp, intptr_t lp)
{
    Win *w = W(h);
    if (w && msg == 0x0112 && (wp & 0xFFF0) == 0xF010)
    {
        w->x += drag_dx, w->y += drag_dy;
        drag_dx = drag_dy = 0;
        usleep(10000);
    }
    return 0;
}

int stub_drag_pending(void) { return drag_dx || drag_dy; }

int GetSystemMetrics(int i)
{
    switch (i)
    {
    case 0: case 16: case 78: return SCREEN_W;      /* SM_CXSCREEN, SM_CXFULLSCREEN, SM_CXVIRTUALSCREEN */
    case 1: case 79: return SCREEN_H;               /* SM_CYSCREEN, SM_CYVIRTUALSCREEN */
    case 17: return SCREEN_H - 40 - 23;             /* SM_CYFULLSCREEN: without taskbar and caption */
    case 4: return 23;                              /* SM_CYCAPTION */
    case 32: case 33: return 4;                     /* SM_CXFRAME, SM_CYFRAME */
    case 80: return 1;                              /* SM_CMONITORS */
    }
    return 0;
}

int ReleaseCapture(void) { return 1; }

/* Keyboard: SetWindowsHookExA keeps the procedure; the newest hook is called first and passes the
 * event on with CallNextHookEx. Only WH_KEYBOARD_LL (13) hooks get key events. */
void *SetWindowsHookExA(int id, HOOKPROC proc, void *mod, unsigned thread)
{
    if (!proc || nhooks == 16)
        return 0;
    hooks[nhooks] = proc, hook_type[nhooks] = id, hook_ids[nhooks] = next_hook_id++;
    return (void *)(intptr_t)(0x20000 + hook_ids[nhooks++]);
}

static int hook_index(void *hh)
{
    for (int i = 0; i < nhooks; i++)
        if (0x20000 + hook_ids[i] == (intptr_t)hh)
            return i;
    return -1;
}

int UnhookWindowsHookEx(void *hh)
{
    int i = hook_index(hh);
    if (i < 0)
        return 0;
    for (nhooks--; i < nhooks; i++)
        hooks[i] = hooks[i + 1], hook_ids[i] = hook_ids[i + 1], hook_type[i] = hook_type[i + 1];
    return 1;
}

static intptr_t run_hooks(int below, int code, intptr_t wp, intptr_t lp)
{
    for (int i = below - 1; i >= 0; i--)
        if (hook_type[i] == 13)
            return hooks[i](code, wp, lp);
    return 0;
}

intptr_t CallNextHookEx(void *hh, int code, intptr_t wp, intptr_t lp)
{
    int i = hook_index(hh);
    return run_hooks(i < 0 ? nhooks : i, code, wp, lp);
}

/* Generic VK_SHIFT/VK_CONTROL/VK_MENU are down when their left or right key is. */
short GetAsyncKeyState(int vk)
{
    vk &= 0xFF;
    int down = keys[vk];
    if (vk >= 0x10 && vk <= 0x12)
        down |= keys[0xA0 + 2 * (vk - 0x10)] | keys[0xA1 + 2 * (vk - 0x10)];
    return down ? (short)0x8000 : 0;
}

static struct { void *h; int id; unsigned mods, vk; } hot[32];
static int nhot;

/* Modifiers: 1 MOD_ALT, 2 MOD_CONTROL, 4 MOD_SHIFT, 8 MOD_WIN (0x4000 MOD_NOREPEAT is ignored). */
int RegisterHotKey(void *h, int id, unsigned mods, unsigned vk)
{
    for (int i = 0; i < nhot; i++)
        if (hot[i].mods == (mods & 0xF) && hot[i].vk == vk)
            return errno = 1409, 0; /* ERROR_HOTKEY_ALREADY_REGISTERED */
    if (nhot == 32 || (h && !W(h)))
        return errno = 1400, 0; /* ERROR_INVALID_WINDOW_HANDLE */
    hot[nhot].h = h, hot[nhot].id = id, hot[nhot].mods = mods & 0xF, hot[nhot++].vk = vk;
    return 1;
}

int UnregisterHotKey(void *h, int id)
{
    for (int i = 0; i < nhot; i++)
        if (hot[i].h == h && hot[i].id == id)
        {
            hot[i] = hot[--nhot];
            return 1;
        }
    return errno = 1419, 0; /* ERROR_HOTKEY_NOT_REGISTERED */
}

/* The player's key event: the key state changes first, then the hooks see WM_KEYDOWN/WM_KEYUP
 * (WM_SYSKEYDOWN/UP while Alt is held without Ctrl). Returns nonzero when a hook swallowed it. */
int stub_key(int vk, int down)
{
    keys[vk & 0xFF] = down != 0;
    int alt = GetAsyncKeyState(0x12) != 0, sys = (alt && !GetAsyncKeyState(0x11)) || (vk & 0xFE) == 0xA4;
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    KBDLLHOOKSTRUCT k = {(uint32_t)vk & 0xFF, 0, (down ? 0u : 0x80u) | (alt ? 0x20u : 0u),
                         (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000), 0};
    if (run_hooks(nhooks, 0, (down ? 0x100 : 0x101) + (sys ? 4 : 0), (intptr_t)&k))
        return 1;
    unsigned mods = (alt ? 1 : 0) | (GetAsyncKeyState(0x11) ? 2 : 0) | (GetAsyncKeyState(0x10) ? 4 : 0) | (keys[0x5B] || keys[0x5C] ? 8 : 0);
    for (int i = 0; down && i < nhot; i++)
        if (hot[i].vk == (unsigned)(vk & 0xFF) && hot[i].mods == mods && W(hot[i].h))
            SendMessageA(hot[i].h, 0x0312, hot[i].id, (intptr_t)((vk & 0xFF) << 16 | mods));
    return 0;
}

/* The player's mouse: a move by (dx, dy) with the left button down or up. Movement with the button
 * held after a press is what a window being dragged follows. */
void stub_mouse(int dx, int dy, int down)
{
    if (down && !button)
        drag_dx = drag_dy = 0;
    if (down)
        drag_dx += dx, drag_dy += dy;
    button = down;
}

/* The player's window sizing: the user drags window h's bottom-right corner to w x hh. The window
 * procedure sees the proposed rectangle (WM_SIZING, WMSZ_BOTTOMRIGHT) and may change it; the window takes
 * what it leaves. */
void stub_size(void *h, int w, int hh)
{
    Win *m = W(h);
    if (!m)
        return;
    RECT r = {m->x, m->y, m->x + w, m->y + hh};
    call(m, 0x0214, 8, (intptr_t)&r);
    SetWindowPos(h, 0, r.left, r.top, r.right - r.left, r.bottom - r.top, 4);
}

/* The player's display scaling: the screen's DPI becomes dpi; the program's top-level windows get
 * WM_DPICHANGED (the DPI in both halves of wParam, the suggested rectangle in lParam). */
void stub_dpi(int dpi)
{
    for (int i = 0; i < MAXW; i++)
        if (toplevel(&wins[i]) && wins[i].pid == getpid())
        {
            RECT r = {wins[i].x, wins[i].y, wins[i].x + wins[i].w * dpi / 96, wins[i].y + wins[i].h * dpi / 96};
            call(&wins[i], 0x02E0, dpi | dpi << 16, (intptr_t)&r);
        }
}

/* Answers for the next file or folder dialogs, first in first out. An empty queue cancels them. */
void stub_pick(const char *path)
{
    if (pick_count == 32 || !path)
        return;
    picks[(pick_head + pick_count++) % 32] = strdup(path);
}

/* Takes the next answer into buf (0 when none is queued). */
int stub_take_pick(char *buf, int max)
{
    if (!pick_count)
        return 0;
    char *p = picks[pick_head];
    pick_head = (pick_head + 1) % 32, pick_count--;
    strncpy(buf, p, max - 1);
    buf[max - 1] = 0;
    free(p);
    return 1;
}
