/*
 * 検査デバイスのスタンドイン（stand-in）。実機の代わりに InfoSOSADL の通信相手になる。
 * ホストプロトコル（SI01, SI02, M）とダウンロードプロトコルを TCP とシリアル回線（pty のパス）で話す。
 * 応答の取り決めは src/DownloadUtil.cs の先頭に書いたものと同じ:
 *   ダウンロードプロトコルの応答 [8] は要求のメッセージ種別 + 0x80 (ACK) / 0x40 (NACK) / 0x20 (再送要求)、
 *   ホストプロトコルの応答種別は C に 'r'、M に 'm'。
 * リソース領域はフォルダ（--area）に {コード, バイト数, CRC-32} + データのファイルとして残る。
 * 書込み (WRITE) で転送済み・削除指定のリソースを領域に反映し、書込み停止でホストモードに戻る。
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStub
{
    /// <summary>
    /// デバイスの設定
    /// </summary>
    public class DeviceSettings
    {
        public string AreaFolder = "device-area";
        public string ModelName = "IS7-A100";
        public ulong ModelCode = 0x0700000000000001;
        public string ProtocolVersion = "0100";
        public int[] SystemVersion = { 2, 0, 0 };
        public string RuntimeVersion = "2.6.0.1";
        public int ClusterSize = 4096;
        public long Capacity = 0x01900000;
        /// <summary>消去・書込みの進捗フレームの間隔[ms]</summary>
        public int StepDelay = 30;
        /// <summary>1つの削除リストで受け付ける件数（超えるとメモリ不足 ErrMemAloc で NACK）</summary>
        public int MaxDeleteList = 200;
    }

    /// <summary>
    /// デバイスのスタンドイン
    /// </summary>
    public class Device
    {
        const int ErrDenSeq = -1, ErrModeDiff = -2, ErrMemAloc = -3, ErrCrcDiff = -7, ErrFromOver = -8;

        /// <summary>
        /// リソース（コード、バイト数、CRC-32、データ）
        /// </summary>
        class Resource
        {
            public int Code, Count, Crc;
            public MemoryStream Data = new MemoryStream();
        }

        readonly DeviceSettings _set;
        readonly object _lock = new object();
        readonly Dictionary<int, Resource> _area = new Dictionary<int, Resource>();
        readonly Dictionary<int, Resource> _staged = new Dictionary<int, Resource>();
        readonly HashSet<int> _deletes = new HashSet<int>();
        Resource _current;
        Resource _runtime;
        bool _runtimeReady;
        volatile bool _progressStopped;
        TcpListener _listener;

        /// <summary>ダウンロードモードか</summary>
        public bool DownloadMode { get; private set; }
        /// <summary>受け取ったリソースの数（転送のたびに増える）</summary>
        public int ReceivedResources { get; private set; }
        /// <summary>書き込んだランタイムの数</summary>
        public int WrittenRuntimes { get; private set; }
        /// <summary>受けたダウンロードプロトコルの要求（モード &lt;&lt; 8 | コマンド）</summary>
        public List<int> Requests = new List<int>();

        public Device(DeviceSettings settings)
        {
            _set = settings;
            Directory.CreateDirectory(_set.AreaFolder);
            foreach (string file in Directory.GetFiles(_set.AreaFolder, "*.dat"))
            {
                byte[] bytes = File.ReadAllBytes(file);
                Resource r = new Resource { Code = BitConverter.ToInt32(bytes, 0), Count = BitConverter.ToInt32(bytes, 4), Crc = BitConverter.ToInt32(bytes, 8) };
                r.Data.Write(bytes, 12, bytes.Length - 12);
                _area[r.Code] = r;
            }
        }

        /// <summary>領域にあるリソースのコード一覧</summary>
        public List<int> AreaCodes()
        {
            lock (_lock)
            {
                return new List<int>(_area.Keys);
            }
        }

        /// <summary>
        /// TCP で待ち受ける（接続は1本ずつ順に処理する）
        /// </summary>
        public void StartTcp(IPEndPoint endPoint)
        {
            _listener = new TcpListener(endPoint);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = _listener.AcceptTcpClient();
                    }
                    catch
                    {
                        return;
                    }
                    client.NoDelay = true;
                    try
                    {
                        using (client)
                        {
                            Serve(client.GetStream(), false);
                        }
                    }
                    catch (Exception e)
                    {
                        Log("tcp: " + e.Message);
                    }
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// シリアル回線（pty のパス）で待ち受ける
        /// </summary>
        public void StartSerial(string path)
        {
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                        {
                            Serve(fs, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Log("serial: " + e.Message);
                    }
                    Thread.Sleep(200);
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>待ち受けを止める</summary>
        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Stop();
            }
        }

        static void Log(string s)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);
        }

        static bool ReadExact(Stream s, byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = s.Read(buf, offset, count);
                if (n <= 0)
                {
                    return false;
                }
                offset += n;
                count -= n;
            }
            return true;
        }

        static int Hex(byte[] buf, int pos, int digits)
        {
            return Convert.ToInt32(Encoding.ASCII.GetString(buf, pos, digits), 16);
        }

        /// <summary>
        /// 回線が閉じるまで要求に応える
        /// </summary>
        public void Serve(Stream s, bool serial)
        {
            byte[] head = new byte[12];
            while (ReadExact(s, head, 0, 1))
            {
                byte[] frame;
                if (head[0] == 0x80)
                {
                    if (!ReadExact(s, head, 1, 3))
                    {
                        return;
                    }
                    frame = new byte[(head[2] | head[3] << 8) + 10];
                    Array.Copy(head, frame, 4);
                    if (!ReadExact(s, frame, 4, frame.Length - 4))
                    {
                        return;
                    }
                }
                else if (serial && head[0] != 0x02)
                {
                    continue;
                }
                else
                {
                    int headSize = serial ? 12 : 8;
                    if (!ReadExact(s, head, 1, headSize - 1))
                    {
                        return;
                    }
                    frame = new byte[headSize + Hex(head, headSize - 4, 4) + (serial ? 5 : 0)];
                    Array.Copy(head, frame, headSize);
                    if (!ReadExact(s, frame, headSize, frame.Length - headSize))
                    {
                        return;
                    }
                }
                List<byte[]> replies;
                lock (_lock)
                {
                    replies = frame[0] == 0x80 ? Download(frame) : Host(frame, serial);
                }
                lock (s)
                {
                    s.Write(replies[0], 0, replies[0].Length);
                    s.Flush();
                }
                if (replies.Count > 1)
                {
                    // 進捗フレームは別スレッドで送り、その間も要求（中止など）を受ける
                    _progressStopped = false;
                    Thread progress = new Thread(() => SendProgress(s, replies));
                    progress.IsBackground = true;
                    progress.Start();
                }
            }
        }

        /// <summary>
        /// 消去・書込みの進捗フレームを間隔をあけて送る（中止で止まる）
        /// </summary>
        void SendProgress(Stream s, List<byte[]> replies)
        {
            try
            {
                for (int i = 1; i < replies.Count && !_progressStopped; i++)
                {
                    Thread.Sleep(_set.StepDelay);
                    lock (s)
                    {
                        s.Write(replies[i], 0, replies[i].Length);
                        s.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                Log("progress: " + e.Message);
            }
        }

        /// <summary>
        /// ホストプロトコルの要求に応える
        /// </summary>
        List<byte[]> Host(byte[] frame, bool serial)
        {
            if (DownloadMode)
            {
                // ダウンロードモード中はダウンロードプロトコルで答える
                return new List<byte[]> { Frame(0, 0x41, 0, 0, 0, Ints(ErrModeDiff)) };
            }
            int headSize = serial ? 12 : 8;
            char type = (char)frame[serial ? 3 : 0];
            string text = Encoding.ASCII.GetString(frame, headSize, Hex(frame, headSize - 4, 4)).TrimEnd('\r');
            Log("host " + type + " " + text);
            string answer = "NG";
            if (type == 'C' && text == "SI01")
            {
                answer = "SI01," + _set.ModelName + ",0";
            }
            else if (type == 'C' && text == "SI02")
            {
                answer = "SI02," + string.Join(".", Array.ConvertAll(_set.SystemVersion, v => v.ToString())) + "," + _set.RuntimeVersion + ",0";
            }
            else if (type == 'M' && text == "0")
            {
                answer = "0";
                DownloadMode = true;
            }
            byte[] body = Encoding.ASCII.GetBytes(answer + "\r");
            byte replyType = (byte)(type == 'M' ? 'm' : 'r');
            byte[] reply;
            if (serial)
            {
                reply = new byte[17 + body.Length];
                reply[0] = 0x02;
                Encoding.ASCII.GetBytes("00").CopyTo(reply, 1);
                reply[3] = replyType;
                reply[4] = frame[4];
                Encoding.ASCII.GetBytes("000" + body.Length.ToString("X4")).CopyTo(reply, 5);
                body.CopyTo(reply, 12);
                int sum = 0;
                for (int i = 1; i < 12 + body.Length; i++)
                {
                    sum += reply[i];
                }
                Encoding.ASCII.GetBytes((sum & 0xFFFF).ToString("X4")).CopyTo(reply, 12 + body.Length);
                reply[reply.Length - 1] = 0x03;
            }
            else
            {
                reply = new byte[8 + body.Length];
                reply[0] = replyType;
                Encoding.ASCII.GetBytes("000" + body.Length.ToString("X4")).CopyTo(reply, 1);
                body.CopyTo(reply, 8);
            }
            return new List<byte[]> { reply };
        }

        /// <summary>
        /// ダウンロードプロトコルの要求に応える
        /// </summary>
        List<byte[]> Download(byte[] frame)
        {
            int length = frame[2] | frame[3] << 8;
            int seq = frame[6] | frame[7] << 8;
            int msg = frame[8], mode = frame[9], cmd = frame[10], type = frame[11] & 0x7F;
            List<byte[]> replies = new List<byte[]>();
            if ((~length & 0xFFFF) != (frame[4] | frame[5] << 8) || BitConverter.ToUInt32(frame, length + 6) != Crc32(frame, 0, length + 6))
            {
                replies.Add(Frame(seq, msg | 0x20, mode, cmd, type, new byte[4]));
                return replies;
            }
            byte[] body = new byte[length - 6];
            Array.Copy(frame, 12, body, 0, body.Length);
            if ((frame[11] & 0x80) != 0)
            {
                body = Decode(body);
            }
            Log(string.Format("download {0:X2}/{1:X2}/{2:X2}/{3:X2} seq={4} body={5}", msg, mode, cmd, frame[11], seq, body.Length));
            Requests.Add(mode << 8 | cmd);
            Func<byte[], byte[]> ack = b => Frame(seq, msg | 0x80, mode, cmd, type, b);
            Func<byte[], byte[]> nack = b => Frame(seq, msg | 0x40, mode, cmd, type, b);

            switch (mode << 8 | cmd)
            {
                case 0x2132:    // ハードウェア情報
                    byte[] info = new byte[64];
                    Encoding.ASCII.GetBytes(_set.ProtocolVersion).CopyTo(info, 0);
                    BitConverter.GetBytes(_set.ModelCode).CopyTo(info, 4);
                    for (int i = 0; i < 3; i++)
                    {
                        BitConverter.GetBytes(_set.SystemVersion[i]).CopyTo(info, 12 + 4 * i);
                    }
                    BitConverter.GetBytes(_set.ClusterSize).CopyTo(info, 60);
                    replies.Add(ack(info));
                    break;
                case 0x2232:
                    List<Resource> list = new List<Resource>(_area.Values);
                    if (type == 0x57)
                    {
                        // リソース一覧 {開始位置, 件数}
                        int start = BitConverter.ToInt32(body, 0);
                        int n = Math.Max(0, Math.Min(BitConverter.ToInt32(body, 4), list.Count - start));
                        MemoryStream ms = new MemoryStream();
                        ms.Write(BitConverter.GetBytes(n), 0, 4);
                        for (int i = start; i < start + n; i++)
                        {
                            ms.Write(Ints(list[i].Code, list[i].Count, list[i].Crc), 0, 12);
                        }
                        replies.Add(ack(ms.ToArray()));
                    }
                    else
                    {
                        replies.Add(ack(Ints(list.Count)));
                    }
                    break;
                case 0x2235:    // 一覧終了
                    replies.Add(ack(new byte[0]));
                    break;
                case 0x2331:    // 転送開始 / 削除リスト
                    int tMode = BitConverter.ToInt32(body, 0);
                    if (tMode == 2)
                    {
                        int n = BitConverter.ToInt32(body, 4);
                        if (n > _set.MaxDeleteList)
                        {
                            replies.Add(nack(Ints(ErrMemAloc, 0)));
                            break;
                        }
                        for (int i = 0; i < n; i++)
                        {
                            int code = BitConverter.ToInt32(body, 8 + 12 * i);
                            _deletes.Add(code);
                            Log(string.Format("delete {0:X8}", code));
                        }
                    }
                    else
                    {
                        _current = new Resource { Code = BitConverter.ToInt32(body, 4), Count = BitConverter.ToInt32(body, 8), Crc = BitConverter.ToInt32(body, 12) };
                    }
                    replies.Add(ack(new byte[8]));
                    break;
                case 0x2333:    // リソースパケット {コード, パケット番号, 最終 0xA5, データ}
                    replies.Add(ResourcePacket(body, ack, nack));
                    break;
                case 0x2334:    // 転送中止
                    _current = null;
                    replies.Add(ack(new byte[8]));
                    break;
                case 0x2631:    // ランタイム転送開始 {長さ, CRC-32}
                    _runtime = new Resource { Count = BitConverter.ToInt32(body, 0), Crc = BitConverter.ToInt32(body, 4) };
                    _runtimeReady = false;
                    replies.Add(ack(new byte[8]));
                    break;
                case 0x2633:    // ランタイムパケット {パケット番号, 最終 0xA5, データ}
                    int no = BitConverter.ToInt32(body, 0);
                    if (_runtime == null)
                    {
                        replies.Add(nack(Ints(no, 0, ErrDenSeq)));
                        break;
                    }
                    _runtime.Data.Write(body, 5, body.Length - 5);
                    if (body[4] == 0xA5)
                    {
                        if (_runtime.Data.Length != _runtime.Count || Crc32(_runtime.Data.ToArray(), 0, (int)_runtime.Data.Length) != (uint)_runtime.Crc)
                        {
                            _runtime = null;
                            replies.Add(nack(Ints(no, 0, ErrCrcDiff)));
                            break;
                        }
                        _runtimeReady = true;
                    }
                    replies.Add(ack(Ints(no, 0, 0)));
                    break;
                case 0x2434: case 0x2534: case 0x2734:  // 中止
                    _progressStopped = true;
                    replies.Add(ack(new byte[4]));
                    break;
                case 0x2431: case 0x2531: case 0x2731:
                    replies.Add(ack(new byte[4]));
                    break;
                case 0x2435: case 0x2535: case 0x2735:  // 停止
                    if (mode != 0x24)
                    {
                        // 書込みが終わるとホストモードに戻る
                        DownloadMode = false;
                    }
                    replies.Add(ack(new byte[4]));
                    break;
                case 0x2432: case 0x2532: case 0x2732:  // 実行
                    replies.Add(ack(new byte[4]));
                    int total = Execute(mode);
                    for (int i = 0; i <= total; i++)
                    {
                        replies.Add(Frame(seq, 0x81, mode, 0x33, 0x50, Ints(i < total ? 2 : 0, total, i)));
                    }
                    break;
                default:
                    replies.Add(nack(Ints(ErrDenSeq)));
                    break;
            }
            return replies;
        }

        /// <summary>
        /// リソースパケットを受け取る
        /// </summary>
        byte[] ResourcePacket(byte[] body, Func<byte[], byte[]> ack, Func<byte[], byte[]> nack)
        {
            int code = BitConverter.ToInt32(body, 0);
            int no = BitConverter.ToInt32(body, 4);
            if (_current == null || _current.Code != code)
            {
                return nack(Ints(code, no, ErrDenSeq));
            }
            if (no == 1 && UsedSize() + _current.Count > _set.Capacity)
            {
                Log(string.Format("{0:X8} does not fit", code));
                _current = null;
                return nack(Ints(code, no, ErrFromOver));
            }
            _current.Data.Write(body, 9, body.Length - 9);
            if (body[8] == 0xA5)
            {
                Resource r = _current;
                _current = null;
                if (r.Data.Length != r.Count || Crc32(r.Data.ToArray(), 0, r.Count) != (uint)r.Crc)
                {
                    Log(string.Format("{0:X8} count or CRC differs", code));
                    return nack(Ints(code, no, ErrCrcDiff));
                }
                _staged[code] = r;
                ReceivedResources++;
                Log(string.Format("received {0:X8} ({1} bytes)", code, r.Count));
            }
            return ack(Ints(code, no, 0));
        }

        /// <summary>
        /// 書込み後の領域の使用量
        /// </summary>
        long UsedSize()
        {
            long used = 0;
            foreach (Resource r in _area.Values)
            {
                if (!_deletes.Contains(r.Code) && !_staged.ContainsKey(r.Code))
                {
                    used += r.Count;
                }
            }
            foreach (Resource r in _staged.Values)
            {
                used += r.Count;
            }
            return used;
        }

        /// <summary>
        /// 消去・書込み・ランタイム書込みを実行する
        /// </summary>
        /// <returns>進捗の総数</returns>
        int Execute(int mode)
        {
            string runtimeFile = Path.Combine(_set.AreaFolder, "runtime.bin");
            if (mode == 0x24)
            {
                foreach (int code in _area.Keys)
                {
                    File.Delete(ResourceFile(code));
                }
                _area.Clear();
                _staged.Clear();
                _deletes.Clear();
                Log("erased");
                return 4;
            }
            if (mode == 0x27)
            {
                if (_runtimeReady)
                {
                    File.WriteAllBytes(runtimeFile, _runtime.Data.ToArray());
                    WrittenRuntimes++;
                    Log("runtime written");
                }
                _runtime = null;
                _runtimeReady = false;
                return 4;
            }
            int total = _deletes.Count + _staged.Count;
            foreach (int code in _deletes)
            {
                _area.Remove(code);
                File.Delete(ResourceFile(code));
            }
            foreach (Resource r in _staged.Values)
            {
                _area[r.Code] = r;
                using (FileStream fs = File.Create(ResourceFile(r.Code)))
                {
                    fs.Write(Ints(r.Code, r.Count, r.Crc), 0, 12);
                    r.Data.WriteTo(fs);
                }
            }
            _deletes.Clear();
            _staged.Clear();
            Log("written " + total);
            return Math.Max(total, 1);
        }

        string ResourceFile(int code)
        {
            return Path.Combine(_set.AreaFolder, code.ToString("X8") + ".dat");
        }

        /// <summary>
        /// FontCreate の圧縮データ（キーワード, バージョン, 元のサイズ, zlib データ）を伸張する
        /// </summary>
        static byte[] Decode(byte[] data)
        {
            if (BitConverter.ToInt32(data, 0) != 0x70697A67 || BitConverter.ToInt32(data, 4) != 0x0100)
            {
                throw new InvalidDataException("not FontCreate data");
            }
            byte[] output = new byte[BitConverter.ToInt32(data, 8)];
            // zlib の2バイトのヘッダを飛ばして deflate として読む
            using (DeflateStream ds = new DeflateStream(new MemoryStream(data, 14, data.Length - 14), CompressionMode.Decompress))
            {
                int pos = 0, n;
                while (pos < output.Length && (n = ds.Read(output, pos, output.Length - pos)) > 0)
                {
                    pos += n;
                }
            }
            return output;
        }

        static byte[] Ints(params int[] values)
        {
            byte[] b = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(b, 4 * i);
            }
            return b;
        }

        /// <summary>
        /// ダウンロードプロトコルのフレームを作る
        /// </summary>
        static byte[] Frame(int seq, int msg, int mode, int cmd, int type, byte[] body)
        {
            int length = body.Length + 6;
            byte[] f = new byte[body.Length + 16];
            f[0] = 0x80;
            f[1] = 0x81;
            f[2] = (byte)length;
            f[3] = (byte)(length >> 8);
            f[4] = (byte)~length;
            f[5] = (byte)(~length >> 8);
            f[6] = (byte)seq;
            f[7] = (byte)(seq >> 8);
            f[8] = (byte)msg;
            f[9] = (byte)mode;
            f[10] = (byte)cmd;
            f[11] = (byte)type;
            body.CopyTo(f, 12);
            BitConverter.GetBytes(Crc32(f, 0, body.Length + 12)).CopyTo(f, body.Length + 12);
            return f;
        }

        /// <summary>
        /// CRC-32（多項式 0xEDB88320）
        /// </summary>
        public static uint Crc32(byte[] buf, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
