/* Stand-in for Windows' comdlg32.dll: the open and save file dialogs (GetOpenFileNameA,
 * GetSaveFileNameA), built as libcomdlg32.so. No one is asked: each dialog takes the next answer
 * that the player queued in user32's stand-in (stub_pick); none queued means the user cancelled.
 * With OFN_FILEMUSTEXIST / OFN_PATHMUSTEXIST an answer that does not exist is refused and the next
 * one is taken. With OFN_ENABLEHOOK the dialog is a window of user32's stand-in while it is open,
 * and the hook gets WM_INITDIALOG (with OFN_EXPLORER, on the dialog's child, as Windows does). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

typedef intptr_t (*HOOKFN)(void *, unsigned, intptr_t, intptr_t);
typedef struct
{
    uint32_t lStructSize;
    void *hwndOwner, *hInstance;
    const char *lpstrFilter;
    char *lpstrCustomFilter;
    uint32_t nMaxCustFilter, nFilterIndex;
    char *lpstrFile;
    uint32_t nMaxFile;
    char *lpstrFileTitle;
    uint32_t nMaxFileTitle;
    const char *lpstrInitialDir, *lpstrTitle;
    uint32_t Flags;
    uint16_t nFileOffset, nFileExtension;
    const char *lpstrDefExt;
    intptr_t lCustData;
    HOOKFN lpfnHook;
    const char *lpTemplateName;
    void *pvReserved;
    uint32_t dwReserved, FlagsEx;
} OPENFILENAMEA;

#include "u32.h"

static unsigned last_error;

static int show(OPENFILENAMEA *o, int save)
{
    int (*take)(char *, int) = u32("stub_take_pick");
    void *(*create)(unsigned, const char *, const char *, unsigned, int, int, int, int, void *, void *, void *, void *) = u32("CreateWindowExA");
    int (*destroy)(void *) = u32("DestroyWindow");
    int (*foreground)(void *) = u32("SetForegroundWindow");
    char path[4096];
    struct stat st;
    last_error = 0;
    if (!o || (o->lStructSize != sizeof *o && o->lStructSize != 136) || !o->lpstrFile || !take)
    {
        last_error = 1; /* CDERR_STRUCTSIZE */
        return 0;
    }
    void *dlg = 0;
    if ((o->Flags & 0x20) && o->lpfnHook && create)
    {
        dlg = create(0, "#32770", o->lpstrTitle ? o->lpstrTitle : save ? "Save As" : "Open", 0x90C80000, 560, 240, 800, 600, o->hwndOwner, 0, 0, 0);
        void *child = (o->Flags & 0x80000) ? create(0, "#32770", "", 0x50000000, 0, 0, 800, 600, dlg, 0, 0, 0) : dlg;
        foreground(dlg);
        o->lpfnHook(child, 0x0110, 0, (intptr_t)o); /* WM_INITDIALOG */
    }
    int ok = 0;
    while (!ok && take(path, sizeof path))
    {
        char dir[4096];
        strcpy(dir, path);
        char *slash = strrchr(dir, '/');
        if (!slash)
            slash = strrchr(dir, '\\');
        if (slash)
            *slash = 0;
        if ((o->Flags & 0x1000) && (stat(path, &st) || S_ISDIR(st.st_mode)))
            continue;
        if ((o->Flags & 0x800) && slash && *dir && (stat(dir, &st) || !S_ISDIR(st.st_mode)))
            continue;
        if (strlen(path) >= o->nMaxFile)
        {
            last_error = 0x3003; /* FNERR_BUFFERTOOSMALL */
            break;
        }
        ok = 1;
        strcpy(o->lpstrFile, path);
        const char *name = slash ? path + (slash - dir) + 1 : path;
        const char *dot = strrchr(name, '.');
        o->nFileOffset = (uint16_t)(name - path);
        o->nFileExtension = (uint16_t)(dot ? (size_t)(dot + 1 - path) : strlen(path));
        if (o->lpstrFileTitle && o->nMaxFileTitle > strlen(name))
            strcpy(o->lpstrFileTitle, name);
        if (!(o->Flags & 0x8) && slash && *dir) /* without OFN_NOCHANGEDIR the folder becomes current */
            (void)!chdir(dir);
    }
    if (dlg)
        destroy(dlg);
    return ok;
}

int GetOpenFileNameA(OPENFILENAMEA *o) { return show(o, 0); }
int GetSaveFileNameA(OPENFILENAMEA *o) { return show(o, 1); }
unsigned CommDlgExtendedError(void) { return last_error; }
