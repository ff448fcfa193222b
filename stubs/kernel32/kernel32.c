/*
 * Stand-in for the few Windows kernel32 functions that FenteVia calls, for running it and its
 * tests under Mono on Linux. Mono resolves DllImport("kernel32") to libkernel32.so beside the
 * assemblies. It is not part of the program that ships for Windows.
 *
 *   GetPrivateProfileString  ini reading: section and key ignore case, values are trimmed,
 *                            a missing file, section or key gives the default; backslashes
 *                            in the Windows-style file path are read as slashes.
 *   LoadLibrary, GetProcAddress, FreeLibrary  over dlopen, dlsym and dlclose; a bare file name
 *                            is looked up first in the folder this library was loaded from, as
 *                            Windows looks in the program's folder.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *end;
    while (*s && isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

static int copy_out(const char *value, char *out, int size)
{
    int len;
    if (out == NULL || size <= 0)
        return 0;
    len = (int)strlen(value);
    if (len > size - 1)
        len = size - 1;
    memcpy(out, value, len);
    out[len] = '\0';
    return len;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *out, int size, const char *file)
{
    char line[4096];
    int in_section = 0;
    char defbuf[4096];
    char path[4096];
    char *p;
    FILE *f;

    snprintf(path, sizeof(path), "%s", file ? file : "");
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(path, "r");

    if (f != NULL)
    {
        while (fgets(line, sizeof(line), f) != NULL)
        {
            char *s = trim(line);
            char *eq;
            if (*s == '[')
            {
                char *close = strchr(s, ']');
                if (close != NULL)
                {
                    *close = '\0';
                    in_section = strcasecmp(trim(s + 1), section) == 0;
                }
                continue;
            }
            if (!in_section || *s == ';' || (eq = strchr(s, '=')) == NULL)
                continue;
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0)
            {
                fclose(f);
                return copy_out(trim(eq + 1), out, size);
            }
        }
        fclose(f);
    }
    snprintf(defbuf, sizeof(defbuf), "%s", def ? def : "");
    return copy_out(trim(defbuf), out, size);
}

void *LoadLibrary(const char *path)
{
    Dl_info info;
    void *handle;

    if (strchr(path, '/') == NULL && strchr(path, '\\') == NULL && dladdr((void *)LoadLibrary, &info) && info.dli_fname)
    {
        char full[4096];
        const char *slash = strrchr(info.dli_fname, '/');
        if (slash != NULL)
        {
            snprintf(full, sizeof(full), "%.*s/%s", (int)(slash - info.dli_fname), info.dli_fname, path);
            handle = dlopen(full, RTLD_NOW);
            if (handle != NULL)
                return handle;
        }
    }
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
