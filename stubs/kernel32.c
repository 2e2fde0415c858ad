/* Stand-in for GetPrivateProfileString of Windows' kernel32.dll, which Linux lacks. Mono loads it
   through the dllmap in CheckmeLongtimeDataViewer.dll.config; it really reads the ini file. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim (char *s)
{
    char *end;
    while (isspace ((unsigned char)*s))
        s++;
    end = s + strlen (s);
    while (end > s && isspace ((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies the value of key in [section] of the file, or lpDefault when the file, section or key is
   missing, cut to nSize-1 characters; returns the number of characters copied. */
int GetPrivateProfileString (const char *section, const char *key, const char *lpDefault,
                             char *buffer, int nSize, const char *path)
{
    char line[4096];
    const char *value = lpDefault;
    int insection = 0;
    int length;
    FILE *file = fopen (path, "r");

    while (file != NULL && fgets (line, sizeof line, file) != NULL)
    {
        char *text = trim (line);
        char *equals = strchr (text, '=');
        if (*text == '[')
        {
            char *close = strchr (text, ']');
            if (close != NULL)
                *close = '\0';
            insection = strcasecmp (trim (text + 1), section) == 0;
        }
        else if (insection && equals != NULL)
        {
            *equals = '\0';
            if (strcasecmp (trim (text), key) == 0)
            {
                value = trim (equals + 1);
                break;
            }
        }
    }

    length = strlen (value);
    if (length > nSize - 1)
        length = nSize - 1;
    memcpy (buffer, value, length);
    buffer[length] = '\0';
    if (file != NULL)
        fclose (file);
    return length;
}
