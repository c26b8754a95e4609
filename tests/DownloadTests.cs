using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelvaVex;
using DeviceStub;
using Xunit;

namespace InfoSOSADL.Tests
{
    /// <summary>
    /// ダウンロード: デバイスのスタンドインを相手に、プログラム自身のスレッドで行う
    /// </summary>
    public class DownloadTests : AppTest
    {
        const string IS7 = "0700000000000001";
        /// <summary>
        /// Completion message that the last log line of each successful download must equal.
        /// </summary>
        static string Done
        {
            get { return MessageTable.GetMessage("STR_52_0042"); }
        }

        [Fact]
        public void LanDownloadSendsOnlyNewAndChangedResourcesAndDeletesTheRest()
        {
            App.UseLan();
            Device device = App.StartDevice(new DeviceSettings());
            MainWindow w = new MainWindow();
            try
            {
                // Each int triple holds a resource code, a size, and a third value; changing that
                // value alone makes the resource count as changed, as the lan2 step below shows.
                w.ChoosePackage(App.MakePackage("lan1.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x100, 5000, 0 }, new[] { 0x101, 80000, 0 }, new[] { 0x102, 300, 0 }));
                List<string> log = w.Download();
                Assert.Equal(Done, log.Last());
                Assert.Contains(MessageTable.GetMessage("STR_52_0040"), log);
                // All three resources are new to the empty area, so all three are received.
                Assert.Equal(3, device.ReceivedResources);
                // A finished download leaves the progress bar at its maximum.
                Assert.Equal(App.Ui(() => w.Control<ProgressBar>("ProcPRGB").Maximum), App.Ui(() => w.Control<ProgressBar>("ProcPRGB").Value));

                // 同じパッケージの2回目は何も送らない
                Assert.Equal(Done, w.Download().Last());
                // Downloading the same package again sends nothing, so the count stays at 3.
                Assert.Equal(3, device.ReceivedResources);

                // 変わったものと新しいものだけを送り、無くなったものを削除する
                w.ChoosePackage(App.MakePackage("lan2.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x100, 5000, 0 }, new[] { 0x101, 80000, 9 }, new[] { 0x103, 700, 0 }));
                Assert.Equal(Done, w.Download().Last());
                // 3 + 2 = 5: 0x101 is resent because its third value went from 0 to 9, and 0x103
                // is new, while the unchanged 0x100 is skipped.
                Assert.Equal(5, device.ReceivedResources);
                // Sorted before comparing, since the order AreaCodes returns is not relied on;
                // 0x102, which lan2 lacks, must be gone.
                Assert.Equal(new[] { 0x100, 0x101, 0x103 }, device.AreaCodes().OrderBy(c => c));
            }
            finally
            {
                w.Close();
                device.Stop();
            }
        }

        [Fact]
        public void SerialDownloadWithAutomaticSpeed()
        {
            string dir = Path.Combine(App.Temp, "serial");
            Directory.CreateDirectory(dir);
            string devicePath = Path.Combine(dir, "ttyDEV"), hostPath = Path.Combine(dir, "ttyUSB0");
            // socat links two raw pseudo-terminals, so the device on one end and the program on
            // the other talk as over a serial cable.
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + devicePath + " pty,raw,echo=0,link=" + hostPath);
            // Both link paths must exist before either side opens them.
            App.WaitFor(() => File.Exists(devicePath) && File.Exists(hostPath), 10, "socat");
            DeviceSettings settings = new DeviceSettings { AreaFolder = Path.Combine(dir, "area") };
            // Built directly rather than with App.StartDevice, so that it listens only on the
            // serial end.
            Device device = new Device(settings);
            device.StartSerial(devicePath);
            DL_IniData ini = DL_DataManage.getInstance().IniData;
            ini.Connecter = 0;
            ini.Port = hostPath;
            // Baudrate 0 goes with the automatic speed named in the test; the first log line is
            // expected to report 115200 below.
            ini.Baudrate = 0;
            ini.Parity = 0;
            MainWindow w = new MainWindow();
            try
            {
                w.ChoosePackage(App.MakePackage("serial.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x200, 40000, 0 }, new[] { 0x201, 100, 0 }));
                List<string> log = w.Download();
                Assert.Equal(MessageTable.GetMessage("STR_52_0039") + " (115200)", log.First());
                Assert.Equal(Done, log.Last());
                Assert.Equal(new[] { 0x200, 0x201 }, device.AreaCodes().OrderBy(c => c));
            }
            finally
            {
                w.Close();
                socat.Kill();
            }
        }

        [Fact]
        public void DeviceOfAnotherSeriesOrSystemVersionIsRefused()
        {
            App.UseLan();
            string isp = App.MakePackage("refused.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x300, 100, 0 });
            // One device has another model code and the other the system version 2.1.0, while the
            // package names the model IS7-A100 and version 2.0.0.0.
            foreach (DeviceSettings settings in new[] { new DeviceSettings { ModelCode = 0x0900000000000001 }, new DeviceSettings { SystemVersion = new[] { 2, 1, 0 } } })
            {
                Device device = App.StartDevice(settings);
                MainWindow w = new MainWindow();
                try
                {
                    w.ChoosePackage(isp);
                    List<string> log = w.Download();
                    // A model code mismatch must log ERR_52_0003, and a system version mismatch
                    // ERR_52_0002.
                    string expected = MessageTable.GetMessage(settings.ModelCode != 0x0700000000000001 ? "ERR_52_0003" : "ERR_52_0002");
                    Assert.Contains(log, l => l.StartsWith(expected));
                    Assert.Equal(MessageTable.GetMessage("ERR_52_0009"), log.Last());
                    // A refused device must receive no resource at all.
                    Assert.Equal(0, device.ReceivedResources);
                }
                finally
                {
                    w.Close();
                    device.Stop();
                }
            }
        }

        [Fact]
        public void ResourceThatDoesNotFitMakesTheDeviceEraseAndDownloadAgain()
        {
            App.UseLan();
            // With a capacity of 100000, the 60000 bytes of fit1 plus the 70000 of fit2 make
            // 130000, which does not fit unless the area is erased first.
            Device device = App.StartDevice(new DeviceSettings { Capacity = 100000 });
            MainWindow w = new MainWindow();
            try
            {
                w.ChoosePackage(App.MakePackage("fit1.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x400, 60000, 0 }));
                Assert.Equal(Done, w.Download().Last());
                w.ChoosePackage(App.MakePackage("fit2.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x401, 70000, 0 }));
                List<string> log = w.Download();
                // Both STR_55_0008 and STR_54_0002 must appear in the log of the download that had
                // to erase and retry.
                Assert.Contains(MessageTable.GetMessage("STR_55_0008"), log);
                Assert.Contains(MessageTable.GetMessage("STR_54_0002"), log);
                Assert.Equal(Done, log.Last());
                // Only fit2's resource remains, so the erase removed 0x400.
                Assert.Equal(new[] { 0x401 }, device.AreaCodes());
            }
            finally
            {
                w.Close();
                device.Stop();
            }
        }

        [Fact]
        public void AFailedDeleteListIsNotHiddenByTheNextOne()
        {
            App.UseLan();
            // パッケージに無い 201 件は 200 件と 1 件の削除リストで送られ、デバイスは 200 件のリストを NACK する
            string area = Path.Combine(App.Temp, "device-delete");
            Directory.CreateDirectory(area);
            // 0x1000 to 0x10C8 inclusive is 0xC9 = 201 area entries, none of them in the package.
            for (int code = 0x1000; code <= 0x10C8; code++)
            {
                // Each file is named by its code in eight hex digits and holds the ints code, 0, 0
                // as BitConverter bytes.
                File.WriteAllBytes(Path.Combine(area, code.ToString("X8") + ".dat"), new[] { code, 0, 0 }.SelectMany(System.BitConverter.GetBytes).ToArray());
            }
            // MaxDeleteList = 100 makes the device refuse the 200-entry delete list; it is built
            // directly so that it uses the prefilled area folder.
            Device device = new Device(new DeviceSettings { AreaFolder = area, MaxDeleteList = 100 });
            device.StartTcp(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 51112));
            MainWindow w = new MainWindow();
            try
            {
                w.ChoosePackage(App.MakePackage("delete.isp", IS7, "IS7-A100", "2.0.0.0", new[] { 0x900, 100, 0 }));
                // Given a longer wait than the default, because the download deletes, fails,
                // erases and starts again.
                List<string> log = w.Download(180);
                // 失敗を受けてデバイスの領域を消去し、やり直す
                Assert.Contains(MessageTable.GetMessage("STR_54_0002"), log);
                Assert.Equal(Done, log.Last());
                // After the retry, only the package's 0x900 is left in the area.
                Assert.Equal(new[] { 0x900 }, device.AreaCodes());
            }
            finally
            {
                w.Close();
                device.Stop();
            }
        }

        [Fact]
        public void RuntimeBesideThePackageIsSentWhenItsVersionDiffers()
        {
            App.UseLan();
            // 2桁の部分を持つ 2.10.0.0 も最小バージョン 2.6.0.1 以上
            Device device = App.StartDevice(new DeviceSettings { RuntimeVersion = "2.10.0.0" });
            // The package sits in its own rt folder, so the Firmware folder made beside it belongs
            // to this test alone.
            string isp = App.MakePackage(Path.Combine("rt", "runtime.isp"), IS7, "IS7-A100", "2.0.0.0", new[] { 0x500, 100, 0 });
            string fw = Path.Combine(Path.GetDirectoryName(isp), "Firmware");
            Directory.CreateDirectory(Path.Combine(fw, "IS7_common"));
            File.WriteAllText(Path.Combine(fw, "Models.xml"), "<models><model name=\"IS7-A100\"><item name=\"Runtime\" file=\"IS7_common\\is7_runtime.bin\" version=\"2.6.0.2\"/></model></models>");
            File.WriteAllBytes(Path.Combine(fw, "IS7_common", "is7_runtime.bin"), Enumerable.Range(0, 70000).Select(i => (byte)(i % 13)).ToArray());
            MainWindow w = new MainWindow();
            try
            {
                // 参照ボタンのファイルダイアログでパッケージを選ぶ
                OpenFileDialog dialog = App.Field<OpenFileDialog>(w.Form, "DlgOpenFile");
                // When the file dialog opens, this queues onto its thread a step that types the
                // package path into the dialog's private file name box and clicks its open button,
                // both reached by reflection.
                App.DialogHandler = f =>
                {
                    // BeginInvoke lets the dialog finish opening before the step runs on its
                    // thread.
                    f.BeginInvoke((System.Action)(() =>
                    {
                        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                        ((Control)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(dialog)).Text = isp;
                        ((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(dialog)).PerformClick();
                    }));
                    return true;
                };
                w.Invoke("btnSelectFile_Click", null, System.EventArgs.Empty);
                Assert.Equal(isp, w.Text("textIspFile"));
                // Choosing the package must also have found the runtime listed in the Firmware
                // folder beside it.
                Assert.True(App.Field<bool>(w.Form, "runtimeFileExist"));
                List<string> log = w.Download(180);
                Assert.Contains(MessageTable.GetMessage("STR_52_0050"), log);
                Assert.Equal(Done, log.Last());
                // The runtime is written to the device exactly once.
                Assert.Equal(1, device.WrittenRuntimes);
            }
            finally
            {
                w.Close();
                device.Stop();
            }
        }
    }
}
