/*
 * Builds one shared test environment per process. App's static constructor moves the working
 * directory to the test assembly's folder and points application data at a per-run temp folder. It
 * also initialises the platform and starts a background STA thread that owns a hidden control and
 * runs a message loop. Every form access is marshalled onto that thread through App.Ui. A 100 ms
 * timer on that thread closes message boxes, records their text and passes other modal forms to
 * DialogHandler. MainWindow wraps DlgDownload on top of this, and AppTest makes each test class
 * trigger App's setup before its test body runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelvaVex;
using DeviceStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InfoSOSADL.Tests
{
    /// <summary>
    /// テスト全体の準備: 作業フォルダ（Config\ のある出力フォルダ）、アプリケーションデータの置き場所、
    /// プラットフォーム初期化、フォームを動かす UI スレッド
    /// </summary>
    public static class App
    {
        /// <summary>
        /// A GUID in "N" format gives 32 hex digits with no dashes, so parallel or repeated runs
        /// never share packages, appdata or device folders.
        /// </summary>
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "InfoSOSADL.Tests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set once from the UI thread's control; its handle is what makes Invoke run delegates on
        /// that thread.
        /// </summary>
        static Control _ui;
        /// <summary>
        /// Written by the timer on the UI thread and read by test threads, so both sides lock it.
        /// </summary>
        static readonly List<string> _messages = new List<string>();

        static App()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(App).Assembly.Location));
            // Set before DL_IniData or the platform is touched, so any application-data path they
            // derive from it lands inside Temp instead of the real user profile.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "appdata"));
            // インストーラが作るフォルダ
            Directory.CreateDirectory(Path.GetDirectoryName(DL_IniData.GetIniFilePath()));
            InfoSOSA_Platform.Platform.SoInit();
            // デバッガの下の .NET と同じく、コントロールを作ったスレッド以外からの操作を例外にする
            Control.CheckForIllegalCrossThreadCalls = true;
            // UI スレッドは型の初期化が終わるまで App の静的メンバに触れない
            ManualResetEvent ready = new ManualResetEvent(false);
            // Assigned on the new thread; reading it after ready.WaitOne sees the value because
            // the event orders the write before the read.
            Control ui = null;
            Thread t = new Thread(() =>
            {
                ui = new Control();
                // Reading Handle creates the window now, on this thread. Invoke needs an existing
                // handle and marshals to the thread that created it.
                IntPtr handle = ui.Handle;
                // Modal dialogs run nested loops on this same thread, so the timer keeps ticking
                // while ShowDialog blocks a test's Invoke.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => AnswerMessageBoxes();
                timer.Start();
                // Signalled before Application.Run, which has no main form and keeps looping; the
                // background flag lets the process exit anyway.
                ready.Set();
                Application.Run();
            });
            // WinForms controls and message boxes need a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            ready.WaitOne();
            _ui = ui;
        }

        /// <summary>静的コンストラクタを走らせる</summary>
        public static void Init()
        {
        }

        /// <summary>UI スレッドで実行する</summary>
        public static T Ui<T>(Func<T> f)
        {
            // Blocks until the delegate finishes on the UI thread; Invoke returns object, so the
            // result is cast back, and exceptions thrown inside reach the caller.
            return (T)_ui.Invoke(f);
        }

        public static void Ui(Action a)
        {
            _ui.Invoke(a);
        }

        /// <summary>開いたモーダルダイアログを操作する（true を返すと外す）</summary>
        public static Func<Form, bool> DialogHandler;

        /// <summary>表示されたメッセージボックスの本文（「はい」または OK で閉じた）</summary>
        public static List<string> Messages
        {
            // Returns a copy taken under the lock, so callers can enumerate it while the timer
            // keeps adding.
            get { lock (_messages) { return new List<string>(_messages); } }
        }

        /// <summary>
        /// 開いているメッセージボックスを「はい」/ OK で閉じ、本文を記録する
        /// </summary>
        static void AnswerMessageBoxes()
        {
            // A snapshot, because clicking a button closes the form and changes OpenForms during
            // the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                // Message boxes are recognised by type name; any other form reaches the handler
                // only while shown modally.
                if (!f.GetType().Name.Contains("MessageBox"))
                {
                    Func<Form, bool> handler = DialogHandler;
                    if (handler != null && f.Modal && handler(f))
                    {
                        // Cleared after the handler accepts a form, so one handler serves exactly
                        // one dialog; returning false keeps it for the next tick.
                        DialogHandler = null;
                    }
                    continue;
                }
                // If the private text field is absent, the window title is recorded instead.
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                lock (_messages)
                {
                    _messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
                }
                // Mono のメッセージボックスは YesClick / OkClick でボタンの押下を処理する
                string buttons = f.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f).ToString();
                // A button set whose name starts with "Yes" (YesNo, YesNoCancel) is answered with
                // YesClick, so "はい" is chosen; any other set, for example OKCancel, gets OkClick.
                MethodInfo click = f.GetType().GetMethod(buttons.StartsWith("Yes") ? "YesClick" : "OkClick", BindingFlags.NonPublic | BindingFlags.Instance);
                click.Invoke(f, new object[] { f, EventArgs.Empty });
            }
        }

        /// <summary>条件が成り立つまで待つ</summary>
        public static void WaitFor(Func<bool> cond, int seconds, string what)
        {
            // The condition is checked before any sleep, so an already-true condition returns at
            // once; otherwise it polls every 100 ms until the deadline fails the assert.
            DateTime limit = DateTime.Now.AddSeconds(seconds);
            while (!cond())
            {
                Assert.True(DateTime.Now < limit, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Searches public and non-public, instance and static members by name alone, so an
            // overloaded name makes GetMethod throw an ambiguity error.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static).Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(target);
        }

        /// <summary>
        /// パッケージ (.isp) を作る。リソースは (コード, サイズ, 種) で、内容は種から作る
        /// </summary>
        public static string MakePackage(string name, string modelCode, string modelName, string systemVersion, params int[][] resources)
        {
            string path = Path.Combine(Temp, "packages", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Disposing the archive writes the zip directory and closes the file stream, so the
            // package is complete only after this block.
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                // Each entry stream is closed before the next is created; create mode allows only
                // one open entry at a time.
                Action<string, byte[]> add = (n, b) => { using (Stream s = zip.CreateEntry(n).Open()) { s.Write(b, 0, b.Length); } };
                add("ModelCode.txt", Encoding.ASCII.GetBytes(modelCode));
                add("ModelName.txt", Encoding.UTF8.GetBytes(modelName));
                add("SystemVersion.txt", Encoding.ASCII.GetBytes(systemVersion));
                add("UserVersion.txt", Encoding.ASCII.GetBytes("1.00"));
                foreach (int[] r in resources)
                {
                    // r is {code, size, seed}. Each entry is a 12-byte header followed by size
                    // body bytes, where byte i is (i*7+seed)%251. For seed 0 that gives 0, 7, 14,
                    // …, and i=36 gives 252%251=1.
                    byte[] data = new byte[12 + r[1]];
                    for (int i = 0; i < r[1]; i++)
                    {
                        data[12 + i] = (byte)((i * 7 + r[2]) % 251);
                    }
                    // Header layout in machine byte order: code at offset 0, size at 4, and at 8
                    // the CRC-32 of the body only. The name is the code in 8 hex digits, so 0x10
                    // becomes "00000010.dat".
                    BitConverter.GetBytes(r[0]).CopyTo(data, 0);
                    BitConverter.GetBytes(r[1]).CopyTo(data, 4);
                    BitConverter.GetBytes(Device.Crc32(data, 12, r[1])).CopyTo(data, 8);
                    add(r[0].ToString("X8") + ".dat", data);
                }
            }
            return path;
        }

        /// <summary>LAN で 127.0.0.1 の TCP 51112 に立てたデバイス</summary>
        public static Device StartDevice(DeviceSettings settings)
        {
            // Each device gets its own fresh area folder under Temp.
            settings.AreaFolder = Path.Combine(Temp, "device-" + Guid.NewGuid().ToString("N"));
            Device device = new Device(settings);
            // Listens on loopback at a fixed port, matching the address UseLan stores.
            device.StartTcp(new IPEndPoint(IPAddress.Loopback, 51112));
            return device;
        }

        /// <summary>通信設定を LAN 127.0.0.1 にする</summary>
        public static void UseLan()
        {
            // Connecter 1 is the LAN choice (StartTests expects lblPort to read "LAN"); the
            // settings dialog stores 0 when a serial port is selected.
            DL_DataManage.getInstance().IniData.Connecter = 1;
            DL_DataManage.getInstance().IniData.IPAdress = "127.0.0.1";
        }
    }

    /// <summary>
    /// テストクラスの基底: テストメソッドが（JIT で DL_DataManage の初期化を起こす前に）App を初期化する
    /// </summary>
    public abstract class AppTest
    {
        protected AppTest()
        {
            // Empty call whose only effect is to run App's static constructor before the derived
            // test's method runs.
            App.Init();
        }
    }

    /// <summary>
    /// メインウィンドウ（DlgDownload）を UI スレッドで開いて操作する
    /// </summary>
    public class MainWindow
    {
        /// <summary>
        /// Created on the UI thread; with cross-thread checks on, its properties must be read and
        /// written through App.Ui.
        /// </summary>
        public readonly DlgDownload Form;

        public MainWindow()
        {
            // 前のウィンドウが閉じるときに消した展開先フォルダを作り直す
            Directory.CreateDirectory(DL_DataManage.getInstance().CompileDataFolder);
            // Show, not ShowDialog, so the Invoke returns and the test keeps control.
            Form = App.Ui(() => { DlgDownload f = new DlgDownload(""); f.Show(); return f; });
        }

        public T Control<T>(string name) where T : Control
        {
            // Only fetches the field reference; reading the control's properties still needs
            // App.Ui, as Text does.
            return App.Field<T>(Form, name);
        }

        public string Text(string control)
        {
            return App.Ui(() => Control<Control>(control).Text);
        }

        public void Invoke(string method, params object[] args)
        {
            App.Ui(() => App.Call(Form, method, args));
        }

        /// <summary>パッケージのパスを入力してボックスを離れる</summary>
        public void ChoosePackage(string path)
        {
            // Setting Text raises no Leave event, so the handler is called directly with null
            // sender and arguments.
            App.Ui(() => { Control<TextBox>("textIspFile").Text = path; App.Call(Form, "textIspFile_Leave", null, null); });
        }

        public List<string> Log()
        {
            return App.Ui(() => Control<ListView>("LstView").Items.Cast<ListViewItem>().Select(i => i.Text).ToList());
        }

        /// <summary>ダウンロードを押して、終わるまで待つ</summary>
        public List<string> Download(int seconds = 120)
        {
            Invoke("BtnDownload_Click", null, EventArgs.Empty);
            WaitDownloadEnd(seconds);
            return Log();
        }

        public void WaitDownloadEnd(int seconds)
        {
            // A null thread field means no download is running, so there is nothing to join.
            Thread t = App.Field<Thread>(Form, "thread");
            if (t != null)
            {
                // The timeout is in milliseconds; the default 120 seconds becomes 120000.
                Assert.True(t.Join(seconds * 1000), "download did not end");
            }
            // An empty round-trip that waits for calls the worker queued earlier on the UI thread
            // to run, before Log reads the list.
            App.Ui(() => 0);
        }

        public void Close()
        {
            // Skips Close when the form is already disposed, so calling this twice is harmless.
            App.Ui(() => { if (!Form.IsDisposed) { Form.Close(); } });
        }
    }
}
