/* Shared by the native stand-ins that call into the user32 stand-in (libuser32.so beside them). */
#include <dlfcn.h>
#include <string.h>

/* user32's stand-in beside this library (the same copy that Mono loaded). */
static void *u32(const char *name)
{
    static void *lib;
    if (!lib)
    {
        Dl_info info;
        char path[4096];
        dladdr((void *)u32, &info);
        strncpy(path, info.dli_fname, sizeof path - 20);
        path[sizeof path - 20] = 0;
        char *slash = strrchr(path, '/');
        strcpy(slash ? slash + 1 : path, "libuser32.so");
        lib = dlopen(path, RTLD_LAZY);
    }
    return lib ? dlsym(lib, name) : 0;
}
