/* Stand-in for Windows' user32.dll and shell32.dll (built as both) and the desktop, for Mono. It prints
   menus and message boxes; a pidl is the item's UTF-16 path; windows 1, 2, 3 are Progman, its DefView and
   that one's list view, which holds the files in $DESKTOP_DIR. */
#include <dirent.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;
typedef struct { unsigned mask; int iItem, iSubItem; unsigned state, stateMask; wchar *pszText; int cchTextMax, iImage; intptr_t lParam; } LVITEMW;
static struct { wchar text[260], path[260]; } items[256];
static int count = -1;

static int wlen(const wchar *s) { int n = 0; while (s[n]) n++; return n; }

static size_t conv(const char *to, const char *from, char *in, size_t n, char *out, size_t m)
{
    char *o = out;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &in, &n, &o, &m);
    iconv_close(cd);
    return o - out;
}

static void put(const wchar *s)
{
    char buf[4096];
    printf("%.*s\n", (int)conv("UTF-8", "UTF-16LE", (char *)s, wlen(s) * 2, buf, sizeof buf), buf);
    fflush(stdout);
}

static void widen(char *s, wchar *out) { out[conv("UTF-16LE", "UTF-8", s, strlen(s), (char *)out, 518) / 2] = 0; }

int InsertMenuW(void *menu, unsigned pos, unsigned flags, intptr_t id, const wchar *text)
{
    printf("menu item %ld: ", (long)id);
    put(text);
    return 1;
}

int MessageBoxW(void *hwnd, const wchar *text, const wchar *caption, unsigned type)
{
    put(caption);
    put(text);
    return 1; /* IDOK */
}

int SHGetPathFromIDListW(const wchar *pidl, wchar *path)
{
    memcpy(path, pidl, (wlen(pidl) + 1) * 2);
    return *pidl != 0;
}

intptr_t FindWindowW(const wchar *cls, const wchar *name) { return 1; }

intptr_t FindWindowExW(intptr_t parent, intptr_t after, const wchar *cls, const wchar *name) { return parent && parent < 3 ? parent + 1 : 0; }

/* The desktop's items, read on first use; Explorer shows them without their extension. */
static void load(void)
{
    char *dir = getenv("DESKTOP_DIR"), path[1024], *dot;
    DIR *d = dir ? opendir(dir) : NULL;
    struct dirent *e;
    for (count = 0; d && count < 256 && (e = readdir(d));) {
        if (e->d_name[0] == '.') continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        widen(path, items[count].path);
        if ((dot = strrchr(e->d_name, '.'))) *dot = 0;
        widen(e->d_name, items[count++].text);
    }
    if (d) closedir(d);
}

intptr_t SendMessageW(intptr_t hwnd, unsigned msg, intptr_t w, LVITEMW *lv)
{
    if (count < 0) load();
    intptr_t i = msg == 0x104B ? lv->iItem : w, n;
    if (hwnd != 3 || (msg != 0x1004 && (i < 0 || i >= count))) return 0;
    switch (msg) {
    case 0x1004: /* LVM_GETITEMCOUNT */
        return count;
    case 0x1008: /* LVM_DELETEITEM */
        memmove(items + i, items + i + 1, (--count - i) * sizeof *items);
        return 1;
    case 0x104B: /* LVM_GETITEMW */
        if (lv->mask & 4) lv->lParam = (intptr_t)items[i].path; /* LVIF_PARAM */
        return 1;
    case 0x1073: /* LVM_GETITEMTEXTW */
        n = wlen(items[i].text) < lv->cchTextMax ? wlen(items[i].text) : lv->cchTextMax - 1;
        memcpy(lv->pszText, items[i].text, n * 2);
        lv->pszText[n] = 0;
        return n;
    }
    return 0;
}
