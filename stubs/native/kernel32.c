/* Stand-in for the kernel32.dll functions that the parts call through DllImport (Windows is not
   here). The INI functions do the real work on the file named exactly as given; plain names take
   UTF-8 (Mono's Ansi and Auto), names ending in W take UTF-16 (CharSet.Unicode). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef unsigned short wchar16;

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *s = malloc(n + 1);
    n = (long)fread(s, 1, n, f);
    s[n] = 0;
    fclose(f);
    return s;
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
    return s;
}

/* Appends a name to a double-null-terminated list in out (size chars); returns chars used. */
static int append_name(char *out, int size, int used, const char *name)
{
    int n = (int)strlen(name);
    if (used + n + 2 > size) n = size - used - 2;
    if (n < 0) return used;
    memcpy(out + used, name, n);
    out[used + n] = 0;
    return used + n + 1;
}

static int get_string(const char *section, const char *key, const char *def, char *out, int size, const char *path)
{
    if (size <= 0) return 0;
    out[0] = 0;
    char *text = path ? read_file(path) : NULL;
    int used = 0, in_section = 0, found = 0;
    if (text) {
        char *save = NULL;
        for (char *line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
            char *t = trim(line);
            if (*t == '[') {
                char *end = strchr(t, ']');
                if (end) *end = 0;
                in_section = section && strcasecmp(trim(t + 1), section) == 0;
                if (!section) used = append_name(out, size, used, trim(t + 1));
                continue;
            }
            if (!section || !in_section || *t == ';' || *t == 0) continue;
            char *eq = strchr(t, '=');
            if (eq) *eq = 0;
            char *name = trim(t);
            if (!key) { used = append_name(out, size, used, name); continue; }
            if (eq && strcasecmp(name, key) == 0) {
                char *value = trim(eq + 1);
                snprintf(out, size, "%s", value);
                found = 1;
                break;
            }
        }
        free(text);
    }
    if (!section || !key) {
        if (used == 0) { if (size > 1) out[1] = 0; return 0; }
        out[used] = 0;
        return used - 1 > 0 ? used - 1 : 0;
    }
    if (!found) snprintf(out, size, "%s", def ? trim(strcpy(alloca(strlen(def) + 1), def)) : "");
    return (int)strlen(out);
}

/* Line tests; names are compared without case, as Windows does. */
static int header_name_is(char *line, const char *section)
{
    char *t = trim(strdup(line)), *copy = t;
    int r = 0;
    if (*t == '[') {
        char *end = strchr(t, ']');
        if (end) *end = 0;
        r = section ? strcasecmp(trim(t + 1), section) == 0 : 1;
    }
    free(copy);
    return r;
}

static int key_name_is(char *line, const char *key)
{
    char *t = trim(strdup(line)), *copy = t, *eq = strchr(t, '=');
    int r = 0;
    if (eq && *t != ';') { *eq = 0; r = strcasecmp(trim(t), key) == 0; }
    free(copy);
    return r;
}

static int write_string(const char *section, const char *key, const char *value, const char *path)
{
    if (!section || !path) return 0;
    char *text = read_file(path);
    if (!text) text = strdup("");
    int count = 1;
    for (char *c = text; *c; c++) count += *c == '\n';
    char **lines = calloc(count + 2, sizeof *lines);
    int n = 0;
    for (char *p = text; p; ) {
        char *nl = strchr(p, '\n');
        if (nl) *nl = 0;
        if (nl || *p) lines[n++] = p;
        p = nl ? nl + 1 : NULL;
    }
    for (int i = 0; i < n; i++) { size_t l = strlen(lines[i]); if (l && lines[i][l - 1] == '\r') lines[i][l - 1] = 0; }
    int start = -1, end = n, keyline = -1;
    for (int i = 0; i < n; i++) {
        if (start < 0 && header_name_is(lines[i], section)) start = i;
        else if (start >= 0 && header_name_is(lines[i], NULL)) { end = i; break; }
    }
    if (start >= 0 && key)
        for (int i = start + 1; i < end; i++) if (key_name_is(lines[i], key)) { keyline = i; break; }
    char *added = NULL;
    if (key && value) {
        added = malloc(strlen(key) + strlen(value) + 2);
        sprintf(added, "%s=%s", key, value);
    }
    FILE *f = fopen(path, "wb");
    if (!f) { free(lines); free(text); free(added); return 0; }
    int last = end;
    while (last > start + 1 && lines[last - 1][strspn(lines[last - 1], " \t")] == 0) last--;
    for (int i = 0; i < n; i++) {
        if (start >= 0 && !key && i >= start && i < end) continue;
        if (i == keyline) { if (added) fprintf(f, "%s\r\n", added); continue; }
        if (start >= 0 && keyline < 0 && added && i == last) fprintf(f, "%s\r\n", added);
        fprintf(f, "%s\r\n", lines[i]);
    }
    if (start >= 0 && keyline < 0 && added && last == n) fprintf(f, "%s\r\n", added);
    if (start < 0 && added) fprintf(f, "[%s]\r\n%s\r\n", section, added);
    fclose(f);
    free(lines); free(text); free(added);
    return 1;
}

/* UTF-16 <-> UTF-8 for the W functions. */
static char *to_utf8(const wchar16 *w)
{
    if (!w) return NULL;
    size_t n = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1), *o = s;
    for (size_t i = 0; i < n; i++) {
        unsigned c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 63); *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 63); *o++ = 0x80 | ((c >> 6) & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return s;
}

static int to_utf16(const char *s, int slen, wchar16 *w, int size)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)s, *end = p + slen;
    while (p < end && n < size) {
        unsigned c = *p++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((p[0] & 63) << 12) | ((p[1] & 63) << 6) | (p[2] & 63); p += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((p[0] & 63) << 6) | (p[1] & 63); p += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (p[0] & 63); p += 1; }
        if (c >= 0x10000 && n + 1 < size) { c -= 0x10000; w[n++] = 0xD800 + (c >> 10); w[n++] = 0xDC00 + (c & 1023); }
        else w[n++] = (wchar16)c;
    }
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size, const char *path)
{
    return get_string(section, key, def, out, size, path);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    return write_string(section, key, value, path);
}

int GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def, wchar16 *out, int size, const wchar16 *path)
{
    char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *p = to_utf8(path);
    int bytes = size * 4 + 4;
    char *buf = malloc(bytes);
    int n = get_string(s, k, d, buf, bytes, p);
    int list = !s || !k;
    int w = to_utf16(buf, list ? n + 2 : n, out, size - 1);
    if (size > 0) out[w < size ? w : size - 1] = 0;
    free(s); free(k); free(d); free(p); free(buf);
    return list ? (w > 1 ? w - 2 : 0) : w;
}

int WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *path)
{
    char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value), *p = to_utf8(path);
    int r = write_string(s, k, v, p);
    free(s); free(k); free(v); free(p);
    return r;
}

/* The parts declare the length as int: only its low 32 bits are passed, so only those are read. */
void RtlMoveMemory(void *dst, const void *src, unsigned len) { memmove(dst, src, len); }
void CopyMemory(void *dst, const void *src, unsigned len) { memmove(dst, src, len); }
