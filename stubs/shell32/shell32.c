/*
 * Stand-in for the Windows shell (shell32.dll), built as libshell32.dll.so so that Mono finds it
 * beside the assemblies. It answers only SHGetFolderPath, which TCCHVIOs calls for each folder
 * id, from the XDG/home folders of this machine; other ids fail as on a machine without them.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define MAX_PATH 260

static const char *home(void)
{
    const char *h = getenv("HOME");
    return h && *h ? h : "/tmp";
}

static int xdg(char *path, const char *var, const char *fallback)
{
    const char *v = getenv(var);
    if (v && *v)
        snprintf(path, MAX_PATH, "%s", v);
    else
        snprintf(path, MAX_PATH, "%s/%s", home(), fallback);
    return S_OK;
}

int SHGetFolderPath(void *hwnd, int csidl, void *token, unsigned int flags, char *path)
{
    (void)hwnd; (void)token; (void)flags;
    path[0] = '\0';
    switch (csidl & 0xFF) {
    case 0:  /* CSIDL_DESKTOP */
    case 16: /* CSIDL_DESKTOPDIRECTORY */
        return xdg(path, "XDG_DESKTOP_DIR", "Desktop");
    case 5:  /* CSIDL_PERSONAL */
        return xdg(path, "XDG_DOCUMENTS_DIR", "Documents");
    case 13: /* CSIDL_MYMUSIC */
        return xdg(path, "XDG_MUSIC_DIR", "Music");
    case 14: /* CSIDL_MYVIDEOS */
        return xdg(path, "XDG_VIDEOS_DIR", "Videos");
    case 21: /* CSIDL_TEMPLATES */
        return xdg(path, "XDG_TEMPLATES_DIR", "Templates");
    case 26: /* CSIDL_APPDATA */
        return xdg(path, "XDG_CONFIG_HOME", ".config");
    case 28: /* CSIDL_LOCAL_APPDATA */
        return xdg(path, "XDG_DATA_HOME", ".local/share");
    case 35: /* CSIDL_COMMON_APPDATA */
        snprintf(path, MAX_PATH, "%s", "/usr/share");
        return S_OK;
    case 39: /* CSIDL_MYPICTURES */
        return xdg(path, "XDG_PICTURES_DIR", "Pictures");
    case 40: /* CSIDL_PROFILE */
        snprintf(path, MAX_PATH, "%s", home());
        return S_OK;
    default:
        return E_FAIL;
    }
}
