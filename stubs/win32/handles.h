/* Stand-in for the Win32 handle table: small positive numbers shared by the kernel32, wininet and
 * advapi32 stand-ins (built for Mono on Linux; see README "Stand-ins"). */
#ifndef STUB_HANDLES_H
#define STUB_HANDLES_H
#include <stdint.h>

enum { H_FREE, H_SNAPSHOT, H_PROCESS, H_FILE, H_TOKEN, H_SCM, H_SERVICE, H_FIND };

typedef struct {
    int type;
    long value;   /* pid, fd, uid or index */
    void *data;   /* owned by the handle, freed on close */
} stub_handle;

intptr_t stub_handle_new(int type, long value, void *data);
stub_handle *stub_handle_get(intptr_t h, int type);
int stub_handle_close(intptr_t h);
#endif
