/*
 * Stand-in for the two calls of Windows' kernel32.dll that CamMonitorControl makes to load its
 * native video library, built with gcc as libkernel32.so:
 *  - LoadLibraryEx(fileName, hFile, flags): loads the module with dlopen. Backslashes in the path
 *    become slashes; a bare file name goes through dlopen's own search. The flags (where the
 *    module's dependencies are looked up) have no counterpart and are ignored. NULL on failure.
 *  - GetProcAddress(hModule, procName): the address of an export, through dlsym; NULL if missing.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

__attribute__((visibility("default"))) void *LoadLibraryEx(const char *fileName, void *hFile, int flags)
{
    if (!fileName)
        return NULL;
    char *path = strdup(fileName);
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    void *module = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    return module;
}

__attribute__((visibility("default"))) void *GetProcAddress(void *hModule, const char *procName)
{
    return hModule && procName ? dlsym(hModule, procName) : NULL;
}
