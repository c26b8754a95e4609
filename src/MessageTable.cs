/*
 * Lazily loads localized text tables from CSV files in the Config folder next to this assembly and
 * answers lookups from them. GetMessage reads a table keyed by message id, and GetResString reads
 * a second table keyed by a composite of resource key, id and number. Each table is loaded the
 * first time a lookup finds it empty, so a file that fails to load or holds no usable rows is read
 * again on the next call. A missing message comes back as a placeholder naming the id, and a
 * missing resource comes back as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Xml;
using System.Collections;

namespace BelvaVex
{
    /// <summary>
    /// メッセージテーブルのクラス
    /// CSVファイルからメッセージ情報(使用言語情報)を取得する
    /// </summary>
    public static class MessageTable
    {
        /// <summary>
        /// This placeholder is returned for a message id with no entry, and {0} receives the id.
        /// </summary>
        const string UNKNOWN_MSG = "unknown stings. ID = {0}";
        const string UNKNOWN_RES = "unknown stings. KEY = {0}, ID = {1}";

        public const string KEY_COMMON = "Common";
        public const string KEY_PROPERTY = "Property";
        public const string KEY_TYPES = "Types";
        /// <summary>
        /// Both file paths are relative to the assembly's folder, and each lookup method combines
        /// its path with that folder.
        /// </summary>
        public const string MESSAGE_FILE = @"Config\MessageDL.csv";
        public const string OBJECT_RES_FILE = @"Config\ObjectResourceDL.csv";
        /// <summary>
        /// Maps a message id to its text and is filled from MESSAGE_FILE or from XML records.
        /// </summary>
        static Hashtable msgHash = new Hashtable();

        /// <summary>
        /// メッセージ情報の取得メソッド
        /// </summary>
        /// <param name="id">
        /// 取得する表示文字列のID</param>
        /// <returns>
        /// 取得した表示文字列</returns>
        public static string GetMessage(string id)
        {
            string str = "";

            try
            {
                // The file is read only while the table is empty, so once any row has loaded,
                // later calls never reload it.
                if (msgHash.Count <= 0)
                {
                    // The path is built from this assembly's folder (the install folder), so it
                    // resolves whatever the current directory is.
                    string fileName = Path.Combine(Path.GetDirectoryName(typeof(MessageTable).Assembly.Location), MessageTable.MESSAGE_FILE);
                    LoadMessageCSV(fileName);
                }
                object tmp = msgHash[id];
                if (tmp != null)
                {
                    str = tmp.ToString();
                }
                else
                {
                    // An unknown id "STR_99" gives "unknown stings. ID = STR_99".
                    str = string.Format(UNKNOWN_MSG, id);
                }
            }
            catch
            {
                // A failure during loading or lookup yields the same placeholder instead of an
                // exception.
                str = string.Format(UNKNOWN_MSG, id);
            }
            return str;
        }

        static Hashtable resKeyHash = new Hashtable();
        /// <summary>
        /// Maps composite "key_id_num" strings to resource text.
        /// </summary>
        static Hashtable resHash = new Hashtable();

        /// <summary>
        /// リソース情報(使用言語情報)の取得メソッド
        /// </summary>
        /// <param name="key">
        /// リソース種別のID</param>
        /// <param name="id">
        /// リソースID</param>
        /// <returns>
        /// 取得したリソース情報(使用言語情報)</returns>
        public static string GetResString(string key, string id)
        {
            // The two-argument form looks up number 0.
            return GetResString(key, id, 0);
        }

        /// <summary>
        /// リソース情報(使用言語情報)の取得メソッド
        /// </summary>
        /// <param name="key">
        /// リソース種別のID</param>
        /// <param name="id">
        /// リソースID</param>
        /// <param name="num">
        /// リソースNo以外の数値</param>
        /// <returns>
        /// 取得したリソース情報(使用言語情報)</returns>
        public static string GetResString(string key, string id, int num)
        {
            string str = "";
            try
            {
                if (resHash.Count <= 0)
                {
                    string fileName = Path.Combine(Path.GetDirectoryName(typeof(MessageTable).Assembly.Location), MessageTable.OBJECT_RES_FILE);
                    LoadResStringCSV(fileName);
                }
                // Key "DlgCheckSerial", id "ParityName" and num 1 look up
                // "DlgCheckSerial_ParityName_1", the same shape that LoadResStringCSV builds from
                // the first three columns of a row.
                string tmpKey = key + "_" + id + "_" + num.ToString();
                object tmp = resHash[tmpKey];
                if (tmp != null)
                {
                    str = tmp.ToString();
                }
            }
            catch
            {
            }
            // A missing entry or any failure yields an empty string rather than a placeholder.
            return str;
        }

        /// <summary>
        /// メッセージファイルをロードするメソッド
        /// </summary>
        /// <param name="fileName">
        /// ロードするメッセージファイルのファイル名</param>
        /// <returns>
        /// ファイルの読み込みに成功：true / 読み込みに失敗：false</returns>
        private static bool LoadMessageCSV(string fileName)
        {
            TextFieldParser csvParser = null;
            try
            {
                // Both CSV files are decoded as code page 932.
                csvParser = new TextFieldParser(fileName, System.Text.Encoding.GetEncoding(932));
                csvParser.TextFieldType = FieldType.Delimited;
                csvParser.Delimiters = new string[] { "," };
                csvParser.HasFieldsEnclosedInQuotes = true;
                // Message fields keep their surrounding spaces, whereas resource fields are
                // trimmed.
                csvParser.TrimWhiteSpace = false;

                while (csvParser.EndOfData == false)
                {
                    string[] row = csvParser.ReadFields();
                    // Rows with fewer than two fields are skipped, and fields past the second are
                    // ignored.
                    if (2 <= row.Length)
                    {
                        // Removing first lets a later row with the same id replace an earlier one,
                        // because Hashtable.Add throws on a duplicate key.
                        msgHash.Remove(row[0]);
                        msgHash.Add(row[0], row[1]);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // 例外時もパーサ（ファイル）を閉じる
                if (csvParser != null)
                {
                    csvParser.Close();
                }
            }
        }

        /// <summary>
        /// リソースファイルをロードするメソッド
        /// </summary>
        /// <param name="fileName">
        /// ロードするリソースファイルのファイル名</param>
        /// <returns>
        /// ファイルの読み込みに成功：true / 読み込みに失敗：false</returns>
        private static bool LoadResStringCSV(string fileName)
        {
            TextFieldParser csvParser = null;
            try
            {
                csvParser = new TextFieldParser(fileName, System.Text.Encoding.GetEncoding(932));
                csvParser.TextFieldType = FieldType.Delimited;
                csvParser.Delimiters = new string[] { "," };
                csvParser.HasFieldsEnclosedInQuotes = true;
                csvParser.TrimWhiteSpace = true;

                while (csvParser.EndOfData == false)
                {
                    string[] row = csvParser.ReadFields();
                    // A row needs at least four fields: the first three form the key and the
                    // fourth is the text.
                    if (3 < row.Length)
                    {
                        //Due to reaseon of G1class and the others, we make a new column for separation.
                        string key = row[0] + "_" + row[1] + "_" + row[2];
                        // A later row with the same key replaces the earlier entry.
                        resHash.Remove(key);
                        resHash.Add(key, row[3]);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // 例外時もパーサ（ファイル）を閉じる
                if (csvParser != null)
                {
                    csvParser.Close();
                }
            }
        }

        /// <summary>
        /// メッセージファイルをロードするメソッド
        /// </summary>
        /// <param name="fileName">
        /// ロードするメッセージファイルのファイル名</param>
        /// <returns>
        /// ファイルの読み込みに成功：true / 読み込みに失敗：false</returns>
        private static bool LoadMessageXML(string fileName)
        {
            try
            {
                XmlTextReader xmlReader = new XmlTextReader(fileName);
                // DTD processing is prohibited, so a document that declares a DTD throws and the
                // load returns false.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                bool ret = ConvertXmlToHashtable(xmlReader);
                xmlReader.Close();

                return ret;
            }
            catch
            {
                return false;
            }
        }

        private static bool ConvertXmlToHashtable(XmlReader Reader)
        {
            try
            {
                string id = "";
                string msg = "";
                // The Id and Message values carry over between records, so a record that lacks one
                // of them reuses the previous record's value.
                while (Reader.Read())
                {
                    if (Reader.NodeType == XmlNodeType.Element)
                    {
                        //先頭行が"<"の場合
                        switch (Reader.LocalName)
                        {
                            case "data": //"<data>"
                                break;
                            case "record": //"<record>"
                                break;
                            case "Id": //"<Id>"
                                // ReadString returns the element's text content.
                                id = Reader.ReadString();
                                break;
                            case "Message": //"<Message>"
                                msg = Reader.ReadString();
                                break;
                        }
                    }
                    else if (Reader.NodeType == XmlNodeType.EndElement)
                    {
                        //先頭行が"</"の場合
                        switch (Reader.LocalName)
                        {
                            case "record": //"</record>"
                                // Add throws on a repeated Id; the exception ends the load with
                                // false, while the records added before it stay in the table.
                                msgHash.Add(id, msg);
                                break;
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
