/* Stand-in for advapi32.dll's service control manager and user token calls on Linux, for Mono's
 * DllImport. The service database is a folder ($SCM_DIR, default $HOME/.scm) with a file a service
 * (display name, binary path, start type). A service runs while a live process holds mono-service's
 * lock on /tmp/<binary file name>.lock (found in /proc/locks, so no read right on the file is needed).
 * Impersonation switches the effective user id. */
#include "handles.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <unistd.h>
#include <pwd.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

typedef struct {
    uint32_t dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
        dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

static void service_file(char *out, size_t size, const char *name)
{
    const char *dir = getenv("SCM_DIR");
    char base[3000];
    if (dir && *dir)
        snprintf(base, sizeof base, "%s", dir);
    else
        snprintf(base, sizeof base, "%s/.scm", getenv("HOME") ? getenv("HOME") : ".");
    mkdir(base, 0755);
    snprintf(out, size, "%s/%s", base, name ? name : "");
}

intptr_t OpenSCManager(const char *machine, const char *database, uint32_t access)
{
    char dir[4096];
    struct stat st;
    service_file(dir, sizeof dir, NULL);
    if (stat(dir, &st) != 0) {
        errno = 5; /* ERROR_ACCESS_DENIED */
        return 0;
    }
    return stub_handle_new(H_SCM, 0, NULL);
}

int CloseServiceHandle(intptr_t h) { return stub_handle_close(h); }

intptr_t CreateService(intptr_t scm, const char *name, const char *display, uint32_t access, uint32_t type,
                       uint32_t start, uint32_t error, const char *binary, const char *group, int tag,
                       const void *dependencies, const char *user, const char *password)
{
    char file[4096];
    struct stat st;
    if (!stub_handle_get(scm, H_SCM) || !name || !binary)
        return 0;
    service_file(file, sizeof file, name);
    if (stat(file, &st) == 0) {
        errno = 1073; /* ERROR_SERVICE_EXISTS */
        return 0;
    }
    FILE *f = fopen(file, "w");
    if (!f) {
        errno = 5;
        return 0;
    }
    fprintf(f, "%s\n%s\n%u\n", display ? display : name, binary, start);
    fclose(f);
    return stub_handle_new(H_SERVICE, 0, strdup(name));
}

intptr_t OpenService(intptr_t scm, const char *name, uint32_t access)
{
    char file[4096];
    struct stat st;
    if (!stub_handle_get(scm, H_SCM) || !name)
        return 0;
    service_file(file, sizeof file, name);
    if (stat(file, &st) != 0) {
        errno = 1060; /* ERROR_SERVICE_DOES_NOT_EXIST */
        return 0;
    }
    return stub_handle_new(H_SERVICE, 0, strdup(name));
}

int DeleteService(intptr_t h)
{
    char file[4096];
    stub_handle *e = stub_handle_get(h, H_SERVICE);
    if (!e)
        return 0;
    service_file(file, sizeof file, e->data);
    return unlink(file) == 0;
}

int QueryServiceStatus(intptr_t h, SERVICE_STATUS *status)
{
    char file[4096], display[1024], binary[4096] = "", lock[4200];
    stub_handle *e = stub_handle_get(h, H_SERVICE);
    if (!e)
        return 0;
    service_file(file, sizeof file, e->data);
    FILE *f = fopen(file, "r");
    if (!f) {
        errno = 1060;
        return 0;
    }
    if (!fgets(display, sizeof display, f) || !fgets(binary, sizeof binary, f))
        binary[0] = 0;
    fclose(f);
    binary[strcspn(binary, "\n")] = 0;
    const char *base = binary;
    for (const char *p = binary; *p; p++)
        if (*p == '/' || *p == '\\')
            base = p + 1;
    snprintf(lock, sizeof lock, "/tmp/%s.lock", base);
    /* A held lock's line: "1: POSIX  ADVISORY  WRITE PID MAJOR:MINOR:INODE START END" (device in hex). */
    int running = 0;
    struct stat st;
    char line[512];
    unsigned int major_dev, minor_dev;
    unsigned long inode;
    if (stat(lock, &st) == 0 && (f = fopen("/proc/locks", "r"))) {
        while (!running && fgets(line, sizeof line, f))
            running = sscanf(line, "%*d: %*s %*s %*s %*d %x:%x:%lu", &major_dev, &minor_dev, &inode) == 3
                && major_dev == major(st.st_dev) && minor_dev == minor(st.st_dev) && inode == st.st_ino;
        fclose(f);
    }
    memset(status, 0, sizeof *status);
    status->dwServiceType = 0x10; /* SERVICE_WIN32_OWN_PROCESS */
    status->dwCurrentState = running ? 4 : 1; /* RUNNING : STOPPED */
    return 1;
}

int SetServiceStatus(intptr_t h, const SERVICE_STATUS *status)
{
    return stub_handle_get(h, H_SERVICE) != NULL;
}

int ImpersonateLoggedOnUser(intptr_t token)
{
    stub_handle *e = stub_handle_get(token, H_TOKEN);
    if (!e)
        return 0;
    if (seteuid((uid_t)e->value) != 0) {
        errno = 1314; /* ERROR_PRIVILEGE_NOT_HELD */
        return 0;
    }
    return 1;
}

int RevertToSelf(void)
{
    return seteuid(getuid()) == 0;
}

typedef struct { intptr_t hProcess, hThread; int32_t dwProcessId, dwThreadId; } PROCESS_INFORMATION;

/* Runs the command line's first word in the working folder as the token's user; a .exe runs under mono. */
int CreateProcessAsUser(intptr_t token, const char *application, const char *commandLine, void *pa, void *ta,
                        int inherit, uint32_t flags, void *environment, const char *directory, void *startup,
                        PROCESS_INFORMATION *info)
{
    stub_handle *e = stub_handle_get(token, H_TOKEN);
    char program[4096];
    if (!e || !(application || commandLine))
        return 0;
    snprintf(program, sizeof program, "%s", application ? application : commandLine);
    program[strcspn(program, " ")] = 0;
    uid_t uid = (uid_t)e->value;
    pid_t pid = fork();
    if (pid < 0) {
        errno = 8; /* ERROR_NOT_ENOUGH_MEMORY */
        return 0;
    }
    if (pid == 0) {
        struct passwd *pw = getpwuid(uid);
        if (directory && *directory && chdir(directory) != 0)
            _exit(127);
        if (getuid() != uid && pw && (setgid(pw->pw_gid) != 0 || setuid(uid) != 0))
            _exit(126);
        size_t n = strlen(program);
        if (n > 4 && strcasecmp(program + n - 4, ".exe") == 0)
            execlp("mono", "mono", program, (char *)NULL);
        else
            execlp(program, program, (char *)NULL);
        _exit(127);
    }
    info->hProcess = stub_handle_new(H_PROCESS, pid, NULL);
    info->hThread = stub_handle_new(H_PROCESS, pid, NULL);
    info->dwProcessId = pid;
    info->dwThreadId = pid;
    return 1;
}
