/*
 * Starts the application. After enabling visual styles it looks for another running process
 * started from the same executable file. If one exists, it brings that window to the front and
 * exits instead of starting a second copy. Otherwise it registers handlers for UI-thread and
 * unhandled exceptions, initializes the platform object and runs the download dialog as the main
 * form. Both handlers end in ShowErrorMessage, which shows a fixed error message and ends the
 * process with exit code 1.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Resources;

namespace BelvaVex
{
    /// <summary>
    /// DLDLソフト、メイン処理
    /// </summary>
    /// <remarks></remarks>
    static class Program
    {
        public static string strAppConstName = "InfoSOSADL";
        public static string TAG_ROOT = "builders";
        public static string TAG_BUILDER = "builder";
        public static string ATT_VERSION = "version";

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        private const int SW_RESTORE = 9; // 画面を元の大きさに戻す

        /// <summary>
        /// メイン エントリ ポイント
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // VisualStyles 使用するよう設定
            Application.EnableVisualStyles();
            // Must be called before any window is created, so it comes before the single-instance
            // check and the main form.
            Application.SetCompatibleTextRenderingDefault(false);

            // 同じファイルから起動したプロセスがあれば、そのウィンドウを前面に出して終了する
            Process prevProcess = GetPreviousProcess();
            // The exception handlers are not registered yet at this point, so failures in the
            // process lookup do not go through ShowErrorMessage.
            if (prevProcess != null)
            {
                WakeupWindow(prevProcess.MainWindowHandle);
                return;
            }

            // 例外ハンドラの登録
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // Covers exceptions on other threads or outside the message loop, which
            // ThreadException does not catch.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

            // SO初期化
            InfoSOSA_Platform.Platform.SoInit();

            Application.Run(new DlgDownload(""));
        }

        /// <summary>
        /// 起動のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowErrorMessage(e.Exception, "Application_ThreadException");
        }

        /// <summary>
        /// 起動のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be an object that is not an Exception, and in that case no
            // message is shown.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                ShowErrorMessage(ex, "Application_UnhandledException");
            }
        }

        /// <summary>
        /// エラーダイアログ表示
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="extraMessage"></param>
        public static void ShowErrorMessage(Exception ex, string extraMessage)
        {
            String msg = MessageTable.GetMessage("ERR_00_0002");
            MessageBox.Show(msg, "", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Exiting here ends the process once the user closes the message box, so neither
            // handler ever returns control to the message loop.
            System.Environment.Exit(1);
        }

        /// <summary>
        /// 該当プロセスを最前面に表示する
        /// </summary>
        /// <param name="hWnd">該当プロセスのウィンドウハンドル</param>
        public static void WakeupWindow(IntPtr hWnd)
        {
            // SW_RESTORE returns a minimized window to its previous size before it is activated.
            // ShowWindowAsync posts the request without waiting for the other process.
            if (IsIconic(hWnd))
            {
                // 画面を元の大きさに戻す
                ShowWindowAsync(hWnd, SW_RESTORE);
            }

            // アクティブにする
            SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// 起動中のプロセスを取得　最初のプロセスが返される
        /// </summary>
        /// <returns>起動中のプロセスがない場合はnull</returns>
        public static Process GetPreviousProcess()
        {
            // 現在のプロセスを取得
            Process curProcess = Process.GetCurrentProcess();
            // 同じ名前のプロセスをすべて取得
            Process[] allProcesses = Process.GetProcessesByName(
                                            curProcess.ProcessName);
            // 自分自身のプロセスIDは無視して、
            // 同じファイル名のプロセスがないか探す
            foreach (Process checkProcess in allProcesses)
            {
                // Processes with the same name are compared by full executable path, ignoring
                // case, so a copy started from another folder does not count as a previous
                // instance. The first match is returned.
                if (checkProcess.Id != curProcess.Id)
                {
                    // プロセスのフルパス名を比較して、
                    // 同じファイルから起動されたか調べる
                    if (string.Compare(
                        checkProcess.MainModule.FileName,
                        curProcess.MainModule.FileName, true) ==
                        0)
                    {
                        // 同じフルパス名のプロセスを見つけた
                        return checkProcess;
                    }
                }
            }
            //同じファイル名のプロセスが見つからなかった
            return null;
        }
    }
}
