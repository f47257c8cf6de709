/*
 * Stand-in for the Windows shell's ShellExecute of a URL or a mailto: address, which is what
 * Process.Start of such a string does. Mono 6.8 on Linux first tries to run the string as a
 * program and then, through a fault of its own, never falls back to xdg-open. Loaded with
 * LD_PRELOAD, this library lets that first try find the "program" and turns its exec into
 * "xdg-open <url>". Paths without a URL in them pass straight through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

typedef int (*access_t)(const char *, int);
typedef int (*stat_t)(const char *, struct stat *);
typedef int (*fstatat_t)(int, const char *, struct stat *, int);
typedef int (*open_t)(const char *, int, ...);
typedef int (*execve_t)(const char *, char *const[], char *const[]);

/* The URL in a path, where a path component starts with http:, https: or mailto:. */
static const char *Url(const char *path)
{
    static const char *schemes[] = { "http:", "https:", "mailto:" };
    const char *p;
    int i;
    if (path == NULL)
        return NULL;
    for (i = 0; i < 3; i++)
    {
        p = strstr(path, schemes[i]);
        if (p != NULL && (p == path || p[-1] == '/'))
            return p;
    }
    return NULL;
}

static int Program(struct stat *st)
{
    memset(st, 0, sizeof(*st));
    st->st_mode = S_IFREG | 0755;
    return 0;
}

int access(const char *path, int mode)
{
    return Url(path) ? 0 : ((access_t)dlsym(RTLD_NEXT, "access"))(path, mode);
}

int stat(const char *path, struct stat *st)
{
    return Url(path) ? Program(st) : ((stat_t)dlsym(RTLD_NEXT, "stat"))(path, st);
}

int fstatat(int fd, const char *path, struct stat *st, int flags)
{
    return Url(path) ? Program(st) : ((fstatat_t)dlsym(RTLD_NEXT, "fstatat"))(fd, path, st, flags);
}

int open(const char *path, int flags, ...)
{
    va_list args;
    int mode;
    va_start(args, flags);
    mode = va_arg(args, int);
    va_end(args);
    return ((open_t)dlsym(RTLD_NEXT, "open"))(Url(path) ? "/dev/null" : path, flags, mode);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    if (Url(path))
    {
        char *args[] = { "xdg-open", (char *)Url(path), NULL };
        return execvpe("xdg-open", args, envp);
    }
    return ((execve_t)dlsym(RTLD_NEXT, "execve"))(path, argv, envp);
}
