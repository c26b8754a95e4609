/*
 * IsPackUtil.dll の代替: ExtractFiles でダウンロードパッケージ (.isp) を展開する。
 * パッケージは libarchive が読める書庫（zip または tar）で、次のメンバを持つ（テキストは UTF-8）:
 *   ModelCode.txt      機種コード（16桁の16進数）
 *   ModelName.txt      機種名
 *   SystemVersion.txt  システムバージョン（a.b.c.d）
 *   UserVersion.txt    ユーザバージョン
 *   *.dat              リソース（先頭12バイトが {コード, バイト数, CRC-32}）。展開先フォルダへ置く
 * パスは CP932 で渡され、機種名とユーザバージョンは CP932 で返す。
 * 戻り値: 0 成功 / 1 書庫でない / 2 ModelCode.txt が無い / 3 展開先に書けない
 */
#include <archive.h>
#include <archive_entry.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* 文字コード変換（out は outsize バイト、終端 0 付き）。変換後のバイト数を返す */
static size_t convert(const char *to, const char *from, const char *in, char *out, size_t outsize)
{
    iconv_t cd = iconv_open(to, from);
    char *ip = (char *)in, *op = out;
    size_t il = strlen(in), ol = outsize - 1;
    if (cd != (iconv_t)-1) {
        iconv(cd, &ip, &il, &op, &ol);
        iconv_close(cd);
    }
    *op = 0;
    return op - out;
}

/* 書庫メンバをテキストとして読む（前後の空白を除く） */
static void read_text(struct archive *a, char *buf, size_t size)
{
    ssize_t n = archive_read_data(a, buf, size - 1);
    buf[n < 0 ? 0 : n] = 0;
    char *s = buf, *e;
    while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
    memmove(buf, s, strlen(s) + 1);
    e = buf + strlen(buf);
    while (e > buf && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
}

int ExtractFiles(const char *tempFolder, const char *ispFile, uint32_t *modelCode, char *modelName,
                 uint32_t *modelNameLen, int32_t *systemVer, char *userVer, uint32_t *userVerLen)
{
    char folder[4096], isp[4096], text[1024], path[8192];
    int found_code = 0, ret = 0;
    convert("UTF-8", "CP932", tempFolder, folder, sizeof folder);
    convert("UTF-8", "CP932", ispFile, isp, sizeof isp);

    struct archive *a = archive_read_new();
    archive_read_support_filter_all(a);
    archive_read_support_format_zip(a);
    archive_read_support_format_tar(a);
    if (archive_read_open_filename(a, isp, 10240) != ARCHIVE_OK) {
        archive_read_free(a);
        return 1;
    }
    struct archive_entry *entry;
    while (ret == 0 && archive_read_next_header(a, &entry) == ARCHIVE_OK) {
        const char *name = archive_entry_pathname(entry);
        const char *base = strrchr(name, '/') ? strrchr(name, '/') + 1 : name;
        size_t len = strlen(base);
        if (strcmp(base, "ModelCode.txt") == 0) {
            read_text(a, text, sizeof text);
            unsigned long long code = strtoull(text, NULL, 16);
            modelCode[0] = (uint32_t)code;
            modelCode[1] = (uint32_t)(code >> 32);
            found_code = 1;
        } else if (strcmp(base, "ModelName.txt") == 0) {
            read_text(a, text, sizeof text);
            *modelNameLen = convert("CP932", "UTF-8", text, modelName, *modelNameLen);
        } else if (strcmp(base, "SystemVersion.txt") == 0) {
            read_text(a, text, sizeof text);
            memset(systemVer, 0, sizeof(int32_t) * 4);
            sscanf(text, "%d.%d.%d.%d", &systemVer[0], &systemVer[1], &systemVer[2], &systemVer[3]);
        } else if (strcmp(base, "UserVersion.txt") == 0) {
            read_text(a, text, sizeof text);
            *userVerLen = convert("CP932", "UTF-8", text, userVer, *userVerLen);
        } else if (len > 4 && strcmp(base + len - 4, ".dat") == 0) {
            snprintf(path, sizeof path, "%s/%s", folder, base);
            FILE *f = fopen(path, "wb");
            if (!f) {
                ret = 3;
                break;
            }
            char buf[65536];
            ssize_t n;
            while ((n = archive_read_data(a, buf, sizeof buf)) > 0) fwrite(buf, 1, n, f);
            fclose(f);
        }
    }
    archive_read_free(a);
    if (ret == 0 && !found_code) ret = 2;
    return ret;
}
