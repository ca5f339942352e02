/* Stand-in for kernel32.dll (and wtsapi32.dll's WTSQueryUserToken) on Linux, for Mono's DllImport.
 * Memory figures come from /proc/meminfo, processes from /proc; drive C: is "/", a fixed drive.
 * SetProcessWorkingSetSize(h, -1, -1) pages out the process's memory with process_madvise(MADV_PAGEOUT)
 * over the ranges of /proc/PID/maps. The active console session is the owner of the X display named by $DISPLAY. */
#include "handles.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <fcntl.h>
#include <unistd.h>
#include <dirent.h>
#include <signal.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/uio.h>
#include <sys/mman.h>

#define MAX_HANDLES 4096
static stub_handle table[MAX_HANDLES];

intptr_t stub_handle_new(int type, long value, void *data)
{
    for (int i = 1; i < MAX_HANDLES; i++) {
        if (__sync_bool_compare_and_swap(&table[i].type, H_FREE, type)) {
            table[i].value = value;
            table[i].data = data;
            return i;
        }
    }
    free(data);
    errno = 4; /* ERROR_TOO_MANY_OPEN_FILES */
    return 0;
}

stub_handle *stub_handle_get(intptr_t h, int type)
{
    if (h <= 0 || h >= MAX_HANDLES || table[h].type == H_FREE || (type && table[h].type != type)) {
        errno = 6; /* ERROR_INVALID_HANDLE */
        return NULL;
    }
    return &table[h];
}

int stub_handle_close(intptr_t h)
{
    stub_handle *e = stub_handle_get(h, 0);
    if (!e)
        return 0;
    if (e->type == H_FILE)
        close((int)e->value);
    free(e->data);
    e->data = NULL;
    __sync_synchronize();
    e->type = H_FREE;
    return 1;
}

int CloseHandle(intptr_t h) { return stub_handle_close(h); }

typedef struct {
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
        ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

static uint64_t meminfo(const char *text, const char *key)
{
    const char *p = strstr(text, key);
    return p ? strtoull(p + strlen(key), NULL, 10) * 1024 : 0;
}

int GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    char text[8192];
    FILE *f = fopen("/proc/meminfo", "r");
    if (!f)
        return 0;
    size_t n = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[n] = 0;
    uint64_t total = meminfo(text, "MemTotal:"), avail = meminfo(text, "MemAvailable:");
    if (total == 0)
        return 0;
    m->dwMemoryLoad = (uint32_t)((total - avail) * 100 / total);
    m->ullTotalPhys = total;
    m->ullAvailPhys = avail;
    m->ullTotalPageFile = total + meminfo(text, "SwapTotal:");
    m->ullAvailPageFile = avail + meminfo(text, "SwapFree:");
    m->ullTotalVirtual = (uint64_t)1 << 47;
    m->ullAvailVirtual = m->ullTotalVirtual - meminfo(text, "Committed_AS:");
    m->ullAvailExtendedVirtual = 0;
    return 1;
}

typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID;
    uintptr_t th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

typedef struct { int count, next; long pids[]; } snapshot;

intptr_t CreateToolhelp32Snapshot(uint32_t flags, uint32_t pid)
{
    DIR *d = opendir("/proc");
    if (!d)
        return -1;
    int cap = 256;
    snapshot *s = malloc(sizeof(snapshot) + cap * sizeof(long));
    s->count = s->next = 0;
    struct dirent *e;
    while ((e = readdir(d))) {
        long p = strtol(e->d_name, NULL, 10);
        if (p <= 0)
            continue;
        if (s->count == cap) {
            cap *= 2;
            s = realloc(s, sizeof(snapshot) + cap * sizeof(long));
        }
        s->pids[s->count++] = p;
    }
    closedir(d);
    intptr_t h = stub_handle_new(H_SNAPSHOT, 0, s);
    return h ? h : -1;
}

/* Fills the entry from /proc/PID/stat: "pid (comm) state ppid ... num_threads(20th)". */
static int fill_entry(snapshot *s, PROCESSENTRY32 *pe)
{
    while (s->next < s->count) {
        long pid = s->pids[s->next++];
        char path[64], buf[1024];
        snprintf(path, sizeof path, "/proc/%ld/stat", pid);
        FILE *f = fopen(path, "r");
        if (!f)
            continue;
        size_t n = fread(buf, 1, sizeof buf - 1, f);
        fclose(f);
        buf[n] = 0;
        char *open = strchr(buf, '('), *close = strrchr(buf, ')');
        if (!open || !close)
            continue;
        memset((char *)pe + sizeof(uint32_t), 0, sizeof *pe - sizeof(uint32_t));
        pe->th32ProcessID = (uint32_t)pid;
        size_t len = (size_t)(close - open - 1);
        if (len > 259)
            len = 259;
        memcpy(pe->szExeFile, open + 1, len);
        int field = 3;
        for (char *t = strtok(close + 2, " "); t; t = strtok(NULL, " "), field++) {
            if (field == 4)
                pe->th32ParentProcessID = (uint32_t)atol(t);
            else if (field == 20)
                pe->cntThreads = (uint32_t)atol(t);
        }
        return 1;
    }
    errno = 18; /* ERROR_NO_MORE_FILES */
    return 0;
}

int Process32First(intptr_t h, PROCESSENTRY32 *pe)
{
    stub_handle *e = stub_handle_get(h, H_SNAPSHOT);
    if (!e)
        return 0;
    ((snapshot *)e->data)->next = 0;
    return fill_entry(e->data, pe);
}

int Process32Next(intptr_t h, PROCESSENTRY32 *pe)
{
    stub_handle *e = stub_handle_get(h, H_SNAPSHOT);
    return e ? fill_entry(e->data, pe) : 0;
}

intptr_t OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    if (pid == 0 || (kill((pid_t)pid, 0) != 0 && errno != EPERM)) {
        errno = 87; /* ERROR_INVALID_PARAMETER */
        return 0;
    }
    return stub_handle_new(H_PROCESS, pid, NULL);
}

#ifndef MADV_PAGEOUT
#define MADV_PAGEOUT 21
#endif

/* (-1, -1) empties the working set: each mapped range is advised MADV_PAGEOUT, ranges the kernel
 * refuses are skipped; FALSE when the process cannot be addressed at all. */
int SetProcessWorkingSetSize(intptr_t h, int min, int max)
{
    stub_handle *e = stub_handle_get(h, H_PROCESS);
    if (!e)
        return 0;
    if (min != -1 || max != -1)
        return 1;
    char path[64], line[4096];
    snprintf(path, sizeof path, "/proc/%ld/maps", e->value);
    int pidfd = (int)syscall(SYS_pidfd_open, (pid_t)e->value, 0);
    FILE *f = pidfd < 0 ? NULL : fopen(path, "r");
    if (!f) {
        if (pidfd >= 0)
            close(pidfd);
        errno = 5; /* ERROR_ACCESS_DENIED */
        return 0;
    }
    int ok = 1;
    unsigned long start, end;
    while (ok && fgets(line, sizeof line, f)) {
        if (sscanf(line, "%lx-%lx", &start, &end) != 2)
            continue;
        struct iovec range = { (void *)start, end - start };
        if (syscall(SYS_process_madvise, pidfd, &range, 1, MADV_PAGEOUT, 0) < 0 && (errno == EPERM || errno == ESRCH))
            ok = 0;
    }
    fclose(f);
    close(pidfd);
    if (!ok)
        errno = 5; /* ERROR_ACCESS_DENIED */
    return ok;
}

uint32_t GetLogicalDrives(void) { return 1u << 2; }

uint32_t GetDriveType(const char *root)
{
    if (root && (root[0] == 'C' || root[0] == 'c') && root[1] == ':')
        return 3; /* DRIVE_FIXED */
    return 1;     /* DRIVE_NO_ROOT_DIR */
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *sa, uint32_t disposition,
                    uint32_t attributes, intptr_t tmpl)
{
    char path[4096];
    if (strncmp(name, "\\\\.\\", 4) == 0) {
        if ((name[4] != 'C' && name[4] != 'c') || name[5] != ':' || name[6]) {
            errno = 2; /* ERROR_FILE_NOT_FOUND */
            return -1;
        }
        strcpy(path, "/");
    } else {
        snprintf(path, sizeof path, "%s", name);
        for (char *p = path; *p; p++)
            if (*p == '\\')
                *p = '/';
    }
    int write = (access & 0x40000000u) != 0, read = (access & 0x80000000u) != 0;
    int fd = open(path, (write && read ? O_RDWR : write ? O_WRONLY : O_RDONLY) | (disposition == 2 ? O_CREAT | O_TRUNC : 0), 0644);
    if (fd < 0) {
        errno = errno == ENOENT ? 2 : 5; /* ERROR_FILE_NOT_FOUND, ERROR_ACCESS_DENIED */
        return -1;
    }
    intptr_t h = stub_handle_new(H_FILE, fd, NULL);
    return h ? h : -1;
}

uint32_t WTSGetActiveConsoleSessionId(void)
{
    const char *display = getenv("DISPLAY");
    char path[128];
    struct stat st;
    if (!display || !strchr(display, ':'))
        return 0xFFFFFFFFu;
    snprintf(path, sizeof path, "/tmp/.X11-unix/X%d", atoi(strchr(display, ':') + 1));
    if (stat(path, &st) != 0)
        return 0xFFFFFFFFu;
    return (uint32_t)st.st_uid;
}

/* The session id is the user id; the token carries it. */
int WTSQueryUserToken(uint32_t session, intptr_t *token)
{
    if (session == 0xFFFFFFFFu) {
        errno = 1008; /* ERROR_NO_TOKEN */
        return 0;
    }
    *token = stub_handle_new(H_TOKEN, (long)session, NULL);
    return *token != 0;
}
