using System;
using System.IO;
using System.Text;

namespace InfoSOSA_Platform
{
    /// <summary>
    /// プラットフォーム共通情報
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// SO情報（SoInit で初期化）
        /// </summary>
        public static SoInfo So { get; private set; }

        /// <summary>
        /// SO初期化
        /// </summary>
        public static void SoInit()
        {
            So = new SoInfo(System.Windows.Forms.Application.ProductName);
        }
    }

    /// <summary>
    /// SO情報
    /// </summary>
    public class SoInfo
    {
        /// <summary>
        /// アプリケーション名（メッセージボックスのタイトル）
        /// </summary>
        public string AppName { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="appName">アプリケーション名</param>
        public SoInfo(string appName)
        {
            AppName = appName;
        }
    }

    /// <summary>
    /// 共有メソッドの基底クラス（通信パケット作成用）
    /// </summary>
    public class CommonUtilBase
    {
        /// <summary>
        /// CRC-32 テーブル（多項式 0xEDB88320）
        /// </summary>
        private static readonly uint[] crcTable = MakeCrcTable();

        /// <summary>
        /// CRC-32 テーブル作成
        /// </summary>
        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
                }
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// バッファ先頭から指定バイト数の CRC-32 を計算する
        /// </summary>
        /// <param name="buf">対象バッファ</param>
        /// <param name="len">計算するバイト数</param>
        /// <returns>CRC-32</returns>
        public static uint GetCalcCRC32(byte[] buf, uint len)
        {
            uint crc = 0xFFFFFFFF;
            for (uint i = 0; i < len; i++)
            {
                crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// 数値を指定桁数の16進数文字列（大文字、0埋め）としてバッファに書き込む
        /// </summary>
        /// <param name="buf">書込み先バッファ</param>
        /// <param name="pos">書込み開始位置</param>
        /// <param name="digits">桁数（上位の桁は切り捨て）</param>
        /// <param name="value">値</param>
        public static void ConvIntToStr(ref byte[] buf, int pos, int digits, uint value)
        {
            for (int i = digits - 1; i >= 0; i--)
            {
                buf[pos + i] = (byte)"0123456789ABCDEF"[(int)(value & 0x0F)];
                value >>= 4;
            }
        }

        /// <summary>
        /// 文字列をバッファにコピーする
        /// </summary>
        /// <param name="buf">コピー先バッファ</param>
        /// <param name="pos">コピー開始位置</param>
        /// <param name="str">文字列</param>
        /// <returns>コピーした文字列の次の位置</returns>
        public static int CopyStrToBuff(ref byte[] buf, int pos, string str)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(str);
            Array.Copy(bytes, 0, buf, pos, bytes.Length);
            return pos + bytes.Length;
        }

        /// <summary>
        /// チェックサム（指定範囲のバイトの合計）を計算する
        /// </summary>
        /// <param name="buf">対象バッファ</param>
        /// <param name="start">開始位置</param>
        /// <param name="end">終了位置（この位置を含む）</param>
        /// <returns>チェックサム</returns>
        public static uint CalcChecksum(byte[] buf, int start, int end)
        {
            uint sum = 0;
            for (int i = start; i <= end; i++)
            {
                sum += buf[i];
            }
            return sum;
        }
    }

    /// <summary>
    /// ファイル入出力
    /// </summary>
    public static class FileIO
    {
        /// <summary>
        /// ディスク上のファイルサイズ（クラスタ単位に切り上げ）を取得する
        /// </summary>
        /// <param name="folder">フォルダ</param>
        /// <param name="file">ファイル名（絶対パスの場合はそのまま）</param>
        /// <param name="clusterSize">クラスタサイズ（0 の場合は切り上げない）</param>
        /// <param name="flag">未使用</param>
        /// <returns>ディスク上のサイズ</returns>
        public static long GetFileSizeOnDisk(string folder, string file, uint clusterSize, bool flag)
        {
            long size = new FileInfo(Path.Combine(folder, file)).Length;
            if (clusterSize == 0)
            {
                return size;
            }
            return (size + clusterSize - 1) / clusterSize * clusterSize;
        }
    }
}
