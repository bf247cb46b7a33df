/* The engine's player executable, for the programs of split mode: the launcher starts the view and the
 * menu by their own names (out/NAME/NAME.exe). Each is this small native program, which runs the
 * program beside it (Game.exe, with the engine stand-in and the native stand-ins in the same folder)
 * in the Mono runtime, as the engine's player runs the scripts in its own. The process carries the
 * executable's name, so Process.GetProcessesByName finds it by that name, as on Windows. */
#include <limits.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/mono-config.h>
#include <string.h>
#include <unistd.h>

void monoeg_g_set_prgname(const char *name);

int main(int argc, char **argv)
{
    char path[PATH_MAX];
    ssize_t n = readlink("/proc/self/exe", path, sizeof path - 16);
    if (n <= 0)
        return 1;
    path[n] = 0;
    monoeg_g_set_prgname(path); /* the name the runtime gives this process */
    strcpy(strrchr(path, '/') + 1, "Game.exe");
    mono_config_parse(NULL);
    MonoDomain *domain = mono_jit_init(path);
    MonoAssembly *game = mono_domain_assembly_open(domain, path);
    if (!game)
        return 1;
    argv[0] = path;
    /* the exit code at once: the runtime's cleanup would wait for the console thread, blocked in its read */
    return mono_jit_exec(domain, game, argc, argv);
}
