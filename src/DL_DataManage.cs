/*
 * Holds application-wide data in one instance that is created up front: the hardware information
 * source, the ini settings object, the working directory and the extraction folder. The static
 * field initializer runs the private constructor once, when the type is first used, so every
 * caller of getInstance shares the same DL_IniData and reads and writes settings through it. The
 * constructor creates the extraction folder if it is missing, and any failure during construction
 * is shown in a message box and rethrown.
 */
using System;
using System.Windows.Forms;

namespace BelvaVex
{
    /// <summary>
    /// 各種データ管理
    /// </summary>
    public class DL_DataManage
    {
        /// <summary>
        /// ハードウェア情報
        /// </summary>
        private DL_HWInfo _hwInfo = null;

        /// <summary>
        /// iniファイル
        /// </summary>
        private DL_IniData _iniData = null;

        /// <summary>
        /// MessageBox表示用タイトル文字列
        /// </summary>
        private string _messageBoxTitle = "";

        /// <summary>
        /// カレントパス
        /// </summary>
        private string _currentPath = "";

        /// <summary>
        /// 展開先フォルダ
        /// </summary>
        private string _compFolder = "";

        /// <summary>
        /// カレントパス
        /// </summary>
        public string CurrentPath
        {
            get
            {
                return _currentPath;
            }
            set
            {
                _currentPath = value;
            }
        }

        /// <summary>
        /// MessageBox表示用タイトル文字列
        /// </summary>
        public string MessageBoxTitle
        {
            get
            {
                return _messageBoxTitle;
            }
        }

        /// <summary>
        /// 展開先フォルダパス
        /// </summary>
        public string CompileDataFolder
        {
            get
            {
                return _compFolder;
            }
            set
            {
                _compFolder = value;
            }
        }

        /// <summary>
        /// iniファイル情報
        /// </summary>
        public DL_IniData IniData
        {
            get
            {
                return _iniData;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DL_DataManage()
        {
            try
            {
                _hwInfo = new DL_HWInfo();
                _iniData = null;
                _iniData = new DL_IniData();
                _messageBoxTitle = "";
                _currentPath = "";

                // カレントパスを取得
                _currentPath = System.IO.Directory.GetCurrentDirectory();

                // 展開先パスを取得
                _compFolder = DL_IniData.GetDownloadExtractFolder();

                // CreateDirectory also creates any missing parent folders, so a nested path from
                // the ini reader is made in one call.
                if (!System.IO.Directory.Exists(_compFolder))
                {
                    System.IO.Directory.CreateDirectory(_compFolder);
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message + Environment.NewLine;
                strErrMsg += ex.StackTrace;

                // _messageBoxTitle is still empty here, so the warning has no title. This
                // constructor runs from a static initializer, so callers receive the rethrown
                // exception wrapped in a TypeInitializationException, and the type stays unusable
                // for the rest of the process.
                MessageBox.Show(strErrMsg, _messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                throw;
            }
        }

        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        private static DL_DataManage _dataManage = new DL_DataManage();
        public static DL_DataManage getInstance()
        {
            return _dataManage;
        }

        /// <summary>
        /// HW情報取得
        /// </summary>
        /// <returns></returns>
        public DL_HWInfoDefine GetHWInfo()
        {
            // Returns null when there is no hardware reader, instead of throwing; otherwise the
            // call is passed on to DL_HWInfo.
            if (_hwInfo == null)
            {
                return null;
            }

            return _hwInfo.GetHWInfo();
        }

    }



}
