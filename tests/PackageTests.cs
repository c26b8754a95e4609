/*
 * Tests package selection in the main window. The first test builds a zip package, enters its
 * path, and checks the stored model code, the shown name and user version, the title suffix, the
 * enabled Download button and the extracted .dat files. It then enters a non-package file and
 * expects Download disabled and those files removed. The second test checks that FirmwareSelector
 * resolves a firmware item through Models.xml by model name and item name.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelvaVex;
using Xunit;

namespace InfoSOSADL.Tests
{
    /// <summary>
    /// パッケージの選択: IsPackUtil の代替で展開し、機種名・ユーザバージョン・タイトルを表示する
    /// </summary>
    public class PackageTests : AppTest
    {
        [Fact]
        public void APackageIsUnpackedAndEnablesDownload()
        {
            // 機種コードの下位ワードの最上位ビットが立っていても、そのまま読む
            string isp = App.MakePackage("選択.isp", "0700000080000001", "IS7-A100", "2.0.0.0", new[] { 0x10, 100, 0 }, new[] { 0x11, 50, 1 });
            MainWindow w = new MainWindow();
            try
            {
                w.ChoosePackage(isp);
                Assert.Equal("0700000080000001", App.Field<string>(w.Form, "sModelCode"));
                // Trailing NULs are trimmed before comparing, so padded label text still matches.
                Assert.Equal("IS7-A100", w.Text("LblModelName").TrimEnd('\0'));
                Assert.Equal("1.00", w.Text("LblUserVersion").TrimEnd('\0'));
                Assert.True(App.Ui(() => w.Control<Button>("BtnDownload").Enabled));
                Assert.EndsWith(" - 選択.isp", App.Ui(() => w.Form.Text));
                string folder = DL_DataManage.getInstance().CompileDataFolder;
                Assert.Equal(new[] { "00000010.dat", "00000011.dat" }, Directory.GetFiles(folder, "*.dat").Select(Path.GetFileName).OrderBy(n => n));

                // パッケージでないファイルではダウンロードできない
                string notIsp = Path.Combine(App.Temp, "packages", "not.isp");
                File.WriteAllText(notIsp, "not a package");
                w.ChoosePackage(notIsp);
                Assert.False(App.Ui(() => w.Control<Button>("BtnDownload").Enabled));
                // The files from the previous package must be gone, not just the button disabled.
                Assert.Empty(Directory.GetFiles(folder, "*.dat"));
            }
            finally
            {
                w.Close();
            }
        }

        [Fact]
        public void TheRuntimeIsFoundThroughModelsXml()
        {
            string folder = Path.Combine(App.Temp, "fw", "Firmware");
            Directory.CreateDirectory(Path.Combine(folder, "IS7_common"));
            File.WriteAllText(Path.Combine(folder, "Models.xml"),
                "<models><model name=\"IS9-B\"><item name=\"Runtime\" file=\"x.bin\" version=\"1\"/></model>" +
                "<model name=\"IS7-A100\"><item name=\"Boot\" file=\"b.bin\" version=\"9\"/><item name=\"Runtime\" file=\"IS7_common\\is7_runtime.bin\" version=\"2.6.0.2\"/></model></models>");
            // IS9-B also has a Runtime item, so the right file is found only if the model is
            // matched by name first.
            isfw_item item = new FirmwareSelector(folder).FindModel("IS7-A100").FindItem("Runtime");
            Assert.Equal("IS7_common\\is7_runtime.bin", item.file);
            Assert.Equal("2.6.0.2", item.Version);
            // A model name absent from Models.xml gives null rather than an exception.
            Assert.Null(new FirmwareSelector(folder).FindModel("IS7-A200"));
        }
    }
}
