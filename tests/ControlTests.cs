using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelvaVex;
using DeviceStub;
using Xunit;

namespace InfoSOSADL.Tests
{
    /// <summary>
    /// ダウンロード中止、ダウンロード中の「閉じる」、連続ダウンロード
    /// </summary>
    public class ControlTests : AppTest
    {
        const string IS7 = "0700000000000001";

        [Fact]
        public void CancelDuringTheWriteTellsTheDeviceAndBringsTheButtonsBack()
        {
            App.UseLan();
            Device device = App.StartDevice(new DeviceSettings { StepDelay = 1000 });
            MainWindow w = new MainWindow();
            try
            {
                w.ChoosePackage(App.MakePackage("cancel.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x600, 100, 0 }, new[] { 0x601, 100, 0 }, new[] { 0x602, 100, 0 }));
                w.Invoke("BtnDownload_Click", null, System.EventArgs.Empty);
                // Request 0x2532, labelled "write" here, shows that resource writing has begun, so
                // the cancel below lands mid-write.
                App.WaitFor(() => device.Requests.Contains(0x2532), 60, "write");
                Assert.False(App.Ui(() => w.Control<Button>("BtnDownload").Visible));
                w.Invoke("BtnDownloadCancel_Click", null, System.EventArgs.Empty);
                // Clicking cancel must raise the CFM_52_0001 confirmation, which App.Messages has
                // captured.
                Assert.Contains(MessageTable.GetMessage("CFM_52_0001"), App.Messages);
                w.WaitDownloadEnd(120);
                // Once the worker ends, the device must also have received request 0x2534,
                // labelled "write abort".
                App.WaitFor(() => device.Requests.Contains(0x2534), 30, "write abort");
                // A cancelled download must not end its log with the completion message
                // STR_52_0042.
                Assert.NotEqual(MessageTable.GetMessage("STR_52_0042"), w.Log().Last());
                Assert.True(App.Ui(() => w.Control<Button>("BtnDownload").Visible));
                Assert.False(App.Ui(() => w.Control<Button>("BtnDownloadCancel").Visible));
            }
            finally
            {
                w.Close();
                device.Stop();
            }
        }

        /// <summary>
        /// Repeats the same scenario for the Close button handler and for Form.Close, with a fresh
        /// device and window for each.
        /// </summary>
        [Fact]
        public void CloseDuringADownloadClosesWhenTheWorkerStops()
        {
            App.UseLan();
            // 「閉じる」と、タイトルバーで閉じる（Form.Close）
            foreach (System.Action<MainWindow> close in new System.Action<MainWindow>[] { x => x.Invoke("BtnCancel_Click", null, System.EventArgs.Empty), x => App.Ui(() => x.Form.Close()) })
            {
                Device device = App.StartDevice(new DeviceSettings { StepDelay = 1000 });
                MainWindow w = new MainWindow();
                try
                {
                    w.ChoosePackage(App.MakePackage("close.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x700, 100, 0 }, new[] { 0x701, 100, 0 }));
                    // The compile folder is read before downloading so that its removal can be
                    // checked after the window closes.
                    string folder = DL_DataManage.getInstance().CompileDataFolder;
                    w.Invoke("BtnDownload_Click", null, System.EventArgs.Empty);
                    App.WaitFor(() => device.Requests.Contains(0x2532), 60, "write");
                    close(w);
                    // Right after the close request the form must still exist, because closing
                    // waits for the download worker to stop.
                    Assert.False(App.Ui(() => w.Form.IsDisposed));
                    // The failure text carries the window's log to show where the download was
                    // when the wait timed out.
                    App.WaitFor(() => App.Ui(() => w.Form.IsDisposed), 120, "window closed: " + string.Join(" / ", w.Log()));
                    Assert.False(Directory.Exists(folder));
                    // After the close, the INI file must still hold the loopback LAN address.
                    Assert.Contains("IpAdress=127.0.0.1", File.ReadAllLines(DL_IniData.GetIniFilePath()));
                }
                finally
                {
                    device.Stop();
                }
            }
        }

        [Fact]
        public void LoopDownloadRepeatsTheListedPackagesUntilFinished()
        {
            App.UseLan();
            Device device = App.StartDevice(new DeviceSettings());
            string a = App.MakePackage("loop-a.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x800, 100, 0 });
            string b = App.MakePackage("loop-b.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x801, 100, 0 });
            // Download.txt in the working directory lists the package paths that the loop download
            // walks through, a first and b second.
            File.WriteAllLines("Download.txt", new[] { a, b });
            MainWindow w = new MainWindow();
            try
            {
                // The loop button is hidden in the window, so its handler is invoked directly.
                Assert.False(App.Ui(() => w.Control<Button>("BtnLoopDownload").Visible));
                w.Invoke("BtnLoopDownload_Click", null, System.EventArgs.Empty);
                BelvaVex.View.DlgInfinitydownload loop = App.Field<BelvaVex.View.DlgInfinitydownload>(w.Form, "_InfiDownloadDlg");
                RichTextBox log = App.Field<RichTextBox>(loop, "DownloadLog");
                string done = MessageTable.GetMessage("STR_52_0042");
                // Waits for at least two completion lines, one for each listed package, since the
                // loop keeps repeating the list.
                App.WaitFor(() => App.Ui(() => log.Lines.Count(l => l.EndsWith(done)) >= 2), 170, "two downloads");
                Assert.Contains("「loop-a.isp」" + done, App.Ui(() => log.Lines));
                Assert.Contains("「loop-b.isp」" + done, App.Ui(() => log.Lines));
                // loop-b.isp に無い 0x800 は削除される
                Assert.Equal(new[] { 0x801 }, device.AreaCodes());
                App.Ui(() => loop.ExitBtn.PerformClick());
                // Exiting the loop dialog must clear the window's reference to it.
                Assert.Null(App.Field<BelvaVex.View.DlgInfinitydownload>(w.Form, "_InfiDownloadDlg"));
            }
            finally
            {
                // Removed so the list file does not feed other tests.
                File.Delete("Download.txt");
                w.Close();
                device.Stop();
            }
        }
    }
}
