// Replacement for the ds30Loader library, which no package registry serves: the serial download.
// Not the real library.
//
// Its bootloader protocol, spoken over System.IO.Ports.SerialPort with the caller's settings:
//   hello  host 'H'; the bootloader answers 'K', its device id (2 bytes, big-endian), its firmware
//          version (major, minor) and a flags byte (bit 0 encryption, bit 1 signature). The host
//          says hello every HelloInterval ms until an answer comes or HelloTimeout has passed.
//   block  host 'W', the HEX address (3 bytes, big-endian), the data's length (1 byte), the data,
//          and a checksum byte that makes the sum of everything after 'W' zero (mod 256); the
//          bootloader answers 'K' when the block is written, 'N' when it is refused. Blocks hold
//          consecutive bytes of one memory and don't cross a flash page.
//   reset  host 'R' after the last block; the bootloader answers 'K' and starts the firmware.
// Bytes are sent as the image holds them: an encrypted image is decrypted by the bootloader.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Op = ds30Loader.Ds30EventArgs.OperationT;
using St = ds30Loader.Ds30EventArgs.StatusT;

namespace ds30Loader
{
    public static class Ds30Loader
    {
        private const int HelloInterval = 250;
        private static volatile bool aborted;

        /// <summary>
        /// True when WriteDevice runs on a thread of the caller's own. When false it runs on the
        /// window's thread and keeps the window responding while it waits for the device.
        /// </summary>
        public static bool SeparateThread { get; set; }

        /// <param name="directory">The caller's working folder; not used.</param>
        public static void Initialize(string directory, int debugLevel, ref bool result)
        {
            InitializePorts(directory, debugLevel, ref result);
        }

        /// <summary>Reads the port list again into Ds30Ports.AvailablePortNames.</summary>
        public static void InitializePorts(string directory, int debugLevel, ref bool result)
        {
            try
            {
                Ds30Ports.Refresh();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
        }

        /// <summary>A running WriteDevice stops before its next block, with result false.</summary>
        public static void Abort()
        {
            aborted = true;
        }

        /// <summary>
        /// Finds the bootloader on settings.PortName and writes the memories that the settings'
        /// write flags name. result is true only when every block was acknowledged.
        /// </summary>
        public static void WriteDevice(Ds30Device device, Ds30Hex hex, Ds30Settings settings, int debugLevel, ref bool result)
        {
            aborted = false;
            result = false;
            Ds30Events.Raise(Op.OPER_DETECT_PORT, St.Start);
            SerialPort port = new SerialPort(Ds30Ports.DevicePath(settings.PortName), settings.BaudRate, settings.Parity, 8, settings.StopBits)
            {
                Handshake = settings.FlowControl,
                DtrEnable = settings.ActivateDtr,
                RtsEnable = settings.ActivateRts,
            };
            using (port)
            {
                Ds30BlProperties properties = null;
                string failure = "No answer from the bootloader";
                try
                {
                    port.Open();
                    properties = Hello(port, device, settings.HelloTimeout);
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
                {
                    failure = ex.Message;
                }
                Ds30Events.Raise(Op.OPER_DETECT_PORT, St.Data, null, properties != null, properties);
                if (properties == null)
                {
                    Ds30Events.Raise(Op.OPER_DETECT_PORT, St.Error, failure);
                    return;
                }
                Ds30Events.Raise(Op.OPER_DETECT_PORT, St.Success);
                if (properties.BadDevId)
                {
                    return;
                }
                result = Download(port, hex, settings);
            }
        }

        private static Ds30BlProperties Hello(SerialPort port, Ds30Device device, int helloTimeout)
        {
            int tries = Math.Max(1, helloTimeout / HelloInterval);
            for (int i = 1; i <= tries && !aborted; i++)
            {
                Ds30Events.Raise(Op.OPER_DETECT_PORT, St.Message, string.Format("Hello {0} of {1}", i, tries));
                port.DiscardInBuffer();
                port.Write("H");
                byte[] answer = Read(port, 6, HelloInterval);
                if (answer != null && answer[0] == 'K')
                {
                    int id = (answer[1] << 8) | answer[2];
                    return new Ds30BlProperties
                    {
                        DeviceId = id,
                        BadDevId = id != device.DeviceId,
                        Device = id == device.DeviceId ? device : null,
                        FwVer = new Version(answer[3], answer[4]),
                        Encryption = (answer[5] & 1) != 0,
                        Sign = (answer[5] & 2) != 0,
                    };
                }
            }
            return null;
        }

        private static bool Download(SerialPort port, Ds30Hex hex, Ds30Settings settings)
        {
            Ds30HexContent content = hex.Content;
            int pageSize = content.ParentDevice.PageSize;
            var steps = new List<(Op Operation, List<(int Address, byte[] Data)> Blocks)>();
            if (settings.WriteFlash)
            {
                steps.Add((Op.OPER_LOAD_IMAGE, Blocks(content.Flash, pageSize)));
            }
            if (settings.WriteEeprom)
            {
                steps.Add((Op.OPER_WRITE_EE, Blocks(content.Eeprom, pageSize)));
            }
            if (settings.WriteConfigs)
            {
                steps.Add((Op.OPER_WRITE_CFG, Blocks(content.Configs, pageSize)));
            }
            int total = steps.Sum(step => step.Blocks.Count);

            Ds30Events.Raise(Op.OPER_ERASE_AUTO, St.Start);
            Ds30Events.Raise(Op.OPER_ERASE_AUTO, St.Setup, null, 0, total);
            int done = 0;
            string failure = null;
            foreach (var step in steps)
            {
                Ds30Events.Raise(step.Operation, St.Start);
                foreach (var block in step.Blocks)
                {
                    failure = aborted ? "Aborted" : SendBlock(port, block.Address, block.Data, settings.Timeout);
                    if (failure != null)
                    {
                        break;
                    }
                    Ds30Events.Raise(step.Operation, St.Progress, null, ++done);
                }
                if (failure != null)
                {
                    break;
                }
                Ds30Events.Raise(step.Operation, St.Data, string.Format("{0} blocks written", step.Blocks.Count), true);
            }
            if (failure == null)
            {
                port.Write("R");
                failure = Answer(port, settings.Timeout, "reset");
            }
            Ds30Events.Raise(Op.OPER_ERASE_AUTO, St.Finish);
            string outcome = failure ?? "Download complete";
            Ds30Events.Raise(Op.OPER_ERASE_AUTO, St.Message, outcome);
            Ds30Events.Raise(Op.OPER_ERASE_AUTO, St.Data, outcome, failure == null);
            return failure == null;
        }

        /// <summary>Runs of consecutive addresses, cut at page boundaries.</summary>
        private static List<(int Address, byte[] Data)> Blocks(SortedDictionary<int, byte> memory, int pageSize)
        {
            var blocks = new List<(int Address, byte[] Data)>();
            var data = new List<byte>();
            int start = 0;
            foreach (var pair in memory)
            {
                if (data.Count > 0 && (pair.Key != start + data.Count || pair.Key % pageSize == 0))
                {
                    blocks.Add((start, data.ToArray()));
                    data.Clear();
                }
                if (data.Count == 0)
                {
                    start = pair.Key;
                }
                data.Add(pair.Value);
            }
            if (data.Count > 0)
            {
                blocks.Add((start, data.ToArray()));
            }
            return blocks;
        }

        /// <returns>null when the block was acknowledged, otherwise why not.</returns>
        private static string SendBlock(SerialPort port, int address, byte[] data, int timeout)
        {
            byte[] frame = new byte[data.Length + 6];
            frame[0] = (byte)'W';
            frame[1] = (byte)(address >> 16);
            frame[2] = (byte)(address >> 8);
            frame[3] = (byte)address;
            frame[4] = (byte)data.Length;
            data.CopyTo(frame, 5);
            int sum = 0;
            for (int i = 1; i < frame.Length - 1; i++)
            {
                sum += frame[i];
            }
            frame[frame.Length - 1] = (byte)-sum;
            port.Write(frame, 0, frame.Length);
            return Answer(port, timeout, string.Format("block at 0x{0:X6}", address));
        }

        private static string Answer(SerialPort port, int timeout, string what)
        {
            byte[] answer = Read(port, 1, timeout);
            if (answer == null)
            {
                return "No answer to the " + what;
            }
            return answer[0] == 'K' ? null : "The bootloader refused the " + what;
        }

        /// <returns>count bytes, or null when they didn't come within timeout ms.</returns>
        private static byte[] Read(SerialPort port, int count, int timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (port.BytesToRead < count)
            {
                if (watch.ElapsedMilliseconds >= timeout || aborted)
                {
                    return null;
                }
                if (!SeparateThread)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(1);
            }
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                read += port.Read(bytes, read, count - read);
            }
            return bytes;
        }
    }
}
