/*
 * Tests the serial settings dialog and the persistence of settings in the INI file. OpenSettings
 * installs a one-shot DialogHandler and clicks the settings button; the UI timer hands the modal
 * DlgSetComPC to the handler, which queues the test's actions on the dialog. The first test checks
 * that Select stores port, baud rate and parity and updates the main window labels, and that a
 * missing port or Cancel leaves the stored values unchanged. The second test checks that closing
 * the window creates and writes the INI file, that saving keeps unrelated sections and lines and
 * leaves one IpAdress entry, and that SaveIni returns false when the file cannot be written.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelvaVex;
using Xunit;

namespace InfoSOSADL.Tests
{
    /// <summary>
    /// 通信設定ダイアログと、INI ファイル（KERNEL32 の代替）への保存
    /// </summary>
    public class SettingsTests : AppTest
    {
        static DL_IniData Ini
        {
            get { return DL_DataManage.getInstance().IniData; }
        }

        /// <summary>設定ボタンでダイアログを開き、handler で操作する</summary>
        static void OpenSettings(MainWindow w, System.Action<DlgSetComPC> handler)
        {
            // Any other modal form returns false, so the handler stays installed until the
            // settings dialog itself appears.
            App.DialogHandler = f =>
            {
                DlgSetComPC dlg = f as DlgSetComPC;
                if (dlg == null)
                {
                    return false;
                }
                // ダイアログの中でメッセージボックスが開くので、タイマーの外で操作する
                dlg.BeginInvoke((System.Action)(() => handler(dlg)));
                return true;
            };
            // The assertions that follow rely on this call returning only after the dialog has
            // been handled and closed.
            w.Invoke("btnSetting_Click", null, System.EventArgs.Empty);
        }

        [Fact]
        public void SelectStoresTheChoiceAndCancelOrNoPortChangesNothing()
        {
            // Starting from LAN makes the switch to a serial port visible as Connecter becoming 0.
            Ini.Connecter = 1;
            Ini.IPAdress = "127.0.0.1";
            MainWindow w = new MainWindow();
            try
            {
                OpenSettings(w, d =>
                {
                    ComboBox port = App.Field<ComboBox>(d, "CmbPort");
                    // A fake port is added so the test needs no real serial device.
                    port.Items.Add("/dev/ttyTEST");
                    port.SelectedItem = "/dev/ttyTEST";
                    // Index 2 shows as 57600bps and parity 1 as 偶数, as the label check below
                    // expects.
                    App.Field<ComboBox>(d, "cmbBaudRate").SelectedIndex = 2;
                    App.Field<ComboBox>(d, "cmbParity").SelectedIndex = 1;
                    App.Field<Button>(d, "btnSelect").PerformClick();
                });
                Assert.Equal(0, Ini.Connecter);
                Assert.Equal("/dev/ttyTEST", Ini.Port);
                Assert.Equal(2, Ini.Baudrate);
                Assert.Equal(1, Ini.Parity);
                Assert.Equal("/dev/ttyTEST", w.Text("lblPort"));
                Assert.Equal("57600bps , 偶数", w.Text("lblSetting"));

                // ポートが無いと ERR_50_0001 を出して何も保存しない
                OpenSettings(w, d =>
                {
                    App.Field<ComboBox>(d, "CmbPort").SelectedIndex = -1;
                    // Baud index 4 is chosen only to prove nothing is saved; after the error box
                    // is answered, Cancel closes the dialog and Baudrate stays 2.
                    App.Field<ComboBox>(d, "cmbBaudRate").SelectedIndex = 4;
                    App.Field<Button>(d, "btnSelect").PerformClick();
                    App.Field<Button>(d, "btnCancel").PerformClick();
                });
                Assert.Contains(MessageTable.GetMessage("ERR_50_0001"), App.Messages);
                Assert.Equal(2, Ini.Baudrate);

                // キャンセルは何も変えない
                OpenSettings(w, d =>
                {
                    App.Field<ComboBox>(d, "cmbBaudRate").SelectedIndex = 5;
                    App.Field<Button>(d, "btnCancel").PerformClick();
                });
                Assert.Equal(2, Ini.Baudrate);
                Assert.Equal("57600bps , 偶数", w.Text("lblSetting"));
            }
            finally
            {
                w.Close();
            }
        }

        [Fact]
        public void ClosingTheWindowSavesTheSettingsForTheNextStart()
        {
            // Config フォルダが無くても、閉じるときに作って保存する
            Assert.True(Ini.DeleteIni());
            // The second delete returns false, showing the INI file is absent before the window
            // opens.
            Assert.False(Ini.DeleteIni());
            MainWindow w = new MainWindow();
            Ini.Connecter = 1;
            Ini.IPAdress = "127.0.0.2";
            Ini.Baudrate = 3;
            w.Close();
            // A fresh instance reads from disk, proving the values were written when the window
            // closed.
            DL_IniData next = new DL_IniData();
            Assert.Equal(1, next.Connecter);
            Assert.Equal("127.0.0.2", next.IPAdress);
            Assert.Equal(3, next.Baudrate);
            // 他の行とセクションを残したまま書き換える
            string ini = DL_IniData.GetIniFilePath();
            // Puts another section in front of the existing content, so the save must rewrite in
            // place without dropping it or duplicating its own key.
            File.WriteAllText(ini, "[Other]\r\nPort=X\r\n" + File.ReadAllText(ini));
            next.IPAdress = "127.0.0.3";
            Assert.True(next.SaveIni());
            Assert.Equal("127.0.0.3", new DL_IniData().IPAdress);
            Assert.Contains("Port=X", File.ReadAllLines(ini));
            Assert.Single(File.ReadAllLines(ini), l => l.StartsWith("IpAdress="));

            // 書き込めなければ false
            File.Delete(ini);
            // A directory at the INI path makes the write fail; finally removes it so later tests
            // can save again.
            Directory.CreateDirectory(ini);
            try
            {
                Assert.False(next.SaveIni());
            }
            finally
            {
                Directory.Delete(ini);
            }
        }
    }
}
