/* Stand-in for Windows' shell32.dll: the folder dialog (SHBrowseForFolderA, SHGetPathFromIDListA),
 * built as libshell32.so. The dialog takes the next answer that the player queued in user32's
 * stand-in (stub_pick); none queued, or a folder that does not exist, means the user cancelled.
 * The item list it returns holds the folder's path and is freed with CoTaskMemFree (free). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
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
