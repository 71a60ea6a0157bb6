// Replacement for the ds30Loader library, which no package registry serves: Intel HEX parsing.
// Not the real library.
//
// An image prepared for secure download carries a header, a data record of 8 bytes at linear
// address 0x00FF0000 (outside every device's memory):
//   bytes 0-3  the marker "D30H"
//   byte  4    flags: bit 0 the image is encrypted, bit 1 it is signed
//   bytes 5-6  the page where the bootloader sits (big-endian)
//   byte  7    the bootloader's size in pages
// The header is read, not written to the device. A file without it is a plain image: not
// encrypted, and when GuessedBlProperties is set the bootloader is taken to fill the last
// GuessedBlPages pages of flash.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ds30Loader
{
    public class Ds30ParseSettings
    {
        public Ds30Device Device { get; set; }
        /// <summary>Guess the bootloader's placement when the file doesn't give it.</summary>
        public bool GuessedBlProperties { get; set; }
        /// <summary>The bootloader's first page.</summary>
        public int BlPlacementP { get; set; }
        public int BlSizeP { get; set; }
    }

    /// <summary>
    /// The parsed bytes of an image, by address, sorted into the device's memories.
    /// </summary>
    public class Ds30HexContent
    {
        public Ds30Device ParentDevice { get; internal set; }
        internal SortedDictionary<int, byte> Flash { get; } = new SortedDictionary<int, byte>();
        internal SortedDictionary<int, byte> Eeprom { get; } = new SortedDictionary<int, byte>();
        internal SortedDictionary<int, byte> Configs { get; } = new SortedDictionary<int, byte>();
    }

    public class Ds30Hex
    {
        private const int HeaderAddress = 0x00FF0000;
        private const string HeaderMarker = "D30H";
        private const int GuessedBlPages = 16;

        /// <param name="name">The caller's name for the image; not used.</param>
        public Ds30Hex(string name, string fileName)
        {
            Filename = fileName;
        }

        public string Filename { get; }
        public List<string> HexRecords { get; } = new List<string>();
        public Ds30HexContent Content { get; private set; }
        /// <summary>The settings parsed with, and the bootloader placement the file gave.</summary>
        public Ds30ParseSettings ParsedSettings { get; private set; }
        /// <summary>There are flash bytes and none of them lie in the bootloader's pages.</summary>
        public bool HasValidMainFlash { get; private set; }
        public bool HasValidEeprom { get; private set; }
        public bool HasConfigs { get; private set; }
        /// <summary>There are configuration bytes and all are the device's configuration bytes.</summary>
        public bool HasValidConfigs { get; private set; }
        public bool IsEncrypted { get; private set; }
        public bool IsSigned { get; private set; }

        /// <summary>
        /// Reads the file and sorts its bytes by the settings' device. Raises the load operation's
        /// Start (and Error with the reason), then the configure operation's Data with the result
        /// in Data1 and this image in Data2, all on the caller's thread.
        /// </summary>
        /// <param name="parse">Unused: the file is always parsed.</param>
        /// <param name="debugLevel">Unused.</param>
        public void ParseHexFile(Ds30ParseSettings settings, bool parse, int debugLevel, ref bool result)
        {
            Ds30Events.Raise(Ds30EventArgs.OperationT.OPER_LOAD, Ds30EventArgs.StatusT.Start, Filename);
            try
            {
                Parse(settings);
                result = true;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                HasValidMainFlash = HasValidEeprom = HasConfigs = HasValidConfigs = IsEncrypted = IsSigned = false;
                Ds30Events.Raise(Ds30EventArgs.OperationT.OPER_LOAD, Ds30EventArgs.StatusT.Error, ex.Message);
                result = false;
            }
            Ds30Events.Raise(Ds30EventArgs.OperationT.OPER_CONFIGURE, Ds30EventArgs.StatusT.Data, null, result, this);
        }

        private void Parse(Ds30ParseSettings settings)
        {
            Ds30Device device = settings.Device;
            Content = new Ds30HexContent { ParentDevice = device };
            ParsedSettings = new Ds30ParseSettings { Device = device, GuessedBlProperties = settings.GuessedBlProperties };
            HexRecords.Clear();
            byte[] header = null;
            int baseAddress = 0;
            bool ended = false;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadLines(Filename))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (ended)
                {
                    throw new FormatException(string.Format("Line {0}: record after the end record", lineNumber));
                }
                byte[] record = ParseRecord(line, lineNumber);
                HexRecords.Add(line);
                int offset = (record[1] << 8) | record[2];
                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < record[0]; i++)
                        {
                            int address = baseAddress + offset + i;
                            if (address >= HeaderAddress && address < HeaderAddress + 8)
                            {
                                header = header ?? new byte[8];
                                header[address - HeaderAddress] = record[4 + i];
                            }
                            else
                            {
                                MemoryOf(device, address, lineNumber)[address] = record[4 + i];
                            }
                        }
                        break;
                    case 0x01:
                        ended = true;
                        break;
                    case 0x02:
                        baseAddress = ((record[4] << 8) | record[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = ((record[4] << 8) | record[5]) << 16;
                        break;
                    case 0x03:
                    case 0x05:
                        // Start addresses mean nothing to the bootloader.
                        break;
                    default:
                        throw new FormatException(string.Format("Line {0}: unknown record type {1:X2}", lineNumber, record[3]));
                }
            }
            if (!ended)
            {
                throw new FormatException("The file has no end record");
            }

            if (header != null)
            {
                if (Encoding.ASCII.GetString(header, 0, 4) != HeaderMarker)
                {
                    throw new FormatException("The image header is not valid");
                }
                IsEncrypted = (header[4] & 1) != 0;
                IsSigned = (header[4] & 2) != 0;
                ParsedSettings.BlPlacementP = (header[5] << 8) | header[6];
                ParsedSettings.BlSizeP = header[7];
            }
            else if (settings.GuessedBlProperties)
            {
                ParsedSettings.BlPlacementP = device.FlashSize / device.PageSize - GuessedBlPages;
                ParsedSettings.BlSizeP = GuessedBlPages;
            }

            int blStart = ParsedSettings.BlPlacementP * device.PageSize;
            int blEnd = blStart + ParsedSettings.BlSizeP * device.PageSize;
            HasValidMainFlash = Content.Flash.Count > 0 && !Content.Flash.Keys.Any(address => address >= blStart && address < blEnd);
            HasValidEeprom = Content.Eeprom.Count > 0;
            HasConfigs = Content.Configs.Count > 0;
            HasValidConfigs = HasConfigs && Content.Configs.Keys.Max() < device.ConfigStart + device.ConfigSize;
        }

        /// <summary>
        /// The memory that an address belongs to: flash, EEPROM, or the configuration space (the
        /// megabyte from ConfigStart, which also holds the device id).
        /// </summary>
        private SortedDictionary<int, byte> MemoryOf(Ds30Device device, int address, int lineNumber)
        {
            if (address >= 0 && address < device.FlashSize)
            {
                return Content.Flash;
            }
            if (address >= device.EepromStart && address < device.EepromStart + device.EepromSize)
            {
                return Content.Eeprom;
            }
            if (address >= device.ConfigStart && address < device.ConfigStart + 0x100000)
            {
                return Content.Configs;
            }
            throw new FormatException(string.Format("Line {0}: address 0x{1:X6} is outside the {2}'s memory", lineNumber, address, device.Name));
        }

        /// <summary>
        /// One record's bytes (length, address, type, data), with its length and checksum checked.
        /// </summary>
        private static byte[] ParseRecord(string line, int lineNumber)
        {
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
            {
                throw new FormatException(string.Format("Line {0}: not an Intel HEX record", lineNumber));
            }
            byte[] bytes = new byte[(line.Length - 1) / 2];
            int sum = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
                sum += bytes[i];
            }
            if (bytes[0] != bytes.Length - 5)
            {
                throw new FormatException(string.Format("Line {0}: the record's length is wrong", lineNumber));
            }
            if ((sum & 0xFF) != 0)
            {
                throw new FormatException(string.Format("Line {0}: checksum error", lineNumber));
            }
            return bytes;
        }
    }
}
