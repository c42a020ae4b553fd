/* Stand-in for shell32.dll under Mono: a file's type name, opening a file with the desktop's
 * own choice of program (xdg-open), and the recent-documents list, which this desktop does not
 * keep (nothing in the program calls it). */
#include <ctype.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define SHGFI_TYPENAME 0x400

extern char **environ;

typedef struct {
    intptr_t hIcon;
    int iIcon;
    uint32_t dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

typedef struct {
    int cbSize;
    uint32_t fMask;
    intptr_t hwnd;
    const char *lpVerb;
    const char *lpFile;
    const char *lpParameters;
    const char *lpDirectory;
    int nShow;
    intptr_t hInstApp;
    intptr_t lpIDList;
    const char *lpClass;
    intptr_t hkeyClass;
    uint32_t dwHotKey;
    intptr_t hIcon;
    intptr_t hProcess;
} SHELLEXECUTEINFO;

/* Only the type name is known here ("PDF-bestand", or "Bestand" without an extension); there
 * are no shell icons, so a request for one fails. */
intptr_t SHGetFileInfo(const char *path, uint32_t attributes, SHFILEINFO *info, uint32_t size, uint32_t flags)
{
    const char *dot = path ? strrchr(path, '.') : NULL;
    const char *slash = path ? strrchr(path, '/') : NULL;
    size_t i, n = 0;

    if (!(flags & SHGFI_TYPENAME) || !info)
        return 0;
    if (dot && (!slash || dot > slash) && dot[1]) {
        for (i = 1; dot[i] && n < sizeof info->szTypeName - 9; i++)
            info->szTypeName[n++] = toupper((unsigned char)dot[i]);
        strcpy(info->szTypeName + n, "-bestand");
    } else {
        strcpy(info->szTypeName, "Bestand");
    }
    return 1;
}

/* Every verb (open, openas) hands the file to xdg-open; 42 in hInstApp means success. */
int ShellExecuteEx(SHELLEXECUTEINFO *info)
{
    char *argv[] = { "xdg-open", (char *)info->lpFile, NULL };
    pid_t pid;
    int ok = info->lpFile && posix_spawnp(&pid, "xdg-open", NULL, NULL, argv, environ) == 0;
    info->hInstApp = ok ? 42 : 2;
    return ok;
}

void SHAddToRecentDocs(int flags, const void *path)
{
}
