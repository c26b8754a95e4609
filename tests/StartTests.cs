/*
 * Tests start-up and message text. The first test opens the main window from a foreign working
 * directory with the message caches cleared, then checks that the title and captions come from the
 * message files and that the saved LAN link is shown. The second test checks that the log list
 * raises SelectedIndexChanged for both selection and deselection, and MouseClick for right clicks
 * and for left clicks with nothing selected. The third checks that every message id the code uses
 * resolves, and that the progress marker has the length the progress-line check relies on.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelvaVex;
using Xunit;

namespace InfoSOSADL.Tests
{
    /// <summary>
    /// 起動: メインウィンドウの文字列が CSV から読まれ、保存された通信設定が表示される
    /// </summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void MainWindowShowsTextsFromConfigAndTheSavedLink()
        {
            // Expected to show as "LAN" with the address as the setting text.
            App.UseLan();
            // 出力フォルダ以外の作業フォルダから起動しても、exe の横の Config\ から読む
            string cwd = Directory.GetCurrentDirectory();
            // Clearing MessageTable's static caches stops the window's lookups from being served
            // by entries loaded while the working directory was still the output folder.
            Directory.SetCurrentDirectory(App.Temp);
            foreach (string table in new[] { "msgHash", "resHash" })
            {
                ((Hashtable)typeof(MessageTable).GetField(table, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
            MainWindow w = new MainWindow();
            // Restored right after creation, since other tests rely on the output folder as
            // working directory.
            Directory.SetCurrentDirectory(cwd);
            try
            {
                Assert.Equal("InfoSOSA ダウンロード " + CommonUtil.GetVersionFullString(), App.Ui(() => w.Form.Text));
                Assert.Equal("ダウンロード", w.Text("BtnDownload"));
                Assert.Equal("参照", w.Text("btnSelectFile"));
                Assert.Equal("LAN", w.Text("lblPort"));
                Assert.Equal("127.0.0.1", w.Text("lblSetting"));
                // No package has been chosen yet, so Download starts disabled.
                Assert.False(App.Ui(() => w.Control<Button>("BtnDownload").Enabled));
            }
            finally
            {
                w.Close();
            }
        }

        [Fact]
        public void TheLogListRaisesItsEventsForDeselectionAndEveryClick()
        {
            MainWindow w = new MainWindow();
            try
            {
                ListView list = w.Control<ListView>("LstView");
                int selections = 0, clicks = 0;
                // Adds one log row, giving Items[0] for the selection changes below.
                w.Invoke("SetListView", "a");
                App.Ui(() =>
                {
                    list.SelectedIndexChanged += (s, e) => selections++;
                    list.MouseClick += (s, e) => clicks++;
                    // Selecting and then deselecting must each raise SelectedIndexChanged, for a
                    // count of 2.
                    list.Items[0].Selected = true;
                    list.Items[0].Selected = false;
                    // 右クリックと、選択の無いときの左クリック
                    App.Call(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                    App.Call(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                });
                Assert.Equal(2, selections);
                Assert.Equal(2, clicks);
            }
            finally
            {
                w.Close();
            }
        }

        [Fact]
        public void EveryMessageTheCodeAsksForIsInTheMessageFile()
        {
            foreach (string id in new[] { "CFM_52_0001", "ERR_00_0002", "ERR_50_0000", "ERR_50_0001", "ERR_52_0000", "ERR_52_0002", "ERR_52_0003",
                                          "ERR_52_0005", "ERR_52_0006", "ERR_52_0008", "ERR_52_0009", "ERR_52_0010", "ERR_52_0011", "ERR_52_0025",
                                          "ERR_52_0026", "FILTER_54_0000", "STR_00_0009", "STR_50_0001", "STR_50_0002", "STR_52_0001", "STR_52_0010",
                                          "STR_52_0039", "STR_52_0040", "STR_52_0042", "STR_52_0050", "STR_52_0051", "STR_54_0002", "STR_55_0000",
                                          "STR_55_0008", "STR_60_0009" })
            {
                // A result containing "unknown" is treated as an id missing from the message file.
                Assert.DoesNotContain("unknown", MessageTable.GetMessage(id));
            }
            // 進捗行の判定は STR_54_0000 がちょうど8文字であることに依る
            Assert.Equal(8, MessageTable.GetMessage("STR_54_0000").Length);
            // Parity 1 must read 偶数, the same text the settings label shows.
            Assert.Equal("偶数", CommonUtil.GetParityString(1));
        }
    }
}
