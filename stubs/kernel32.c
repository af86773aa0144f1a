/* Stand-in for the one kernel32 call Program.cs makes: GetPrivateProfileString, read through iniparser. */
#include <stdio.h>
#include <string.h>
#include <iniparser/iniparser.h>

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char path[4096], name[512];
    const char *value = def;
    dictionary *ini;
    char *p;
    int n;

    strncpy(path, filePath, sizeof path - 1);
    path[sizeof path - 1] = '\0';
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    ini = iniparser_load(path);
    if (ini) {
        snprintf(name, sizeof name, "%s:%s", section, key);
        value = iniparser_getstring(ini, name, def);
    }
    n = strlen(value);
    if (n > size - 1)
        n = size - 1;
    memcpy(retVal, value, n);
    retVal[n] = '\0';
    if (ini)
        iniparser_freedict(ini);
    return n;
}
