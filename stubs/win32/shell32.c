/* Stand-in for shell32.dll's recycle bin calls on Linux, for Mono's DllImport. The recycle bin is
 * the freedesktop trash ($XDG_DATA_HOME/Trash, default ~/.local/share/Trash): its size is the bytes
 * under files/, its items the entries there. Every drive shares it. */
#define _XOPEN_SOURCE 700
#include <ftw.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <dirent.h>
#include <unistd.h>
#include <sys/stat.h>

static void trash_dir(char *out, size_t size, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data && *data)
        snprintf(out, size, "%s/Trash/%s", data, sub);
    else
        snprintf(out, size, "%s/.local/share/Trash/%s", getenv("HOME") ? getenv("HOME") : ".", sub);
}

static uint64_t total;
static int add_size(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    if (flag == FTW_F)
        total += (uint64_t)st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    if (ftw->level > 0)
        remove(path);
    return 0;
}

/* Writes the native 64-bit layout (size at 8, items at 16), never more than cbSize bytes. */
int SHQueryRecycleBin(const char *root, void *info)
{
    struct { uint32_t cbSize; uint64_t size, items; } native = { 0, 0, 0 };
    char dir[4096];
    memcpy(&native.cbSize, info, sizeof native.cbSize);
    trash_dir(dir, sizeof dir, "files");
    total = 0;
    nftw(dir, add_size, 16, FTW_PHYS);
    native.size = total;
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && (e = readdir(d)))
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, ".."))
            native.items++;
    if (d)
        closedir(d);
    memcpy(info, &native, native.cbSize < sizeof native ? native.cbSize : sizeof native);
    return 0;
}

int SHEmptyRecycleBin(void *hwnd, const char *root, uint32_t flags)
{
    char dir[4096];
    trash_dir(dir, sizeof dir, "files");
    nftw(dir, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    trash_dir(dir, sizeof dir, "info");
    nftw(dir, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    return 0;
}
