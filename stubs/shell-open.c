/* Stand-in for the desktop shell's URL opening under Debian's Mono 6.8, loaded with LD_PRELOAD.
   Mono's shell-execute finds xdg-open for a URL but never runs it (mono/mono issue 19836) and
   looks the URL up as a file instead. For paths containing "scheme://" only, this answers access
   and stat as for a regular executable and turns the execve into execvp("xdg-open", url) with
   LD_PRELOAD unset. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* The URL in a path such as "/folder/https://host/page", or NULL. */
static char *url_in(const char *path)
{
    const char *mark = path ? strstr(path, "://") : NULL, *start = mark;
    if (!mark) return NULL;
    while (start > path && start[-1] != '/') start--;
    return start < mark ? (char *)start : NULL;
}

int access(const char *path, int mode)
{
    static int (*real)(const char *, int);
    if (url_in(path)) return 0;
    if (!real) real = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
    return real(path, mode);
}

int stat(const char *path, struct stat *info)
{
    static int (*real)(const char *, struct stat *);
    if (url_in(path))
    {
        memset(info, 0, sizeof *info);
        info->st_mode = S_IFREG | 0755;
        return 0;
    }
    if (!real) real = (int (*)(const char *, struct stat *))dlsym(RTLD_NEXT, "stat");
    return real(path, info);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real)(const char *, char *const[], char *const[]);
    char *url = url_in(path);
    if (url)
    {
        char *args[] = { "xdg-open", url, NULL };
        unsetenv("LD_PRELOAD");
        return execvp("xdg-open", args);
    }
    if (!real) real = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
    return real(path, argv, envp);
}
