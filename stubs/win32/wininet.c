/* Stand-in for wininet.dll's URL cache on Linux, for Mono's DllImport. The cache is a folder
 * ($WININET_CACHE_DIR, default $HOME/.wininet) with one file an entry: Content/NAME is a temporary
 * Internet file (URL "http://cache/NAME"), Cookies/NAME a cookie ("cookie:NAME"), History/NAME a
 * history entry ("visited:NAME"). */
#include "handles.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <unistd.h>
#include <dirent.h>
#include <sys/stat.h>

typedef struct { uint32_t low, high; } FILETIME;
typedef struct {
    uint32_t dwStructSize;
    char *lpszSourceUrlName, *lpszLocalFileName;
    uint32_t CacheEntryType, dwUseCount, dwHitRate, dwSizeLow, dwSizeHigh;
    FILETIME LastModifiedTime, ExpireTime, LastAccessTime, LastSyncTime;
    void *lpHeaderInfo;
    uint32_t dwHeaderInfoSize;
    char *lpszFileExtension;
    uint32_t dwExemptDelta;
} INTERNET_CACHE_ENTRY_INFO;

static const struct { const char *folder, *prefix; uint32_t type; } kinds[] = {
    { "Content", "http://cache/", 0x00000001 },
    { "Cookies", "cookie:", 0x00100001 },
    { "History", "visited:", 0x00200001 },
};

typedef struct { int count, next; char (*urls)[1024]; } find_state;

static void cache_dir(char *out, size_t size, int kind)
{
    const char *dir = getenv("WININET_CACHE_DIR");
    if (dir && *dir)
        snprintf(out, size, "%s/%s", dir, kinds[kind].folder);
    else
        snprintf(out, size, "%s/.wininet/%s", getenv("HOME") ? getenv("HOME") : ".", kinds[kind].folder);
}

/* Maps a URL to its kind and local file; -1 when it is none of the cache's. */
static int url_file(const char *url, char *file, size_t size)
{
    for (int k = 0; k < 3; k++) {
        size_t n = strlen(kinds[k].prefix);
        if (strncmp(url, kinds[k].prefix, n) == 0 && url[n] && !strchr(url + n, '/')) {
            char dir[4000];
            cache_dir(dir, sizeof dir, k);
            snprintf(file, size, "%s/%s", dir, url + n);
            return k;
        }
    }
    return -1;
}

/* Writes the entry and its strings into buf; on a short buffer sets *size and ERROR_INSUFFICIENT_BUFFER. */
static int fill_entry(const char *url, void *buf, int *size)
{
    char file[4096];
    struct stat st;
    int kind = url_file(url, file, sizeof file);
    if (kind < 0 || stat(file, &st) != 0 || !S_ISREG(st.st_mode)) {
        errno = 2; /* ERROR_FILE_NOT_FOUND */
        return 0;
    }
    int need = (int)(sizeof(INTERNET_CACHE_ENTRY_INFO) + strlen(url) + 1 + strlen(file) + 1);
    if (*size < need) {
        *size = need;
        errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
        return 0;
    }
    INTERNET_CACHE_ENTRY_INFO *e = buf;
    memset(e, 0, sizeof *e);
    e->dwStructSize = sizeof *e;
    e->lpszSourceUrlName = (char *)buf + sizeof *e;
    strcpy(e->lpszSourceUrlName, url);
    e->lpszLocalFileName = e->lpszSourceUrlName + strlen(url) + 1;
    strcpy(e->lpszLocalFileName, file);
    e->CacheEntryType = kinds[kind].type;
    e->dwSizeLow = (uint32_t)st.st_size;
    e->dwSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
    *size = need;
    return 1;
}

int GetUrlCacheEntryInfo(const char *url, void *buf, int *size)
{
    return url && fill_entry(url, buf, size);
}

int DeleteUrlCacheEntry(const char *url)
{
    char file[4096];
    if (!url || url_file(url, file, sizeof file) < 0 || unlink(file) != 0) {
        errno = 2;
        return 0;
    }
    return 1;
}

static int find_next(find_state *s, void *buf, int *size)
{
    while (s->next < s->count) {
        if (fill_entry(s->urls[s->next], buf, size)) {
            s->next++;
            return 1;
        }
        if (errno == 122)
            return 0;
        s->next++; /* removed since the walk began */
    }
    errno = 259; /* ERROR_NO_MORE_ITEMS */
    return 0;
}

/* A null pattern walks every entry; "cookie:" and "visited:" walk that folder only. */
intptr_t FindFirstUrlCacheEntry(const char *pattern, void *buf, int *size)
{
    find_state *s = calloc(1, sizeof *s);
    int cap = 0;
    for (int k = 0; k < 3; k++) {
        if (pattern && strcmp(pattern, kinds[k].prefix) != 0)
            continue;
        char dir[4000];
        cache_dir(dir, sizeof dir, k);
        DIR *d = opendir(dir);
        struct dirent *e;
        while (d && (e = readdir(d))) {
            if (e->d_name[0] == '.')
                continue;
            if (s->count == cap) {
                cap = cap ? cap * 2 : 64;
                s->urls = realloc(s->urls, cap * sizeof *s->urls);
            }
            snprintf(s->urls[s->count++], 1024, "%s%s", kinds[k].prefix, e->d_name);
        }
        if (d)
            closedir(d);
    }
    if (!find_next(s, buf, size)) {
        int err = errno;
        free(s->urls);
        free(s);
        errno = err;
        return 0;
    }
    return stub_handle_new(H_FIND, 0, s);
}

int FindNextUrlCacheEntry(intptr_t h, void *buf, int *size)
{
    stub_handle *e = stub_handle_get(h, H_FIND);
    return e ? find_next(e->data, buf, size) : 0;
}

int FindCloseUrlCache(intptr_t h)
{
    stub_handle *e = stub_handle_get(h, H_FIND);
    if (!e)
        return 0;
    free(((find_state *)e->data)->urls);
    return stub_handle_close(h);
}
