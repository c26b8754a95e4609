/*
 * FontCreate.dll の代替: CommonUtil が呼ぶ圧縮エンコーダ（GetEncoderWorkSize, CodecEncode）を zlib で行う。
 * 圧縮データの形式（リトルエンディアン）:
 *   [0..3] キーワード 0x70697A67 / [4..7] バージョン 0x0100 / [8..11] 元のサイズ / [12..] zlib データ
 * デバイスのスタンドイン (DeviceStub) がこれを伸張する。
 */
#include <stdint.h>
#include <string.h>
#include <zlib.h>

#define KEYWORD 0x70697A67
#define VERSION 0x0100
#define HEADER 12

static void put32(unsigned char *p, uint32_t v)
{
    p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24;
}

/* 圧縮に必要なバッファのサイズ */
int GetEncoderWorkSize(const void *src, int src_size)
{
    if (!src || src_size < 0)
        return -1;
    return HEADER + (int)compressBound((uLong)src_size);
}

/* 成功: 圧縮データのサイズ / -1: src か dst が NULL / -5: src が3バイト以下 / -6: dst が足りない / 0: 圧縮失敗 */
int CodecEncode(const void *src, int src_size, void *dst, int dst_size)
{
    if (!src || !dst)
        return -1;
    if (src_size <= 3)
        return -5;
    if (dst_size < GetEncoderWorkSize(src, src_size))
        return -6;
    unsigned char *out = dst;
    uLongf len = (uLongf)(dst_size - HEADER);
    if (compress2(out + HEADER, &len, src, (uLong)src_size, Z_BEST_COMPRESSION) != Z_OK)
        return 0;
    put32(out, KEYWORD);
    put32(out + 4, VERSION);
    put32(out + 8, (uint32_t)src_size);
    return HEADER + (int)len;
}
