// Stand-in for the SPECTRUM device, not product code: the device is hardware. It sits at the other
// end of a virtual serial pair (see ../device.sh) and answers the ds30Loader replacement's
// bootloader protocol (../ds30Loader/Ds30Loader.cs) as the PIC18F67K22's bootloader would. Each
// block it acknowledges is appended to an Intel HEX image file; the reset adds the end record.
//   DeviceStandIn.exe --port PATH --image FILE [--id HEX]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DeviceStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string> { { "--id", "5620" } };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            if (!options.ContainsKey("--port") || !options.ContainsKey("--image"))
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe --port PATH --image FILE [--id HEX]");
                return 2;
            }
            int id = Convert.ToInt32(options["--id"], 16);
            using (var input = new FileStream(options["--port"], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (var output = new FileStream(options["--port"], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            using (var image = new StreamWriter(options["--image"], false) { AutoFlush = true })
            {
                for (int command = input.ReadByte(); command >= 0; command = input.ReadByte())
                {
                    byte[] answer;
                    if (command == 'H')
                    {
                        // 'K', the device id, bootloader version 1.0, encryption supported.
                        answer = new byte[] { (byte)'K', (byte)(id >> 8), (byte)id, 1, 0, 1 };
                    }
                    else if (command == 'W')
                    {
                        byte[] head = ReadExactly(input, 4);
                        byte[] rest = ReadExactly(input, head[3] + 1);
                        bool valid = (head.Sum(b => b) + rest.Sum(b => b)) % 256 == 0;
                        if (valid)
                        {
                            Append(image, (head[0] << 16) | (head[1] << 8) | head[2], rest.Take(head[3]).ToArray());
                        }
                        answer = new[] { (byte)(valid ? 'K' : 'N') };
                    }
                    else if (command == 'R')
                    {
                        image.WriteLine(":00000001FF");
                        answer = new[] { (byte)'K' };
                    }
                    else
                    {
                        continue;
                    }
                    output.Write(answer, 0, answer.Length);
                    output.Flush();
                }
            }
            return 0;
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return bytes;
        }

        /// <summary>An extended linear address record, then the data record.</summary>
        static void Append(TextWriter image, int address, byte[] data)
        {
            image.WriteLine(Record(0, 4, new[] { (byte)(address >> 24), (byte)(address >> 16) }));
            image.WriteLine(Record(address & 0xFFFF, 0, data));
        }

        static string Record(int offset, int type, byte[] data)
        {
            byte[] bytes = new[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, (byte)type }.Concat(data).ToArray();
            int checksum = (256 - bytes.Sum(b => b) % 256) % 256;
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + checksum.ToString("X2");
        }
    }
}
