/*
 * KERNEL32.DLL の INI ファイル関数の代替（GetPrivateProfileString, WritePrivateProfileString）。
 * DL_IniData の宣言どおり文字列は UTF-16 (CharSet.Unicode)。INI ファイルは UTF-8 テキスト。
 * Windows と同じく、書込み時にファイルとセクションは作るがフォルダは作らない。
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

/* UTF-16 → UTF-8（呼び出し側で free） */
static char *to_utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* UTF-8 → UTF-16（size 文字未満に切り詰め）。書いた文字数を返す */
static uint32_t from_utf8(const char *s, wchar16 *out, uint32_t size)
{
    uint32_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    if (size == 0) return 0;
    while (*p && n + 1 < size) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 0x07) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 0x0F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) {
            if (n + 2 >= size) break;
            c -= 0x10000;
            out[n++] = 0xD800 + (c >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = c;
    }
    out[n] = 0;
    return n;
}

/* ファイルを行に分けて読む（改行は除く） */
static char **read_lines(const char *path, int *count)
{
    char **lines = NULL, buf[4096];
    *count = 0;
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        lines = realloc(lines, sizeof(char *) * (*count + 1));
        lines[(*count)++] = strdup(buf);
    }
    fclose(f);
    return lines;
}

static void free_lines(char **lines, int count)
{
    for (int i = 0; i < count; i++) free(lines[i]);
    free(lines);
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* 行がセクション見出しなら名前を返す（lineを書き換える） */
static char *section_of(char *line)
{
    char *s = trim(line);
    if (*s != '[') return NULL;
    char *e = strchr(s, ']');
    if (!e) return NULL;
    *e = 0;
    return trim(s + 1);
}

/* 行が key=value で key が一致すれば値の位置を返す */
static char *value_of(const char *line, const char *key)
{
    const char *eq = strchr(line, '=');
    if (!eq) return NULL;
    char *k = strndup(line, eq - line);
    int match = strcasecmp(trim(k), key) == 0;
    free(k);
    return match ? (char *)eq + 1 : NULL;
}

uint32_t GetPrivateProfileString(const wchar16 *app, const wchar16 *key, const wchar16 *def,
                                 wchar16 *ret, uint32_t size, const wchar16 *file)
{
    char *section = to_utf8(app), *name = to_utf8(key), *path = to_utf8(file);
    char *value = def ? to_utf8(def) : strdup("");
    int count, in_section = 0;
    char **lines = read_lines(path, &count);
    for (int i = 0; i < count; i++) {
        char *copy = strdup(lines[i]), *sec = section_of(copy), *v;
        if (sec) in_section = strcasecmp(sec, section) == 0;
        else if (in_section && (v = value_of(lines[i], name))) {
            free(value);
            value = strdup(trim(v));
            free(copy);
            break;
        }
        free(copy);
    }
    uint32_t n = from_utf8(value, ret, size);
    free_lines(lines, count);
    free(section); free(name); free(path); free(value);
    return n;
}

uint32_t WritePrivateProfileString(const wchar16 *app, const wchar16 *key, const wchar16 *str, const wchar16 *file)
{
    char *section = to_utf8(app), *name = to_utf8(key), *path = to_utf8(file), *value = to_utf8(str);
    int count, in_section = 0, insert_at = -1, replace_at = -1;
    char **lines = read_lines(path, &count);
    for (int i = 0; i < count && replace_at < 0; i++) {
        char *copy = strdup(lines[i]), *sec = section_of(copy);
        if (sec) in_section = strcasecmp(sec, section) == 0;
        else if (in_section && value_of(lines[i], name)) replace_at = i;
        if (in_section && *trim(copy)) insert_at = i + 1;
        free(copy);
    }
    uint32_t ok = 0;
    FILE *f = fopen(path, "w");
    if (f) {
        for (int i = 0; i < count; i++) {
            if (i == insert_at && replace_at < 0) fprintf(f, "%s=%s\r\n", name, value);
            if (i == replace_at) fprintf(f, "%s=%s\r\n", name, value);
            else fprintf(f, "%s\r\n", lines[i]);
        }
        if (insert_at < 0) fprintf(f, "[%s]\r\n%s=%s\r\n", section, name, value);
        else if (insert_at == count && replace_at < 0) fprintf(f, "%s=%s\r\n", name, value);
        ok = fclose(f) == 0;
    }
    free_lines(lines, count);
    free(section); free(name); free(path); free(value);
    return ok;
}
