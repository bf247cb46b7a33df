/* Stand-in for Windows' kernel32.dll, the part the scripts' Windows classes call: GetModuleHandleA
 * (the module that a keyboard hook names), built as libkernel32.so. Mono's own mapping of
 * "kernel32.dll" (/etc/mono/config) sends that name to Mono itself, so callers name "kernel32". */
#include <dlfcn.h>

/* NULL: the program itself; a name: that library if it is loaded, else NULL. */
void *GetModuleHandleA(const char *name)
{
    return dlopen(name, RTLD_LAZY | RTLD_NOLOAD);
}

