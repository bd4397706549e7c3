/*
 * Stand-in for the Windows kernel32 profile API, for the tests off Windows: built as
 * libkernel32.so, it gives IniReader's DllImport the one function it calls,
 * GetPrivateProfileString, reading the INI file itself.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *Trim(char *str)
{
    char *end;

    while (isspace((unsigned char)*str))
        str++;
    end = str + strlen(str);
    while (end > str && isspace((unsigned char)end[-1]))
        end--;
    *end = '\0';
    return str;
}

/*
 * Copies the value of key in section, trimmed, or the default when the file, the section or the
 * key is missing; at most size-1 characters are copied, and the count copied is returned.
 */
int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *buffer, int size, const char *path)
{
    char strPath[4096];
    char strLine[1024];
    char strFound[1024];
    const char *value = defaultValue != NULL ? defaultValue : "";
    int bInSection = 0;
    int nLength;
    FILE *file;
    char *p;

    /* The program passes Windows paths such as ".\\Vision2000.ini". */
    snprintf(strPath, sizeof(strPath), "%s", path);
    for (p = strPath; *p != '\0'; p++)
    {
        if (*p == '\\')
            *p = '/';
    }

    file = fopen(strPath, "r");
    if (file != NULL)
    {
        while (fgets(strLine, sizeof(strLine), file) != NULL)
        {
            char *line = Trim(strLine);
            char *mark;

            if (*line == '[')
            {
                mark = strchr(line, ']');
                if (mark != NULL)
                {
                    *mark = '\0';
                    bInSection = strcasecmp(Trim(line + 1), section) == 0;
                }
                continue;
            }
            mark = strchr(line, '=');
            if (!bInSection || mark == NULL)
                continue;
            *mark = '\0';
            if (strcasecmp(Trim(line), key) == 0)
            {
                snprintf(strFound, sizeof(strFound), "%s", Trim(mark + 1));
                value = strFound;
                break;
            }
        }
        fclose(file);
    }

    if (size <= 0)
        return 0;
    nLength = (int)strlen(value);
    if (nLength > size - 1)
        nLength = size - 1;
    memcpy(buffer, value, nLength);
    buffer[nLength] = '\0';
    return nLength;
}
