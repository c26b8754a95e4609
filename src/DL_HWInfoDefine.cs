/*
 * Holds the identity of a device or package: a 64-bit model code, a model name, a user version and
 * a series label derived from the code. SetInfo is the only writer; it stores the three inputs and
 * maps bits 56 to 61 of the code to one of three series strings, leaving the label empty for any
 * other value. IsDlAvailable compares two codes by building two temporary instances and checking
 * that their series labels match.
 */
namespace BelvaVex
{
    /// <summary>
    /// インスペクタのエミュレータ情報
    /// </summary>
    public class DL_HWInfoDefine
    {
        /// <summary>
        /// エミュレータのインスペクタハードウェア情報のリード・ライト用領域のオフセット
        /// </summary>
        public const int OFFSET_BYTE = 0x8000;
        /// <summary>
        /// エミュレータのインスペクタハードウェア情報の機種名が7番の場合
        /// </summary>
        public const string MODEL_SERIES_IS7 = "IS7";
        /// <summary>
        /// エミュレータのインスペクタハードウェア情報の機種名が9番の場合
        /// </summary>
        public const string MODEL_SERIES_IS9 = "IS9";
        /// <summary>
        /// エミュレータのインスペクタハードウェア情報の機種名が10番の場合
        /// </summary>
        public const string MODEL_SERIES_ISX = "ISX";
        /// <summary>
        /// エミュレータのインスペクタのモデル提供OEM情報
        /// </summary>
        private string _infoSOSAModelString = "";
        /// <summary>
        /// エミュレータの機種コード
        /// </summary>
        private ulong _modelCode = 0;
        /// <summary>
        /// エミュレータのインスペクタのユーザバージョン情報
        /// </summary>
        private string _userVersion = "";
        /// <summary>
        /// エミュレータの機種名
        /// </summary>
        private string _modelSeries = "";
        /// <summary>
        /// 機種名
        /// </summary>
        private string _modelName = "";

        /// <summary>
        /// スキャナのOEM情報
        /// </summary>
        public string InfoSOSAModelString
        {
            get
            {
                return _infoSOSAModelString;
            }
        }

        /// <summary>
        /// スキャナの機種コード
        /// </summary>
        public string ModelCodeString
        {
            get
            {
                // The code is rendered in decimal, so 0x0700000000000000 gives
                // "504403158265495552".
                return _modelCode.ToString();
            }
        }

        /// <summary>
        /// エミュレータの機種コード
        /// </summary>
        public ulong ModelCode
        {
            get
            {
                return _modelCode;
            }
        }

        /// <summary>
        /// スキャナのユーザバージョン
        /// </summary>
        public string UserVersion
        {
            get
            {
                return _userVersion;
            }
        }

        /// <summary>
        /// エミュレータの機種名
        /// </summary>
        public string ModelSeries
        {
            get
            {
                return _modelSeries;
            }
        }

        /// <summary>
        /// エミュレータの機種名
        /// </summary>
        public string ModelName
        {
            get
            {
                return _modelName;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DL_HWInfoDefine()
        {
            // Every field starts as 0 or empty, so the series label stays empty until SetInfo
            // runs.
            _modelCode = 0;
            _infoSOSAModelString = "";
            _userVersion = "";
            _modelSeries = "";
            _modelName = "";
        }

        /// <summary>
        /// エミュレータのインスペクタハードウェア情報からスキャナ情報を生成するメソッド
        /// </summary>
        /// <param name="modelCode">
        /// スキャナの機種コード</param>
        /// <param name="modelName">
        /// スキャナの機種名</param>
        /// <param name="userVersion">
        /// スキャナのユーザバージョン</param>
        public void SetInfo(ulong modelCode, string modelName, string userVersion)
        {
            //機種コード
            _modelCode = modelCode;

            //ユーザーバージョン取得
            _userVersion = userVersion;
            _modelName = modelName;

            //機種名取得
            ulong modelCodeMain = (modelCode & 0x3F00000000000000) >> 56;
            // The mask keeps the six bits starting at bit 56 and ignores the top two bits.
            // 0x0700000000000000 gives 7 (IS7), and 0x4A00000000000000 gives 0x0A, which is 10
            // (ISX).
            switch (modelCodeMain)
            {
                case 7:
                    _modelSeries = MODEL_SERIES_IS7;
                    break;
                case 9:
                    _modelSeries = MODEL_SERIES_IS9;
                    break;
                case 10:
                    _modelSeries = MODEL_SERIES_ISX;
                    break;
                default:
                    // Any other value, including 0 and 8, clears the series label.
                    _modelSeries = "";
                    break;
            }
        }

        /// <summary>
        /// スキャナの機種コードチェックメソッド
        /// </summary>
        /// <param name="modelSeries">
        /// チェック対象の機種名</param>
        /// <returns>
        /// チェックOK時：true　チェックNG時：false</returns>
        public bool ChkModelSeries(string modelSeries)
        {
            // The comparison is an ordinal string equality, so letter case matters.
            return (this._modelSeries == modelSeries);
        }

        /// <summary>
        /// ダウンロード可否チェックメソッド（パッケージは同じ機種シリーズのデバイスにのみダウンロードできる）
        /// </summary>
        /// <param name="ispModelCode">
        /// パッケージの機種コード</param>
        /// <param name="deviceModelCode">
        /// デバイスの機種コード</param>
        /// <returns>
        /// ダウンロード可能時：true　不可時：false</returns>
        public static bool IsDlAvailable(ulong ispModelCode, ulong deviceModelCode)
        {
            DL_HWInfoDefine isp = new DL_HWInfoDefine();
            DL_HWInfoDefine device = new DL_HWInfoDefine();
            // Name and version play no part in the check, so empty strings are passed for them.
            isp.SetInfo(ispModelCode, "", "");
            device.SetInfo(deviceModelCode, "", "");
            // Package and device codes in the same series give true, for example when both have 9
            // in those bits. Two codes whose series are both unrecognised each get an empty label,
            // and those labels also compare equal.
            return device.ChkModelSeries(isp.ModelSeries);
        }
    }
}
