/*
 * Keeps one open serial port or TCP connection in static fields and moves bytes over it for two
 * frame formats: the download protocol (starting 0x80 0x81) and the ASCII host protocol. SendData
 * writes a whole range. The RecvData overloads go through RecvFrame, which appends incoming bytes
 * to a growable pending buffer and cuts whole frames off its front, using the length that
 * FrameLength reads from each header. Any remainder stays for the next call. ReceiveDataCheck and
 * CheckRecvMsgType then validate a received frame against the request it answers. PortOpen must
 * run before any send or receive, and PortClose drops both the line and the pending bytes.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using InfoSOSA_Platform;

namespace BelvaVex
{
    /// <summary>
    /// デバイスとの通信（シリアル / LAN）ユーティリティ
    /// </summary>
    /// <remarks>
    /// 開いている回線は本クラスが保持する（PortParam は値渡しのため）。
    /// 受信はフレーム単位で、ヘッダの長さフィールドから1フレーム全体を読む。
    /// 時間の単位：RecvData の timeout はミリ秒、serialParam はミリ秒、lanParam はマイクロ秒。
    ///
    /// プロトコル上の取り決め（デバイスのスタンドイン stubs/DeviceStub と共通）:
    /// ・ダウンロードプロトコルの応答は、[8] に要求のメッセージ種別に応答区分を加えた値を持つ。
    ///   0x80 … ACK、0x40 … NACK、0x20 … 再送要求。
    ///   [9]～[11] は要求のモード・コマンド・転送種別（圧縮ビット 0x80 を除く）、[6..7] は要求のシーケンス番号。
    ///   先頭 0x80 0x81、長さとその反転、CRC-32 のいずれかが合わない応答は異常とする。
    /// ・ホストプロトコルの応答は要求と同じ枠組みで、種別は C(0x43) に対して 'r'、M(0x4D) に対して 'm'。
    ///   シリアルでは STX・チェックサム・ETX を確認する。応答のシーケンス番号は recvSeq に返し、比較はしない。
    /// </remarks>
    public static class DownloadUtil
    {
        /// <summary>
        /// ポート種別
        /// </summary>
        public enum PortType
        {
            PortType_SERIAL = 0,
            PortType_LAN = 1
        }

        /// <summary>
        /// 受信結果
        /// </summary>
        public enum ErrorCode
        {
            NORMAL = 0,
            /// <summary>
            /// RECVTIMEOVER means the time limit passed while a read brought nothing. RECVFAILURE
            /// covers an undecodable header, a cancel, or a line error.
            /// </summary>
            RECVTIMEOVER,
            RECVFAILURE
        }

        /// <summary>
        /// シリアルポートパラメータ（時間はミリ秒）
        /// </summary>
        public struct SerialParam
        {
            public string portName;
            public int baudRate;
            public Parity parity;
            public Handshake handshake;
            public int dataBits;
            public StopBits stopBits;
            /// <summary>
            /// Becomes SerialPort.ReadTimeout. ReadSome only asks for bytes that BytesToRead
            /// already reports.
            /// </summary>
            public int recvTimeout;
            public int sendTimeout;
        }

        /// <summary>
        /// LANパラメータ（時間はマイクロ秒）
        /// </summary>
        public struct LanParam
        {
            public string hostIP;
            public int dlPort;
            /// <summary>
            /// Given in microseconds and divided by 1000 for WaitOne; for example, 3000000 gives a
            /// 3000 ms wait.
            /// </summary>
            public int ConnectTimeout;
            public int sendTimeout;
            public int recvTimeout;
        }

        /// <summary>
        /// ポートパラメータ
        /// </summary>
        public struct PortParam
        {
            public PortType portType;
            public SerialParam serialParam;
            public LanParam lanParam;
        }

        /// <summary>
        /// 最後のソケットエラーコード（エラーなしは0）
        /// </summary>
        public static int socketErrorCode = 0;

        /// <summary>
        /// After a successful PortOpen only one of _serial and _socket is non-null. Send and
        /// receive choose the line by which field is set, not by the PortParam passed in.
        /// </summary>
        private static SerialPort _serial = null;
        private static Socket _socket = null;
        /// <summary>
        /// 受信済みでフレームとして取り出していないデータ
        /// </summary>
        private static byte[] _pending = new byte[0x10000];
        /// <summary>
        /// Bytes 0.._pendingLen-1 of _pending are valid. RecvFrame shifts leftovers down, so the
        /// next frame always starts at index 0.
        /// </summary>
        private static int _pendingLen = 0;

        /// <summary>
        /// ポートオープン
        /// </summary>
        /// <param name="param">ポートパラメータ</param>
        /// <returns>成功時true</returns>
        public static bool PortOpen(PortParam param)
        {
            // Closing first means a reopen never leaves the previous line open, and it discards
            // pending bytes from that line.
            PortClose(param);
            socketErrorCode = 0;
            try
            {
                if (isSerial(param))
                {
                    SerialPort port = new SerialPort(param.serialParam.portName, param.serialParam.baudRate,
                                                     param.serialParam.parity, param.serialParam.dataBits, param.serialParam.stopBits);
                    port.Handshake = param.serialParam.handshake;
                    port.ReadTimeout = param.serialParam.recvTimeout;
                    port.WriteTimeout = param.serialParam.sendTimeout;
                    port.Open();
                    _serial = port;
                }
                else
                {
                    // A host name or malformed address throws FormatException here. The general
                    // catch turns it into false with socketErrorCode still 0.
                    IPAddress ip = IPAddress.Parse(param.lanParam.hostIP);
                    Socket sock = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    IAsyncResult ar = sock.BeginConnect(ip, param.lanParam.dlPort, null, null);
                    // WaitOne takes milliseconds. A ConnectTimeout below 1000 µs becomes 0, so the
                    // connect must already have finished.
                    if (!ar.AsyncWaitHandle.WaitOne(param.lanParam.ConnectTimeout / 1000))
                    {
                        // On timeout the socket is closed to abandon the pending connect, and no
                        // error code is set.
                        sock.Close();
                        return false;
                    }
                    // EndConnect raises the SocketException for a refused or failed connect, which
                    // fills socketErrorCode.
                    sock.EndConnect(ar);
                    // Disables Nagle buffering so short request frames leave at once.
                    sock.NoDelay = true;
                    // Only the send timeout is set. Receiving waits through Poll in ReadSome
                    // instead of a socket receive timeout.
                    sock.SendTimeout = param.lanParam.sendTimeout / 1000;
                    _socket = sock;
                }
            }
            catch (SocketException e)
            {
                socketErrorCode = e.ErrorCode;
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ポートクローズ（開いていなければ何もしない）
        /// </summary>
        /// <param name="param">ポートパラメータ</param>
        public static void PortClose(PortParam param)
        {
            // The fields are cleared before Close is called, so the utility counts as closed even
            // if Close throws (the exception is swallowed).
            SerialPort port = _serial;
            Socket sock = _socket;
            _serial = null;
            _socket = null;
            _pendingLen = 0;
            try
            {
                if (port != null)
                {
                    port.Close();
                }
                if (sock != null)
                {
                    sock.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// シリアル接続か
        /// </summary>
        public static bool isSerial(PortParam param)
        {
            return param.portType == PortType.PortType_SERIAL;
        }

        /// <summary>
        /// 受信バッファのクリア
        /// </summary>
        public static void RecvBuffClear(PortParam param)
        {
            // Drops both the bytes buffered here and those still waiting in the driver or socket,
            // so the next receive starts on a fresh frame.
            _pendingLen = 0;
            try
            {
                if (_serial != null)
                {
                    _serial.DiscardInBuffer();
                }
                // Drains repeatedly while Available is non-zero and stops as soon as it reads 0,
                // without waiting for late bytes.
                while (_socket != null && _socket.Available > 0)
                {
                    _socket.Receive(new byte[_socket.Available]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// データ送信
        /// </summary>
        /// <returns>送信できればtrue（キャンセル時、送信異常時はfalse）</returns>
        public static bool SendData(PortParam param, byte[] data, int offset, int size, ref bool cancelFlag, ref bool cancelTrns)
        {
            socketErrorCode = 0;
            // A set cancelFlag blocks sending unless cancelTrns is also true, in which case the
            // send goes ahead.
            if (cancelFlag && !cancelTrns)
            {
                return false;
            }
            try
            {
                if (_serial != null)
                {
                    // SerialPort.Write throws on WriteTimeout. The general catch turns that into
                    // false.
                    _serial.Write(data, offset, size);
                }
                else if (_socket != null)
                {
                    int sent = 0;
                    // Socket.Send may accept fewer bytes than asked, so it repeats until all size
                    // bytes are out.
                    while (sent < size)
                    {
                        sent += _socket.Send(data, offset + sent, size - sent, SocketFlags.None);
                    }
                }
                else
                {
                    // No line is open.
                    return false;
                }
            }
            catch (SocketException e)
            {
                socketErrorCode = e.ErrorCode;
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 1フレーム受信（ダウンロードプロトコル）
        /// </summary>
        /// <param name="buff">受信バッファ（足りなければ拡張する）</param>
        /// <param name="offset">格納開始位置</param>
        /// <param name="size">想定サイズ</param>
        /// <param name="timeout">タイムアウト[ms]（0は待たない）</param>
        public static ErrorCode RecvData(PortParam param, ref byte[] buff, int offset, int size, int timeout, ref bool cancelFlag, ref bool cancelTrns)
        {
            // 12 is passed as the host header size. It only matters when the first pending byte is
            // not 0x80. The frame is stored at buff[offset].
            return RecvFrame(param, ref buff, offset, 12, timeout, ref cancelFlag, ref cancelTrns);
        }

        /// <summary>
        /// 1フレーム受信（ダウンロードプロトコル、バッファ先頭へ）
        /// </summary>
        public static ErrorCode RecvData(PortParam param, ref byte[] buff, int timeout, ref bool cancelFlag, ref bool cancelTrns)
        {
            return RecvFrame(param, ref buff, 0, 12, timeout, ref cancelFlag, ref cancelTrns);
        }

        /// <summary>
        /// 1フレーム受信（ホストプロトコル。ダウンロードプロトコルの応答も受ける）
        /// </summary>
        /// <param name="headerSize">ホストプロトコルのヘッダサイズ（シリアル12、LAN8）</param>
        /// <param name="timeout">タイムアウト[ms]</param>
        public static ErrorCode RecvData(PortParam param, ref byte[] buff, int headerSize, uint timeout, ref bool cancelFlag)
        {
            // A local value so host-protocol callers need only cancelFlag; with it false,
            // cancelFlag alone stops the receive.
            bool cancelTrns = false;
            return RecvFrame(param, ref buff, 0, headerSize, (int)timeout, ref cancelFlag, ref cancelTrns);
        }

        /// <summary>
        /// 受信済みデータ先頭のフレーム長を求める
        /// </summary>
        /// <returns>フレーム長、まだ分からなければ0、フレームでなければ-1</returns>
        private static int FrameLength(int hostHeaderSize)
        {
            // Returning 0 tells RecvFrame to keep reading.
            if (_pendingLen < 1)
            {
                return 0;
            }
            if (_pending[0] == 0x80)
            {
                // Bytes [2..3] hold the count of bytes from [6] through the end of the body;
                // adding 6 header bytes and 4 CRC bytes gives the frame size. For example, a
                // 4-byte body has length 10 and makes a 20-byte frame.
                return (_pendingLen < 4) ? 0 : (GetIntFromBuff(_pending, 2, 2) + 10);
            }
            // The host length field is the last four characters of the header, so the whole header
            // must be present first.
            if (_pendingLen < hostHeaderSize)
            {
                return 0;
            }
            uint len;
            // Serial (header 12) reads characters [8..11]; LAN (header 8) reads [4..7]. For
            // example, "0010" means a 16-byte body.
            string hex = System.Text.Encoding.ASCII.GetString(_pending, hostHeaderSize - 4, 4);
            if (!uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out len))
            {
                // Non-hex length text means no frame boundary can be found, and RecvFrame reacts
                // by dropping all pending data.
                return -1;
            }
            // シリアルはチェックサム4桁とETXが続く
            return hostHeaderSize + (int)len + (_serial != null ? 5 : 0);
        }

        /// <summary>
        /// 1フレーム受信
        /// </summary>
        private static ErrorCode RecvFrame(PortParam param, ref byte[] buff, int offset, int hostHeaderSize, int timeout, ref bool cancelFlag, ref bool cancelTrns)
        {
            socketErrorCode = 0;
            DateTime limit = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                // Checking before reading returns a frame already buffered by an earlier call
                // without touching the line.
                int frameLen = FrameLength(hostHeaderSize);
                if (frameLen < 0)
                {
                    _pendingLen = 0;
                    return ErrorCode.RECVFAILURE;
                }
                if (frameLen > 0 && _pendingLen >= frameLen)
                {
                    // Array.Resize keeps bytes before offset and replaces the caller's array
                    // through ref.
                    if (buff.Length < offset + frameLen)
                    {
                        Array.Resize(ref buff, offset + frameLen);
                    }
                    Array.Copy(_pending, 0, buff, offset, frameLen);
                    _pendingLen -= frameLen;
                    // Array.Copy handles the overlapping source and destination, moving the
                    // leftover bytes to the front.
                    Array.Copy(_pending, frameLen, _pending, 0, _pendingLen);
                    return ErrorCode.NORMAL;
                }
                // The cancel is only noticed when no complete frame is buffered, so a frame that
                // has already arrived is still returned.
                if (cancelFlag && !cancelTrns)
                {
                    return ErrorCode.RECVFAILURE;
                }
                // Each read waits at most 20 ms, so the cancel flag and the limit are rechecked
                // often. With 55 ms left it waits 20; once past the limit it waits 0.
                int wait = (int)(limit - DateTime.Now).TotalMilliseconds;
                // With timeout 0, a single non-waiting read happens. If it brings nothing, the
                // result is RECVTIMEOVER unless a frame was already pending.
                int got = ReadSome(Math.Max(0, Math.Min(wait, 20)));
                if (got < 0)
                {
                    return ErrorCode.RECVFAILURE;
                }
                // It times out only when the latest read was empty. While bytes keep arriving past
                // the limit, the loop keeps collecting toward the frame.
                if (got == 0 && DateTime.Now >= limit)
                {
                    return ErrorCode.RECVTIMEOVER;
                }
            }
        }

        /// <summary>
        /// 届いているデータを受信済みデータに読み足す
        /// </summary>
        /// <param name="wait">データが無いときに待つ時間[ms]</param>
        /// <returns>読んだバイト数、回線異常時は-1</returns>
        private static int ReadSome(int wait)
        {
            // Keeps at least 0x8000 bytes free by doubling (for example 0x10000 to 0x20000). Reads
            // are capped to the free space, so the buffer never overflows.
            if (_pending.Length - _pendingLen < 0x8000)
            {
                Array.Resize(ref _pending, _pending.Length * 2);
            }
            try
            {
                if (_serial != null)
                {
                    // With nothing waiting, it sleeps the whole wait and then checks once, so a
                    // byte arriving mid-sleep is only seen afterward.
                    if (_serial.BytesToRead == 0)
                    {
                        Thread.Sleep(wait);
                        if (_serial.BytesToRead == 0)
                        {
                            return 0;
                        }
                    }
                    int n = _serial.Read(_pending, _pendingLen, Math.Min(_serial.BytesToRead, _pending.Length - _pendingLen));
                    _pendingLen += n;
                    return n;
                }
                if (_socket != null)
                {
                    // Poll takes microseconds. It also reports readable when the peer has closed,
                    // which Receive then shows as 0 bytes.
                    if (!_socket.Poll(wait * 1000, SelectMode.SelectRead))
                    {
                        return 0;
                    }
                    int n = _socket.Receive(_pending, _pendingLen, _pending.Length - _pendingLen, SocketFlags.None);
                    if (n == 0)
                    {
                        // 相手が切断した
                        socketErrorCode = (int)SocketError.ConnectionReset;
                        return -1;
                    }
                    _pendingLen += n;
                    return n;
                }
            }
            catch (SocketException e)
            {
                // Any other exception, such as a serial TimeoutException, gives -1 with
                // socketErrorCode left as RecvFrame reset it.
                socketErrorCode = e.ErrorCode;
            }
            catch
            {
            }
            // Also reached when no line is open.
            return -1;
        }

        /// <summary>
        /// ダウンロードプロトコルの応答チェック
        /// </summary>
        /// <returns>'a':ACK 'r':再送要求 'n':NACK それ以外:異常</returns>
        public static char ReceiveDataCheck(byte[] buff, int msg, int mode, int cmd, int type, int seq)
        {
            // 16 bytes is the smallest frame: a 12-byte header, an empty body and a 4-byte CRC.
            if (!isDownloadProtocol(buff) || buff.Length < 16)
            {
                return 'e';
            }
            int length = GetIntFromBuff(buff, 2, 2);
            // For example, length 0x000A needs 0xFFF5 in [4..5]. The buffer length test comes
            // before the CRC read so the index stays in range. The CRC covers the length+6 bytes
            // in front of it, and bytes past the frame are ignored.
            if (((~length) & 0xFFFF) != GetIntFromBuff(buff, 4, 2) || buff.Length < length + 10
                || (uint)GetIntFromBuff(buff, length + 6, 4) != CommonUtilBase.GetCalcCRC32(buff, (uint)(length + 6)))
            {
                return 'e';
            }
            // The sequence is compared on its low 16 bits only.
            if (GetIntFromBuff(buff, 6, 2) != (seq & 0xFFFF) || buff[9] != mode || buff[10] != cmd || buff[11] != (type & 0x7F))
            {
                return 'e';
            }
            // XOR with the request's message type leaves the reply class. For example, request
            // 0x01 and reply 0x81 give 0x80, which maps to 'a'.
            switch (buff[8] ^ msg)
            {
                case 0x80:
                    return 'a';
                case 0x40:
                    return 'n';
                case 0x20:
                    return 'r';
                default:
                    return 'e';
            }
        }

        /// <summary>
        /// ホストプロトコルの応答種別チェック
        /// </summary>
        /// <param name="recvSeq">応答のシーケンス番号を返す</param>
        /// <returns>'r' または 'm'、異常時はそれ以外</returns>
        public static char CheckRecvMsgType(PortParam param, byte[] buff, ref int recvSeq)
        {
            char type;
            if (isSerial(param))
            {
                // Serial layout: STX at [0], type at [3], one hex sequence digit at [4], body
                // length in hex at [8..11], body from [12], then four checksum characters and ETX.
                // Non-hex text here or in the checksum throws from Convert rather than giving 'e'.
                int len = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(buff, 8, 4), 16);
                string sum = System.Text.Encoding.ASCII.GetString(buff, 12 + len, 4);
                // The checksum is the low 16 bits of the sum of bytes 1 through the last body
                // byte. For example, with len 5 the checksum sits at [17..20] and ETX at [21].
                if (buff[0] != 0x02 || buff[12 + len + 4] != 0x03
                    || Convert.ToUInt32(sum, 16) != (CommonUtilBase.CalcChecksum(buff, 1, 12 + len - 1) & 0xFFFF))
                {
                    return 'e';
                }
                // recvSeq is only written for serial; on LAN the caller's value is left unchanged.
                recvSeq = Convert.ToInt32(((char)buff[4]).ToString(), 16);
                type = (char)buff[3];
            }
            else
            {
                // A LAN frame carries its type at [0] and has no checksum, so only the type is
                // checked.
                type = (char)buff[0];
            }
            return (type == 'r' || type == 'm') ? type : 'e';
        }

        /// <summary>
        /// ダウンロードプロトコルのフレームか
        /// </summary>
        public static bool isDownloadProtocol(byte[] buff)
        {
            // The length test keeps short buffers from throwing.
            return buff.Length >= 2 && buff[0] == 0x80 && buff[1] == 0x81;
        }

        /// <summary>
        /// 数値をリトルエンディアンでバッファに設定する
        /// </summary>
        /// <param name="buff">バッファ</param>
        /// <param name="pos">設定位置</param>
        /// <param name="value">値</param>
        /// <param name="size">バイト数</param>
        public static void SetBuffFromInt(ref byte[] buff, int pos, int value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                // The lowest byte goes first; for example, 0x1234 with size 2 writes 34 12.
                buff[pos + i] = (byte)(value >> (8 * i));
            }
        }

        /// <summary>
        /// バッファからリトルエンディアンの数値を取得する
        /// </summary>
        public static int GetIntFromBuff(byte[] buff, int pos, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++)
            {
                // Four bytes with the top bit set give a negative int, which is why
                // ReceiveDataCheck casts to uint before comparing with the CRC.
                value |= buff[pos + i] << (8 * i);
            }
            return value;
        }
    }
}
