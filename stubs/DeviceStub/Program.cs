/*
 * 検査デバイスのスタンドインの起動（引数は README を参照）。
 *   mono DeviceStub.exe --tcp 127.0.0.1:51112 --serial /tmp/ttyDEV --area device-area
 *        [--model-name IS7-A100] [--model-code 0700000000000001] [--protocol 0100]
 *        [--system 2.0.0] [--runtime 2.6.0.1] [--cluster 4096] [--capacity 26214400]
 *        [--step-delay 30]
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;

namespace DeviceStub
{
    /// <summary>
    /// Reads the options as flag and value pairs into DeviceSettings, skipping a trailing flag that
    /// has no value. It exits with code 2 on an unknown flag, or when neither --tcp nor --serial is
    /// given. Otherwise it starts a Device on each endpoint given and blocks the main thread
    /// forever.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            DeviceSettings set = new DeviceSettings();
            string tcp = null, serial = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--tcp": tcp = v; break;
                    case "--serial": serial = v; break;
                    case "--area": set.AreaFolder = v; break;
                    case "--model-name": set.ModelName = v; break;
                    case "--model-code": set.ModelCode = ulong.Parse(v, NumberStyles.HexNumber); break;
                    case "--protocol": set.ProtocolVersion = v; break;
                    case "--system": set.SystemVersion = Array.ConvertAll(v.Split('.'), int.Parse); break;
                    case "--runtime": set.RuntimeVersion = v; break;
                    case "--cluster": set.ClusterSize = int.Parse(v); break;
                    case "--capacity": set.Capacity = long.Parse(v); break;
                    case "--step-delay": set.StepDelay = int.Parse(v); break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            if (tcp == null && serial == null)
            {
                Console.Error.WriteLine("usage: DeviceStub.exe [--tcp ADDRESS:PORT] [--serial PATH] [--area FOLDER] ...");
                return 2;
            }
            Device device = new Device(set);
            if (tcp != null)
            {
                int colon = tcp.LastIndexOf(':');
                device.StartTcp(new IPEndPoint(IPAddress.Parse(tcp.Substring(0, colon)), int.Parse(tcp.Substring(colon + 1))));
                Console.WriteLine("listening on " + tcp);
            }
            if (serial != null)
            {
                device.StartSerial(serial);
                Console.WriteLine("serial line " + serial);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
