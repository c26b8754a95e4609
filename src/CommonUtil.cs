/*
 * Static helpers shared across the program. They render the executing assembly's version in
 * several text forms or fold it into one comparable integer, and they compress byte buffers and
 * extract ISP package details through native DLL calls. They also provide tolerant conversions
 * that return a caller-supplied default instead of throwing, and the serial-port choice lists
 * whose combo-box indexes map to baud rates and parities. Each native call receives the addresses
 * of managed arrays pinned with GCHandle, and the handles are freed once the call returns.
 * IsCommSettingsOk combines the baud-rate mapping with the connection settings held by
 * DL_DataManage to decide whether a connection can be tried.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using InfoSOSA_Platform;

namespace BelvaVex
{
    /// <summary>
    /// 共有メソッドを提供するクラス 
    /// </summary>
    public class CommonUtil: CommonUtilBase
    {
        /// <summary>
        /// データ圧縮用のキーワード
        /// </summary>
        private const int KEYWORD = 0x70697A67;
        /// <summary>
        /// データ圧縮用のバージョン
        /// </summary>
        private const int VERSION = 0x0100;
        /// <summary>
        /// データ圧縮用のオフセット
        /// </summary>
        private const int OFFSET = 32;

        /// <summary>
        /// シリアル情報格納先レジストリ
        /// </summary>
        private const string REG_SERIAL_PATH = @"Software\InfoSOSA\aaaaaa";

        /// <summary>
        /// FontCreate.dllへint GetEncoderWorkSize(nint, int)メソッドの依頼
        /// </summary>
        /// <param name="src">
        /// 圧縮対象となるデータバッファ先頭ポインタ</param>
        /// <param name="src_size">
        /// 圧縮対象となるデータバッファのサイズ[byte]</param>
        /// <returns>
        /// 圧縮処理に必要なデータサイズ(=エンコードバッファのサイズ)</returns>
        [DllImport("FontCreate.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetEncoderWorkSize(IntPtr src, int src_size);

        /// <summary>
        /// FontCreate.dllへint CodecEncode(nint, int, nint, int)メソッドの依頼
        /// 圧縮エンコード処理
        /// </summary>
        /// <param name="src">
        /// 圧縮対象となるデータバッファ先頭ポインタ</param>
        /// <param name="src_size">
        /// 圧縮対象となるデータバッファのサイズ[byte]</param>
        /// <param name="dst">
        /// 圧縮データ格納先バッファ先頭ポインタ</param>
        /// <param name="dst_size">
        /// 圧縮データ格納先バッファのサイズ[byte]</param>
        /// <returns>
        /// 成功・・・圧縮データのサイズ/ 失敗・・・圧縮できない時：負数/ 圧縮データ格納先のサイズが少ない時 ・・・ ＋      
        /// 0・・・圧縮データ用メモリ確保エラー
        /// ‐1・・・src  OR   dst がNULL
        /// ‐2・・・src or   dst がメモリ領域外
        /// ‐3・・・キーワードエラー
        /// ‐4・・・バージョンエラー
        /// ‐5・・・dst     が非圧縮データを格納できる領域に満たない
        /// (src が３バイト以下 もしくは dst が無駄な作業領域を用いる)
        /// ‐6・・・dst にワーク領域を含めて圧縮(非圧縮)データを格納できる領域に満たない
        /// </returns>
        [DllImport("FontCreate.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int CodecEncode(IntPtr src, int src_size, IntPtr dst, int dst_size);

        /// <summary>
        /// FontCreate.dllへint GetDecoderWorkSize(nint, int)メソッドの依頼
        /// </summary>
        /// <param name="src">
        /// 圧縮対象となるデータバッファ先頭ポインタ</param>
        /// <param name="src_size">
        /// 圧縮対象となるデータバッファのサイズ[byte]</param>
        /// <returns>
        /// 伸張処理に必要なデータサイズ　(=デコードバッファのサイズ)</returns>
        [DllImport("FontCreate.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetDecoderWorkSize(IntPtr src, int src_size);

        /// <summary>
        /// FontCreate.dllへint CodecDecode(nint, int, nint, int)メソッドの依頼
        /// 圧縮デコード処理
        /// </summary>
        /// <param name="src">
        /// 圧縮対象となるデータバッファ先頭ポインタ</param>
        /// <param name="src_size">
        /// 圧縮対象となるデータバッファのサイズ[byte]</param>
        /// <param name="work">
        /// 伸張データ格納先バッファ先頭ポインタ</param>
        /// <param name="work_size">
        /// 作業領域格納先バッファのサイズ[byte]</param>
        /// <returns>
        /// 成功・・・伸張データのサイズ/ 失敗・・・0・・・バッファが足りないなど エラー時</returns>
        [DllImport("FontCreate.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int CodecDecode(IntPtr src, int src_size, IntPtr work, int work_size);

        /// <summary>
        /// IsPackUtil.dllへExtractFilesメソッドの依頼
        /// </summary>
        /// <param name="pszInTempFolder">ISPファイル伸張用フォルダ</param>
        /// <param name="pszInISPFile">伸張対象のISPファイル絶対パス</param>
        /// <param name="pdwOutModelCode">ISPファイル内の機種コードファイルのデータ配列</param>
        /// <param name="pszOutModelName">ISPファイル内の機種名ファイルの文字列</param>
        /// <param name="pdwOutModelNameLen">pszOutModelNameに格納された文字列長</param>
        /// <param name="pszOutSystemVer">ISPファイル内のシステムバージョンファイルのデータ配列</param>
        /// <param name="pszOutUserVer">ISPファイル内のユーザバージョンファイルの文字列</param>
        /// <param name="pdwOutUserVerLen">pszOutUserVerに格納された文字列長</param>
        /// <returns>0:成功/0以外:失敗</returns>
        [DllImport("IsPackUtil.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int ExtractFiles(IntPtr pszInTempFolder, IntPtr pszInISPFile,
                                                IntPtr pdwOutModelCode, IntPtr pszOutModelName,
                                                IntPtr pdwOutModelNameLen, IntPtr pszOutSystemVer,
                                                IntPtr pszOutUserVer, IntPtr pdwOutUserVerLen);

        /// <summary>
        /// CommonUtil オブジェクトを初期化します
        /// </summary>
        private CommonUtil() { }

        /// <summary>
        /// バージョン情報の文字列を取得するメソッド
        /// </summary>
        /// <overloads>バージョン情報の文字列取得(8桁)</overloads>
        /// <returns>バージョン情報の文字列</returns>
        public static string GetVersionString()
        {
            // Major and minor are zero-padded to two digits and build to four, giving eight
            // characters for typical values; version 1.2.34 gives "01020034". Wider fields are not
            // truncated, so a build of 12345 yields nine characters.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString("D2")
                + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString("D2")
                + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString("D4");
        }

        /// <summary>
        /// バージョン情報の文字列を取得するメソッド
        /// </summary>
        /// <overloads>バージョン情報の取得</overloads>
        /// <returns>バージョン情報の文字列</returns>
        public static string GetVersionFullString()
        {
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString() + "." + ver.Revision.ToString();
        }

        /// <summary>
        /// バージョン情報の文字列を取得するメソッド
        /// </summary>
        /// <overloads>バージョン情報の文字列取得(Major.Minor)</overloads>
        /// <returns>バージョン情報の文字列</returns>
        public static string GetVersionMajorMinorString()
        {
            // Only major and minor appear, as in "1.2" for version 1.2.34.5.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();
        }

        /// <summary>
        /// バージョン情報の文字列を取得するメソッド
        /// </summary>
        /// <overloads>バージョン情報の文字列取得(Major)</overloads>
        /// <returns>バージョン情報の文字列</returns>
        public static string GetVersionMajorString()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
        }

        /// <summary>
        /// バージョン情報の数値を取得するメソッド
        /// </summary>
        /// <returns>バージョン情報の数値</returns>
        public static int GetVersionNumber()
        {
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return CommonUtil.TotVersionNumber(ver.Major, ver.Minor, ver.Build);
        }

        /// <summary>
        /// バージョン情報文字列をバージョン情報数値に変換するメソッド
        /// </summary>
        /// <param name="versionString">文字列のバージョン情報</param>
        /// <returns>数値のバージョン情報</returns>
        public static int ToVersionNumber(string versionString)
        {
            string[] tmpString = versionString.Split('.');
            int major = 0;
            int minor = 0;
            int build = 0;
            // A parse failure keeps whatever was parsed before it and leaves the rest at 0:
            // "1.x.3" gives major 1 and a result of 1000000, and "abc" gives 0.
            try
            {
                if (1 <= tmpString.Length)
                {
                    major = int.Parse(tmpString[0]);
                    if (2 <= tmpString.Length)
                    {
                        minor = int.Parse(tmpString[1]);
                        if (3 <= tmpString.Length)
                        {
                            build = int.Parse(tmpString[2]);
                        }
                    }
                }
            }
            catch
            {
            }
            return CommonUtil.TotVersionNumber(major, minor, build);
        }

        /// <summary>
        /// 各バージョン情報値から合計バージョン数値に変換するメソッド
        /// </summary>
        /// <param name="major">バージョン(major)</param>
        /// <param name="minor">バージョン(minor)</param>
        /// <param name="build">バージョン(build)</param>
        /// <returns>メジャー・マイナー・ビルド番号の計算結果</returns>
        public static int TotVersionNumber(int major, int minor, int build)
        {
            // Each part gets its own decimal field, so 1.2.34 becomes 1002034 and versions compare
            // correctly as plain integers. The fields stay separate only while minor and build are
            // below 1000; a minor of 1000 counts the same as one more major. A major above 2147
            // exceeds the int range.
            return major * 1000000 + minor * 1000 + build;
        }

        /// <summary>
        /// 圧縮データを生成するメソッド
        /// </summary>
        /// <param name="bufIn">圧縮対象のデータ</param>
        /// <param name="len">圧縮対象の長さ</param>
        /// <returns>圧縮データ</returns>
        public static byte[] MakeCompressData(byte[] bufIn, int len)
        {
            // The result is null when bufIn is shorter than len, when the native work size is not
            // positive, or when any step throws.
            byte[] bufOut = null;
            try
            {
                // Only the first len bytes are compressed, and a buffer shorter than len skips all
                // the work.
                if (bufIn.Length >= len)
                {
    
                    // The input is pinned so the native codec sees a fixed address during both
                    // native calls; this handle is released only after encoding has finished.
                    GCHandle srcHandle = GCHandle.Alloc(bufIn, GCHandleType.Pinned);
                    // The native side reports the encode buffer size it needs for len bytes, and
                    // that size sets the output array length before trimming.
                    int work_size = CommonUtil.GetEncoderWorkSize(
                        srcHandle.AddrOfPinnedObject(), len);
                    if (work_size > 0)
                    {
                        bufOut = new byte[work_size];
                        // The destination is pinned only for the encode call, because the result
                        // is read afterwards through the managed array.
                        GCHandle dstHandle = GCHandle.Alloc(bufOut, GCHandleType.Pinned);
                        int ret = CommonUtil.CodecEncode(
                            srcHandle.AddrOfPinnedObject(),
                            len,
                            dstHandle.AddrOfPinnedObject(),
                            work_size);
                        dstHandle.Free();
                        // A zero (memory allocation error) or negative result, or one larger than
                        // the input, falls back to an uncompressed copy, so the output is never
                        // longer than len.
                        if (ret <= 0 || ret > len)
                        {
                            // For example, len 100 and a return of -3 yield a 100-byte raw copy of
                            // bufIn.
                            bufOut = new byte[len];
                            Array.Copy(bufIn, bufOut, len);
                        }
                        else
                        {
                            // A successful encode trims the work buffer to the bytes written, so a
                            // 1200-byte buffer with a return of 800 becomes 800 bytes.
                            Array.Resize<byte>(ref bufOut, ret);
                        }
                    }
                    srcHandle.Free();
                }
            }
            catch
            {
            }
            return bufOut;
        }
 
        /// <summary>
        /// int型の値を16進数の文字列に変換するメソッド
        /// </summary>
        /// <param name="value">変換対象の値</param>
        /// <returns>16進数に変換された文字列値</returns>
        public static string ConvertIntToHexString(int value)
        {
            try
            {
                // Convert.ToString with base 16 writes lowercase digits without padding and uses
                // the two's-complement form for negatives, so 255 gives "0xff" and -1 gives
                // "0xffffffff".
                string str = "0x" + Convert.ToString(value, 16);
                return str;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// IsPackUtil.dllへExtractFilesメソッドの依頼
        /// </summary>
        /// <param name="tempFolder">ISPファイル伸張用フォルダのパス</param>
        /// <param name="ispfile">伸張対象のISPファイル絶対パス</param>
        /// <param name="modelCode">伸張したISPの機種コードの値を格納した変数(参照渡し)</param>
        /// <param name="modelName">伸張したISPの機種名の値を格納した変数(参照渡し)‎</param>
        /// <param name="systemVer">伸張したISPのシステムバージョンの値を格納した変数(参照渡し)</param>
        /// <param name="userVer">伸張したISPのユーザバージョンの値を格納した変数(参照渡し)‎</param>
        /// <returns>0:成功/0以外:失敗</returns>
        public static int ExtractFiles(string tempFolder, string ispfile, ref ulong modelCode, ref string modelName, ref int[] systemVer, ref string userVer)
        {
            int ret = 0;
            // These are the fixed output capacities handed to the native call: two ints for the
            // model code, 100 bytes each for the model name and user version, and four ints for
            // the system version.
            int modCodeSize = 2;
            int modNameSize = 100;
            int sysVerSize = 4;
            int userVerSize = 100;
            // Paths are passed as code page 932 bytes for the ANSI native call, each ending in a
            // terminating zero.
            byte[] tempPath = System.Text.Encoding.GetEncoding(932).GetBytes(tempFolder + "\0");
            byte[] ispPath = System.Text.Encoding.GetEncoding(932).GetBytes(ispfile + "\0");
            int[] retModCode;
            byte[] retModName;
            int[] retSysVer;
            byte[] retUserVer;
            retModCode = new int[modCodeSize];
            retModName = new byte[modNameSize];
            retSysVer = new int[sysVerSize];
            retUserVer = new byte[userVerSize];
            // Every argument is pinned so the native routine can write into the managed arrays
            // directly, and all eight handles are freed straight after the call, before any result
            // is read.
            GCHandle tmpPath = GCHandle.Alloc(tempPath, GCHandleType.Pinned);
            GCHandle isp = GCHandle.Alloc(ispPath, GCHandleType.Pinned);
            GCHandle mdlCode = GCHandle.Alloc(retModCode, GCHandleType.Pinned);
            GCHandle mdlName = GCHandle.Alloc(retModName, GCHandleType.Pinned);
            GCHandle mdlSize = GCHandle.Alloc(modNameSize, GCHandleType.Pinned);
            GCHandle sysVer = GCHandle.Alloc(retSysVer, GCHandleType.Pinned);
            GCHandle usrVer = GCHandle.Alloc(retUserVer, GCHandleType.Pinned);
            GCHandle usrSize = GCHandle.Alloc(userVerSize, GCHandleType.Pinned);
            ret = CommonUtil.ExtractFiles(tmpPath.AddrOfPinnedObject(), isp.AddrOfPinnedObject(), mdlCode.AddrOfPinnedObject(), mdlName.AddrOfPinnedObject(),
                mdlSize.AddrOfPinnedObject(), sysVer.AddrOfPinnedObject(), usrVer.AddrOfPinnedObject(), usrSize.AddrOfPinnedObject());
            tmpPath.Free();
            isp.Free();
            mdlCode.Free();
            mdlName.Free();
            mdlSize.Free();
            sysVer.Free();
            usrVer.Free();
            usrSize.Free();

            // The outputs are assigned whatever the native return code is, so on failure they
            // carry the zero-initialised buffers. The two ints form one 64-bit code, with element
            // 1 as the high half and element 0 as the low half; element 1 of 0x07000000 and
            // element 0 of 5 give 0x0700000000000005.
            modelCode = (ulong)retModCode[1] << OFFSET;
            // The uint cast stops a negative low half from sign-extending, so an element 0 of -1
            // adds 0xFFFFFFFF and leaves the upper 32 bits unchanged.
            modelCode += (uint)retModCode[0];
            // The 100-byte buffer is decoded and the trailing NUL characters are removed.
            modelName = System.Text.Encoding.GetEncoding(932).GetString(retModName).TrimEnd('\0');
            // systemVer must already hold at least four elements, or CopyTo throws.
            retSysVer.CopyTo(systemVer, 0);
            userVer = System.Text.Encoding.GetEncoding(932).GetString(retUserVer).TrimEnd('\0');
            return ret;
        }

        /// <summary>
        /// bool値をint値に変換
        /// </summary>
        /// <param name="val">変換対象のbool値</param>
        /// <param name="defVal">変換に失敗した場合のデフォルト値</param>
        /// <returns>変換後のint値</returns>
        public static int ConvertBoolToInt32(bool val, int defVal)
        {
            int ret;
    
            try
            {
                // Convert.ToInt32 on a bool gives 1 for true and 0 for false.
                ret = Convert.ToInt32(val);
            }
            catch
            {
                ret = defVal;
            }

            return ret;
        }

        /// <summary>
        /// 文字列値を16進数表記のint値に変換
        /// </summary>
        /// <param name="val">変換対象の文字列値(16進数表記)</param>
        /// <param name="defVal">変換に失敗した場合のデフォルト値</param>
        /// <returns>変換後のint値</returns>
        public static int ConvertStringToHex(string val, int defVal)
        {
            int ret;

            try
            {
                // Base 16 is case-insensitive and accepts an optional "0x" prefix, so "1A" and
                // "0x1a" both give 26. "FFFFFFFF" gives -1 because the text is read as a 32-bit
                // pattern, and text with non-hex characters falls back to defVal.
                ret = Convert.ToInt32(val, 16);
            }
            catch
            {
                ret = defVal;
            }

            return ret;
        }

        /// <summary>
        /// 文字列値をint値に変換
        /// </summary>
        /// <param name="val">変換対象の文字列値</param>
        /// <param name="defVal">変換に失敗した場合のデフォルト値</param>
        /// <returns>文字列をint値に変換した結果</returns>
        public static int ConvertStringToInt(string val, int defVal)
        {
            int ret;

            try
            {
                // "42" gives 42, while "4.2" or an empty string throws and falls back to defVal.
                ret = Convert.ToInt32(val);
            }
            catch
            {
                ret = defVal;
            }

            return ret;
        }

        /// <summary>
        /// 文字列値をbyte値に変換
        /// </summary>
        /// <param name="val">変換対象の文字列値</param>
        /// <param name="defVal">変換に失敗した場合のデフォルト値</param>
        /// <returns>変換後のbyte値</returns>
        public static byte ConvertStringToByte(string val, byte defVal)
        {
            byte ret;

            try
            {
                // The string is parsed as a number. For example, "7" gives 7, and a non-numeric or
                // out-of-range string gives the default.
                ret = Convert.ToByte(val);
            }
            catch
            {
                ret = defVal;
            }

            return ret;
        }

        /// <summary>
        /// 文字列値をbool値に変換
        /// </summary>
        /// <param name="val">変換対象の文字列値</param>
        /// <param name="defVal">変換に失敗した場合のデフォルト値</param>
        /// <returns>変換後のbool値</returns>
        public static bool ConvertStringToBool(string val, bool defVal)
        {
            bool ret;

            try
            {
                // The exact strings "1" and "0" are checked first because Boolean.Parse rejects
                // them. Any other text must be "true" or "false" in any letter case, so "True"
                // gives true while "yes" falls back to defVal.
                if (val == "1")
                {
                    ret = true;
                }
                else if (val == "0")
                {
                    ret = false;
                }
                else
                {
                    ret = Boolean.Parse(val);
                }
            }
            catch
            {
                ret = defVal;
            }

            return ret;
        }

        /// <summary>
        /// bool値をint値に変換
        /// </summary>
        /// <param name="val">変換対象のbool値</param>
        /// <param name="defVal">変換に失敗した場合のデフォルト値</param>
        /// <returns>変換後のint値</returns>
        public static int ConvertBoolToInt(bool val, int defVal)
        {
            // The result starts at 0 and only true raises it to 1.
            int ret = 0;

            try
            {
                if (val == true)
                {
                    ret = 1;
                }
            }
            catch
            {
                ret = defVal;
            }

            return ret;
        }

        /// <summary>
        /// 削除のため、コレクションを実行します。
        /// </summary>
        public static void ExecuteGC()
        {
            // GC.Collect(n) collects generations 0 through n, so the three calls sweep
            // progressively older generations and end with a full collection.
            GC.Collect(0);
            GC.Collect(1);
            GC.Collect(2);
        }

        /// <summary>
        /// テキストの検証を行うメソッド
        /// 数値、BS(クリア)以外の入力を判定します
        /// </summary>
        /// <param name="e">KeyPressEventArgsパラメータ</param>
        /// <returns>
        /// 数値、BS(クリア)以外が入力された場合：true / それ以外：false</returns>
        public static bool ValidateTextNumeric(KeyPressEventArgs e)
        {
            //入力された文字が数字かBS(クリア)かどうか調べる
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 8)
            {
                // Any key other than '0' to '9' or backspace (code 8) gives true; 'a' gives true,
                // while '5' and backspace give false.
                return true;
            }
            return false;
        }

        /// <summary>
        /// ボーレート一覧を取得するメソッド
        /// </summary>
        /// <returns>ボーレート一覧</returns>
        public static string[] GetBaudRateList()
        {
            // Index 0 is the localized entry for no baud rate, and indexes 1 to 6 hold the rates
            // from 115200 down to 4800; GetBaudRateString and GetBaudRate rely on this order.
            return new string[] {
                MessageTable.GetMessage("STR_50_0002"), //使用しない
                "115200","57600","38400","19200","9600","4800" };
        }

        /// <summary>
        /// ボーレートの表示文字列を取得するメソッド
        /// </summary>
        /// <returns>ボーレートを取得</returns>
        public static string GetBaudRateString(int index)
        {
            string ret = "";
            string[] tmpList = GetBaudRateList();
            // Index 3 yields "38400" followed by the localized unit suffix, and index 0 yields the
            // no-rate label without a suffix.
            if ((0 <= index) && (index < tmpList.Length))
            {
                ret = tmpList[index];
                if (0 < index)
                {
                    ret += MessageTable.GetMessage("STR_00_0009"); //"bps"
                }
            }
            else
            {
                // An out-of-range index, such as -1 or 7, yields the unit suffix alone.
                ret = MessageTable.GetMessage("STR_00_0009"); //"bps"
            }
            return ret;
        }

        /// <summary>
        /// ボーレートを取得するメソッド
        /// </summary>
        /// <param name="index">入力情報のコンボボックス番号</param>
        /// <returns>ボーレートを取得</returns>
        public static int GetBaudRate(int index)
        {
            int ret;
            // Index 0, the no-rate entry, maps to the first real rate, so both 0 and 1 give
            // 115200.
            if (index == 0)
            {
                index = 1;
            }
            string[] tmpList = GetBaudRateList();
            if ((0 <= index) && (index < tmpList.Length))
            {
                // Entries 1 to 6 are numeric literals, so 0 comes back only if a non-numeric entry
                // sits at the index.
                if (!int.TryParse(tmpList[index], out ret))
                {
                    ret = 0;
                }
            }
            else
            {
                // -1 marks an index outside the list, such as 7, and IsCommSettingsOk treats any
                // negative value as invalid.
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// パリティ一覧を取得するメソッド
        /// </summary>
        /// <returns>パリティ一覧</returns>
        public static string[] GetParityList()
        {
            // Entry order matches GetParity: 0 is None, 1 is Even and 2 is Odd.
            return new string[] {
                MessageTable.GetMessage("DlgDownloadCmbParity0"), //None
                MessageTable.GetMessage("DlgDownloadCmbParity1"), //Even
                MessageTable.GetMessage("DlgDownloadCmbParity2")  //Odd
            };
        }

        /// <summary>
        /// パリティの表示文字列を取得するメソッド
        /// </summary>
        /// <returns>パリティの表示文字列</returns>
        public static string GetParityString(int index)
        {
            string ret = "";
            // Indexes 0 to 3 are looked up as the ParityName resource with that number, and any
            // other index falls back to number 0. A missing resource gives an empty string from
            // GetResString.
            if ((0 <= index) && (index < 4))
            {
                ret = MessageTable.GetResString("DlgCheckSerial", "ParityName", index);
            }
            else
            {
                ret = MessageTable.GetResString("DlgCheckSerial", "ParityName", 0);
            }
            return ret;
        }

        /// <summary>
        /// パリティを取得するメソッド
        /// </summary>
        /// <returns>パリティ</returns>
        public static System.IO.Ports.Parity GetParity(int index)
        {
            // Index order matches the parity list, and any value outside 0 to 2 maps to
            // Parity.None.
            switch (index)
            {
                case 0:
                    return System.IO.Ports.Parity.None;
                case 1:
                    return System.IO.Ports.Parity.Even;
                case 2:
                    return System.IO.Ports.Parity.Odd;
                default:
                    return System.IO.Ports.Parity.None;
            }
        }

        /// <summary>
        /// Reports whether the stored connection settings are complete enough to try. Connector 0
        /// (COM) needs a port name and a baud index from 0 to 6, connector 1 (LAN) needs an IP
        /// address, and any other connector value gives false.
        /// </summary>
        public static bool IsCommSettingsOk()
        {
            bool ret = false;
            DL_DataManage dataMgr = DL_DataManage.getInstance();
            //Checking setting
            switch (dataMgr.IniData.Connecter)
            {
                case 0: //COM
                    // GetBaudRate returns -1 only for an index outside the list, which is the only
                    // way the baud part of this check fails.
                    if (!string.IsNullOrEmpty(dataMgr.IniData.Port) && (0 <= CommonUtil.GetBaudRate(dataMgr.IniData.Baudrate)))
                    {
                        ret = true;
                    }
                    break;
                case 1: //LAN
                    if (!string.IsNullOrEmpty(dataMgr.IniData.IPAdress))
                    {
                        ret = true;
                    }
                    break;
            }
            return ret;
        }
    }
}
