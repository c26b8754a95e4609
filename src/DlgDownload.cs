/*
 * Downloads the resource files from a package to a device over a serial or LAN link. When a
 * package path is chosen or typed, the package is extracted into the compile-data folder, and its
 * model code, model name and system version are recorded. The Download button fills the shared
 * port parameters and starts SocketThread in the background. SocketThread switches the device into
 * download mode with host-protocol text commands. DownloadProc then runs the download-protocol
 * steps in a fixed order: hardware check, reading the device resource list, comparing it with the
 * local .dat files, sending new or changed files, writing, and an optional runtime file transfer
 * and write. The worker updates the window only through delegates run with Invoke, and the UI
 * stops it by raising cancelFlag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using InfoSOSA_Platform;

namespace BelvaVex {

/// <summary>
/// The form holds both the UI and the state of its worker threads. Fields such as accessFlag,
/// cancelFlag, transRuntime and the static portParam are written by UI handlers and by SocketThread
/// or InfinityDownloadThread.
/// </summary>
public class DlgDownload : System.Windows.Forms.Form{

#region Constants / Enums / Sub Classes

    /// <summary>
    /// Records which stage a download reached. DownloadProc sets TRANS at its start and WRITE
    /// before the write commands. SocketThread and InfinityDownloadThread pick the failure message
    /// from this value, so a failure is reported against the stage that was in progress.
    /// </summary>
    public enum DownloadProcMode {
        DOWNLOAD_MODE_NONE,
        DOWNLOAD_MODE_INIT,
        DOWNLOAD_MODE_TRANS,
        DOWNLOAD_MODE_WRITE
    }

    private const int STATE_M               = 0;
    private const int STATE_D               = 1;
    private const int STATE_END             = 3;
    private const int STATE_MISS            = 4;
    
    private const int STATE_GETVER          = 0;
    private const int STATE_GETRES          = 1;
    private const int STATE_TRNSFR          = 2;
    private const int STATE_ERASE           = 3;
    private const int STATE_WRITE           = 4;
    
    private const int STATE_IDLE            = 0;
    private const int STATE_REQ_SEND_WAIT   = 1;
    private const int STATE_REQ_SENDING     = 2;
    private const int STATE_RES_SEND_WAIT   = 3;
    private const int STATE_RES_SENDING     = 4;

    /// <summary>
    /// HardwareProc compares the four characters at reply offset 12 with this value. Any other text
    /// fails the hardware check with a DATACHK result.
    /// </summary>
    private const string PROTOCOL_VER       = "0100";

    /// <summary>
    /// Upper limit for the space the download may take on the device. 0x01900000 is 26,214,400
    /// bytes. CheckTotalSizeOnDevice adds the on-disk size of every .dat file, plus the runtime
    /// file when it will be sent, and fails when the sum is larger than this.
    /// </summary>
    public  const long FromSize             = 0x01900000;   // from領域サイズ

    /// <summary>
    /// Result codes returned by every SENDandRECV overload and every step procedure. Steps are
    /// chained so that each one runs only while the result is still NORMAL. SocketThread's outer
    /// loop retries only on ABORT. A NACK returned by DownloadProc instead triggers the from-area
    /// clear and a second download.
    /// </summary>
    public  const int SENDandRECV_RES_NORMAL        = 0;    //通信正常終了
    public  const int SENDandRECV_RES_CANCEL        = 1;    //キャンセル
    public  const int SENDandRECV_RES_STIMEOUT      = 2;    //送信タイムアウト
    public  const int SENDandRECV_RES_RTIMEOUT      = 3;    //受信タイムアウト
    public  const int SENDandRECV_RES_RFAILURE      = 4;    //受信エラー
    public  const int SENDandRECV_RES_ABORT         = 5;    //送受信異常
    public  const int SENDandRECV_RES_DATACHK       = 6;    //チェックエラー
    public  const int SENDandRECV_RES_RETRY         = 7;    //再送要求
    public  const int SENDandRECV_RES_NACK          = 8;    //NACK受信
    public  const int SENDandRECV_RES_NEED_RETRY    = 9;    //リトライ（機種が違うなど）
    public  const int SENDandRECV_RES_SERIAL_RETRY  = 10;   //リトライ2（SERIALのSCI転送）
    
    /// <summary>
    /// Error codes a device may put in a NACK reply. NackErrDisp turns each one into a log line.
    /// Any other value produces only the heading line.
    /// </summary>
    public  const int ErrNone       = 0;    // No error
    public  const int ErrDenSeq     = -1;   // Communication sequence error
    public  const int ErrModeDiff   = -2;   // Control mode confliction
    public  const int ErrMemAloc    = -3;   // Insufficient memory
    public  const int ErrResSeq     = -4;   // Resource sequence error (not used)
    public  const int ErrDatOver    = -5;   // Size over
    public  const int ErrDelFail    = -6;   // Resource deletion failure (not used)
    public  const int ErrCrcDiff    = -7;   // Checksum error (in transfering)
    public  const int ErrFromOver   = -8;   // Over from memory
    public  const int ErrRamFail    = -9;   // RAM write failure
    public  const int ErrWrtFail    = -10;  // Write failure
    public  const int ErrErasFail   = -11;  // Erase failure
    
    private const int FROM_STATE            = 0;
    /// <summary>
    /// Reply timeout in milliseconds for ordinary command replies and for each wait in
    /// HardwareResFlushProc, where running out of time ends the drain normally.
    /// </summary>
    private const int T_O_NOACC             = 4000; //タイムアウト(4秒)
    /// <summary>
    /// Used for each erase progress reply, for the pause after a runtime write, and for the restart
    /// pause between files in the repeated download loop.
    /// </summary>
    private const int T_O_INACC             = 10000; //タイムアウト(10秒)
    /// <summary>
    /// Used for each write progress reply and for the write abort replies, so one write progress
    /// reply may arrive up to 80 seconds after the previous one.
    /// </summary>
    private const int T_O_INACC_W           = 80000; //Write用のタイムアウト(80秒)
    /// <summary>
    /// Pause after the port is closed before SocketThread retries, and between reconnect attempts
    /// in the repeated download loop.
    /// </summary>
    private const int RETRYWAITTIME         = 5000;  //再送間のWait時間(5秒)
    /// <summary>
    /// Serves two purposes. It bounds SocketThread's retries (one first try plus three retries, so
    /// four runs at most). It also caps the resend-request replies accepted in each
    /// download-protocol SENDandRECV and the number of sends in the host-protocol overload.
    /// </summary>
    private const int RETRYCNTMAX           = 3;     //再送試行回数
	/// <summary>
	/// Reply timeout for the hardware information request, and the pause with the port closed after
	/// a NACK before the from-area clear.
	/// </summary>
	private const int T_O_MC_CONF           = 3000; //タイムアウト(3秒)
	
	public  const byte SRAM_INIT            = 0x01; //SRAM INIT
	
	public const int PRE_SEND_PACKS             = 1;

    /// <summary>
    /// リソース情報
    /// </summary>
    private class ResourceInfo {
        /// <summary>
        /// Transfer decision written by ResourceMProc: 0 means new locally, 1 means present on both
        /// sides with a different size or CRC, 2 means present only on the device, and 9 means
        /// identical. TransStartProc sends it as the first word. DownloadProc transfers only
        /// entries marked 0 or 1, and TransStartNProc lists entries marked 2.
        /// </summary>
        public int  tMode;
        /// <summary>
        /// For local entries, the full .dat path that TransTrnsVPackProc reads. For device entries,
        /// rCode written as eight hex digits.
        /// </summary>
        public string fName;
        /// <summary>
        /// Resource code. ResourceMProc pairs local and device entries by this value alone and
        /// stops at the first match.
        /// </summary>
        public int  rCode;
        public int  bCount;
        /// <summary>
        /// Together with bCount, decides between 'identical' and 'changed' when two codes match.
        /// The values come from the 12-byte .dat header or from the device listing.
        /// </summary>
        public int  CRC32;

        public ResourceInfo(){
        }
    }
    
    #region [ ソケットメッセージ送受信用パケット格納構造体 ]
    /// <summary>
    /// ソケットメッセージ送受信用パケット格納構造体
    /// </summary>
    private class SockDataPack{

        private int _address;
        /// <summary>
        /// ネットワークアドレスを取得する
        /// </summary>
        public int address {
            get {return _address;}
        }

        private byte[] _data;
        /// <summary>
        /// バイトデータを取得する
        /// </summary>
        public byte[] data {
            get {return _data;}
        }
   
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="address">ネットワークアドレス</param>
        /// <param name="data">バイトデータ</param>
        public SockDataPack(int address, byte[] data){
            _address = address;
            _data = data;
        }
    }
    #endregion

#endregion

#region Fields

    // スレッド関連
    private System.Threading.Thread     thread;                 // 制御スレッド

    // ポートパラメータ
    private static DownloadUtil.PortParam   portParam;          // ポートパラメータ

    // resource.dat 取得用ファイル情報
    private System.IO.FileInfo          TrnsFileInfo;           // org

    /// <summary>
    /// Set by the browse handler when the package's Firmware folder has the model list and the
    /// common runtime. It points at the runtime file named for the package's model.
    /// </summary>
    private System.IO.FileInfo          RuntimeFileInfo;

    /// <summary>
    /// Model code from the extracted package as 16 uppercase hex digits. HardwareProc parses it
    /// back as a hex number to compare it with the code the device reports.
    /// </summary>
    private string                      sModelCode;               // 機種コード

    // 制御フラグ
    private bool                        accessFlag = false;     // アクセスフラグ
    /// <summary>
    /// Raised by the cancel and close handlers while the worker runs. It is passed by reference
    /// into the DownloadUtil send and receive calls and checked in the restart and baud search
    /// loops. A failed send or receive seen with it raised becomes a CANCEL result. SocketThread's
    /// finally block clears it.
    /// </summary>
    private bool                        cancelFlag = false;     // 強制終了フラグ
    /// <summary>
    /// Raised only around the abort commands (transfer, erase, write, runtime write) and lowered
    /// right after each one. It is passed by reference to every DownloadUtil send and receive call,
    /// and SocketThread also clears it when it ends.
    /// </summary>
    private bool                        cancelTrns = false;     // キャンセルリトライフラグ (リトライ無効かつアボートでは無効)
    /// <summary>
    /// When set, SetButtonChangeD or SetButtonChangeC closes the form as soon as the worker
    /// re-enables the buttons at the end of its run.
    /// </summary>
    private bool                        closeKey = false;       // 画面クローズ要求
    /// <summary>
    /// Index into CommonUtil's baud rate list. Index 0 means automatic selection, and ExecPortOpen
    /// advances the index while it searches for a rate the device answers on.
    /// </summary>
    private int                         baudRateIndex = 0;
    /// <summary>
    /// True when the configured index is 0. Only in this mode does ExecPortOpen try other rates
    /// after the first probe fails.
    /// </summary>
    private bool                        autoBaudRate = false;   // ボーレート自動調整

    private byte                        initHW = 0;             // HW初期化コード
    /// <summary>
    /// Path of the runtime file for the package's model. It is filled only by the browse handler,
    /// when the Firmware folder exists.
    /// </summary>
    string                              runtimeFileName = "";   // 機種ごとのランタイムファイル名
    /// <summary>
    /// Version string of that runtime file. CheckRecv compares it as text with the device's runtime
    /// version to decide transRuntime.
    /// </summary>
    string                              runtimeVersion = "";    // ランタイムファイルのバージョン
    /// <summary>
    /// Sum of the .dat file lengths, computed again by each BtnDownload_Click.
    /// </summary>
    long                                TrnsSize= 0;            // 転送データ合計

    /// <summary>
    /// True only after extraction returned 0 with a non-zero model code. BtnDownload_Click refuses
    /// to start while it is false.
    /// </summary>
    private bool                        IspFileOK = false;      // ダウンロードデータ確定
    /// <summary>
    /// Extracted .dat files, sorted by ascending size in BtnDownload_Click. ResourceSProc builds
    /// frInfo in the same order, so smaller files are transferred first.
    /// </summary>
    private string[]                    TrnsFiles = null;       // 転送ファイル一覧

    /// <summary>
    /// Number of resources the device reports. It sizes toInfo and bounds every loop over it.
    /// </summary>
    private int                         toCount = 0;            // to領域 リソース数
    /// <summary>
    /// Number of local .dat files. It sizes frInfo.
    /// </summary>
    private int                         frCount = 0;            // from領域 リソース数
    /// <summary>
    /// Both lists are rebuilt on each download. ResourceMProc cross-marks them with tMode.
    /// </summary>
    private ResourceInfo[]              frInfo = null;          // from領域 リソース情報
    private ResourceInfo[]              toInfo = null;          // to領域 リソース情報

    /// <summary>
    /// True when Models.xml and the common runtime both exist beside the package. A runtime
    /// transfer can only be chosen while it is true.
    /// </summary>
    private bool        runtimeFileExist = false; // 機種に対応したランタイムファイルが存在するか
    /// <summary>
    /// Decided in ChangeDownLoadMode and CheckRecv. When true, the runtime file is sent and written
    /// after the resources, its size counts toward FromSize, HardwareProc skips the system version
    /// check, and DownloadProc skips WriteStopProc.
    /// </summary>
    private bool        transRuntime = false; // ランタイムファイルを転送するか
    /// <summary>
    /// System version from the package. The defaults 2, 0, 0 apply until a package has been
    /// extracted.
    /// </summary>
    private int SYS_MAJOR_VER = 2, SYS_FORWARD_VER = 0, SYS_BACKWARD_VER = 0;
    /// <summary>
    /// Holds the model code, model name and user version from the package. CheckRecv splits its
    /// model name on '-'.
    /// </summary>
    private DL_HWInfoDefine             _ispHwInfoDef = null;       // ハードウエアインフォメーション定義
    /// <summary>
    /// Counter shown as the 'n/' part of the file transfer line. DownloadProc sets it to 1, and
    /// each file or runtime transfer increments it after that file's line has been logged.
    /// </summary>
    private int sendcount = 0;  // 送信件数
    // データ管理
    private DL_DataManage Dm {
        get {
            return DL_DataManage.getInstance();
        }
    }

    /// <summary>
    /// Base window title from resources. GetTitleText adds the version and, once a package is open,
    /// its file name.
    /// </summary>
    private string                      _title = "";
    /// <summary>
    /// Set once a package extracts successfully, so the title also shows the package file name.
    /// </summary>
    private bool                        _isOpenProject = false;

    /// <summary>
    /// Prefix of the per-file transfer line. SetListView treats a line as a progress line when its
    /// first eight characters equal this text, so the match only works while this text is eight
    /// characters long.
    /// </summary>
    private string message = MessageTable.GetMessage("STR_54_0000");
    
    /// <summary>
    /// Last result and stage of SocketThread. They are written just before the thread ends, and
    /// InfinityDownloadThread reads them after joining it.
    /// </summary>
    private int                         _errorNum = 0;
    private DownloadProcMode            _DownloadMode = DownloadProcMode.DOWNLOAD_MODE_NONE;

    /// <summary>
    /// Window and thread of the repeated download loop. Both are null while no loop is running.
    /// </summary>
    private BelvaVex.View.DlgInfinitydownload       _InfiDownloadDlg = null;
    private System.Threading.Thread                        _InfiDownloadThread = null;

#endregion

#region Controls / Components

    private System.Windows.Forms.Label lblUserVersionLabel;
    private System.Windows.Forms.Button BtnCancel;
    private System.Windows.Forms.ColumnHeader columnLog;
    private System.Windows.Forms.Label lblModelNameLabel;
    private CustomListView LstView;

    private System.ComponentModel.IContainer components = null;
    #endregion

#region Form

    /// <summary>
    /// ダウンロードダイアログコンストラクタ
    /// </summary>
    /// <param name="project">プロジェクトファイル名</param>
    public DlgDownload(string project){

        // ダイアログの初期化
        InitializeComponent(); 

        // 構造体の作成
        _ispHwInfoDef = new DL_HWInfoDefine();
      
        // ダウンロードダイアログ用のリソースファイルを設定する
        SetResourceString();

        // 通信設定
        SetCommSettings();

        // 進捗状況の設定
        SetStateInit();

        // 通信設定
        InitData();

        // Keeps Download disabled until textIspFile_Leave accepts a package and enables it.
        SetEnabledControl();

        // Lets the window paint its initial state before the constructor returns.
        System.Windows.Forms.Application.DoEvents();
    }

    #endregion
#region Event

    /// <summary>
    /// 「参照」ボタンクリックイベント処理
    /// </summary>
    /// <param name="sender">参照ボタン</param>
    /// <param name="e">クリック</param>
    private void btnSelectFile_Click(object sender, System.EventArgs e) {
        
        // ダウンロードファイル(isp)の読込、選択処理
        DlgOpenFile.Reset();
        // Clearing the name keeps the dialog from preselecting the previous package.
        DlgOpenFile.FileName = "";
        DlgOpenFile.Title = MessageTable.GetMessage("STR_60_0009");
        DlgOpenFile.Filter  = MessageTable.GetMessage("FILTER_54_0000");
        // Only a confirmed choice replaces the path and extracts again. Cancelling the dialog
        // leaves the current package state as it was.
        if(DlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK){
            textIspFile.Text = DlgOpenFile.FileName;
            // Runs the same extraction as leaving the text box. That sets IspFileOK and the model
            // name used for the runtime lookup below.
            textIspFile_Leave(null, null);
            // ランタイムファイルの情報を取得する
            if (IspFileOK) {
                // The runtime lookup expects a Firmware folder in the same directory as the
                // package file.
                string   firmwareFolder   = System.IO.Path.GetDirectoryName(textIspFile.Text)+"\\Firmware";
                string   modelsXmlName    = firmwareFolder+"\\Models.xml";
                // The model list and the common runtime must both exist. Otherwise
                // runtimeFileExist is cleared and no runtime can be transferred.
                if (File.Exists(modelsXmlName) && File.Exists(firmwareFolder+"\\IS7_common\\is7_runtime.bin")) {
                    runtimeFileExist = true;
                    // The model name has its trailing NUL padding trimmed before it is looked up
                    // in the model list.
                    FirmwareSelector modelsXml = new FirmwareSelector(firmwareFolder);
                    // Models.xmlを開いて対応ファイル情報を取得する
                    isfw_model model = modelsXml.FindModel(_ispHwInfoDef.ModelName.TrimEnd(new char[]{'\0'}));
                    // The model's Runtime item gives the file path relative to the Firmware folder
                    // and the version that CheckRecv compares.
                    isfw_item item = model.FindItem("Runtime");
                    runtimeFileName =    firmwareFolder+"\\"+item.file;
                    RuntimeFileInfo = new System.IO.FileInfo(runtimeFileName);
                    runtimeVersion = item.Version;
                } else {
                    runtimeFileExist = false;
                }
            }
        }          
        // Restores the working directory to Dm.CurrentPath after the file dialog, so relative
        // paths such as the repeated download list resolve from there.
        System.IO.Directory.SetCurrentDirectory(Dm.CurrentPath);
    }

    /// <summary>
    /// ダウンロードファイルパス設定(textIspFile)のLeave処理
    /// </summary>
    /// <param name="sender">ダウンロードファイルパス</param>
    /// <param name="e">NoUse</param>
    private void textIspFile_Leave(object sender, System.EventArgs e) {

        int     ret = 0;
        ulong   modelCode = 0;
        string  modelName = "";
        int[]   systemVer = new int[4];
        string  userVer = "";

        // Download stays disabled unless the extraction below succeeds.
        BtnDownload.Enabled  =  false;
        
        //　ダウンロードデータ確定フラグＯＦＦ
        IspFileOK = false;
        
        // 圧縮しているtrans*.datを消去
        EraseCompiledDataFile();
        
        // ダウンロードデータ解凍
        ret = CommonUtil.ExtractFiles( Dm.CompileDataFolder, textIspFile.Text,
                                            ref modelCode, ref modelName, ref systemVer, ref userVer);
        
        // ハードウエア情報に設定
        _ispHwInfoDef.SetInfo( modelCode, modelName, userVer);
        // The labels show whatever extraction returned, even when it failed.
        LblModelName.Text = modelName;
        LblUserVersion.Text = userVer;
        
        // Stored as 16 hex digits. For example, model code 0x1234 becomes 0000000000001234, which
        // HardwareProc parses back with HexNumber.
        sModelCode = modelCode.ToString("X16");
        // Only the first three of the four returned system version parts are kept for the
        // comparison in HardwareProc.
        SYS_MAJOR_VER = systemVer[0];
        SYS_FORWARD_VER = systemVer[1];
        SYS_BACKWARD_VER = systemVer[2];

        // Acceptance needs a return value of 0 and a non-zero model code, so a package that
        // extracts but reports code 0 is rejected.
        if( (ret == 0) && (modelCode > 0) ){
            BtnDownload.Enabled  =  true;
            IspFileOK = true;
            _isOpenProject = true;
            
            // The title now includes the package file name because _isOpenProject is set.
            this.Text = GetTitleText();
        }
    }
        
        
    /// <summary>
    /// 「ダウンロード」押下時の処理
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// </summary>
    private void BtnDownload_Click(object sender, System.EventArgs e){

        // A cancel that is still being processed blocks a new start until SocketThread's finally
        // block clears the flag.
        if(cancelFlag){
            return;
        }

        // 念のため
        textIspFile_Leave(null, null);
        // Extracts again first, so the .dat files and model data match the current path even if
        // the text box never lost focus.
        if(!IspFileOK || !GetModelCode( ref sModelCode)){
            System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("ERR_52_0006"), Platform.So.AppName,
                                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }
 
        // 通信設定画面が操作されていない場合
        if(!CommonUtil.IsCommSettingsOk()){
            System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("ERR_52_0000"), Platform.So.AppName,
                                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }

        this.Enabled = true;

        // リストビューをクリア
        LstView.Items.Clear();

        // ファイル取得用情報設定
        string              cDataPath   = Dm.CompileDataFolder;
        
        // Every .dat file in the compile-data folder is a local resource to compare and possibly
        // send.
        TrnsFiles = Directory.GetFiles( cDataPath, "*.dat" );

        TrnsSize = 0;
        // Sizes are collected in the same order as the names, so Array.Sort can reorder the names
        // by size.
        long[] fileSize = new long[TrnsFiles.Length];
        int i = 0;
        foreach (string file in TrnsFiles) {
            TrnsFileInfo = new FileInfo(file);
            TrnsSize += TrnsFileInfo.Length;
            fileSize[i] = TrnsFileInfo.Length;
            i++;
        }
        System.Windows.Forms.Application.DoEvents();
        // Sorts the names by their sizes. For example, files of 300, 100 and 200 bytes end up in
        // the order 100, 200, 300.
        Array.Sort(fileSize, TrnsFiles);

        // シリアルの初期化
        try {
            initHW = 0;
            initHW += 0x30; //Control:Input MODEL CODE

            // Baud index 0 selects automatic mode. GetBaudRate(0) supplies the first rate tried,
            // and ExecPortOpen walks the rest of the list if the device does not answer.
            baudRateIndex = Dm.IniData.Baudrate;
            autoBaudRate = (baudRateIndex == 0 ? true : false);
            int  baudRate = CommonUtil.GetBaudRate(baudRateIndex);
            portParam.serialParam.baudRate = baudRate;
            // リストビューへ追加
            if (Dm.IniData.Connecter == 0) {
                // 自動ボーレートの場合、ボーレートを表示する
                if (autoBaudRate) {
                    // In automatic mode, the rate tried first is shown in brackets.
                    SetListView(MessageTable.GetMessage("STR_52_0039") + " (" + baudRate.ToString() +")" );
                } else {
                    SetListView(MessageTable.GetMessage("STR_52_0039"));
                }
            } else {
                // For LAN, the target address is shown instead of a rate.
                SetListView(MessageTable.GetMessage("STR_52_0039") + " (" + Dm.IniData.IPAdress + ")");
            }
            
            // シリアルポートパラメータ設定
            portParam.serialParam.parity = CommonUtil.GetParity(Dm.IniData.Parity);
            // Fixed serial settings for every run: no handshake, a 100 ms receive timeout and a
            // 1,000 ms send timeout. Data and stop bits come from InitData.
            portParam.serialParam.handshake = System.IO.Ports.Handshake.None;
            portParam.serialParam.recvTimeout = 100;
            portParam.serialParam.sendTimeout = 1000;
            portParam.serialParam.portName = Dm.IniData.Port;

        } catch {
            // エラーメッセージを描画
            SetListView(MessageTable.GetMessage("ERR_52_0008"));
            // A failure while applying the settings logs an error and returns before accessFlag is
            // set, so no worker starts.
            return;
        }
        try {
            // 通信スレッド作成
            accessFlag = true;
            // シリアル/LANで通信を分ける
            if (Dm.IniData.Connecter == 0) {
                portParam.portType = DownloadUtil.PortType.PortType_SERIAL;
            } else {
                portParam.portType = DownloadUtil.PortType.PortType_LAN;
                portParam.lanParam.hostIP = Dm.IniData.IPAdress;
                // The device's download port for LAN transfers is fixed at 51112.
                portParam.lanParam.dlPort = 51112;
                // The configured ConnectTimeout is multiplied by 1,000,000 for both send and
                // receive. For example, a setting of 5 becomes 5,000,000. The connect timeout is
                // fixed at 10,000,000 in the same unit.
                portParam.lanParam.ConnectTimeout = 10000 * 1000;
                portParam.lanParam.sendTimeout = Dm.IniData.ConnectTimeout * 1000 * 1000;
                portParam.lanParam.recvTimeout = Dm.IniData.ConnectTimeout * 1000 * 1000;
            }
            // Marked as a background thread so it does not keep the process alive. accessFlag is
            // set before the start, so the cancel and close handlers already treat the download as
            // running.
            thread = new System.Threading.Thread(new System.Threading.ThreadStart(SocketThread));
            thread.IsBackground = true;
            thread.Start();


        } catch {
            // エラーメッセージを描画
            SetListView(MessageTable.GetMessage("ERR_52_0008"));
            return;
        }
    }

    /// <summary>
    /// 「ダウンロード中止」押下時の処理
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// </summary>
    private void BtnDownloadCancel_Click(object sender, System.EventArgs e){

        // Acts only while a download is running.
        if(accessFlag){
            if(System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("CFM_52_0001"),
                MessageTable.GetMessage("STR_52_0010"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                == System.Windows.Forms.DialogResult.Yes){
                // If the worker has already ended, there is nothing to stop and a message is shown
                // instead.
                if(thread.IsAlive){
                    // 自スレッドの睡眠中に中止する判定において。画面の不正動作（アクティブでボタンが操作されない）を防ぐため
                    //　「中止」ボタンをdisableとします。
                    BtnDownloadCancel.Enabled = false;
                    // The worker sees this flag through the DownloadUtil calls that take it by
                    // reference and in its wait loops. A failed exchange seen with the flag raised
                    // becomes CANCEL, and the step procedures then send their abort command.
                    cancelFlag = true;
                    // Clearing accessFlag now means a second click does nothing while the worker
                    // winds down.
                    accessFlag = false;
                } else {
                    System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("STR_52_0001"), Platform.So.AppName);
                }
                // Resets the progress bar to an empty 0..1 range.
                SetPRGBDef(1);
            }
        }
    }

    /// <summary>
    /// 「閉じる」押下時の処理
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// </summary>
    private void BtnCancel_Click(object sender, System.EventArgs e){

        // While a cancel is pending, Close is ignored. The form closes later through closeKey.
        if(cancelFlag){
            // 閉じるは無効
            return;
        } else if(accessFlag && !cancelFlag){
            if(System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("CFM_52_0001"),
                MessageTable.GetMessage("STR_52_0010"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                == System.Windows.Forms.DialogResult.Yes){
                // closeKey makes the form close once SocketThread's finally block re-enables the
                // buttons through SetButtonChangeD.
                if(thread.IsAlive){
                    // 処理中止後に画面を閉じる
                    closeKey = true;
                    cancelFlag = true;
                    accessFlag = false;
                } else {
                    System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("STR_52_0001"), Platform.So.AppName);
                }
            }
        } else {
            // When idle, closing runs DlgDownload_FormClosing, which closes the port, deletes the
            // compile-data folder and saves the INI settings.
            this.Close();
        }
    }

    /// <summary>
    /// 「設定」押下時の処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnSetting_Click(object sender, System.EventArgs e)
    {
        DlgSetComPC             appDialog   = null;

        // 通信設定ダイアログ表示
        appDialog = new DlgSetComPC();
        appDialog.ShowDialog();
        // Disposed as soon as the modal dialog returns. SetCommSettings then reads the new values
        // back from Dm.IniData.
        appDialog.Dispose();

        // 通信設定表示状態更新
        SetCommSettings();
    }

    /// <summary>
    /// 本ダイアログ閉時の処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DlgDownload_FormClosing(object sender, FormClosingEventArgs e)  {

        // ダウンロード中は「閉じる」と同じく、処理中止後に画面を閉じる
        if(accessFlag || cancelFlag){
            // Closing during a download is turned into the same confirm-and-cancel path as the
            // Close button. The actual close happens when the worker finishes.
            e.Cancel = true;
            BtnCancel_Click(sender, e);
            return;
        }

        // ポートのクローズ
        DownloadUtil.PortClose(portParam);
        // Set after the port is closed, while the form is closing.
        cancelFlag = true;

        // resource.dat削除
        EraseCompiledDataFolder();

        // INIファイルの保持
        Dm.IniData.SaveIni();
    }
#endregion

#region Private Method

    /// <summary>
    /// 通信設定の表示を更新
    /// </summary>
    /// <remarks>
    /// （表示例）  USBコネクタ　　:	COM10
    ///             TCP/IP       :	192.168.0.1:501
    /// </remarks>
    private void SetCommSettings() {

        // Connector values other than serial and LAN leave both labels unchanged.
        switch (Dm.IniData.Connecter) {
        case (int)DownloadUtil.PortType.PortType_SERIAL:
            // シリアルポート名設定
            // ex) USBコネクタ   COM10
            lblPort.Text = Dm.IniData.Port;
            // シリアルポートパラメータ設定表示
            // ex) 1500000 bps , Even
            lblSetting.Text = CommonUtil.GetBaudRateString(Dm.IniData.Baudrate) + " , " + CommonUtil.GetParityString(Dm.IniData.Parity);
            break;
        case (int)DownloadUtil.PortType.PortType_LAN:
            // LAN転送時の表示
            lblPort.Text = MessageTable.GetMessage("STR_50_0001");
            
            // ex) 192.168.0.1:501
            lblSetting.Text = Dm.IniData.IPAdress;
            break;
        }
    }


    /// <summary>
    /// DL制御情報初期化
    /// </summary>
    /// <returns>正常ならTrue, 異常ならFalse</returns>
    private bool InitData(){
        // シリアル初期化
        try{
            // Fills the fixed parts of the shared portParam. Data bits and stop bits are set only
            // here, while BtnDownload_Click sets the rate, parity, port name and timeouts before
            // each run.
            portParam.serialParam.portName = Dm.IniData.Port;
            portParam.serialParam.dataBits = 8;
            portParam.serialParam.stopBits = System.IO.Ports.StopBits.One;
            portParam.serialParam.recvTimeout = 100;
            portParam.serialParam.sendTimeout = 1000;
        } catch {
            return false;
        }
        return true;
    }

    /// <summary>
    /// ボタンEnabled変更（ダウンロード）
    /// </summary>
    /// <param name="en">イネーブルの変更値</param>
    private void SetButtonChangeD(bool en){
        // 画面クローズキー操作待ちかチェック
        if(en == true && closeKey == true){
            // Called with true when the worker ends. If a close was requested during the download,
            // the form closes now.
            Close();
        }
            
        // Download and Download-cancel share one position and swap visibility: true shows
        // Download, false shows the cancel button.
        BtnDownload.Visible          = en;
        BtnDownloadCancel.Visible      = !en;

        // ダウンロード中は中止を押下可能とする。
        if(en == false){
            // Re-enables cancel, which BtnDownloadCancel_Click disables after a cancel request.
            BtnDownloadCancel.Enabled = true;
        }
        // The file and communication groups are locked during a download, so the package and port
        // settings cannot change while the worker uses them.
        gpxDownloadFile.Enabled       = en;
        gpxComm.Enabled      = en;
    }

    /// <summary>
    /// ボタンEnabled変更（Close）
    /// </summary>
    /// <param name="en">イネーブルの変更値</param>
    private void SetButtonChangeC(bool en){
        // Enables or disables both buttons together. When enabling, a pending close request closes
        // the form.
        if(en){
            BtnDownload.Enabled = true;
            BtnDownloadCancel.Enabled = true;

            // 画面クローズキー操作待ちかチェック
            if(closeKey == true){
                Close();
            }
        } else {
            BtnDownload.Enabled = false;
            BtnDownloadCancel.Enabled = false;
        }
    }

    /// <summary>
    /// リストビュー描画
    /// </summary>
    /// <param name="str">表示文字列</param>
    private void SetListView(string str){

        // 文字列を２つに分ける
        string[] sts = null;
        
        string head = "";
        string trail = "";
        
        // Splits the text after its eighth character. A line of nine or more characters gets head
        // set to the first eight and trail to the rest. Shorter lines keep an empty head and are
        // always appended as they are.
        if(str.Length >= 9) {
            head  =  str.Substring(0, 8);
            trail =  str.Substring(8);
        }
        
        // A line that starts with the transfer prefix is rewritten as 'sendcount/trail prefix'.
        // For example, with sendcount 3 and a line made of the prefix followed by 12, the row
        // reads '3/12 ' followed by the prefix.
        if(head.CompareTo(message) == 0) {
            sts = new string[] { sendcount.ToString() + "/" + trail + " " + message };
            // From the second file on, the last row is replaced rather than appended, so one row
            // tracks the count. When sendcount is 1, the row is added.
            if(sendcount > 1)
            {
                LstView.Items.Remove(LstView.Items[LstView.Items.Count - 1]);
                LstView.Items.Insert(LstView.Items.Count, new ListViewItem(sts));
            }   
            else
            {
                LstView.Items.Add(new ListViewItem(sts));
            }
        } else {
            sts = new string[] { str};
            LstView.Items.Add(new ListViewItem(sts));
        }

        // 最終行設定
        LstView.EnsureVisible(LstView.Items.Count - 1);

        // カラム幅調整
        LstView.Columns[0].Width = LstView.Width - 5;

        // 画面表示更新
        System.Windows.Forms.Application.DoEvents();
    }

 

    /// <summary>
    /// プログレスバー設定（全体）
    /// </summary>
    /// <param name="P_fcnt">ファイル数</param>
    private void SetPRGBDef(int P_fcnt){
        // Sets the range to 0..P_fcnt and resets the position. Callers pass 1 for an empty bar,
        // and a packet count or reported total for real progress.
        ProcPRGB.Minimum = 0;
        ProcPRGB.Maximum = P_fcnt;
        ProcPRGB.Value   = 0;
    }

    /// <summary>
    /// プログレスバー設定
    /// </summary>
    /// <param name="C_fcnt">ファイル数</param>
    private void SetPRGBVal(int C_fcnt){
        // The value must lie within the range set by SetPRGBDef, because ProgressBar rejects
        // values outside Minimum..Maximum with an exception.
        ProcPRGB.Value   = C_fcnt;
    }

    /// <summary>
    /// ステータスバー表示（初期化）
    /// </summary>
    private void SetStateInit(){
        // The status strip colour shows the stage: the default control colour when idle, blue
        // during transfer, red during write and pink during erase.
        lblProgState.BackColor   = System.Drawing.SystemColors.Control;
    }

    /// <summary>
    /// ステータスバー表示（準備中）
    /// </summary>
    private void SetStateTrans(){
        lblProgState.BackColor   = System.Drawing.Color.DodgerBlue;
    }

    /// <summary>
    /// ステータスバー表示（書込み中）
    /// </summary>
    private void SetStateWrite(){
        lblProgState.BackColor   = System.Drawing.Color.Red;
    }

	/// <summary>
    /// ステータスバー表示（消去中）
    /// </summary>
    private void SetStateErase(){
        lblProgState.BackColor   = System.Drawing.Color.Pink;
    }

    /// <summary>
    /// ダウンロードダイアログ用リソースファイル設定
    /// </summary>
    private void SetResourceString(){
        
        // ボタン
        BtnCancel.Text        = MessageTable.GetResString(this.Name, BtnCancel.Name);
        BtnDownload.Text         = MessageTable.GetResString(this.Name, BtnDownload.Name);
        BtnDownloadCancel.Text     = MessageTable.GetResString(this.Name, BtnDownloadCancel.Name);
        
        // グループボックス
        gpxDownloadData.Text   = MessageTable.GetResString(this.Name, gpxDownloadData.Name);
        gpxComm.Text         = MessageTable.GetResString(this.Name, gpxComm.Name);
        gpxProgress.Text     = MessageTable.GetResString(this.Name, gpxProgress.Name);
        // 通信設定ボタン
        btnSetting.Text        = MessageTable.GetResString(this.Name, btnSetting.Name);
        
        // ラベル
        
        lblModelNameLabel.Text      = MessageTable.GetResString(this.Name, lblModelNameLabel.Name);
        lblUserVersionLabel.Text      = MessageTable.GetResString(this.Name, lblUserVersionLabel.Name);
        
        // 画面タイトル
        _title = MessageTable.GetResString(this.Name, "Title");
        // _isOpenProject is still false here, so the title has no package name yet.
        this.Text = GetTitleText();
        
        // リストビューのヘッダテキストを設定
        for(int i= 0; i < LstView.Columns.Count; i++) {
            // Column headers are looked up by the list's name plus the column index.
            LstView.Columns[i].Text = MessageTable.GetResString(this.Name, LstView.Name, i);
        }
        
        gpxDownloadFile.Text     = MessageTable.GetResString(this.Name, gpxDownloadFile.Name);
        btnSelectFile.Text         = MessageTable.GetResString(this.Name, btnSelectFile.Name);
        
        // 機種情報とバージョンを初期化
        LblModelName.Text        ="";
        // The design-time placeholder texts are cleared until a package is read.
        LblUserVersion.Text       ="";
    }

    /// <summary>
    /// 機種コード取得
    /// </summary>
    /// <param name="pModelCode">機種コード</param>
    /// <returns>取得結果 真:成功 偽:失敗</returns>
    private bool GetModelCode(ref string pModelCode){
        bool ret = true;
        return ret;
    }
    
    /// <summary>
    /// 限定書込み 変更イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ChkAllClear_CheckedChanged(object sender, System.EventArgs e) {
        SetEnabledControl();
    }

    /// <summary>
    /// コントロール更新
    /// </summary>
    private void SetEnabledControl() {
        // Only disables Download. textIspFile_Leave enables it again after a successful
        // extraction.
        BtnDownload.Enabled = false;
    }

    /// <summary>
    /// 通信処理スレッド関数
    /// </summary>
    private void SocketThread(){
        // 各種デリゲートの取得
        SetButtonChangeDDelegate    bdlgD   = null;
        SetListDelegate             ldlg    = null;
        sProcPRGBDelegate           spdlg   = null;
        pProcPRGBDelegate           ppdlg   = null;

        try{
            // 各種デリゲートの取得
            bdlgD   = new SetButtonChangeDDelegate(SetButtonChangeD);
            ldlg    = new SetListDelegate(SetListView);
            spdlg   = new sProcPRGBDelegate(SetPRGBDef);
            ppdlg   = new pProcPRGBDelegate(SetPRGBVal);

            string      mess    = "";
            // Sequence numbers start at 1. The host-protocol overload wraps them from 15 back to
            // 1, and DownloadProc resets them to 1 itself.
            int         SendSeqNum  = 1;
            int         ret     = 0;
            // Receives the write end-error word from WriteTrnsProc or WriteRuntimeTrnsProc.
            int         dProFlag    = 0;
            // Packet counters shared with the transfer procedures, which reset them at the start
            // of each file.
            int         SendRscNum  = 0;
            int         RecvRscNum  = 0;

            // Stays NONE if the device never reaches download mode, which selects the generic
            // error message at the end.
            DownloadProcMode    DcMode  = DownloadProcMode.DOWNLOAD_MODE_NONE;
                      

            // ボタン制御(ダウンロード)
            this.Invoke(bdlgD, new object[]{false});
            // The buttons swap first, so cancel is available during the connection attempt. The
            // progress bar is reset to empty.
            this.Invoke(spdlg, new object[]{0});
            this.Invoke(ppdlg, new object[]{0});
            try{
                // Up to four runs. The loop continues only after ABORT, a communication failure,
                // and only while i is below RETRYCNTMAX. Any other outcome, including success,
                // ends it.
                for (int i = 0; i <= RETRYCNTMAX; i++) {
                    // A failed switch into download mode is recorded as NACK, so it is neither
                    // retried nor sent into the from-clear branch, which follows only a NACK from
                    // DownloadProc.
                    if (!ChangeDownLoadMode(ldlg, ref SendSeqNum, ref DcMode)) {
                        ret = SENDandRECV_RES_NACK;
                    } else {
                        ret = DownloadProc(ldlg, spdlg, ppdlg, ref SendSeqNum, ref SendRscNum, ref RecvRscNum, ref dProFlag, ref DcMode);
                        // A NACK during the download starts recovery: reset the port, wait, clear
                        // the from area, then run the whole download once more.
                        if (SENDandRECV_RES_NACK == ret){
                            //  Reset Port and wait T.O seconds 
                            DownloadUtil.PortClose(portParam);
                            // Three-second pause with the port closed before it is opened again.
                            System.Threading.Thread.Sleep(T_O_MC_CONF); 
                            DownloadUtil.PortOpen(portParam);
                            // The sequence restarts at 1 for the fresh connection.
                            SendSeqNum = 1;
                            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_54_0002")});
                            // Failures in the clear path are reported as write-stage failures.
                            DcMode = DownloadProcMode.DOWNLOAD_MODE_WRITE;
                            // The download runs again only if FromClearProc returns NORMAL. A NACK
                            // from that second run is not recovered again, because the retry loop
                            // then breaks.
                            ret = FromClearProc(ldlg, spdlg, ppdlg, ref SendSeqNum);
                            if (ret == SENDandRECV_RES_NORMAL) {
                                // from領域クリア後に再度ダウンロード
                                SendSeqNum = 1;
                                ret = DownloadProc(ldlg, spdlg, ppdlg, ref SendSeqNum, ref SendRscNum, ref RecvRscNum, ref dProFlag, ref DcMode);
                            }
                        }
                    }
                    if (!(ret == SENDandRECV_RES_ABORT && i < RETRYCNTMAX)) {
                        break;
                    }
                    // Logs the retry as 'n/3'. For example, the first retry shows 1/3.
                    this.Invoke(ldlg, new object[]{string.Format("リトライ({0}/{1})", i+1, RETRYCNTMAX)});
            
                    // 送受信異常時のリトライ処理
                    DownloadUtil.PortClose(portParam);
                    // The port is closed and the thread sleeps five seconds. The next run opens
                    // the port again in ChangeDownLoadMode.
                    System.Threading.Thread.Sleep(RETRYWAITTIME);
                }

                // The result and stage are copied to fields so InfinityDownloadThread can report
                // them after joining this thread.
                _errorNum = ret;
                _DownloadMode = DcMode;
                
                // ダウンロード結果出力
                switch(ret) {
                        case SENDandRECV_RES_NORMAL:
                            mess = MessageTable.GetMessage("STR_52_0042");
                            break;
                        default:
                            // On failure, the message names the stage in which it happened, taken
                            // from DcMode.
                            switch(DcMode) {
                                case DownloadProcMode.DOWNLOAD_MODE_INIT:
                                    mess = MessageTable.GetMessage("ERR_52_0011"); // stage1 
                                    break;
                                case DownloadProcMode.DOWNLOAD_MODE_TRANS:
                                    mess = MessageTable.GetMessage("ERR_52_0009"); // stage2 
                                    break;
                                case DownloadProcMode.DOWNLOAD_MODE_WRITE:
                                    mess = MessageTable.GetMessage("ERR_52_0010"); // stage3 
                                    break;
                                default:
                                    mess = MessageTable.GetMessage("ERR_52_0008");
                                    break;
                            }
                            break;
                }
                this.Invoke(ldlg, new object[]{mess});
            }catch(System.Exception e){
                // An exception in the download sequence is logged as one line, and the finally
                // block still closes the port and resets the flags.
                this.Invoke(ldlg, new object[]{e.Message});
            }
        }catch(System.Exception e){
            this.Invoke(ldlg, new object[]{e.Message});
        }finally{

            // ポートのクローズ
            // フラグ初期化
            DownloadUtil.PortClose(portParam);
            
            // The flags are cleared after the port closes, so the UI sees the download as finished
            // and a new one may start.
            accessFlag = false;
            cancelFlag = false;
            cancelTrns = false;
            
            // ボタン制御(Close)
            try{
                // Re-enabling the buttons may close the form if a close was requested. Exceptions
                // from Invoke on a form that is closing are swallowed.
                this.Invoke(bdlgD, new object[]{true});

                // 進捗状況の設定
                this.Invoke(new MethodInvoker(SetStateInit));
            }catch{
                //無視
            }
        }
    }

    /// <summary>
    /// from領域クリア処理
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int FromClearProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum){
        try{
            int ret = SENDandRECV_RES_NORMAL;

            // HW情報収集
            ret = HardwareProc(ldlg, ref pSendSeqNum);

            // ERASEへ移行
            this.Invoke(new MethodInvoker(SetStateErase));

            // The erase steps run in order: start, execute, progress, stop. Each runs only if the
            // previous one returned NORMAL, and the first failure is returned.
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = EraseStartProc(ldlg, ref pSendSeqNum);
            }
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = EraseExecProc(ldlg, ref pSendSeqNum);
            }
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = EraseTrnsProc(ldlg, spdlg, ppdlg, ref pSendSeqNum);
            }
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = EraseStopProc(ldlg, ref pSendSeqNum);
            }
            return ret;
        }finally{
            // The status strip returns to its idle colour whatever the outcome.
            this.Invoke(new MethodInvoker(SetStateInit));
        }
    }

    /// <summary>
    /// 受信データを文字列に変換する
    /// </summary>
    /// <param name="recvbuf">受信データ</param>
    /// <returns>変換後の文字列</returns>
    private string ConvertRecvdata(byte[] recvbuf){
        // Reads bytes up to the first zero byte, so a reply must be zero-terminated inside the
        // buffer. The callers clear the buffer before each request for that reason.
        string str = "";
        int i = 0;
        while(recvbuf[i] != 0){
            char c = (char)recvbuf[i];
            str += string.Format("{0:X}", c);
            i++;
        }
        return str;
    }

    /// <summary>
    /// ポートオープン処理
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="bAutoAdjustMode">ボーレート自動調整を行うか</param>
    /// <returns>接続できればtrue</returns>
    private bool ExecPortOpen(SetListDelegate ldlg, ref int pSendSeqNum, bool bAutoAdjustMode = true){
        // Opens the port with the current shared parameters. If opening fails, it returns false at
        // once without trying other rates.
        bool ret = DownloadUtil.PortOpen(portParam);
        if(!ret){
            return false;
        }
        // LAN connections get no probe. Only serial links are checked with a host-protocol
        // request.
        if(!DownloadUtil.isSerial(portParam)){
            return ret;
        }

        // 接続確認
        byte[] rcvBuff = new byte[1024];
        // A NORMAL reply within T_O_NOACC shows the current rate and parity work.
        int res = SENDandRECV(0x43, ref pSendSeqNum, "SI01", ref rcvBuff, T_O_NOACC);
        if(res == SENDandRECV_RES_NORMAL){
            return true;
        }

        ret = false;
        // Without automatic mode, or when the caller turns it off (the reconnects after a
        // restart), the port is closed and false is returned.
        if(!bAutoAdjustMode || !autoBaudRate){
            DownloadUtil.PortClose(portParam);
        } else {
            // ボーレートを変えながら接続を試みる
            if(baudRateIndex == 0){
                // Index 0 is the automatic entry. It is moved to 1, so the loop below starts from
                // index 2.
                baudRateIndex++;
            }
            string[] baudRateList = CommonUtil.GetBaudRateList();
            // At most one pass over the other rates, using list length minus one attempts. Example
            // with a four-entry list starting at index 0: indexes 2 and 3 are tried, then, if
            // GetBaudRate gives zero or less for index 4, the index wraps to 1 and that rate is
            // tried last.
            for(int i = 0; i < baudRateList.Length - 1; i++){
                // A cancel from the UI stops the search between attempts.
                if(cancelFlag){
                    ret = false;
                    break;
                }
                baudRateIndex++;
                int baudRate = CommonUtil.GetBaudRate(baudRateIndex);
                if(baudRate <= 0){
                    baudRateIndex = 1;
                    baudRate = CommonUtil.GetBaudRate(baudRateIndex);
                    if(baudRate <= 0){
                        ret = false;
                        break;
                    }
                }
                DownloadUtil.PortClose(portParam);
                portParam.serialParam.baudRate = baudRate;
                // Parity is forced to none during the search, whatever parity was configured.
                portParam.serialParam.parity = System.IO.Ports.Parity.None;
                // Each rate tried is logged.
                this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_52_0039") + " (" + baudRate.ToString() + ")"});
                if(!DownloadUtil.PortOpen(portParam)){
                    ret = false;
                    break;
                }
                // The buffer is cleared so a shorter reply is not mixed with the previous one,
                // since ConvertRecvdata reads up to the first zero byte.
                Array.Clear(rcvBuff, 0, rcvBuff.Length);
                res = SENDandRECV(0x43, ref pSendSeqNum, "SI01", ref rcvBuff, T_O_NOACC);
                if(res == SENDandRECV_RES_NORMAL){
                    ret = true;
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// 受信データチェック
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="recvBuff">受信データ</param>
    /// <param name="cmdName">コマンド名</param>
    /// <returns>正常ならtrue</returns>
    private bool CheckRecv(SetListDelegate ldlg, byte[] recvBuff, string cmdName){
        bool ret = false;
        string recvStr = ConvertRecvdata(recvBuff);
        // Reply fields are separated by commas.
        string[] items = recvStr.Split(new char[]{','});

        // 機種チェック
        if(string.Compare(cmdName, "SI01") == 0){
            // The model check expects exactly three fields, the second being the device model.
            // Both names are split on '-' and only their second segments are compared. For
            // example, 'A-100-B' and 'C-100' match on '100'.
            if(items.Length == 3){
                string[] ispModel = _ispHwInfoDef.ModelName.Split(new char[]{'-'});
                string[] devModel = items[1].Split(new char[]{'-'});
                if(devModel.Length >= 2){
                    if(string.Compare(ispModel[1], devModel[1]) == 0){
                        ret = true;
                    } else {
                        // A mismatch is logged with the device model first and the package model
                        // second. A device name with fewer than two segments fails without a log
                        // line.
                        this.Invoke(ldlg, new object[]{MessageTable.GetMessage("ERR_52_0003") + "[" + items[1] + "][" + _ispHwInfoDef.ModelName + "]"});
                    }
                }
            }
        }

        // ランタイムバージョンチェック
        if(string.Compare(cmdName, "SI02") == 0){
            // The version reply must have four fields, and the third must be a four-part dotted
            // version.
            if(items.Length == 4){
                string[] ver = items[2].Split(new char[]{'.'});
                if(ver.Length == 4){
                    string devVersion = ver[0] + "." + ver[1] + "." + ver[2] + "." + ver[3];
                    string minVersion = "2.6.0.1";
                    if(new Version(devVersion).CompareTo(new Version(minVersion)) < 0){
                        transRuntime = false;
                    } else {
                        if(devVersion.CompareTo(runtimeVersion) != 0 && runtimeFileExist){
                            transRuntime = true;
                        } else {
                            transRuntime = false;
                        }
                    }
                    // Any well-formed version reply passes. The check only decides transRuntime.
                    ret = true;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// 受信データダンプ
    /// </summary>
    /// <param name="recv">受信データ</param>
    private void dump(byte[] recv){
        string str = "";
        int i = 0;
        while(recv[i] != 0){
            char c = (char)recv[i];
            str += string.Format("{0}", c);
            i++;
        }
    }

    /// <summary>
    /// ダウンロードモードへの切替
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="pDcMode">ダウンロード処理モード</param>
    /// <returns>成功ならtrue</returns>
    private bool ChangeDownLoadMode(SetListDelegate ldlg, ref int pSendSeqNum, ref DownloadProcMode pDcMode){
        // Opening the port may already run the baud rate search.
        if(!ExecPortOpen(ldlg, ref pSendSeqNum, true)){
            return false;
        }

        byte[] rcvBuff = new byte[1024];
        // For LAN this is the first request. For serial it repeats the probe so the reply can be
        // inspected.
        int ret = SENDandRECV(0x43, ref pSendSeqNum, "SI01", ref rcvBuff, T_O_NOACC);
        if(ret != SENDandRECV_RES_NORMAL){
            return false;
        }

        // 既にダウンロードモードの場合
        if(DownloadUtil.isDownloadProtocol(rcvBuff)){
            // A device that already answers in the download protocol skips the model, version and
            // mode-switch steps. The runtime is then sent whenever a runtime file exists, because
            // no version reply is requested on this path.
            if(runtimeFileExist){
                transRuntime = true;
            }
            // Returns true without changing pDcMode, which DownloadProc sets itself.
            return true;
        }

        dump(rcvBuff);
        // A model mismatch ends the switch with false.
        if(!CheckRecv(ldlg, rcvBuff, "SI01")){
            return false;
        }

        Array.Clear(rcvBuff, 0, rcvBuff.Length);
        // The second request returns the runtime version used to decide transRuntime.
        ret = SENDandRECV(0x43, ref pSendSeqNum, "SI02", ref rcvBuff, T_O_NOACC);
        if(ret != SENDandRECV_RES_NORMAL){
            return false;
        }
        dump(rcvBuff);
        if(!CheckRecv(ldlg, rcvBuff, "SI02")){
            return false;
        }

        // ダウンロードモードへの移行要求
        Array.Clear(rcvBuff, 0, rcvBuff.Length);
        // Mode-switch request. After its reply the port is closed and reopened once the device has
        // restarted.
        ret = SENDandRECV(0x4D, ref pSendSeqNum, "0", ref rcvBuff, T_O_NOACC);
        if(ret != SENDandRECV_RES_NORMAL){
            return false;
        }

        // From here on, a failure is reported as a transfer-stage failure.
        pDcMode = DownloadProcMode.DOWNLOAD_MODE_TRANS;
        DownloadUtil.PortClose(portParam);

        // 再起動待ち
        for(int i = 0; i < 5; i++){
            // The five one-second sleeps let a cancel cut the restart wait short.
            System.Threading.Thread.Sleep(1000);
            if(cancelFlag){
                break;
            }
        }

        // Reconnects at the rate for index 0 with no parity, whatever rate the search found
        // earlier.
        int baudRate = CommonUtil.GetBaudRate(0);
        portParam.serialParam.baudRate = baudRate;
        portParam.serialParam.parity = System.IO.Ports.Parity.None;

        bool opened = false;
        // Up to 25 reopen attempts, each after a five-second wait, with the baud search off. With
        // the first pause, that is about 130 seconds of waiting before giving up.
        for(int retry = 0; retry <= 24; retry++){
            for(int i = 0; i < 5; i++){
                System.Threading.Thread.Sleep(1000);
                if(cancelFlag){
                    break;
                }
            }
            // A cancel during the waits ends the switch with false.
            if(cancelFlag){
                break;
            }
            if(ExecPortOpen(ldlg, ref pSendSeqNum, false)){
                opened = true;
                break;
            }
        }
        return opened;
    }

    /// <summary>
    /// 送信パケット作成（ダウンロードプロトコル）
    /// </summary>
    /// <param name="msgType">メッセージ種別</param>
    /// <param name="modeType">モード</param>
    /// <param name="cmdId">コマンド</param>
    /// <param name="tranType">転送種別</param>
    /// <param name="seq">シーケンス番号</param>
    /// <param name="sendData">送信データ</param>
    /// <param name="sendDLen">送信データ長</param>
    /// <returns>送信パケット</returns>
    private byte[] CreateSendDataComp(int msgType, int modeType, int cmdId, int tranType, int seq, byte[] sendData, int sendDLen){
        // 圧縮して小さくなる場合は圧縮データを送る
        byte[] data = CommonUtil.MakeCompressData(sendData, sendDLen);
        // Compression is used only when it makes the payload smaller. Bit 0x80 is then set in the
        // transfer type, so for example type 0x54 becomes 0xD4.
        if(data != null && sendDLen > data.Length){
            sendDLen = data.Length;
            tranType |= 0x80;
        } else {
            data = sendData;
        }

        byte[] packet = null;
        // Packet layout: two marker bytes, a 2-byte length and its bitwise complement, a 2-byte
        // sequence, four header bytes, the payload, then a 4-byte CRC32. The length counts the
        // payload plus 6, and the packet is the payload plus 16 bytes. For example, an empty
        // payload gives length 6 in a 16-byte packet.
        if(sendDLen >= 0){
            int length = sendDLen + 6;
            packet = new byte[sendDLen + 16];
            DownloadUtil.SetBuffFromInt(ref packet, 0, 0x80, 1);
            DownloadUtil.SetBuffFromInt(ref packet, 1, 0x81, 1);
            DownloadUtil.SetBuffFromInt(ref packet, 2, length, 2);
            DownloadUtil.SetBuffFromInt(ref packet, 4, ~length, 2);
            DownloadUtil.SetBuffFromInt(ref packet, 6, seq, 2);
            DownloadUtil.SetBuffFromInt(ref packet, 8, msgType, 1);
            DownloadUtil.SetBuffFromInt(ref packet, 9, modeType, 1);
            DownloadUtil.SetBuffFromInt(ref packet, 10, cmdId, 1);
            DownloadUtil.SetBuffFromInt(ref packet, 11, tranType, 1);
            if(data != null && sendDLen > 0){
                Array.Copy(data, 0, packet, 12, sendDLen);
            }
            // The CRC covers bytes 0 to payload+11 and is stored at payload+12.
            DownloadUtil.SetBuffFromInt(ref packet, sendDLen + 12, (int)CommonUtilBase.GetCalcCRC32(packet, (uint)(sendDLen + 12)), 4);
        }
        return packet;
    }

    /// <summary>
    /// 送信パケット作成（ホストプロトコル）
    /// </summary>
    /// <param name="msgType">メッセージ種別</param>
    /// <param name="seq">シーケンス番号</param>
    /// <param name="sendData">送信文字列</param>
    /// <returns>送信パケット</returns>
    private byte[] CreateSendDataHost(int msgType, int seq, string sendData){
        byte[] packet = null;
        int dataLen = 0;
        // The data length includes the carriage return added after the text, so for example 'SI01'
        // gives 5. Null or empty text sends no data and no terminator.
        if(sendData != null && sendData.Length > 0){
            dataLen = sendData.Length + 1;
        }
        // A payload over 512 bytes, or an unknown port type, produces null, which the callers' try
        // blocks turn into ABORT.
        if(dataLen >= 0 && dataLen <= 512){
            switch(portParam.portType){
            case DownloadUtil.PortType.PortType_SERIAL:
                // Serial frame: STX, a fixed field, the message type, a one-digit sequence, fixed
                // fields, the length at 8..11, the text and CR from 12, a four-character checksum
                // computed from byte 1, then ETX. 'SI01' gives 17 + 5 = 22 bytes, with ETX at
                // index 21.
                packet = new byte[17 + dataLen];
                packet[0] = 0x02;   // STX
                CommonUtilBase.ConvIntToStr(ref packet, 1, 2, 0u);
                packet[3] = (byte)msgType;
                CommonUtilBase.ConvIntToStr(ref packet, 4, 1, (uint)seq);
                CommonUtilBase.ConvIntToStr(ref packet, 5, 2, 0u);
                packet[7] = 0x30;
                CommonUtilBase.ConvIntToStr(ref packet, 8, 4, (uint)dataLen);
                if(sendData != null){
                    // CopyStrToBuff returns the position after the copied text, where the CR
                    // terminator is written.
                    packet[CommonUtilBase.CopyStrToBuff(ref packet, 12, sendData)] = 0x0D;
                }
                CommonUtilBase.ConvIntToStr(ref packet, 12 + dataLen, 4, CommonUtilBase.CalcChecksum(packet, 1, 12 + dataLen - 1));
                packet[12 + dataLen + 4] = 0x03;    // ETX
                break;
            case DownloadUtil.PortType.PortType_LAN:
                // LAN frame without STX, checksum and ETX: message type, a sequence field fixed at
                // 0, two fixed bytes, the four-character length, then the text and CR. The frame
                // is 8 + dataLen bytes.
                packet = new byte[8 + dataLen];
                packet[0] = (byte)msgType;
                CommonUtilBase.ConvIntToStr(ref packet, 1, 1, 0u);
                packet[2] = 0x30;
                packet[3] = 0x30;
                CommonUtilBase.ConvIntToStr(ref packet, 4, 4, (uint)dataLen);
                if(sendData != null){
                    packet[CommonUtilBase.CopyStrToBuff(ref packet, 8, sendData)] = 0x0D;
                }
                break;
            }
        }
        return packet;
    }

    /// <summary>
    /// 送受信処理
    /// </summary>
    /// <returns>送受信結果</returns>
    private int SENDandRECV(int p_Msg, int p_Mode, int p_Cmd, int p_Type, ref int p_Seq, byte[] p_Data, int p_dLen, int p_sOffset, int p_sSize, ref byte[] p_rcvBuff, int p_rOffset, int p_rSize, int p_TimeOut){
        int ret = SENDandRECV_RES_NORMAL;
        int retryCnt = 0;
        try{
            // Builds the download-protocol packet. The p_sOffset and p_sSize passed in are
            // overwritten, so the whole packet is sent.
            byte[] sendBuff = CreateSendDataComp(p_Msg, p_Mode, p_Cmd, p_Type, p_Seq, p_Data, p_dLen);
            p_sOffset = 0;
            p_sSize = sendBuff.Length;
            // Stale input is discarded so the reply read below belongs to this request.
            DownloadUtil.RecvBuffClear(portParam);
            // A send failure is classified as CANCEL if the flag is raised, ABORT if the socket
            // reported an error, and otherwise a send timeout.
            if(!DownloadUtil.SendData(portParam, sendBuff, p_sOffset, p_sSize, ref cancelFlag, ref cancelTrns)){
                if(cancelFlag){
                    ret = SENDandRECV_RES_CANCEL;
                } else if(DownloadUtil.socketErrorCode != 0){
                    ret = SENDandRECV_RES_ABORT;
                } else {
                    ret = SENDandRECV_RES_STIMEOUT;
                }
            } else {
                // The sequence advances only after a successful send. The reply is checked against
                // the number just used (p_Seq - 1).
                p_Seq++;
                // A resend request ('r') makes it read again without sending again, at most three
                // times. The last 'r' leaves RETRY as the result.
                while(retryCnt < RETRYCNTMAX){
                    if(DownloadUtil.RecvData(portParam, ref p_rcvBuff, p_rOffset, p_rSize, p_TimeOut, ref cancelFlag, ref cancelTrns) != DownloadUtil.ErrorCode.NORMAL){
                        if(cancelFlag){
                            ret = SENDandRECV_RES_CANCEL;
                        } else if(DownloadUtil.socketErrorCode != 0){
                            ret = SENDandRECV_RES_ABORT;
                        } else {
                            ret = SENDandRECV_RES_RTIMEOUT;
                        }
                        break;
                    }
                    // ReceiveDataCheck classifies the reply against the sent header fields and
                    // sequence as ACK, resend request, NACK or anything else.
                    switch(DownloadUtil.ReceiveDataCheck(p_rcvBuff, p_Msg, p_Mode, p_Cmd, p_Type, p_Seq - 1)){
                        case 'a':   // ACK
                            ret = SENDandRECV_RES_NORMAL;
                            break;
                        case 'r':   // 再送要求
                            ret = SENDandRECV_RES_RETRY;
                            retryCnt++;
                            break;
                        case 'n':   // NACK
                            ret = SENDandRECV_RES_NACK;
                            break;
                        default:
                            ret = SENDandRECV_RES_RFAILURE;
                            break;
                    }
                    if(ret != SENDandRECV_RES_RETRY){
                        break;
                    }
                }
            }
        }catch{
            // Any exception, including a null packet, becomes ABORT, which SocketThread retries.
            ret = SENDandRECV_RES_ABORT;
        }
        return ret;
    }

    /// <summary>
    /// 送受信処理（受信シーケンス指定）
    /// </summary>
    /// <returns>送受信結果</returns>
    private int SENDandRECV(int p_Msg, int p_Mode, int p_Cmd, int p_Type, ref int p_Seq, byte[] p_Data, ref byte[] p_rcvBuff, int p_TimeOut, ref int p_RecvSeq){
        int ret = SENDandRECV_RES_NORMAL;
        try{
            // 送信データがある場合のみ送信
            if(p_Data != null){
                // With data, it sends one packet. With null data it only waits for the next reply,
                // which is how the transfer helpers collect outstanding acknowledgements.
                byte[] sendBuff = CreateSendDataComp(p_Msg, p_Mode, p_Cmd, p_Type, p_Seq, p_Data, p_Data.Length);
                // On success p_Seq advances. Replies are matched against p_RecvSeq instead, which
                // the caller tracks separately from the send sequence.
                if(DownloadUtil.SendData(portParam, sendBuff, 0, sendBuff.Length, ref cancelFlag, ref cancelTrns)){
                    p_Seq++;
                } else {
                    if(cancelFlag){
                        ret = SENDandRECV_RES_CANCEL;
                    } else if(DownloadUtil.socketErrorCode != 0){
                        ret = SENDandRECV_RES_ABORT;
                    } else {
                        ret = SENDandRECV_RES_STIMEOUT;
                    }
                }
            }
            if(ret == SENDandRECV_RES_NORMAL){
                int retryCnt = 0;
                while(retryCnt < RETRYCNTMAX){
                    // This RecvData overload takes no offset or size.
                    if(DownloadUtil.RecvData(portParam, ref p_rcvBuff, p_TimeOut, ref cancelFlag, ref cancelTrns) != DownloadUtil.ErrorCode.NORMAL){
                        if(cancelFlag){
                            ret = SENDandRECV_RES_CANCEL;
                        } else if(DownloadUtil.socketErrorCode != 0){
                            ret = SENDandRECV_RES_ABORT;
                        } else {
                            ret = SENDandRECV_RES_RTIMEOUT;
                        }
                        break;
                    }
                    // Matched against p_RecvSeq, not against the send sequence.
                    switch(DownloadUtil.ReceiveDataCheck(p_rcvBuff, p_Msg, p_Mode, p_Cmd, p_Type, p_RecvSeq)){
                        case 'a':   // ACK
                            ret = SENDandRECV_RES_NORMAL;
                            break;
                        case 'r':   // 再送要求
                            ret = SENDandRECV_RES_RETRY;
                            retryCnt++;
                            break;
                        case 'n':   // NACK
                            ret = SENDandRECV_RES_NACK;
                            break;
                        default:
                            ret = SENDandRECV_RES_RFAILURE;
                            break;
                    }
                    if(ret != SENDandRECV_RES_RETRY){
                        // ERASE/WRITE実行要求では受信シーケンスを進めない
                        if(!(p_Msg == 0x01 && p_Mode == 0x24 && p_Cmd == 0x32 && p_Type == 0x50)
                            && !(p_Msg == 0x01 && p_Mode == 0x25 && p_Cmd == 0x32 && p_Type == 0x50)){
                            // The receive sequence advances after each final reply, except after
                            // the erase and write execute requests (mode 0x24 or 0x25, command
                            // 0x32).
                            p_RecvSeq++;
                        }
                        break;
                    }
                }
            }
        }catch{
            ret = SENDandRECV_RES_ABORT;
        }
        return ret;
    }

    /// <summary>
    /// 送受信処理（ホストプロトコル）
    /// </summary>
    /// <returns>送受信結果</returns>
    private int SENDandRECV(int msgType, ref int seq, string sendData, ref byte[] p_rcvBuff, int p_TimeOut){
        int ret = SENDandRECV_RES_NORMAL;
        int retryCnt = 0;
        // The reply sequence starts at the request's sequence and is passed by reference to
        // CheckRecvMsgType.
        int recvSeq = seq;
        try{
            // Unlike the download-protocol overloads, this one sends the request again on each
            // failed reply, up to three times, and stops on NORMAL or CANCEL.
            while(retryCnt < RETRYCNTMAX){
                DownloadUtil.RecvBuffClear(portParam);
                byte[] sendBuff = CreateSendDataHost(msgType, seq, sendData);
                if(!DownloadUtil.SendData(portParam, sendBuff, 0, sendBuff.Length, ref cancelFlag, ref cancelTrns)){
                    if(cancelFlag){
                        ret = SENDandRECV_RES_CANCEL;
                    } else if(DownloadUtil.socketErrorCode != 0){
                        ret = SENDandRECV_RES_ABORT;
                    } else {
                        ret = SENDandRECV_RES_STIMEOUT;
                    }
                    break;
                }
                // Sequence 0 is left unchanged. Other values count 1..15 and wrap, so 15 becomes
                // 1.
                if(seq != 0){
                    seq++;
                    if(seq > 15){
                        seq = 1;
                    }
                }

                // Header length passed to RecvData: 12 bytes for the serial frame and 8 for LAN,
                // matching the data offsets in CreateSendDataHost.
                int headerSize = 0;
                switch(portParam.portType){
                case DownloadUtil.PortType.PortType_SERIAL:
                    headerSize = 12;
                    break;
                case DownloadUtil.PortType.PortType_LAN:
                    headerSize = 8;
                    break;
                }
                if(DownloadUtil.RecvData(portParam, ref p_rcvBuff, headerSize, (uint)p_TimeOut, ref cancelFlag) != DownloadUtil.ErrorCode.NORMAL){
                    if(cancelFlag){
                        ret = SENDandRECV_RES_CANCEL;
                    } else if(DownloadUtil.socketErrorCode != 0){
                        ret = SENDandRECV_RES_ABORT;
                    } else {
                        ret = SENDandRECV_RES_RTIMEOUT;
                    }
                } else {
                    // A reply already in the download protocol counts as success.
                    // ChangeDownLoadMode then recognises it with isDownloadProtocol.
                    if(!DownloadUtil.isDownloadProtocol(p_rcvBuff)){
                        // Host replies of kind 'r' or 'm' are accepted. Anything else is a receive
                        // failure and leads to another send.
                        switch(DownloadUtil.CheckRecvMsgType(portParam, p_rcvBuff, ref recvSeq)){
                            case 'r':
                                ret = SENDandRECV_RES_NORMAL;
                                break;
                            case 'm':
                                ret = SENDandRECV_RES_NORMAL;
                                break;
                            default:
                                ret = SENDandRECV_RES_RFAILURE;
                                break;
                        }
                    } else {
                        ret = SENDandRECV_RES_NORMAL;
                    }
                }
                if(ret == SENDandRECV_RES_NORMAL || ret == SENDandRECV_RES_CANCEL){
                    break;
                }
                retryCnt++;
            }
        }catch{
            ret = SENDandRECV_RES_ABORT;
        }
        return ret;
    }

    /// <summary>
    /// CompileDataと最新バージョンのRuntimeの合計サイズがFromSizeを超えないことを確認
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="clusterSize">ドライブのクラスタサイズ</param>
    /// <param name="TotalSizeOnDisk">ディスクの場合のサイズ</param>
    /// <returns>正常ならtrue, 異常ならfalse</returns>
    private bool CheckTotalSizeOnDevice(SetListDelegate ldlg, uint clusterSize, ref long TotalSizeOnDisk)
    {
        // Adds to TotalSizeOnDisk rather than resetting it, so the caller must start it at zero.
        // HardwareProc passes a fresh zero and shows the sum when the check fails.
        bool      ret = true;

        foreach (string file in TrnsFiles) {
            // Each file counts as its size on disk for the cluster size the device reported, as
            // measured by FileIO.GetFileSizeOnDisk.
            TotalSizeOnDisk += FileIO.GetFileSizeOnDisk(Dm.CompileDataFolder, file, clusterSize, false);
        }
        if (transRuntime) {
            TotalSizeOnDisk += FileIO.GetFileSizeOnDisk(Dm.CompileDataFolder, runtimeFileName, clusterSize, false);
        }
        // A sum equal to FromSize still fits. Only a larger sum fails.
        if (TotalSizeOnDisk > FromSize) {
            ret = false;
        }

        return ret;
    }

    /// <summary>
    /// ハードウエア情報収集処理
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int HardwareProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        // The request has no payload. The 0x50-byte (80-byte) buffer receives the reply.
        int msg_type  = 0x01;
        int mode_type = 0x21;
        int cmd_id    = 0x32;
        int tran_type = 0x50;
        int sendDLen   = 0;
        int rcveDLen   = 0x50;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        // Uses the three-second hardware timeout. Reply layout after the 12-byte header: protocol
        // version text at 12..15, the model code little-endian at 16..23, three system version
        // words at 24..35, and the cluster size at 72..75.
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_MC_CONF);

        // 正常終了の場合
        if( ret == SENDandRECV_RES_NORMAL ){
            // 文字列取得(PROTOCOL VER)
            string readPROTOCOL_VER = System.Text.Encoding.GetEncoding(932).GetString(rcvBuff, 12, 4);

            // 機種コード取得
            ulong mcode = (ulong)rcvBuff[23] << 56 | (ulong)rcvBuff[22] << 48 | (ulong)rcvBuff[21] << 40 | (ulong)rcvBuff[20] << 32
                        | (ulong)rcvBuff[19] << 24 | (ulong)rcvBuff[18] << 16 | (ulong)rcvBuff[17] << 8 | rcvBuff[16];

            // 数値取得(System Version)
            int sysver_x = rcvBuff[27] << 24 | rcvBuff[26] << 16 | rcvBuff[25] << 8 | rcvBuff[24];
            // Each version part is a little-endian word. For example, bytes 02 00 00 00 at 24..27
            // give 2.
            int sysver_y = rcvBuff[31] << 24 | rcvBuff[30] << 16 | rcvBuff[29] << 8 | rcvBuff[28];
            int sysver_z = rcvBuff[35] << 24 | rcvBuff[34] << 16 | rcvBuff[33] << 8 | rcvBuff[32];
            
            // クラスタサイズ取得
            uint clusterSize = (uint)rcvBuff[75] << 24 | (uint)rcvBuff[74] << 16 | (uint)rcvBuff[73] << 8 | rcvBuff[72];
            
            // 容量確保のチェック用変数
            long total = 0;

            // 異常チェック
            // プロトコル
            if( !readPROTOCOL_VER.Trim().Substring(0, 4).Equals(PROTOCOL_VER) ){
                // Each check logs its problem and sets DATACHK, but the later checks still run, so
                // every mismatch is listed.
                this.Invoke(ldlg, new object[]{MessageTable.GetMessage("ERR_52_0005") + "[" + readPROTOCOL_VER + "]" + "[" + PROTOCOL_VER + "]"});
                ret = SENDandRECV_RES_DATACHK;
            }
            // システムバージョン
            if (!transRuntime && ((sysver_x != SYS_MAJOR_VER || sysver_y != SYS_FORWARD_VER) || sysver_z != SYS_BACKWARD_VER))
            {
                // Skipped when transRuntime is set. Otherwise all three parts must equal the
                // package's, and the log prints them as joined digits, so 2.6.0 appears as 260.
                this.Invoke(ldlg, new object[] { MessageTable.GetMessage("ERR_52_0002") + "[" + sysver_x.ToString() + sysver_y.ToString() + sysver_z.ToString() + "]" + "[" + SYS_MAJOR_VER.ToString() + SYS_FORWARD_VER.ToString() + SYS_BACKWARD_VER.ToString() +"]" });
                ret = SENDandRECV_RES_DATACHK;
            }
            // モデルコード
            if(!DL_HWInfoDefine.IsDlAvailable(UInt64.Parse(sModelCode.Trim(), System.Globalization.NumberStyles.HexNumber), mcode)){
                // Whether the package may be loaded onto the device's model code is decided by
                // DL_HWInfoDefine.IsDlAvailable. sModelCode is parsed back from hex for it.
                this.Invoke(ldlg, new object[]{MessageTable.GetMessage("ERR_52_0003") +
                                                 "[" + mcode.ToString("X16") + "]" +
                                                 "[" + sModelCode.Trim() + "]"});
                ret = SENDandRECV_RES_DATACHK;
            }
            // The capacity check uses the cluster size just reported.
            if (!CheckTotalSizeOnDevice(ldlg, clusterSize, ref total))
            {
                this.Invoke(ldlg, new object[] { MessageTable.GetMessage("ERR_52_0025")});
                // The second line shows the needed and allowed byte counts.
                this.Invoke(ldlg, new object[] { string.Format(MessageTable.GetMessage("ERR_52_0026"), total.ToString(), FromSize.ToString()) });
                ret = SENDandRECV_RES_DATACHK;
            }
        }
        
        return ret;
    }

    /// <summary>
    /// ハードウエア情報要求（応答が途切れるまで）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int HardwareResFlushProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int rcveDLen   = 0x50;
        byte[] rcvBuff = new byte[rcveDLen];

        // Only waits for replies (null data) and repeats while each one is a normal hardware
        // reply, resetting the receive sequence to the send sequence on every pass. The first
        // receive timeout counts as success, and any other result is returned.
        while( ret == SENDandRECV_RES_NORMAL ){
            int p_RecvSeq = pSendSeqNum;
            ret = SENDandRECV(0x01, 0x21, 0x32, 0x50, ref pSendSeqNum, null, ref rcvBuff, T_O_NOACC, ref p_RecvSeq);
        }
        if(ret == SENDandRECV_RES_RTIMEOUT ){
            // 受信タイムアウトは正常終了
            ret = SENDandRECV_RES_NORMAL;
        }
        return ret;
    }
    
    /// <summary>
    /// リソース情報取得処理（サイズ）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int ResourceTProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x22;
        int cmd_id    = 0x32;
        int tran_type = 0x50;
        int sendDLen   = 0;
        // The 20-byte reply carries the device's resource count as a little-endian word at 12..15.
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);

        // リソース数取得（to領域）
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                toCount = rcvBuff[15] << 24 | rcvBuff[14] << 16 | rcvBuff[13] << 8 | rcvBuff[12];
                // A negative count, where the high bit is set, is treated as a receive failure
                // with an empty list.
                if (toCount < 0) {
                    toCount = 0;
                    toInfo = new ResourceInfo[0];
                    ret = SENDandRECV_RES_RFAILURE;
                    break;
                }
                // Entries are created empty here and filled later by the listing requests.
                toInfo      = new ResourceInfo[toCount];
                for(int i = 0; i < toCount; i++){
                    toInfo[i]   = new ResourceInfo();
                }
                break;
        }
        
        return ret;
    }

    /// <summary>
    /// リソース情報取得処理（情報）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int ResourceIProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;
        
        int msg_type  = 0x01;
        int mode_type = 0x22;
        int cmd_id    = 0x32;
        int tran_type = 0x51;
        int sendDLen   = 0x04;
        int rcveDLen   = 0x1C;
        int sDataSize   = 0;
        
        byte[] sendBuff;
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        for(int i = 0; i < toCount; i++){
            // Asks for one entry at a time. The payload is the index as a little-endian word, so
            // index 258 is sent as 02 01 00 00.
            sendBuff        = new byte[sendDLen];
            sendBuff[3] = (byte)((i & 0xFF000000) >> 24);
            sendBuff[2] = (byte)((i & 0x00FF0000) >> 16);
            sendBuff[1] = (byte)((i & 0x0000FF00) >> 8);
            sendBuff[0] = (byte)( i & 0x000000FF);

            sDataSize   = sendDLen + 16;
            ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);

            switch( ret ){
                case SENDandRECV_RES_NORMAL:
                    // The reply carries code, size and CRC as little-endian words at 12, 16 and
                    // 20.
                    toInfo[i].rCode = rcvBuff[3 + 12] << 24 | rcvBuff[2 + 12] << 16 | rcvBuff[1 + 12] << 8 | rcvBuff[0 + 12];
                    toInfo[i].bCount = BitConverter.ToInt32(rcvBuff, 4 + 12);
                    toInfo[i].CRC32 = BitConverter.ToInt32(rcvBuff, 8 + 12);
                    toInfo[i].fName = toInfo[i].rCode.ToString("X8");
                    break;
            }

            // Stops at the first entry that fails.
            if( ret != SENDandRECV_RES_NORMAL ){
                break;
            }
        }

        return ret;
    }

    /// <summary>
    /// リソース情報取得処理（複数）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int ResourceNProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;
        // Batch size: up to 200 entries per request, 12 bytes each.
        int ColMaxNum = 200;       //件数

        byte[] recvBuff = new byte[20 + ColMaxNum * 12];
        byte[] sendBuff = new byte[8];

        // Example with 450 resources: the requests cover 0-199, then 200-399, then the last 50
        // starting at 400.
        for (int SendPosition = 0; SendPosition < toCount; SendPosition += ColMaxNum) {
            // 今回取得する件数
            int nRequestNum = ColMaxNum;
            if (nRequestNum > toCount - SendPosition) {
                nRequestNum = toCount - SendPosition;
            }

            sendBuff.Initialize();
            // The payload is the start index followed by the count, each a 4-byte word.
            DownloadUtil.SetBuffFromInt(ref sendBuff, 0, SendPosition, 4);
            DownloadUtil.SetBuffFromInt(ref sendBuff, 4, nRequestNum, 4);

            // Expected reply length is 20 + 12 per entry, so 200 entries give 2,420 bytes, the
            // full buffer size.
            int rcveDLen = 20 + nRequestNum * 12;
            ret = SENDandRECV(0x01, 0x22, 0x32, 0x57, ref pSendSeqNum, sendBuff, sendBuff.Length, 0, sendBuff.Length + 16, ref recvBuff, 0, rcveDLen, T_O_NOACC);

            switch (ret) {
                case SENDandRECV_RES_NORMAL:
                    // The device states how many entries it returned. A count below 0, above 200
                    // or above the number asked for is a receive failure. A smaller count is
                    // accepted and leaves the rest of that batch at default values.
                    int iReceivePacks = DownloadUtil.GetIntFromBuff(recvBuff, 12, 4);

                    if (0 <= iReceivePacks && iReceivePacks <= ColMaxNum && iReceivePacks <= nRequestNum) {
                        for (int i = 0; i < iReceivePacks; i++) {
                            int nRcvPos  = SendPosition + i;     
                            // Entry i starts at byte 16 + 12·i and holds code, size and CRC.
                            int offset = 16 + i * 12;
                            toInfo[nRcvPos].rCode = DownloadUtil.GetIntFromBuff(recvBuff, offset, 4);
                            toInfo[nRcvPos].bCount = DownloadUtil.GetIntFromBuff(recvBuff, offset + 4, 4);
                            toInfo[nRcvPos].CRC32 = DownloadUtil.GetIntFromBuff(recvBuff, offset + 8, 4);
                            toInfo[nRcvPos].fName = toInfo[nRcvPos].rCode.ToString("X8");
                        }
                    } else {
                        ret = SENDandRECV_RES_RFAILURE;
                    }
                    break;
            }

            if (ret != SENDandRECV_RES_NORMAL) {
                break;
            }
        }        
        return ret;
    }
    
    /// <summary>
    /// リソース情報取得処理（from領域）
    /// frinfo[i] = {rcode, bcount, crccode}
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    private void ResourceSProc(SetListDelegate ldlg){
        // The local list has one entry per extracted .dat file, in the size order set by
        // BtnDownload_Click.
        frCount = TrnsFiles.Length;
        frInfo          = new ResourceInfo[frCount];
        int         i   = 0;
        for(i = 0; i < frCount; i++){
            frInfo[i]   = new ResourceInfo();
        }
        
        i = 0;
        foreach(string fName in TrnsFiles) {
            frInfo[i].fName = fName;
            // Each .dat file begins with three 32-bit values, read by BinaryReader as
            // little-endian: code, size and CRC. A file shorter than 12 bytes throws, which ends
            // SocketThread's sequence with the exception message.
            FileStream fs = new FileStream(fName, FileMode.Open);
            BinaryReader br = new BinaryReader(fs);
            frInfo[i].rCode = br.ReadInt32();
            frInfo[i].bCount = br.ReadInt32();
            frInfo[i].CRC32 = br.ReadInt32();
            br.Close();
            fs.Close();
            i++;
        }
    }

    /// <summary>
    /// リソース情報照合処理
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    private void ResourceMProc(SetListDelegate ldlg){
        // to領域比較
        for(int toCnt = 0; toCnt < toCount; toCnt++){
            // Device entries start at 2 (no local counterpart). They become 9 when a local file
            // has the same code, size and CRC, or 1 when only the code matches.
            toInfo[toCnt].tMode = 2;            // from領域に存在しない
            for(int frCnt = 0; frCnt < frCount; frCnt++){
                if(toInfo[toCnt].rCode == frInfo[frCnt].rCode) {
                    if(toInfo[toCnt].bCount == frInfo[frCnt].bCount && toInfo[toCnt].CRC32 == frInfo[frCnt].CRC32){
                        toInfo[toCnt].tMode = 9;    // 一致
                    }
                    else{
                        toInfo[toCnt].tMode = 1;    // 更新
                    }
                    break;
                }
            }
        }

        // from領域比較
        for(int frCnt = 0; frCnt < frCount; frCnt++){
            // Local entries start at 0 (new) and follow the same matching rules, so a code present
            // on both sides gets the same mark in both lists. Example: local code 5 with a CRC
            // different from device code 5 marks both as 1, local code 7 missing on the device
            // stays 0, and device code 9 missing locally stays 2.
            frInfo[frCnt].tMode = 0;            // 新規
            for(int toCnt = 0; toCnt < toCount; toCnt++){
                if(frInfo[frCnt].rCode == toInfo[toCnt].rCode) {
                    if(frInfo[frCnt].bCount == toInfo[toCnt].bCount && frInfo[frCnt].CRC32 == toInfo[toCnt].CRC32){
                        frInfo[frCnt].tMode = 9;    // 一致
                    }
                    else{
                        frInfo[frCnt].tMode = 1;    // 更新
                    }
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// リソース情報取得処理（終了）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int ResourceEndProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x22;
        // End command of the resource mode (0x22). It has no payload, and the reply is only
        // checked for ACK.
        int cmd_id    = 0x35;
        int tran_type = 0x50;
        int sendDLen   = 0;
        int rcveDLen   = 0x10;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC); 

        return ret;
    }

    /// <summary>
    /// 転送処理開始
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="p_Info">リソース情報</param>
    /// <returns>エラー番号</returns>
    private int TransStartProc(SetListDelegate ldlg, ref int pSendSeqNum, ResourceInfo p_Info){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type        = 0x01;
        int mode_type       = 0x23;
        int cmd_id          = 0x31;
        int tran_type       = 0x52;
        // The payload is 16 bytes: tMode, rCode, bCount and CRC32, each little-endian. For
        // example, tMode 1 goes out as 01 00 00 00.
        int sendDLen        = 0x10;
        int rcveDLen        = 0x18;
        int sDataSize       = 0;

        byte[] sendBuff     = new byte[sendDLen];
        byte[] rcvBuff      = new byte[rcveDLen];

        // 送信データ設定
        sendBuff[ 0] = (byte)((p_Info.tMode & 0x000000FF) >> 0);
        sendBuff[ 1] = (byte)((p_Info.tMode & 0x0000FF00) >> 8);
        sendBuff[ 2] = (byte)((p_Info.tMode & 0x00FF0000) >> 16);
        sendBuff[ 3] = (byte)((p_Info.tMode & 0xFF000000) >> 24);

        sendBuff[ 4] = (byte)((p_Info.rCode & 0x000000FF) >> 0);
        sendBuff[ 5] = (byte)((p_Info.rCode & 0x0000FF00) >> 8);
        sendBuff[ 6] = (byte)((p_Info.rCode & 0x00FF0000) >> 16);
        sendBuff[ 7] = (byte)((p_Info.rCode & 0xFF000000) >> 24);
        
        sendBuff[ 8] = (byte)((p_Info.bCount & 0x000000FF) >> 0);
        sendBuff[ 9] = (byte)((p_Info.bCount & 0x0000FF00) >> 8);
        sendBuff[10] = (byte)((p_Info.bCount & 0x00FF0000) >> 16);
        sendBuff[11] = (byte)((p_Info.bCount & 0xFF000000) >> 24);
        
        sendBuff[12] = (byte)((p_Info.CRC32 & 0x000000FF) >> 0);
        sendBuff[13] = (byte)((p_Info.CRC32 & 0x0000FF00) >> 8);
        sendBuff[14] = (byte)((p_Info.CRC32 & 0x00FF0000) >> 16);
        sendBuff[15] = (byte)((p_Info.CRC32 & 0xFF000000) >> 24);
        
        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            // On cancel, TransAbortProc tells the device to drop this resource. Its result is
            // ignored and CANCEL is returned.
            case SENDandRECV_RES_CANCEL:
                // キャンセル
                TransAbortProc(ldlg, ref pSendSeqNum, p_Info);
                break;
        }
        return ret;
    }

    /// <summary>
    /// 転送処理開始（複数）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="p_Info">リソース情報</param>
    /// <returns>エラー番号</returns>
    private int TransStartNProc(SetListDelegate ldlg, ref int pSendSeqNum, ResourceInfo[] p_Info){
        int ret = SENDandRECV_RES_NORMAL;
        int msg_type        = 0x01;
        int mode_type       = 0x23;
        int cmd_id          = 0x31;
        int tran_type       = 0x52;
        int sendDLen        = 0x10;
        int rcveDLen        = 0x18;
        int sDataSize       = 0;
        int intColCnt       = 0;
        // Groups the device-only resources (tMode 2) into requests of up to 200 entries.
        int ColMaxNum       = 200;       //件数
		// Buffer size is an 8-byte header (a word fixed at 2, then the entry count), 12 bytes per
		// entry, and 16 more bytes.
		int intSendBuffSize = 8 + ColMaxNum * 12 + sendDLen;
        byte[] sendBuff     = new byte[intSendBuffSize];
        byte[] rcvBuff      = new byte[rcveDLen];

        // With no device resources there is nothing to send, so the result is success.
        if( toCount == 0 ){
            return ret;
        }

        // from領域に存在しないリソースをまとめて送信
        int intCnt = toCount - 1;
        // Walks the device list from the last entry backwards, with intCnt starting at toCount -
        // 1.
        while(true){
            // Fill phase: collect entries until 200 are gathered or the walk passes index 0, then
            // send the batch.
            if(intColCnt < ColMaxNum && intCnt >= 0){
                if(p_Info[intCnt].tMode == 2) {
                    int intBase = 8 + (intColCnt * 12);
                    DownloadUtil.SetBuffFromInt(ref sendBuff, intBase,     p_Info[intCnt].rCode, 4);
                    DownloadUtil.SetBuffFromInt(ref sendBuff, intBase + 4, p_Info[intCnt].bCount, 4);
                    DownloadUtil.SetBuffFromInt(ref sendBuff, intBase + 8, p_Info[intCnt].CRC32, 4);
                    intColCnt++;
                }
                intCnt--;
            } else {
                // An empty batch here means no tMode 2 entries remain.
                if(intColCnt == 0){
                    break;
                }

                // 送信データ設定
                DownloadUtil.SetBuffFromInt(ref sendBuff, 0, 2, 4);
                DownloadUtil.SetBuffFromInt(ref sendBuff, 4, intColCnt, 4);
                
                // 送受信
                sDataSize = sendDLen + 4 + 4 + 12 * intColCnt;
                // The length sent is 16 + 8 + 12 per entry, so 3 entries send 60 bytes: the
                // header, 36 bytes of entries and 16 further buffer bytes. The reply timeout grows
                // by four seconds per entry, so 200 entries allow 800 seconds.
                int waitResponseTime = T_O_NOACC * intColCnt;
                ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, sDataSize, 0, 0, ref rcvBuff, 0, rcveDLen, waitResponseTime);
                switch( ret ){
                    case SENDandRECV_RES_NORMAL:
                        break;
                    // On cancel, the abort names the entry at the current walk position, clamped
                    // to index 0 once the walk has passed the start.
                    case SENDandRECV_RES_CANCEL:
                        // キャンセル
                        TransAbortProc(ldlg, ref pSendSeqNum, p_Info[Math.Max(intCnt, 0)]);
                        break;
                }
                // データ構成カウンタのリセット
                intColCnt = 0;

                // 全件処理済み、または送信に失敗した場合は終了
                if(intCnt < 0 || ret != SENDandRECV_RES_NORMAL){
                    // Stops when the walk is finished or a batch fails. Otherwise it goes back to
                    // the fill phase with the counter reset.
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// 転送処理転送（圧縮）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="p_Info">リソース情報</param>
    /// <param name="pSendRscNum">送信したファイルの数</param>
    /// <param name="pRecvRscNum">受信確認したファイルの数</param>
    /// <returns>エラー番号</returns>
    private int TransTrnsVPackProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum, ResourceInfo p_Info, ref int pSendRscNum, ref int pRecvRscNum){
        int ret = SENDandRECV_RES_NORMAL;

        // The progress bar shows an empty 0..1 range until the packet count is known.
        this.Invoke(spdlg, new object[]{1});
        this.Invoke(ppdlg, new object[]{0});
        
        // Counts this file for the transfer line in SetListView.
        sendcount++;
        
        int msg_type  = 0x02;
        int mode_type = 0x23;
        int cmd_id    = 0x33;
        int tran_type = 0x54;
        int rcveDLen   = 0x1C;
        
        byte[] rcvBuff = new byte[rcveDLen];
        byte[] byteArray = null;
        
        // 送信ファイル指定
        FileStream fs   = new FileStream(p_Info.fName, FileMode.Open, FileAccess.Read);
        // The whole .dat file is read into memory, and its 12-byte header is skipped below.
        byteArray = new byte[fs.Length];
        fs.Read(byteArray, 0, byteArray.Length);
        fs.Close();
        
        // 送信データ転送開始
        int nRecvSeqNum = pSendSeqNum;
        // The send and acknowledge counters restart for each file. The reply sequence starts at
        // the first packet's sequence.
        pSendRscNum = 0;
        pRecvRscNum = 0;
        
        // ファイル先頭のリソース情報(12byte)は送らない
        int BufferPosition = 12;
        // The first 12 bytes of each .dat file hold the rCode, bCount and CRC32 that ResourceSProc
        // reads. Only the bytes after them are sent.
        int nRemainSize = byteArray.Length - 12;
        // Up to 32,759 data bytes per packet. With the 9-byte prefix, each packet is at most
        // 32,768 bytes before compression.
        int nBufferSize = 32759;
        // The packet count is size / 32,759 + 1, so an exact multiple adds an empty final packet.
        // For example, 70,000 data bytes give 3 packets of 32,759, 32,759 and 4,482 bytes, while
        // 65,518 bytes give 3 with an empty last one.
        int nPacketNums = nRemainSize / nBufferSize + 1;
        // 送信パケットデータサイズ
        byte[] sendBuff = new byte[nBufferSize + 9];
        
        // The progress range is the packet count. Each iteration shows its index before sending.
        this.Invoke(spdlg, new object[]{nPacketNums});
        
        for(int i = 0; i < nPacketNums; i++){
            this.Invoke(ppdlg, new object[]{i});
            // Packet numbers count from 1 and go into bytes 4..7, so acknowledgements can be
            // checked in order.
            pSendRscNum ++;
            
            int nDataSize = (nRemainSize >= nBufferSize) ? nBufferSize : nRemainSize;
            // The buffer is resized to this packet's data plus the prefix: rCode (4 bytes), packet
            // number (4 bytes) and the last-packet flag (1 byte).
            Array.Resize(ref sendBuff, nDataSize + 9);
            
            // 送信用バッファ設定
            DownloadUtil.SetBuffFromInt(ref sendBuff, 0, p_Info.rCode, 4);
            DownloadUtil.SetBuffFromInt(ref sendBuff, 4, pSendRscNum, 4);
            
            // 送信ファイルのデータを設定
            if(i == nPacketNums - 1){
                // 転送ファイル最終パケットをセット
                sendBuff[8] = 0xA5;
            }
            else{
                sendBuff[8] = 0x00;
            }
            // Data comes from the current file position after the header. Byte 8 holds 0xA5 on the
            // final packet and 0x00 on the others.
            Array.ConstrainedCopy(byteArray, BufferPosition, sendBuff, 9, nDataSize);

            BufferPosition += nDataSize;
            nRemainSize -= nDataSize;
            
            bool endFlag = false;       // 再転送終了フラグ

            // The packet is sent again only after a send timeout once all earlier acknowledgements
            // were collected. Every other outcome leaves this loop after one pass.
            while(!endFlag) {
                // 通信
                ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, ref rcvBuff, 0, ref nRecvSeqNum);
                endFlag = true;
                switch( ret ){
                    case SENDandRECV_RES_NORMAL:
                        // 受信確認
                        int rsltA = rcvBuff[19] << 24 | rcvBuff[18] << 16 | rcvBuff[17] << 8 | rcvBuff[16];
                        // The acknowledgement carries a packet number at 16..19, which must equal
                        // the next expected count. For example, after packets 1 and 2 were
                        // confirmed, the next must say 3.
                        pRecvRscNum ++;
                        if(rsltA != pRecvRscNum){
                            ret = SENDandRECV_RES_RFAILURE;
                        }
                        break;
                    case SENDandRECV_RES_STIMEOUT:
                        // 送信タイムアウト：応答を受信してから再送する
                        pSendRscNum --;
                        // After a send timeout, the unsent packet is uncounted and the earlier
                        // ones are awaited. If that succeeds, the packet is counted again and sent
                        // again.
                        ret = TransTrnsVPackProcSub_RecvRes( msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, ref nRecvSeqNum, ref pSendRscNum, ref pRecvRscNum, ref rcvBuff);
                        if(ret == SENDandRECV_RES_NORMAL){
                            pSendRscNum ++;
                            endFlag = false;
                        }
                        break;
                    // A receive timeout with packets still unacknowledged waits for them with
                    // T_O_NOACC per reply. With none outstanding, it counts as success.
                    case SENDandRECV_RES_RTIMEOUT:
                        // 受信タイムアウト：未応答分の応答を待つ
                        if((pSendRscNum - pRecvRscNum) < 1){
                            ret = SENDandRECV_RES_NORMAL;
                        } else {
                            ret = TransTrnsVPackProcSub_RecvRes( msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, ref nRecvSeqNum, ref pSendRscNum, ref pRecvRscNum, ref rcvBuff);
                        }
                        break;
                }
            }
            if( ret != SENDandRECV_RES_NORMAL ){
                break;
            }
        }
        // After the last packet, any acknowledgements still outstanding are collected. When the
        // counts already match, this returns NORMAL at once.
        if ( ret == SENDandRECV_RES_NORMAL){
            ret = TransTrnsVPackProcSub_RecvRes( msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, ref nRecvSeqNum, ref pSendRscNum, ref pRecvRscNum, ref rcvBuff);
        }
        
        // Failures are logged with fixed texts. Cancel and NACK also send TransAbortProc for this
        // resource and log its outcome.
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                // キャンセル
                // resource.datの送信をキャンセルします
                this.Invoke(ldlg, new object[]{"転送 キャンセル"});
                int retA = TransAbortProc(ldlg, ref pSendSeqNum, p_Info);
                switch( retA ){
                    case SENDandRECV_RES_NORMAL:
                        break;
                    case SENDandRECV_RES_CANCEL:
                        // キャンセル
                        this.Invoke(ldlg, new object[]{"転送キャンセル キャンセル"});
                        break;
                    case SENDandRECV_RES_STIMEOUT:
                        // 送信タイムアウト
                        this.Invoke(ldlg, new object[]{"転送キャンセル 送信T.O."});
                        break;
                    case SENDandRECV_RES_RTIMEOUT:
                        // 受信タイムアウト
                        this.Invoke(ldlg, new object[]{"転送キャンセル 受信T.O."});
                        break;
                    case SENDandRECV_RES_RFAILURE:
                        // 受信失敗
                        this.Invoke(ldlg, new object[]{"転送キャンセル 受信失敗"});
                        break;
                    case SENDandRECV_RES_ABORT:
                        // 送受信
                        this.Invoke(ldlg, new object[]{"転送キャンセル 送受信異常"});
                        break;
                }
                break;
            case SENDandRECV_RES_STIMEOUT:
                this.Invoke(ldlg, new object[]{"転送 送信T.O."});
                break;
            case SENDandRECV_RES_RTIMEOUT:
                this.Invoke(ldlg, new object[]{"転送 受信T.O."});
                break;
            case SENDandRECV_RES_RFAILURE:
                this.Invoke(ldlg, new object[]{"転送 受信失敗"});
                break;
            case SENDandRECV_RES_ABORT:
                this.Invoke(ldlg, new object[]{"転送 送受信異常"});
                break;
            case SENDandRECV_RES_NACK:
                // A NACK reply carries the device error code at 20..23, which NackErrDisp maps to
                // a message.
                int iNackError =  rcvBuff[23] << 24 | rcvBuff[22] << 16 | rcvBuff[21] << 8 | rcvBuff[20];
                NackErrDisp(ldlg, iNackError);

                int retB = TransAbortProc(ldlg, ref pSendSeqNum, p_Info);
                switch( retB ){
                    case SENDandRECV_RES_NORMAL:
                        break;
                    case SENDandRECV_RES_CANCEL:
                        // キャンセル
                        this.Invoke(ldlg, new object[]{"転送キャンセル キャンセル"});
                        break;
                    case SENDandRECV_RES_STIMEOUT:
                        // 送信タイムアウト
                        this.Invoke(ldlg, new object[]{"転送キャンセル 送信T.O."});
                        break;
                    case SENDandRECV_RES_RTIMEOUT:
                        // 受信タイムアウト
                        this.Invoke(ldlg, new object[]{"転送キャンセル 受信T.O."});
                        break;
                    case SENDandRECV_RES_RFAILURE:
                        // 受信失敗
                        this.Invoke(ldlg, new object[]{"転送キャンセル 受信失敗"});
                        break;
                    case SENDandRECV_RES_ABORT:
                        // 送受信
                        this.Invoke(ldlg, new object[]{"転送キャンセル 送受信異常"});
                        break;
                }
                break;
            }
            // The progress bar is shown complete only on success.
            if(ret == SENDandRECV_RES_NORMAL){
                this.Invoke(ppdlg, new object[]{nPacketNums});
            }
            
        return ret;
    }
    
    /// <summary>
    /// 転送処理転送（圧縮）受信処理
    /// </summary>
    private int TransTrnsVPackProcSub_RecvRes(int msg, int mode, int cmd, int type, ref int SendSeqNum, ref int RecvSeqNum, ref int SendRscNum, ref int RecvRscNum, ref byte[] byteArray) {
        int ret = SENDandRECV_RES_NORMAL;
        // Only receives (null data) until every sent packet is acknowledged or a call fails. Each
        // acknowledgement must name the next packet in order, so with 4 sent and 2 confirmed it
        // expects 3, then 4.
        while(SendRscNum != RecvRscNum && ret == SENDandRECV_RES_NORMAL){
            ret   = SENDandRECV(msg, mode, cmd, type, ref SendSeqNum, null, ref byteArray, T_O_NOACC, ref RecvSeqNum);
            if( ret == SENDandRECV_RES_NORMAL ){
                // 受信確認
                int rslt = byteArray[19] << 24 | byteArray[18] << 16 | byteArray[17] << 8 | byteArray[16];
                RecvRscNum ++;
                if(rslt != RecvRscNum){
                    ret = SENDandRECV_RES_RFAILURE;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// 転送処理中止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="p_Info">リソース情報</param>
    /// <returns>エラー番号</returns>
    private int TransAbortProc(SetListDelegate ldlg, ref int pSendSeqNum, ResourceInfo p_Info){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x23;
        int cmd_id    = 0x34;
        int tran_type = 0x55;
        // The payload is the resource code as a little-endian word. After a LAN hardware failure,
        // DownloadProc passes an empty ResourceInfo, so the code is 0.
        int sendDLen   = 0x04;
        int rcveDLen   = 0x18;
        int sDataSize   = 0;
        
        byte[] sendBuff = new byte[sendDLen];
        byte[] rcvBuff = new byte[rcveDLen];

        sendBuff.Initialize();

        // 送信データ設定
        sendBuff[ 0] = (byte)((p_Info.rCode & 0x000000FF) >> 0);
        sendBuff[ 1] = (byte)((p_Info.rCode & 0x0000FF00) >> 8);
        sendBuff[ 2] = (byte)((p_Info.rCode & 0x00FF0000) >> 16);
        sendBuff[ 3] = (byte)((p_Info.rCode & 0xFF000000) >> 24);

       // 送受信
        sDataSize = sendDLen + 16;
        // cancelTrns is raised only for this exchange and lowered again whatever the result, since
        // SENDandRECV catches its own exceptions.
        cancelTrns = true;      // リトライ無効
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        cancelTrns = false;     // リトライ有効

        return ret;
    }

    /// <summary>
    /// ランタイムファイル転送開始
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int TransRuntimeStartProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x26;
        int cmd_id    = 0x31;
        int tran_type = 0x52;
        // The payload is 8 bytes: the file length and the CRC32 of the whole file, each
        // little-endian. Only the low 32 bits of the length are sent.
        int sendDLen   = 0x08;
        int rcveDLen   = 0x18;
        int sDataSize   = 0;
        
        byte[] sendBuff = new byte[sendDLen];
        byte[] rcvBuff = new byte[rcveDLen];

        sDataSize = sendDLen + 16;

        // 送信ファイル指定
        FileStream fs   = new FileStream(runtimeFileName, FileMode.Open, FileAccess.Read);
        // The runtime file is read whole to compute the CRC32 for the start request.
        long length = fs.Length;
        byte[] byteArray = new byte[length];
        fs.Read(byteArray, 0, byteArray.Length);
        fs.Close();
        int ChecksumValue = (int)CommonUtilBase.GetCalcCRC32(byteArray, (uint)length);

        // 送信データ設定
        sendBuff[ 0] = (byte)((length  & 0x000000FF) >>  0);
        sendBuff[ 1] = (byte)((length  & 0x0000FF00) >>  8);
        sendBuff[ 2] = (byte)((length  & 0x00FF0000) >> 16);
        sendBuff[ 3] = (byte)((length  & 0xFF000000) >> 24);

        sendBuff[ 4] = (byte)((ChecksumValue       & 0x000000FF) >>  0);
        sendBuff[ 5] = (byte)((ChecksumValue       & 0x0000FF00) >>  8);
        sendBuff[ 6] = (byte)((ChecksumValue       & 0x00FF0000) >> 16);
        sendBuff[ 7] = (byte)((ChecksumValue       & 0xFF000000) >> 24);


        // 送受信        
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);

        return ret;
    }    

    /// <summary>
    /// ランタイム転送処理転送（圧縮）
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="pSendRscNum">送信したファイルの数</param>
    /// <param name="pRecvRscNum">受信確認したファイルの数</param>
    /// <returns>エラー番号</returns>
    private int TransRuntimeTrnsVPackProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum, ref int pSendRscNum, ref int pRecvRscNum){
        int ret = SENDandRECV_RES_NORMAL;

        this.Invoke(spdlg, new object[]{1});
        this.Invoke(ppdlg, new object[]{0});
        
        sendcount++;
        
        int msg_type  = 0x02;
        int mode_type = 0x26;
        int cmd_id    = 0x33;
        int tran_type = 0x54;
        int rcveDLen   = 0x1C;
        
        byte[] rcvBuff = new byte[rcveDLen];
        // The runtime has no header, so sending starts at byte 0.
        int BufferPosition = 0;
        
        // 送信ファイル指定
        FileStream fs   = new FileStream(runtimeFileName, FileMode.Open, FileAccess.Read);
        byte[] byteArray = new byte[fs.Length];
        fs.Read(byteArray, 0, byteArray.Length);
        fs.Close();
        
        // 送信データ転送開始
        int nRecvSeqNum = pSendSeqNum;
        pSendRscNum = 0;
        pRecvRscNum = 0;
        
        // 32,763 data bytes plus a 5-byte prefix (packet number and last-packet flag) keep each
        // packet at 32,768 bytes before compression.
        int nBufferSize = 32763;
        int nRemainSize = byteArray.Length - BufferPosition;
        // Same count rule as the resource transfer. For example, 100,000 bytes give 100,000 /
        // 32,763 + 1 = 4 packets, the last holding 1,711 bytes.
        int nPacketNums = nRemainSize / nBufferSize + 1;
        // 送信パケットデータサイズ
        byte[] sendBuff = new byte[nBufferSize + 5];
        
        this.Invoke(spdlg, new object[]{nPacketNums});
        
        for(int i = 0; i < nPacketNums; i++){
            this.Invoke(ppdlg, new object[]{i});
            // The packet number is the first word. There is no resource code in runtime packets.
            pSendRscNum ++;
            
            int nDataSize = (nRemainSize >= nBufferSize) ? nBufferSize : nRemainSize;
            Array.Resize(ref sendBuff, nDataSize + 5);
            
            // 送信用バッファ設定
            DownloadUtil.SetBuffFromInt(ref sendBuff, 0, pSendRscNum, 4);
            
            // 送信ファイルのデータを設定
            if(i == nPacketNums - 1){
                // 転送ファイル最終パケットをセット
                sendBuff[4] = 0xA5;
            }
            else{
                // Byte 4 holds 0xA5 on the final packet and 0x00 on the others. The data starts at
                // byte 5.
                sendBuff[4] = 0x00;
            }
            Array.ConstrainedCopy(byteArray, BufferPosition, sendBuff, 5, nDataSize);

            BufferPosition += nDataSize;
            nRemainSize -= nDataSize;
            
            bool endFlag = false;       // 再転送終了フラグ

            while(!endFlag) {
                ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, sendBuff, ref rcvBuff, 0, ref nRecvSeqNum);
                System.Console.WriteLine(sendBuff.Length);
                endFlag = true;
                switch( ret ){
                    case SENDandRECV_RES_NORMAL:
                        // 受信確認
                        int rsltA = rcvBuff[3+12] << 24 | rcvBuff[2+12] << 16 | rcvBuff[1+12] << 8 | rcvBuff[0+12];
                        // Unlike the resource transfer, the acknowledged packet number is read
                        // from bytes 12..15.
                        pRecvRscNum ++;
                        if(rsltA != pRecvRscNum){
                            ret = SENDandRECV_RES_RFAILURE;
                        }
                        break;
                    case SENDandRECV_RES_STIMEOUT:
                        // 送信タイムアウト：応答を受信してから再送する
                        pSendRscNum --;
                        // Same send-timeout recovery as the resource transfer: uncount, collect
                        // the outstanding acknowledgements, then count again and send again.
                        ret = TransRuntimeTrnsVPackProcSub_RecvRes( msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, ref nRecvSeqNum, ref pSendRscNum, ref pRecvRscNum, ref rcvBuff);
                        if(ret == SENDandRECV_RES_NORMAL){
                            pSendRscNum ++;
                            endFlag = false;
                        }
                        break;
                    case SENDandRECV_RES_RTIMEOUT:
                        // 受信タイムアウト：未応答分の応答を待つ
                        if((pSendRscNum - pRecvRscNum) < 1){
                            ret = SENDandRECV_RES_NORMAL;
                        } else {
                            ret = TransRuntimeTrnsVPackProcSub_RecvRes( msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, ref nRecvSeqNum, ref pSendRscNum, ref pRecvRscNum, ref rcvBuff);
                        }
                        break;
                }
            }
            if( ret != SENDandRECV_RES_NORMAL ){
                break;
            }
        }
        if ( ret == SENDandRECV_RES_NORMAL){
            ret = TransRuntimeTrnsVPackProcSub_RecvRes( msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, ref nRecvSeqNum, ref pSendRscNum, ref pRecvRscNum, ref rcvBuff);
        }
        
        if(ret == SENDandRECV_RES_NORMAL){
            this.Invoke(ppdlg, new object[]{nPacketNums});
        }
            
        return ret;
    }
    
    /// <summary>
    /// ランタイム転送処理転送（圧縮）受信処理
    /// </summary>
    private int TransRuntimeTrnsVPackProcSub_RecvRes(int msg, int mode, int cmd, int type, ref int SendSeqNum, ref int RecvSeqNum, ref int SendRscNum, ref int RecvRscNum, ref byte[] byteArray) {
        int ret = SENDandRECV_RES_NORMAL;
        // Same as the resource helper, except that the packet number is read from bytes 12..15.
        while(SendRscNum != RecvRscNum && ret == SENDandRECV_RES_NORMAL){
            ret   = SENDandRECV(msg, mode, cmd, type, ref SendSeqNum, null, ref byteArray, T_O_NOACC, ref RecvSeqNum);
            if( ret == SENDandRECV_RES_NORMAL ){
                // 受信確認
                int rslt = byteArray[3+12] << 24 | byteArray[2+12] << 16| byteArray[1+12] << 8 | byteArray[0+12];
                RecvRscNum ++;
                if(rslt != RecvRscNum){
                    ret = SENDandRECV_RES_RFAILURE;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// ERASE処理開始
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int EraseStartProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x24;
        int cmd_id    = 0x31;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);

        // On cancel, the erase abort is sent and its result is not returned.
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// ERASE実行要求
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int EraseExecProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x24;
        int cmd_id    = 0x32;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];
        
        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        
        // A NACK here also sends the erase abort.
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// ERASE転送
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int EraseTrnsProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum){
        DownloadUtil.ErrorCode ret = DownloadUtil.ErrorCode.NORMAL;

        int mc = 0;
        int sm = 0;
        int c  = 0;
        int t  = 0;
        
        int   nTotal = 0;
        int   nDone  = 0;
        // Progress replies are matched against the sequence of the preceding execute request.
        int Nsqno  = (pSendSeqNum - 1);
        // ss marks that the progress range has not yet been set from the first reply.
        int ss   = 1;
        // ng is the status word from each progress reply. It starts at 2 to enter the loop. The
        // loop keeps waiting while the status is 2 and ends on any other value or on a failure.
        int ng   = 2;
        int stat = SENDandRECV_RES_NORMAL;
        
        this.Invoke(spdlg, new object[]{1});
        this.Invoke(ppdlg, new object[]{0});
        
        mc = 0x01;
        sm = 0x24;
        c  = 0x33;
        t  = 0x50;

        // Each progress reply is 28 bytes: the status at 12..15, the total at 16..19 and the done
        // count at 20..23.
        int rBuffSize = 28;     // バッファサイズ
        byte[] rBuff = new byte[rBuffSize];
        
        while(ng == 2 && stat == SENDandRECV_RES_NORMAL){
            try{
                // 受信
                ret = DownloadUtil.RecvData(portParam, ref rBuff, 0, rBuffSize, T_O_INACC, ref cancelFlag, ref cancelTrns);
                
                // Each reply may take up to ten seconds, and a timeout ends the loop. RECVFAILURE
                // is mapped to CANCEL, so it leads to the erase abort.
                if( ret != DownloadUtil.ErrorCode.NORMAL ){
                    if(ret == DownloadUtil.ErrorCode.RECVTIMEOVER){
                        stat = SENDandRECV_RES_RTIMEOUT;
                    } else if(ret == DownloadUtil.ErrorCode.RECVFAILURE){ 
                        stat = SENDandRECV_RES_CANCEL;
                    } else {
                        stat = SENDandRECV_RES_RFAILURE;
                    }
                } else  {
                    switch(DownloadUtil.ReceiveDataCheck(rBuff, mc, sm, c, t, Nsqno)){
                        case 'a':   // ACK
                            ng      = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                            nTotal  = rBuff[19] << 24 | rBuff[18] << 16 | rBuff[17] << 8 | rBuff[16];
                            nDone   = rBuff[23] << 24 | rBuff[22] << 16 | rBuff[21] << 8 | rBuff[20];

                            // プログレスバー初期化
                            if(ss == 1){
                                // The first reply sets the progress range to its total. Later
                                // replies only move the position.
                                this.Invoke(spdlg, new object[]{nTotal});
                                ss = 0;
                            }
                            // プログレスバー表示
                            this.Invoke(ppdlg, new object[]{nDone});
                            break;
                        case 'n':   // NACK
                            // A NACK only updates the status word. It is turned into a NACK result
                            // after the loop if the value is -1 or less.
                            ng      = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                            break;
                        default:
                            stat    = SENDandRECV_RES_RFAILURE;
                            break;
                    }
                }
            }catch{
                stat    = SENDandRECV_RES_RFAILURE;
            }
        }
        // A status of -1 or less from either reply kind means failure, for example -11. Any other
        // value except 2 ends the loop with success.
        if(ng <= -1){
            stat    = SENDandRECV_RES_NACK;
        }
        // Cancel and NACK send the erase abort, and its result is ignored.
        switch( stat ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                // キャンセル
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return stat;
    }

    /// <summary>
    /// ERASE中止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int EraseAbortProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x24;
        int cmd_id    = 0x34;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        cancelTrns = true;      // リトライ無効
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        cancelTrns = false;     // リトライ有効

        return ret;
    }

    /// <summary>
    /// ERASE停止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int EraseStopProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x24;
        int cmd_id    = 0x35;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                EraseAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// WRITE処理開始
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteStartProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x25;
        int cmd_id    = 0x31;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);

        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                WriteAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// WRITE実行要求
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteExecProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x25;
        int cmd_id    = 0x32;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];
        
        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                WriteAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                WriteAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// WRITE転送
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="pDlFlag">WRITE終了エラー情報</param>
    /// <returns>エラー番号</returns>
    private int WriteTrnsProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum, ref int pDlFlag){
        DownloadUtil.ErrorCode ret = DownloadUtil.ErrorCode.NORMAL;

        int mc = 0;
        int sm = 0;
        int c  = 0;
        int t  = 0;
        
        int nTotal = 0;
        int nDone  = 0;
        int Nsqno  = (pSendSeqNum - 1);
        int ss   = 1;
        int ng   = 2;
        int stat = SENDandRECV_RES_NORMAL;

        // Cleared so that an error word is reported only from this call's NACK.
        pDlFlag  = 0;
        
        this.Invoke(spdlg, new object[]{1});
        this.Invoke(ppdlg, new object[]{0});
        
        mc = 0x01;
        sm = 0x25;
        c  = 0x33;
        t  = 0x50;

        int rBuffSize = 28;     // バッファサイズ
        byte[] rBuff = new byte[rBuffSize];
        
        while(ng == 2 && stat == SENDandRECV_RES_NORMAL) {
            try{
                // 受信
                ret = DownloadUtil.RecvData(portParam, ref rBuff, 0, rBuffSize, T_O_INACC_W, ref cancelFlag, ref cancelTrns);
                // Same progress protocol as the erase, but each reply may take up to 80 seconds.
                if( ret != DownloadUtil.ErrorCode.NORMAL ){
                    if(ret == DownloadUtil.ErrorCode.RECVTIMEOVER){
                        stat = SENDandRECV_RES_RTIMEOUT;
                    } else if(ret == DownloadUtil.ErrorCode.RECVFAILURE){
                        stat = SENDandRECV_RES_CANCEL;
                    } else {
                        stat = SENDandRECV_RES_RFAILURE;
                    }
                } else {
                    switch(DownloadUtil.ReceiveDataCheck(rBuff, mc, sm, c, t, Nsqno)){
                        case 'a':   // ACK
                            ng      = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                            nTotal  = rBuff[19] << 24 | rBuff[18] << 16 | rBuff[17] << 8 | rBuff[16];
                            nDone   = rBuff[23] << 24 | rBuff[22] << 16 | rBuff[21] << 8 | rBuff[20];

                            // プログレスバー初期化
                            if(ss == 1){
                                this.Invoke(spdlg, new object[]{nTotal});
                                ss = 0;
                            }
                            
                            // プログレスバー表示
                            this.Invoke(ppdlg, new object[]{nDone});
                            break;
                        case 'n':   // NACK
                            ng    = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                            break;
                        default:
                            stat    = SENDandRECV_RES_RFAILURE;
                            break;
                    }
                }
            }catch(System.Exception e){
                // Unlike the erase loop, an exception here is also logged.
                this.Invoke(ldlg, new object[]{e.Message});
                stat    = SENDandRECV_RES_RFAILURE;
            }
        }
        if(ng <= -1){
            stat    = SENDandRECV_RES_NACK;
        }
        switch( stat ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                // キャンセル
                WriteAbortProc(ldlg, ref pSendSeqNum);
                break;
            // On NACK, the status word is handed back through pDlFlag. No abort is sent, unlike on
            // cancel.
            case SENDandRECV_RES_NACK:
                // WRITE終了エラー情報
                pDlFlag = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                break;
        }

        return stat;
    }
    
    /// <summary>
    /// WRITE中止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteAbortProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        pSendSeqNum = 1;            // WRITEに関してはパケットのリセットをCAN時にも行う

        int msg_type  = 0x01;
        int mode_type = 0x25;
        int cmd_id    = 0x34;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        cancelTrns = true;      // リトライ無効
        // Waits up to 80 seconds for the abort reply, using the sequence reset to 1 above.
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_INACC_W);
        cancelTrns = false;     // リトライ有効

        return ret;
    }

    /// <summary>
    /// WRITE停止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteStopProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x25;
        int cmd_id    = 0x35;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                WriteAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                WriteAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// ランタイムWRITE処理開始
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteRuntimeStartProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x27;
        int cmd_id    = 0x31;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        // The start reply may take up to 40 seconds, longer than the other start commands.
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, 40000);

        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                WriteRuntimeAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// ランタイムWRITE実行要求
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteRuntimeExecProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x27;
        int cmd_id    = 0x32;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];
        
        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                WriteRuntimeAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                WriteRuntimeAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }

    /// <summary>
    /// ランタイムファイルのWRITE転送
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="pDlFlag">WRITE終了エラー情報</param>
    /// <returns>エラー番号</returns>
    private int WriteRuntimeTrnsProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum, ref int pDlFlag){
        DownloadUtil.ErrorCode ret = DownloadUtil.ErrorCode.NORMAL;

        int mc = 0;
        int sm = 0;
        int c  = 0;
        int t  = 0;
        
        int nTotal = 0;
        int nDone  = 0;
        int Nsqno  = (pSendSeqNum - 1);
        int ss   = 1;
        int ng   = 2;
        int stat = SENDandRECV_RES_NORMAL;

        pDlFlag  = 0;
        
        this.Invoke(spdlg, new object[]{1});
        this.Invoke(ppdlg, new object[]{0});
        
        mc = 0x01;
        sm = 0x27;
        c  = 0x33;
        t  = 0x50;

        int rBuffSize = 28;     // バッファサイズ
        byte[] rBuff = new byte[rBuffSize];
        
        // Same progress loop as WriteTrnsProc, for runtime mode 0x27.
        while(ng == 2 && stat == SENDandRECV_RES_NORMAL) {
            try{
                // 受信
                ret = DownloadUtil.RecvData(portParam, ref rBuff, 0, rBuffSize, T_O_INACC_W, ref cancelFlag, ref cancelTrns);
                if( ret != DownloadUtil.ErrorCode.NORMAL ){
                    if(ret == DownloadUtil.ErrorCode.RECVTIMEOVER){
                        stat = SENDandRECV_RES_RTIMEOUT;
                    } else if(ret == DownloadUtil.ErrorCode.RECVFAILURE){
                        stat = SENDandRECV_RES_CANCEL;
                    } else {
                        stat = SENDandRECV_RES_RFAILURE;
                    }
                } else {
                    switch(DownloadUtil.ReceiveDataCheck(rBuff, mc, sm, c, t, Nsqno)){
                        case 'a':   // ACK
                            ng      = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                            nTotal  = rBuff[19] << 24 | rBuff[18] << 16 | rBuff[17] << 8 | rBuff[16];
                            nDone   = rBuff[23] << 24 | rBuff[22] << 16 | rBuff[21] << 8 | rBuff[20];

                            // プログレスバー初期化
                            if(ss == 1){
                                this.Invoke(spdlg, new object[]{nTotal});
                                ss = 0;
                            }
                            
                            // プログレスバー表示
                            this.Invoke(ppdlg, new object[]{nDone});
                            break;
                        case 'n':   // NACK
                            ng    = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                            break;
                        default:
                            stat    = SENDandRECV_RES_RFAILURE;
                            break;
                    }
                }
            }catch(System.Exception e){
                this.Invoke(ldlg, new object[]{e.Message});
                stat    = SENDandRECV_RES_RFAILURE;
            }
        }
        if(ng <= -1){
            stat    = SENDandRECV_RES_NACK;
        }
        switch( stat ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                // キャンセル
                WriteRuntimeAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                // WRITE終了エラー情報
                pDlFlag = rBuff[15] << 24 | rBuff[14] << 16 | rBuff[13] << 8 | rBuff[12];
                break;
        }

        return stat;
    }
    
    /// <summary>
    /// ランタイムWRITE中止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteRuntimeAbortProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        pSendSeqNum = 1;            // WRITEに関してはパケットのリセットをCAN時にも行う

        int msg_type  = 0x01;
        int mode_type = 0x27;
        int cmd_id    = 0x34;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        cancelTrns = true;      // リトライ無効
        // The abort reply may take up to 80 seconds, with the sequence restarted at 1.
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_INACC_W);
        cancelTrns = false;     // リトライ有効

        return ret;
    }

   /// <summary>
    /// ランタイムWRITE停止
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <returns>エラー番号</returns>
    private int WriteRuntimeStopProc(SetListDelegate ldlg, ref int pSendSeqNum){
        int ret = SENDandRECV_RES_NORMAL;

        int msg_type  = 0x01;
        int mode_type = 0x27;
        int cmd_id    = 0x35;
        int tran_type = 0x50;
        int sendDLen   = 0x00;
        int rcveDLen   = 0x14;
        int sDataSize   = 0;
        
        byte[] rcvBuff = new byte[rcveDLen];

        // 送受信
        sDataSize = sendDLen + 16;
        ret = SENDandRECV(msg_type, mode_type, cmd_id, tran_type, ref pSendSeqNum, null, sendDLen, 0, sDataSize, ref rcvBuff, 0, rcveDLen, T_O_NOACC);
        
        switch( ret ){
            case SENDandRECV_RES_NORMAL:
                break;
            case SENDandRECV_RES_CANCEL:
                WriteRuntimeAbortProc(ldlg, ref pSendSeqNum);
                break;
            case SENDandRECV_RES_NACK:
                WriteRuntimeAbortProc(ldlg, ref pSendSeqNum);
                break;
        }
        return ret;
    }


    /// <summary>
    /// NACKエラー表示
    /// </summary>
    /// <param name="ldlg">リストビュー追加デリゲート</param>
    /// <param name="pResult">エラーコード</param>
    private void NackErrDisp(SetListDelegate ldlg, int pResult) {
    
        // The heading line is always logged first, then one line for a known code. Unknown codes
        // add nothing more.
        this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0000")});
        
        switch(pResult) {
        case ErrDenSeq:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0001")});
            break;
        case ErrModeDiff:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0002")});
            break;
        case ErrMemAloc:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0003")});
            break;
        case ErrResSeq:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0004")});
            break;
        case ErrDatOver:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0005")});
            break;
        case ErrDelFail:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0006")});
            break;
        case ErrCrcDiff:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0007")});
            break;
        case ErrFromOver:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0008")});
            break;
        case ErrRamFail:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0009")});
            break;
        case ErrWrtFail:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0010")});
            break;
        case ErrErasFail:
            this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_55_0011")});
            break;
        default:
            break;
        }
    }
    
    /// <summary>
    /// ダウンロード処理
    /// </summary>
    /// <param name="ldlg">表示デリゲート</param>
    /// <param name="spdlg">表示デリゲート（全体用）</param>
    /// <param name="ppdlg">表示デリゲート（ファイル用）</param>
    /// <param name="pSendSeqNum">送信シーケンス</param>
    /// <param name="pSendRscNum">送信したファイルの数</param>
    /// <param name="pRecvRscNum">受信確認したファイルの数</param>
    /// <param name="pDlFlag">WRITE終了エラー情報</param>
    /// <param name="pDcMode">ダウンロード処理モード</param>
    /// <returns>エラー番号</returns>
    private int DownloadProc(SetListDelegate ldlg, sProcPRGBDelegate spdlg, pProcPRGBDelegate ppdlg, ref int pSendSeqNum, 
                                    ref int pSendRscNum, ref int pRecvRscNum, ref int pDlFlag, ref DownloadProcMode pDcMode){
        int ret = SENDandRECV_RES_NORMAL;

        try{

            // Any failure before the write stage is reported as a transfer-stage failure.
            pDcMode   = DownloadProcMode.DOWNLOAD_MODE_TRANS;

            // HW情報収集
            if(ret == SENDandRECV_RES_NORMAL) {
                // ret is seeded with a receive timeout so the loop runs at least once. It repeats
                // on receive timeout or resend request, with no limit, restarting the sequence at
                // 1 on each try.
                ret = SENDandRECV_RES_RTIMEOUT;        // 受信タイムアウト/再送要求の間は繰り返す
                while (SENDandRECV_RES_RTIMEOUT == ret || SENDandRECV_RES_RETRY == ret) {
                    // Each hardware attempt restarts the sequence at 1. Only a receive timeout or
                    // a resend request leads to another attempt.
                    pSendSeqNum = 1;
                    ret = HardwareProc(ldlg, ref pSendSeqNum);
                    if (ret == SENDandRECV_RES_NORMAL) {
                        // 情報収集終了メッセージ出力 
                        this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_52_0040")});
                    }
                }
                // After the check, pending hardware replies are drained with the sequence reset to
                // 1 again. Its result does not change ret.
                pSendSeqNum = 1;
                HardwareResFlushProc(ldlg, ref pSendSeqNum);
            
                // LAN接続で失敗した場合はキャンセルを送る
                if (DownloadUtil.PortType.PortType_LAN == portParam.portType && ret != SENDandRECV_RES_NORMAL) {
                    // On LAN, a failed hardware step sends a transfer abort naming resource code
                    // 0.
                    TransAbortProc(ldlg, ref pSendSeqNum, new ResourceInfo());
                }
            
            }

            // The status strip turns blue whether or not the hardware step succeeded.
            this.Invoke(new MethodInvoker(SetStateTrans));
        
            // リソース情報取得(サイズ)
            if(ret == SENDandRECV_RES_NORMAL) {
                // Resource steps run in order: count, listing in batches, local .dat headers,
                // comparison, end. Each runs only if everything before it succeeded.
                ret = ResourceTProc(ldlg, ref pSendSeqNum);
            }
        
            // リソース情報取得(複数)
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = ResourceNProc(ldlg, ref pSendSeqNum);
            }
        
            // リソース情報取得(from領域)
            if(ret == SENDandRECV_RES_NORMAL) {
                // from情報作成
                ResourceSProc(ldlg);
            }
        
            // リソース情報照合処理
            if(ret == SENDandRECV_RES_NORMAL) {
                ResourceMProc(ldlg);
            }
        
            // リソース情報取得(終了)
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = ResourceEndProc(ldlg, ref pSendSeqNum);
            }
        
            // リソースファイル転送
            if(ret == SENDandRECV_RES_NORMAL) {
                int tcnt = 0;
                // The transfer counter starts at 1 for the first file line.
                sendcount = 1;

                // 総件数計算
                for(int i = 0; i < frCount; i++) {
                    // The total counts local files marked new (0) or changed (1). Identical files
                    // are skipped.
                    if(frInfo[i].tMode == 0 || frInfo[i].tMode == 1){
                        tcnt++;
                    }
                }
            
                for(int i = 0; i < frCount; i++) {
                    // Each transfer is a start request followed by the data packets. The log line
                    // is the prefix plus the total, which SetListView rewrites as 'n/total'. The
                    // first failure stops the loop.
                    if(frInfo[i].tMode == 0 || frInfo[i].tMode == 1){
                        // 処理結果のメッセージ描画（件数/総件数）
                        this.Invoke(ldlg, new object[]{message + tcnt.ToString()});

                        // 送信開始処理
                        ret = TransStartProc(ldlg, ref pSendSeqNum, frInfo[i]);
                        if(ret != SENDandRECV_RES_NORMAL) {
                            break;
                        }
                    
                        // 送信処理
                        ret = TransTrnsVPackProc(ldlg, spdlg, ppdlg, ref pSendSeqNum, frInfo[i], ref pSendRscNum, ref pRecvRscNum);
                        if(ret != SENDandRECV_RES_NORMAL) {
                            break;
                        }

					}
                }
            }
        
        
            // 送信開始処理（複数）
            if(ret == SENDandRECV_RES_NORMAL) {
                this.Invoke(spdlg, new object[]{1});
                this.Invoke(ppdlg, new object[]{0});
                // After the local files, the device-only resources (tMode 2) are reported to the
                // device in batches.
                ret = TransStartNProc(ldlg, ref pSendSeqNum, toInfo);
            }
            
            // WRITEへ移行
            this.Invoke(new MethodInvoker(SetStateWrite));

            // WRITE処理
            if(ret == SENDandRECV_RES_NORMAL) {
                // From here on, failures are reported as write-stage failures. The write runs
                // start, execute, progress and stop.
                pDcMode = DownloadProcMode.DOWNLOAD_MODE_WRITE;
                ret = WriteStartProc(ldlg, ref pSendSeqNum);
            }
        
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = WriteExecProc(ldlg, ref pSendSeqNum);
            }
        
            if(ret == SENDandRECV_RES_NORMAL) {
                ret = WriteTrnsProc(ldlg, spdlg, ppdlg, ref pSendSeqNum, ref pDlFlag);
            }

            if(ret == SENDandRECV_RES_NORMAL) {
                // When the runtime follows, the resource write stop is skipped, and the runtime
                // sequence below ends with its own stop command.
                if(!transRuntime) {
                    ret = WriteStopProc(ldlg, ref pSendSeqNum);
                }
            }

            // ランタイムファイルの転送
            if(transRuntime && ret == SENDandRECV_RES_NORMAL) {

                this.Invoke(new MethodInvoker(SetStateTrans));
                // Runtime transfer failures count as transfer-stage failures again.
                pDcMode = DownloadProcMode.DOWNLOAD_MODE_TRANS;
                this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_52_0050")});
                // 送信開始処理
                if(ret == SENDandRECV_RES_NORMAL) {
                    // The start request sends the size and CRC, then the packets follow.
                    ret = TransRuntimeStartProc(ldlg, ref pSendSeqNum);
                    // 送信処理
                    if(ret == SENDandRECV_RES_NORMAL) {
                        ret = TransRuntimeTrnsVPackProc(ldlg, spdlg, ppdlg, ref pSendSeqNum, ref pSendRscNum, ref pRecvRscNum);
                    }
                }

                // WRITEへ移行
                this.Invoke(new MethodInvoker(SetStateWrite));
                if(ret == SENDandRECV_RES_NORMAL) {
                    this.Invoke(ldlg, new object[]{MessageTable.GetMessage("STR_52_0051")});
                    // WRITE処理
                    pDcMode = DownloadProcMode.DOWNLOAD_MODE_WRITE;
                    // The runtime write uses mode 0x27 commands in the same order: start, execute,
                    // progress, stop.
                    ret = WriteRuntimeStartProc(ldlg, ref pSendSeqNum);
                }

                if(ret == SENDandRECV_RES_NORMAL) {
                    ret = WriteRuntimeExecProc(ldlg, ref pSendSeqNum);
                }
        
                if(ret == SENDandRECV_RES_NORMAL) {
                    ret = WriteRuntimeTrnsProc(ldlg, spdlg, ppdlg, ref pSendSeqNum, ref pDlFlag);
                }
        
                if(ret == SENDandRECV_RES_NORMAL) {
                    ret = WriteRuntimeStopProc(ldlg, ref pSendSeqNum);
                }

                // ランタイム書込み後の待ち
                if(ret == SENDandRECV_RES_NORMAL) {
                    // Ten-second pause after a successful runtime write before returning.
                    ret = SENDandRECV_RES_NORMAL;
                    Thread.Sleep(T_O_INACC);
                }
            }

        }finally{
            // The status strip returns to idle even when a step throws.
            this.Invoke(new MethodInvoker(SetStateInit));
        }
        
        return ret;
    }

    /// <summary>
    /// 「消去」ボタンクリック時の処理
    /// </summary>
    /// <param name="sender">消去ボタン</param>
    /// <param name="e">クリック</param>
    private void BtnClear_Click(object sender, System.EventArgs e) {
    }
    
    /// <summary>
    /// CompileDataフォルダ内の*.datを全て削除
    /// </summary>
    private void EraseCompiledDataFile(){
        // Compiledata内のファイルを削除
        foreach(string file in Directory.GetFiles(Dm.CompileDataFolder, "*.dat")) {
            // Old .dat files are deleted before extraction, so no file from the previous package
            // is compared or sent.
            File.Delete(file);
        }
    }
    
    /// <summary>
    /// CompileDataフォルダを削除
    /// </summary>
    private void EraseCompiledDataFolder(){
        // CompileData削除
        DeleteDirectory( Dm.CompileDataFolder );
    }
    
    /// <summary>
    /// ディレクトリを削除する
    /// </summary>
    public static void DeleteDirectory(string dir){
        // Read-only attributes are cleared first, because deleting a tree that holds read-only
        // entries fails.
        DirectoryInfo di = new System.IO.DirectoryInfo(dir);

        // すべてのファイル・フォルダの読み取り専用属性を削除
        RemoveReadonlyAttribute(di);

        // 親ディレクトリから削除する
        di.Delete(true);
    }
    
    /// <summary>
    /// 再帰的に読み取り専用属性を削除する
    /// </summary>
    public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo){

        // ディレクトリの属性を削除
        if( (dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ){
            // Setting Normal also clears every other attribute, not only read-only.
            dirInfo.Attributes = FileAttributes.Normal;
        }

        // ディレクトリ内のファイルの属性を削除
        FileInfo[] fis = dirInfo.GetFiles();
        foreach (FileInfo fi in fis) {
            if( (fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ){
                fi.Attributes = FileAttributes.Normal;
            }
        }

        // ディレクトリ内のディレクトリに関して、再帰的に処理を行う
        DirectoryInfo[] subDirs = dirInfo.GetDirectories();
        foreach (DirectoryInfo subInfo in subDirs) {
            RemoveReadonlyAttribute(subInfo);
        }
    }

    /// <summary>
    /// タイトル表記文字列を作る。
    /// </summary>
    /// <returns>タイトル文字列</returns>
    private string GetTitleText() {
    
        // 一旦初期化する。
        this.Text = "";

        // Once a package is open, the title is the base title, the version, ' - ' and the package
        // file name.
        string t;

        // オープン状態かどうか
        if (_isOpenProject) {
            // オープン状態
            t = _title + " " + CommonUtil.GetVersionFullString() + " - " + Path.GetFileName(textIspFile.Text);
        } else {
            // 通常のタイトル
            t = _title + " " + CommonUtil.GetVersionFullString();
        }

        return t;
    }

#endregion

#region Infinity Download
    /// <summary>
    /// 連続ダウンロードボタン押下イベント
    /// </summary>
    /// <param name="sender">イベント発生オブジェクト</param>
    /// <param name="e">イベント</param>
    private void BtnLoopDownload_Click(object sender, EventArgs e) {
        // A running loop is stopped and its window disposed before a new one starts.
        if (_InfiDownloadDlg != null) {
            thread.Abort();
            _InfiDownloadThread.Abort();
            _InfiDownloadDlg.Dispose();
            _InfiDownloadDlg = null;
            _InfiDownloadThread = null;
        }

        // The loop window's exit button ends the loop through BtnLoopDownload_Finish.
        _InfiDownloadDlg = new View.DlgInfinitydownload();
        _InfiDownloadDlg.ExitBtn.Click += new System.EventHandler(BtnLoopDownload_Finish);
        _InfiDownloadDlg.Show();
        
        _InfiDownloadThread = new System.Threading.Thread(new System.Threading.ThreadStart(InfinityDownloadThread));
        _InfiDownloadThread.IsBackground = true;
        _InfiDownloadThread.Start();
    }

    /// <summary>
    /// 連続Downloadダイアログのクローズボタン押下時処理
    /// </summary>
    /// <param name="sender">イベント発生オブジェクト</param>
    /// <param name="e">イベント</param>
    private void BtnLoopDownload_Finish(object sender, EventArgs e) {
        // 制御ボタン禁止
        BtnLoopDownload.Enabled = false;
        // The buttons stay disabled after the loop ends, and only the form itself is enabled
        // again.
        BtnDownload.Enabled     = false;
        BtnCancel.Enabled       = false;
        
        // スレッドを停止
        _InfiDownloadThread.Abort();
        _InfiDownloadDlg.Dispose();
        
        _InfiDownloadDlg    = null;
        _InfiDownloadThread = null;
        this.Enabled        = true;
    }
    
    /// <summary>
    /// 連続ダウンロードスレッド関数
    /// </summary>
    private void InfinityDownloadThread() {
        // 各種ダウンロードデリゲートの取得
        SetLogMsg            setMesgDlg = new SetLogMsg(_InfiDownloadDlg.SetLogMsg);
        SetProgressInit       setProInit = new SetProgressInit(_InfiDownloadDlg.SetProgressInit);
        // The file list is read from Download.txt in the current directory, which
        // btnSelectFile_Click sets back to Dm.CurrentPath.
        SetProgressValue setProValue = new SetProgressValue(_InfiDownloadDlg.SetProgressValue);
        
        // ファイルが存在するかチェック
        if (!System.IO.File.Exists("Download.txt")) {
            this.Invoke(setMesgDlg,new object[]{"指定されたファイルが存在しません。", Color.Red ,null});
            return;
        }
        
        // ファイル内容取得
        string[]           txtList = System.IO.File.ReadAllLines("Download.txt", System.Text.Encoding.GetEncoding("Shift_JIS"));
        // One package path per line, read as Shift_JIS. Paths that do not exist are logged in the
        // loop window and left out.
        List<string> fileList = new List<string>();
        
        // リストに格納
        foreach (string file in txtList){
            if (File.Exists(file)){
                fileList.Add(file);
            }else{
                this.Invoke(setMesgDlg, new object[]{"存在しません。" + file, Color.Red ,null});
            }
        }

        // ダウンロード開始
        bool checkFlg = true;
        // The file list is repeated indefinitely. It ends only when no listed file exists, a
        // download fails to start, the device cannot be reconnected, or the loop dialog is closed.
        while(checkFlg && fileList.Count > 0) {
            // プログレスバー設定
            this.Invoke(setProInit, new object[]{fileList.Count});
            // Progress counts the files finished in the current pass and restarts with each pass.
            int num = 0;
            foreach(string fileName in fileList){
                // スレッド初期化
                thread = null;

                // ダウンロードファイル設定
                textIspFile.Invoke(new MethodInvoker(() =>textIspFile.Text = fileName));
                // Each file goes through the normal Download click on the UI thread: the path is
                // set, the button is enabled and the handler runs. That re-extracts the package
                // and starts SocketThread.
                BtnDownload.Invoke(new MethodInvoker(() =>BtnDownload.Enabled = true));

                // ダウンロード実行
                BtnDownload.Invoke(new MethodInvoker(() => BtnDownload_Click(null, null)));
                
                // 各種ボタンを禁止に
                this.Invoke(new MethodInvoker(() => BtnLoopDownload.Enabled = false));
                this.Invoke(new MethodInvoker(() => BtnDownload.Enabled     = false));
                this.Invoke(new MethodInvoker(() => BtnCancel.Enabled       = false));
                
                // ダイアログが閉じられた、もしくは、処理の開始に失敗している場合
                if (thread == null || accessFlag == false) {
                    // If the click started no worker (thread still null) or the run has already
                    // ended (accessFlag false), the loop stops.
                    checkFlg = false;
                    break;
                }
                
                // ステータスラベルを赤色へ変更
                this.Invoke(new MethodInvoker(() => lblStatus.BackColor = Color.Red));

               // 処理終了待ち
                thread.Join();
                
                // ステータスラベルを青色へ変更
                this.Invoke(new MethodInvoker(() => lblStatus.BackColor = Color.Blue));
                
                // 出力結果描画
                string s1 = string.Empty;
                // The result comes from the fields SocketThread sets before it finishes. Each
                // message starts with the file name in brackets.
                switch (_errorNum) {
                case SENDandRECV_RES_NORMAL:
                    s1 = "「" + Path.GetFileName(fileName) + "」" + MessageTable.GetMessage("STR_52_0042");
                    this.Invoke(setMesgDlg,new object[]{s1, null , null});
                    break;
                default:
                    switch(_DownloadMode) {
                        case DownloadProcMode.DOWNLOAD_MODE_INIT:
                            s1 = "「" + Path.GetFileName(fileName) + "」" + MessageTable.GetMessage("ERR_52_0011"); // stage1 
                            break;
                        case DownloadProcMode.DOWNLOAD_MODE_TRANS:
                            s1 = "「" + Path.GetFileName(fileName) + "」" + MessageTable.GetMessage("ERR_52_0009"); // stage2
                            break;
                        case DownloadProcMode.DOWNLOAD_MODE_WRITE:
                            s1 = "「" + Path.GetFileName(fileName) + "」" + MessageTable.GetMessage("ERR_52_0010"); // stage3
                            break;
                        default:
                            s1 = "「" + Path.GetFileName(fileName) + "」" + MessageTable.GetMessage("ERR_52_0008");
                            break;
                    }
                    this.Invoke(setMesgDlg,new object[]{s1,  Color.Red , null});
                    break;
                }
                
                // 再起動待ち
                System.Threading.Thread.Sleep(T_O_INACC);

                // 接続する
                int seq = 1;
                // Waits ten seconds, then tries to reconnect up to 25 times, five seconds apart
                // and without the baud search. For serial, each attempt also probes the device
                // before the next file.
                SetListDelegate ldlg = new SetListDelegate(SetListView);
                bool ret = false;
                const int retryCnt = 24;
                for (int i = 0; i <= retryCnt; i++) {
                    if (ExecPortOpen(ldlg, ref seq, false)) {
                        ret = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(RETRYWAITTIME);
                }
                
                // 接続できなかった場合
                if (ret == false) {
                    // 各種ボタンを禁止に
                    this.Invoke(new MethodInvoker(() => BtnLoopDownload.Enabled = false));
                    this.Invoke(new MethodInvoker(() => BtnDownload.Enabled      = false));
                    this.Invoke(new MethodInvoker(() => BtnCancel.Enabled        = false));
                    // If reconnecting fails, the loop window is closed through
                    // BtnLoopDownload_Finish on the UI thread.
                    this.Invoke(setMesgDlg,new object[]{"error", null, null});
                    this.Invoke(new MethodInvoker(() =>BtnLoopDownload_Finish(null,null)));
                    return;
                }
                // The connection only served as a check. The next download opens the port again.
                DownloadUtil.PortClose(portParam);
                
                // プログレスバー進める
                num++;
                this.Invoke(setProValue, new object[]{num});
            }
        }
    }
#endregion

    

#region Auto Generated Code

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースを破棄する場合は true</param>
    protected override void Dispose( bool disposing ){
        if( disposing ){
            if (components != null){
                components.Dispose();
            }
        }
        base.Dispose( disposing );
    }

    /// <summary>
    /// デザイナ サポートに必要なメソッドです。
    /// </summary>
    /// <remarks>
    /// このメソッドの内容をコード エディタで変更しないでください。
    /// </remarks>
    private void InitializeComponent() {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgDownload));
    this.lblUserVersionLabel = new System.Windows.Forms.Label();
    this.BtnCancel = new System.Windows.Forms.Button();
    this.lblModelNameLabel = new System.Windows.Forms.Label();
    this.LblModelName = new System.Windows.Forms.Label();
    this.LblUserVersion = new System.Windows.Forms.Label();
    this.BtnDownload = new System.Windows.Forms.Button();
    this.gpxDownloadData = new System.Windows.Forms.GroupBox();
    this.BtnDownloadCancel = new System.Windows.Forms.Button();
    this.gpxProgress = new System.Windows.Forms.GroupBox();
    this.LstView = new BelvaVex.CustomListView();
    this.columnLog = new System.Windows.Forms.ColumnHeader();
    this.lblProgState = new System.Windows.Forms.Label();
    this.ProcPRGB = new System.Windows.Forms.ProgressBar();
    this.gpxComm = new System.Windows.Forms.GroupBox();
    this.btnSetting = new System.Windows.Forms.Button();
    this.lblSetting = new System.Windows.Forms.Label();
    this.lblPort = new System.Windows.Forms.Label();
    this.pnlCommand = new System.Windows.Forms.Panel();
    this.lblStatus = new System.Windows.Forms.Label();
    this.BtnLoopDownload = new System.Windows.Forms.Button();
    this.BtnClear = new System.Windows.Forms.Button();
    this.btnSelectFile = new System.Windows.Forms.Button();
    this.gpxDownloadFile = new System.Windows.Forms.GroupBox();
    this.textIspFile = new System.Windows.Forms.TextBox();
    this.DlgOpenFile = new System.Windows.Forms.OpenFileDialog();
    this.gpxDownloadData.SuspendLayout();
    this.gpxProgress.SuspendLayout();
    this.gpxComm.SuspendLayout();
    this.pnlCommand.SuspendLayout();
    this.gpxDownloadFile.SuspendLayout();
    this.SuspendLayout();
    // 
    // lblUserVersionLabel
    // 
    this.lblUserVersionLabel.AutoSize = true;
    this.lblUserVersionLabel.Location = new System.Drawing.Point(12, 42);
    this.lblUserVersionLabel.Name = "lblUserVersionLabel";
    this.lblUserVersionLabel.Size = new System.Drawing.Size(96, 12);
    this.lblUserVersionLabel.TabIndex = 2;
    this.lblUserVersionLabel.Text = "ユーザーバージョン：";
    // 
    // BtnCancel
    // 
    this.BtnCancel.Location = new System.Drawing.Point(300, 9);
    this.BtnCancel.Name = "BtnCancel";
    this.BtnCancel.Size = new System.Drawing.Size(100, 31);
    this.BtnCancel.TabIndex = 8;
    this.BtnCancel.Text = "閉じる";
    this.BtnCancel.UseVisualStyleBackColor = true;
    this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
    // 
    // lblModelNameLabel
    // 
    this.lblModelNameLabel.AutoSize = true;
    this.lblModelNameLabel.Location = new System.Drawing.Point(61, 18);
    this.lblModelNameLabel.Name = "lblModelNameLabel";
    this.lblModelNameLabel.Size = new System.Drawing.Size(47, 12);
    this.lblModelNameLabel.TabIndex = 1;
    this.lblModelNameLabel.Text = "機種名：";
    // 
    // LblModelName
    // 
    this.LblModelName.AutoSize = true;
    this.LblModelName.Location = new System.Drawing.Point(114, 20);
    this.LblModelName.Name = "LblModelName";
    this.LblModelName.Size = new System.Drawing.Size(68, 12);
    this.LblModelName.TabIndex = 2;
    this.LblModelName.Text = "MMMMMMM";
    // 
    // LblUserVersion
    // 
    this.LblUserVersion.AutoSize = true;
    this.LblUserVersion.Location = new System.Drawing.Point(114, 43);
    this.LblUserVersion.Name = "LblUserVersion";
    this.LblUserVersion.Size = new System.Drawing.Size(77, 12);
    this.LblUserVersion.TabIndex = 4;
    this.LblUserVersion.Text = "VVVVVVVVV";
    // 
    // BtnDownload
    // 
    this.BtnDownload.Location = new System.Drawing.Point(194, 9);
    this.BtnDownload.Name = "BtnDownload";
    this.BtnDownload.Size = new System.Drawing.Size(100, 31);
    this.BtnDownload.TabIndex = 6;
    this.BtnDownload.Text = "ダウンロード";
    this.BtnDownload.UseVisualStyleBackColor = true;
    this.BtnDownload.Click += new System.EventHandler(this.BtnDownload_Click);
    // 
    // gpxDownloadData
    // 
    this.gpxDownloadData.Controls.Add(this.lblModelNameLabel);
    this.gpxDownloadData.Controls.Add(this.LblModelName);
    this.gpxDownloadData.Controls.Add(this.lblUserVersionLabel);
    this.gpxDownloadData.Controls.Add(this.LblUserVersion);
    this.gpxDownloadData.Location = new System.Drawing.Point(5, 70);
    this.gpxDownloadData.Name = "gpxDownloadData";
    this.gpxDownloadData.Size = new System.Drawing.Size(410, 66);
    this.gpxDownloadData.TabIndex = 1;
    this.gpxDownloadData.TabStop = false;
    this.gpxDownloadData.Text = "ダウンロードデータ";
    // 
    // BtnDownloadCancel
    // 
    this.BtnDownloadCancel.Location = new System.Drawing.Point(194, 10);
    this.BtnDownloadCancel.Name = "BtnDownloadCancel";
    this.BtnDownloadCancel.Size = new System.Drawing.Size(100, 30);
    this.BtnDownloadCancel.TabIndex = 4;
    this.BtnDownloadCancel.Text = "ダウンロード中止";
    this.BtnDownloadCancel.UseVisualStyleBackColor = true;
    this.BtnDownloadCancel.Visible = false;
    this.BtnDownloadCancel.Click += new System.EventHandler(this.BtnDownloadCancel_Click);
    // 
    // gpxProgress
    // 
    this.gpxProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
    this.gpxProgress.Controls.Add(this.LstView);
    this.gpxProgress.Controls.Add(this.lblProgState);
    this.gpxProgress.Controls.Add(this.ProcPRGB);
    this.gpxProgress.Location = new System.Drawing.Point(5, 266);
    this.gpxProgress.Name = "gpxProgress";
    this.gpxProgress.Size = new System.Drawing.Size(410, 401);
    this.gpxProgress.TabIndex = 13;
    this.gpxProgress.TabStop = false;
    this.gpxProgress.Text = "進捗状況";
    // 
    // LstView
    // 
    this.LstView.ColIndex = -1;
    this.LstView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
    this.columnLog});
    this.LstView.Dock = System.Windows.Forms.DockStyle.Fill;
    this.LstView.EditableCol = null;
    this.LstView.Editing = false;
    this.LstView.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
    this.LstView.FullRowSelect = true;
    this.LstView.GridLines = true;
    this.LstView.Location = new System.Drawing.Point(3, 46);
    this.LstView.Name = "LstView";
    this.LstView.RowIndex = -1;
    this.LstView.Size = new System.Drawing.Size(404, 352);
    this.LstView.TabIndex = 5;
    this.LstView.UseCompatibleStateImageBehavior = false;
    this.LstView.View = System.Windows.Forms.View.Details;
    // 
    // columnLog
    // 
    this.columnLog.Text = "ログ";
    this.columnLog.Width = 37;
    // 
    // lblProgState
    // 
    this.lblProgState.Dock = System.Windows.Forms.DockStyle.Top;
    this.lblProgState.Location = new System.Drawing.Point(3, 34);
    this.lblProgState.Name = "lblProgState";
    this.lblProgState.Size = new System.Drawing.Size(404, 12);
    this.lblProgState.TabIndex = 15;
    this.lblProgState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
    // 
    // ProcPRGB
    // 
    this.ProcPRGB.Dock = System.Windows.Forms.DockStyle.Top;
    this.ProcPRGB.Location = new System.Drawing.Point(3, 15);
    this.ProcPRGB.Name = "ProcPRGB";
    this.ProcPRGB.Size = new System.Drawing.Size(404, 19);
    this.ProcPRGB.TabIndex = 14;
    // 
    // gpxComm
    // 
    this.gpxComm.Controls.Add(this.btnSetting);
    this.gpxComm.Controls.Add(this.lblSetting);
    this.gpxComm.Controls.Add(this.lblPort);
    this.gpxComm.Location = new System.Drawing.Point(5, 142);
    this.gpxComm.Name = "gpxComm";
    this.gpxComm.Padding = new System.Windows.Forms.Padding(10);
    this.gpxComm.Size = new System.Drawing.Size(410, 63);
    this.gpxComm.TabIndex = 15;
    this.gpxComm.TabStop = false;
    this.gpxComm.Text = "通信設定";
    // 
    // btnSetting
    // 
    this.btnSetting.Dock = System.Windows.Forms.DockStyle.Right;
    this.btnSetting.Location = new System.Drawing.Point(300, 22);
    this.btnSetting.Name = "btnSetting";
    this.btnSetting.Size = new System.Drawing.Size(100, 31);
    this.btnSetting.TabIndex = 2;
    this.btnSetting.Text = "設定";
    this.btnSetting.UseVisualStyleBackColor = true;
    this.btnSetting.Click += new System.EventHandler(this.btnSetting_Click);
    // 
    // lblSetting
    // 
    this.lblSetting.Dock = System.Windows.Forms.DockStyle.Fill;
    this.lblSetting.Location = new System.Drawing.Point(66, 22);
    this.lblSetting.Name = "lblSetting";
    this.lblSetting.Size = new System.Drawing.Size(334, 31);
    this.lblSetting.TabIndex = 1;
    this.lblSetting.Text = "115200 bps";
    this.lblSetting.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // lblPort
    // 
    this.lblPort.Dock = System.Windows.Forms.DockStyle.Left;
    this.lblPort.Location = new System.Drawing.Point(10, 22);
    this.lblPort.Name = "lblPort";
    this.lblPort.Size = new System.Drawing.Size(56, 31);
    this.lblPort.TabIndex = 0;
    this.lblPort.Text = "COM1";
    this.lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // pnlCommand
    // 
    this.pnlCommand.Controls.Add(this.lblStatus);
    this.pnlCommand.Controls.Add(this.BtnLoopDownload);
    this.pnlCommand.Controls.Add(this.BtnClear);
    this.pnlCommand.Controls.Add(this.BtnCancel);
    this.pnlCommand.Controls.Add(this.BtnDownload);
    this.pnlCommand.Controls.Add(this.BtnDownloadCancel);
    this.pnlCommand.Location = new System.Drawing.Point(5, 211);
    this.pnlCommand.Name = "pnlCommand";
    this.pnlCommand.Padding = new System.Windows.Forms.Padding(10);
    this.pnlCommand.Size = new System.Drawing.Size(410, 49);
    this.pnlCommand.TabIndex = 16;
    // 
    // lblStatus
    // 
    this.lblStatus.Location = new System.Drawing.Point(13, 9);
    this.lblStatus.Name = "lblStatus";
    this.lblStatus.Size = new System.Drawing.Size(30, 30);
    this.lblStatus.TabIndex = 11;
    this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
    this.lblStatus.Visible = false;
    // 
    // BtnLoopDownload
    // 
    this.BtnLoopDownload.Enabled = false;
    this.BtnLoopDownload.Location = new System.Drawing.Point(74, 9);
    this.BtnLoopDownload.Name = "BtnLoopDownload";
    this.BtnLoopDownload.Size = new System.Drawing.Size(114, 31);
    this.BtnLoopDownload.TabIndex = 10;
    this.BtnLoopDownload.Text = "連続ダウンロード";
    this.BtnLoopDownload.UseVisualStyleBackColor = true;
    this.BtnLoopDownload.Visible = false;
    this.BtnLoopDownload.Click += new System.EventHandler(this.BtnLoopDownload_Click);
    // 
    // BtnClear
    // 
    this.BtnClear.Location = new System.Drawing.Point(12, 9);
    this.BtnClear.Name = "BtnClear";
    this.BtnClear.Size = new System.Drawing.Size(40, 31);
    this.BtnClear.TabIndex = 9;
    this.BtnClear.Text = "消去";
    this.BtnClear.UseVisualStyleBackColor = true;
    this.BtnClear.Visible = false;
    this.BtnClear.Click += new System.EventHandler(this.BtnClear_Click);
    // 
    // btnSelectFile
    // 
    this.btnSelectFile.Location = new System.Drawing.Point(300, 15);
    this.btnSelectFile.Name = "btnSelectFile";
    this.btnSelectFile.Size = new System.Drawing.Size(100, 31);
    this.btnSelectFile.TabIndex = 20;
    this.btnSelectFile.Text = "参照";
    this.btnSelectFile.UseVisualStyleBackColor = true;
    this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
    // 
    // gpxDownloadFile
    // 
    this.gpxDownloadFile.Controls.Add(this.textIspFile);
    this.gpxDownloadFile.Controls.Add(this.btnSelectFile);
    this.gpxDownloadFile.Location = new System.Drawing.Point(5, 8);
    this.gpxDownloadFile.Name = "gpxDownloadFile";
    this.gpxDownloadFile.Size = new System.Drawing.Size(410, 56);
    this.gpxDownloadFile.TabIndex = 17;
    this.gpxDownloadFile.TabStop = false;
    this.gpxDownloadFile.Text = "ダウンロードファイル(isp)を指定してください";
    // 
    // textIspFile
    // 
    this.textIspFile.Location = new System.Drawing.Point(10, 21);
    this.textIspFile.Name = "textIspFile";
    this.textIspFile.Size = new System.Drawing.Size(284, 19);
    this.textIspFile.TabIndex = 21;
    this.textIspFile.Leave += new System.EventHandler(this.textIspFile_Leave);
    // 
    // DlgDownload
    // 
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
    this.ClientSize = new System.Drawing.Size(420, 675);
    this.Controls.Add(this.gpxDownloadFile);
    this.Controls.Add(this.pnlCommand);
    this.Controls.Add(this.gpxProgress);
    this.Controls.Add(this.gpxDownloadData);
    this.Controls.Add(this.gpxComm);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "DlgDownload";
    this.Padding = new System.Windows.Forms.Padding(5);
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    this.Text = "SyvaNor ダウンロード";
    this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DlgDownload_FormClosing);
    this.gpxDownloadData.ResumeLayout(false);
    this.gpxDownloadData.PerformLayout();
    this.gpxProgress.ResumeLayout(false);
    this.gpxComm.ResumeLayout(false);
    this.pnlCommand.ResumeLayout(false);
    this.gpxDownloadFile.ResumeLayout(false);
    this.gpxDownloadFile.PerformLayout();
    this.ResumeLayout(false);

    }

#endregion

#region Process bars Thread

    private delegate void myDelegate();
    private delegate void fProcPTxtDelegate(string str);
    private delegate void eProcPTxtDelegate(string str);
    private delegate void rProcPTxtDelegate(string str);
    private delegate void kProcPTxtDelegate(string str);
    /// <summary>
    /// Signatures used to run worker-thread updates of the log, progress bar and buttons on the UI
    /// thread through Invoke.
    /// </summary>
    private delegate void sProcPRGBDelegate(int P_fcnt);
    private delegate void pProcPRGBDelegate(int C_fcnt);
    private delegate void SetButtonChangeDDelegate(bool en);
    private delegate void SetButtonChangeCDelegate(bool en);
    private delegate void SetListDelegate(string str);
  
  
    //連続Download用追加DELEGATE
    private delegate void SetLogMsg(string str ,Color selCor ,Color selBackCor);
    /// <summary>
    /// Delegates for the repeated-download window's log and progress methods, called through Invoke
    /// from InfinityDownloadThread.
    /// </summary>
    private delegate void SetProgressInit(int maxNum);
    private delegate void SetProgressValue(int value);

         #endregion

        

    private System.Windows.Forms.Panel pnlCommand;
    private System.Windows.Forms.Label lblProgState;
    private System.Windows.Forms.Label lblSetting;
    private System.Windows.Forms.Label lblPort;
    private System.Windows.Forms.Label LblUserVersion;
    private System.Windows.Forms.Label LblModelName;
    private System.Windows.Forms.Button btnSetting;
    private System.Windows.Forms.GroupBox gpxDownloadData;
    private System.Windows.Forms.GroupBox gpxProgress;
    private System.Windows.Forms.GroupBox gpxComm;
    private System.Windows.Forms.Button btnSelectFile;
    private System.Windows.Forms.GroupBox gpxDownloadFile;
    private System.Windows.Forms.Button BtnDownload;
    private System.Windows.Forms.Button BtnDownloadCancel;
    private System.Windows.Forms.Button BtnClear;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.TextBox textIspFile;
    private System.Windows.Forms.ProgressBar ProcPRGB;
    private System.Windows.Forms.OpenFileDialog DlgOpenFile;
    private System.Windows.Forms.Button BtnLoopDownload;
}
}
