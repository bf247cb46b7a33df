/* Stand-in for Windows' shell32.dll: the folder dialog (SHBrowseForFolderA, SHGetPathFromIDListA) and
 * ShellExecuteA opening a folder (as Explorer does: its window, titled with the folder's name, in
 * user32's table and in front), built as libshell32.so. The dialog takes the next answer that the
 * player queued in user32's stand-in (stub_pick); none queued, or a folder that does not exist, means
 * the user cancelled. The item list it returns holds the folder's path and is freed with CoTaskMemFree
 * (free). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct
{
    void *hwndOwner, *pidlRoot;
    char *pszDisplayName;
    const char *lpszTitle;
    uint32_t ulFlags;
    void *lpfn;
    intptr_t lParam;
    int iImage;
} BROWSEINFOA;

#include "u32.h"

void *SHBrowseForFolderA(BROWSEINFOA *bi)
{
    int (*take)(char *, int) = u32("stub_take_pick");
    char path[4096];
    struct stat st;
    if (!bi || !take || !take(path, 260))
        return 0;
    size_t n = strlen(path);
    while (n > 1 && (path[n - 1] == '/' || path[n - 1] == '\\'))
        path[--n] = 0;
    if (stat(path, &st) || !S_ISDIR(st.st_mode))
        return 0;
    if (bi->pszDisplayName)
    {
        char *slash = strrchr(path, '/');
        strcpy(bi->pszDisplayName, slash && slash[1] ? slash + 1 : path);
    }
    return strdup(path);
}

int SHGetPathFromIDListA(const char *pidl, char *buf)
{
    if (!pidl || !buf || strlen(pidl) >= 260)
        return 0;
    strcpy(buf, pidl);
    return 1;
}

/* "open" (or the default verb) of a folder, by path or file:/// URL: Explorer shows it, in a new window
 * or in the one already showing it. Returns a value above 32 on success, as Windows does; otherwise
 * SE_ERR_FNF (2) for a folder that is not there, SE_ERR_NOASSOC (31) for anything else. */
intptr_t ShellExecuteA(void *hwnd, const char *verb, const char *file, const char *params, const char *dir, int show)
{
    void *(*find)(const char *, const char *) = u32("FindWindowA");
    void *(*create)(unsigned, const char *, const char *, unsigned, int, int, int, int, void *, void *, void *, void *) = u32("CreateWindowExA");
    int (*fore)(void *) = u32("SetForegroundWindow");
    char path[4096];
    struct stat st;
    if (!file || (verb && strcmp(verb, "open") && strcmp(verb, "explore")) || !find || !create || !fore)
        return 31;
    if (!strncmp(file, "file:///", 8))
        file += 8;
    snprintf(path, sizeof path, "%s", file);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    size_t n = strlen(path);
    while (n > 1 && path[n - 1] == '/')
        path[--n] = 0;
    if (stat(path, &st))
        return 2;
    if (!S_ISDIR(st.st_mode))
        return 31;
    char *slash = strrchr(path, '/');
    const char *name = slash && slash[1] ? slash + 1 : path;
    void *w = find("CabinetWClass", name);
    if (!w)
        w = create(0, "CabinetWClass", name, 0x00CF0000 | 0x10000000, 200, 120, 1024, 640, 0, 0, 0, 0);
    return w && fore(w) ? 42 : 31;
}
