using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BelvaVex
{
    /// <summary>
    /// インスペクタビルダ全般のシステム情報
    /// </summary>
    public class DL_IniData
    {
        /// <summary>
        /// INI ファイルのセクション名
        /// </summary>
        private const string INI_SECTION = "InfoSOSADL";
        /// <summary>
        /// INI ファイルのセクションのダウンロード拡張取得先パスのキー名
        /// </summary>
        private const string INI_KEY_DL_EXT_PATH = "DlExtPath";
        /// <summary>
        /// INI ファイルのセクションの開発プロジェクト取得先パスのキー名
        /// </summary>
        private const string INI_KEY_CONFIG_PATH = "ConfigPath";
        /// <summary>
        /// INI ファイルのセクションの出力エミュレータ情報取得先パスのキー名
        /// </summary>
        private const string INI_KEY_HWSETTING_PATH = "HWSettingPath";
        /// <summary>
        /// INI ファイルのセクションのエミュレータ接続インタフェースのキー名
        /// </summary>
        private const string INI_KEY_CONNECTER = "Connecter";
        /// <summary>
        /// INI ファイルのセクションのエミュレータとの接続COMポートのキー名
        /// </summary>
        private const string INI_KEY_PORT = "Port";
        /// <summary>
        /// INI ファイルのセクションのエミュレータのIPアドレスのキー名
        /// </summary>
        private const string INI_KEY_IPADRESS = "IpAdress";
        /// <summary>
        /// INI ファイルのセクションのエミュレータとの接続タイムアウトのキー名
        /// </summary>
        private const string INI_KEY_CONNECT_TIMEOUT = "ConnectTimeout";
        /// <summary>
        /// INI ファイルのセクションのエミュレータHWinit要否フラグのキー名
        /// </summary>
        private const string INI_KEY_HW_INIT = "HWInitFlag";
        /// <summary>
        /// INI ファイルのセクションのエミュレータ転送ボーレートのキー名
        /// </summary>
        private const string INI_KEY_BAUDRATE = "BaudRate";
        /// <summary>
        /// INI ファイルのセクションのエミュレータ転送パリティのキー名
        /// </summary>
        private const string INI_KEY_PARITY = "Parity";
        /// <summary>
        /// INI ファイルのセクションのSIO転送通信方式のキー名
        /// </summary>
        private const string INI_KEY_SIO = "SIO";
        /// <summary>
        /// INI ファイルのセクションのデバッグ情報(イメージデータ)転送要否フラグのキー名
        /// </summary>
        private const string INI_KEY_DL_IMAGE = "DLImageFlag";
        /// <summary>
        /// INI ファイルのセクションのデバッグ情報(フォントデータ)転送要否フラグのキー名
        /// </summary>
        private const string INI_KEY_DL_FONT = "DLFontFlag";
        /// <summary>
        /// INI ファイルのセクションの開発者ツール起動パスのキー名
        /// </summary>
        private const string INI_KEY_TCMINI_PATH = "TCminiPath";
        /// <summary>
        /// INI ファイルのセクションの強制削除のキー名
        /// </summary>
        private const string INI_KEY_ALL_CLEAR = "AllClearFlag";

        /// <summary>
        /// 製造元名
        /// </summary>
        public const string MANUFACTURER = "Rentaza";
        /// <summary>
        /// Config ディレクトリ名 
        /// </summary>
        public const string CONFIG_FOLDER = "Config";
        /// <summary>
        /// INI ファイル名
        /// </summary>
        public const string INI_FILE_NAME = "InfoSOSADL.ini";

        /// <summary>
        /// 拡張データ一時格納ディレクトリ ※"先頭文字列+整数"
        /// </summary>
        public const string DOWNLOD_EXT_FOLDER = "DownloadExt_";
        
        /// <summary>
        /// システムで使用するエミュレータ接続インタフェースの設定
        /// </summary>
        private int _connecter = 0;
        /// <summary>
        /// システムで使用するエミュレータとの接続COM
        /// </summary>
        private string _port = "";
        /// <summary>
        /// システムで使用するエミュレータのIPアドレス
        /// </summary>
        private string _ipAdress = "";
        /// <summary>
        /// システムで使用するエミュレータとの接続のタイムアウト設定
        /// </summary>
        private int _connectTimeout = 0;
        /// <summary>
        /// エミュレータ転送ボーレート
        /// </summary>
        private int _baudrate = 0;
        /// <summary>
        /// エミュレータ転送パリティ
        /// </summary>
        private int _parity = 0;

        /// <summary>
        /// ini ファイルのアクセスメソッド
        /// 読み込みの時は下記のように値を指定する
        ///   key     : "Test",
        ///   def     : "",   // 標準値
        ///   sb      : モジュールの先頭で宣言した StringBuilder のオブジェクト
        ///   nsize   : 作成する文字列バッファ サイズ
        ///   filepath: モジュールの先頭で宣言した _IniFilePath
        /// </summary>
        /// <param name="lpAppName">INIファイルのセクション名</param>
        /// <param name="lpKeyName">INIファイルのキー名</param>
        /// <param name="lpDefault">キー値が見つからないとき返す既定値</param>
        /// <param name="lpReturnedString">StringBuilderオブジェクト</param>
        /// <param name="nSize">文字列のメモリサイズ</param>
        /// <param name="lpFileName">INIファイルの絶対パス</param>
        /// <returns>取得できた文字数</returns>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString",
          SetLastError = true,
          CharSet = CharSet.Unicode,
          CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetPrivateProfileString(
          string lpAppName,
          string lpKeyName,
          string lpDefault,
          StringBuilder lpReturnedString,
          uint nSize,
          string lpFileName);

        /// <summary>
        /// iniファイルへの情報アクセスメソッド
        /// </summary>
        /// <param name="lpAppName">INIファイルのセクション名</param>
        /// <param name="lpKeyName">INIファイルのキー名</param>
        /// <param name="lpString">書き込む文字列</param>
        /// <param name="lpFileName">INIファイル名</param>
        /// <returns>成功時は0以外</returns>
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileString",
            SetLastError = true,
            CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        public static extern uint WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFileName);

        /// <summary>
        /// iniファイルパス
        /// </summary>
        private string _IniFilePath = GetIniFilePath();

        /// <summary>
        /// IniData オブジェクトを初期化します
        /// </summary>
        public DL_IniData()
        {
            // iniファイルから情報取得
            LoadIni();
        }

        /// <summary>
        /// エミュレータ接続インタフェースの設定を取得・設定するプロパティ
        /// </summary>
        public int Connecter
        {
            get { return _connecter; }
            set { _connecter = value; }
        }

        /// <summary>
        /// エミュレータとの接続COM
        /// </summary>
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// エミュレータとの接続のタイムアウトを取得・設定するプロパティ
        /// </summary>
        public int ConnectTimeout
        {
            get { return _connectTimeout; }
            set { _connectTimeout = value; }
        }

        /// <summary>
        /// エミュレータ転送ボーレートを取得・設定するプロパティ
        /// </summary>
        public int Baudrate
        {
            get { return _baudrate; }
            set { _baudrate = value; }
        }

        /// <summary>
        /// エミュレータ転送パリティを取得・設定するプロパティ
        /// </summary>
        public int Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        /// <summary>
        /// エミュレータのIPアドレスを取得・設定するプロパティ
        /// </summary>
        public string IPAdress
        {
            get { return _ipAdress; }
            set { _ipAdress = value; }
        }
        /// <summary>
        /// IniDataのINI設定を書き込む
        /// </summary>
        /// <returns>
        /// 書き込めた時はtrue、失敗の時はfalseを返す
        /// </returns>
        public bool SaveIni()
        {
            // A failure of any setIniString call makes the result false.
            bool ret = true;

            // Configフォルダが無ければ作成する（WritePrivateProfileString はフォルダを作らない）
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_IniFilePath));
            }
            catch
            {
            }

            ret &= setIniString(INI_KEY_CONNECTER, _connecter.ToString());
            ret &= setIniString(INI_KEY_PORT, _port);
            ret &= setIniString(INI_KEY_IPADRESS, _ipAdress);
            ret &= setIniString(INI_KEY_CONNECT_TIMEOUT, _connectTimeout.ToString());
            ret &= setIniString(INI_KEY_BAUDRATE, _baudrate.ToString());
            ret &= setIniString(INI_KEY_PARITY, _parity.ToString());
            return ret;
        }

        /// <summary>
        /// IniDataの設定情報ファイルを削除するメソッド
        /// </summary>
        /// <returns>削除成功時:true 削除失敗時:false</returns>
        public bool DeleteIni()
        {
            // This deletes the whole Config folder that contains the INI file, not just the file.
            bool ret = true;

            // iniファイル削除
            try
            {
                DeleteDirectory(Path.GetDirectoryName(_IniFilePath));
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// ディレクトリを削除する
        /// サブディレクトリやファイルもすべて削除する
        /// </summary>
        /// <param name="dir">削除するディレクトリ</param>
        public static void DeleteDirectory(string dir)
        {
            //DirectoryInfoオブジェクトの作成
            DirectoryInfo di = new DirectoryInfo(dir);

            //ディレクトリ以外の全ファイル、全ディレクトリの属性を削除
            RemoveReadonlyAttribute(di);

            //ディレクトリを根こそぎ削除
            di.Delete(true);
        }

        /// <summary>
        /// ディレクトリ以下の必要なファイル、ディレクトリの属性を削除する
        /// </summary>
        /// <param name="dirInfo">ファイル属性を削除するディレクトリのDirectoryInfo</param>
        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            //ディレクトリの属性を削除
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                dirInfo.Attributes = FileAttributes.Normal;
            //ディレクトリ内のすべてのファイルの属性を削除
            foreach (FileInfo fi in dirInfo.GetFiles())
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    fi.Attributes = FileAttributes.Normal;
            //再帰を使用し、ディレクトリ内のすべてのディレクトリに対し同じ処理を行う
            foreach (DirectoryInfo di in dirInfo.GetDirectories())
                RemoveReadonlyAttribute(di);
        }

        /// <summary>
        /// iniファイルの情報を取得し、プロパティに取り込む
        /// </summary>
        /// <returns>常にtrue</returns>
        private bool LoadIni()
        {
            bool ret = true;

            // ini ファイルから各値を取得
            StringBuilder work = new StringBuilder(1024);

            getIniString(INI_KEY_CONNECTER, "0", work);
            _connecter = CommonUtil.ConvertStringToInt(work.ToString(), 0);

            getIniString(INI_KEY_PORT, "", work);
            _port = work.ToString();

            getIniString(INI_KEY_IPADRESS, "", work);
            _ipAdress = work.ToString();

            // A missing or non-numeric timeout becomes 60.
            getIniString(INI_KEY_CONNECT_TIMEOUT, "60", work);
            _connectTimeout = CommonUtil.ConvertStringToInt(work.ToString(), 60);

            getIniString(INI_KEY_BAUDRATE, "0", work);
            _baudrate = CommonUtil.ConvertStringToInt(work.ToString(), 0);

            getIniString(INI_KEY_PARITY, "0", work);
            _parity = CommonUtil.ConvertStringToInt(work.ToString(), 0);

            return ret;
        }

        /// <summary>
        /// INI ファイルから文字列を取得
        /// </summary>
        /// <param name="key">キー名</param>
        /// <param name="def">キーがない場合などの標準文字列</param>
        /// <param name="sb">取得した文字列が入ってくる</param>
        /// <returns>取得の失敗 : false / 成功 : true</returns>
        private bool getIniString(string key, string def, StringBuilder sb)
        {
            try
            {
                GetPrivateProfileString(
                    INI_SECTION,
                    key,
                    def,
                    sb,              // RefParam が StringBuilder
                    (uint)sb.Capacity, // 上記のキャパ
                    _IniFilePath);
                // An empty result, such as a key present with no value, is replaced by the
                // default.
                if (sb.ToString().Length == 0)
                {
                    sb.Append(def);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// INI ファイルへ文字列を設定
        /// </summary>
        /// <param name="key">キー名</param>
        /// <param name="str">値</param>
        /// <returns>取得の失敗 : false / 成功 : true</returns>
        private bool setIniString(string key, string str)
        {
            try
            {
                return WritePrivateProfileString(
                    INI_SECTION,
                    key,
                    str,
                    _IniFilePath) != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// システム全般で使用するアプリケーションデータフォルダのパスを取得するメソッド
        /// </summary>
        /// <returns>アプリケーションデータフォルダのパス</returns>
        public static string GetAppDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MANUFACTURER);
        }

        /// <summary>
        /// システム全般で使用する共有アプリケーションデータフォルダのパスを取得するメソッド
        /// </summary>
        /// <returns>共有アプリケーションデータフォルダのパス</returns>
        public static string GetCommonAppDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MANUFACTURER);
        }

        /// <summary>
        /// システム全般で使用するマイドキュメントフォルダのパスを取得するメソッド
        /// </summary>
        /// <returns>マイドキュメントフォルダのパス</returns>
        public static string GetMyDocsFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), MANUFACTURER);
        }

        /// <summary>
        /// システム全般で使用する実行フォルダのパスを取得するメソッド
        /// </summary>
        /// <returns>実行フォルダのパス</returns>
        public static string GetStartupFolder()
        {
            return Application.StartupPath;
        }

        /// <summary>
        /// システム全般で使用するConfigフォルダのパスを取得するメソッド
        /// </summary>
        /// <returns>Configフォルダのパス</returns>
        public static string GetConfigFolder()
        {
            return Path.Combine(DL_IniData.GetAppDataFolder(), DL_IniData.CONFIG_FOLDER);
        }

        /// <summary>
        /// システム全般で使用するDLConfigフォルダのパスを取得するメソッド
        /// </summary>
        /// <returns>DLConfigフォルダのパス(空文字列)</returns>
        public static string GetDlConfigFolder()
        {
            string path = string.Empty;
            return path;
        }

        /// <summary>
        /// iniファイルのパスを取得する
        /// </summary>
        /// <returns>iniファイルのパスを返す</returns>
        public static string GetIniFilePath()
        {
            // The path always falls under %AppData%\Rentaza\Config, whatever the current directory
            // is.
            return Path.Combine(DL_IniData.GetConfigFolder(), DL_IniData.INI_FILE_NAME);
        }

        /// <summary>
        /// システム全般で使用するダウンロード拡張ファイルデータ格納先のパスを取得するメソッド
        /// </summary>
        /// <returns>ダウンロード拡張ファイルデータ格納先のパス</returns>
        public static string GetDownloadExtractFolder()
        {
            int i = 1;
            string folder = string.Empty;
            // This finds the first unused DownloadExt_N folder, starting at N=1, and creates it.
            // Existing folders are never reused or cleaned up here.
            while (true)
            {
                //ディレクトリの存在チェック
                if (Directory.Exists(Path.Combine(DL_IniData.GetAppDataFolder(), DL_IniData.DOWNLOD_EXT_FOLDER + i.ToString())) == false)
                {
                    folder = Path.Combine(DL_IniData.GetAppDataFolder(), DL_IniData.DOWNLOD_EXT_FOLDER + i.ToString());
                    //ディレクトリが存在しない(条件を満たした場合)場合、ディレクトリを作成する
                    Directory.CreateDirectory(folder);
                    break;
                }
                i++;
            }

            return folder;
        }
    }
}
