using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BelvaVex
{
    /// <summary>
    /// Firmware フォルダの Models.xml から機種ごとのファイルを選ぶ
    /// </summary>
    /// <remarks>
    /// Models.xml の形式（file は Firmware フォルダからの相対パス）:
    /// &lt;models&gt;
    ///   &lt;model name="IS7-A100"&gt;
    ///     &lt;item name="Runtime" file="IS7_common\is7_runtime.bin" version="2.6.0.2"/&gt;
    ///   &lt;/model&gt;
    /// &lt;/models&gt;
    /// </remarks>
    public class FirmwareSelector
    {
        /// <summary>
        /// 機種一覧
        /// </summary>
        private List<isfw_model> _models = new List<isfw_model>();

        /// <summary>
        /// コンストラクタ（Models.xml を読み込む）
        /// </summary>
        /// <param name="firmwareFolder">Firmware フォルダ</param>
        public FirmwareSelector(string firmwareFolder)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(firmwareFolder, "Models.xml"));
            foreach (XmlElement model in doc.SelectNodes("/models/model"))
            {
                _models.Add(new isfw_model(model));
            }
        }

        /// <summary>
        /// 機種名から機種情報を取得する
        /// </summary>
        /// <param name="modelName">機種名</param>
        /// <returns>機種情報、無い場合はnull</returns>
        public isfw_model FindModel(string modelName)
        {
            return _models.Find(m => m.name == modelName);
        }
    }

    /// <summary>
    /// Models.xml の機種情報
    /// </summary>
    public class isfw_model
    {
        public string name;
        private List<isfw_item> _items = new List<isfw_item>();

        public isfw_model(XmlElement model)
        {
            name = model.GetAttribute("name");
            foreach (XmlElement item in model.SelectNodes("item"))
            {
                _items.Add(new isfw_item(item));
            }
        }

        /// <summary>
        /// 項目名からファイル情報を取得する
        /// </summary>
        /// <param name="itemName">項目名（"Runtime" など）</param>
        /// <returns>ファイル情報、無い場合はnull</returns>
        public isfw_item FindItem(string itemName)
        {
            return _items.Find(i => i.name == itemName);
        }
    }

    /// <summary>
    /// Models.xml のファイル情報
    /// </summary>
    public class isfw_item
    {
        public string name;
        /// <summary>
        /// Firmware フォルダからの相対パス
        /// </summary>
        public string file;
        public string Version;

        public isfw_item(XmlElement item)
        {
            name = item.GetAttribute("name");
            file = item.GetAttribute("file");
            Version = item.GetAttribute("version");
        }
    }
}
