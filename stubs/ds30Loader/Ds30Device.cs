// Replacement for the ds30Loader library, which no package registry serves: the device record, the
// serial settings and the port list. Not the real library.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ds30Loader
{
    /// <summary>
    /// A device's memory map, in the addresses that its Intel HEX files use.
    /// </summary>
    public class Ds30Device
    {
        public string Name { get; internal set; }
        /// <summary>The id that the device's bootloader answers to a hello.</summary>
        public int DeviceId { get; internal set; }
        public int FlashSize { get; internal set; }
        /// <summary>Bytes in a flash page, the unit of the bootloader's placement and size.</summary>
        public int PageSize { get; internal set; }
        public int EepromStart { get; internal set; }
        public int EepromSize { get; internal set; }
        public int ConfigStart { get; internal set; }
        public int ConfigSize { get; internal set; }
    }

    public static class Ds30DeviceDb
    {
        // PIC18F67K22: 128 KB flash in 64-byte pages, 1 KB EEPROM (HEX address 0xF00000),
        // configuration bytes CONFIG1L to CONFIG7H at 0x300000.
        private static readonly Ds30Device[] devices =
        {
            new Ds30Device
            {
                Name = "PIC18F67K22", DeviceId = 0x5620, FlashSize = 0x20000, PageSize = 64,
                EepromStart = 0xF00000, EepromSize = 0x400, ConfigStart = 0x300000, ConfigSize = 14,
            },
        };

        /// <returns>The device of that name, or null for a name the database doesn't hold.</returns>
        public static Ds30Device DeviceGet(string name)
        {
            return Array.Find(devices, d => d.Name == name);
        }
    }

    public class Ds30Settings
    {
        public int BaudRate { get; set; }
        /// <summary>Milliseconds to keep saying hello before giving up on the bootloader.</summary>
        public int HelloTimeout { get; set; }
        /// <summary>Milliseconds to wait for the answer to a block.</summary>
        public int Timeout { get; set; }
        public string PortName { get; set; }
        public StopBits StopBits { get; set; } = StopBits.One;
        public Parity Parity { get; set; }
        public Handshake FlowControl { get; set; }
        public bool ActivateDtr { get; set; }
        public bool ActivateRts { get; set; }
        public bool WriteFlash { get; set; }
        public bool WriteEeprom { get; set; }
        public bool WriteConfigs { get; set; }
    }

    /// <summary>
    /// What the bootloader answered to the hello.
    /// </summary>
    public class Ds30BlProperties
    {
        public int DeviceId { get; internal set; }
        /// <summary>True when the answered id is not the expected device's.</summary>
        public bool BadDevId { get; internal set; }
        public Version FwVer { get; internal set; }
        /// <summary>The expected device when the id matched it, otherwise null.</summary>
        public Ds30Device Device { get; internal set; }
        public bool Encryption { get; internal set; }
        public bool Sign { get; internal set; }
    }

    public static class Ds30Ports
    {
        // On Linux the ports are /dev/tty* devices; they are listed without this prefix, the way
        // Windows names them (COM3, USB0), and the prefix is put back to open them.
        private const string DevicePrefix = "/dev/tty";

        /// <summary>The ports found by the last Ds30Loader.Initialize or InitializePorts.</summary>
        public static List<string> AvailablePortNames { get; private set; } = new List<string>();

        internal static void Refresh()
        {
            List<string> names = new List<string>();
            foreach (string port in SerialPort.GetPortNames())
            {
                names.Add(port.StartsWith(DevicePrefix) ? port.Substring(DevicePrefix.Length) : port);
            }
            names.Sort(StringComparer.Ordinal);
            AvailablePortNames = names;
        }

        internal static string DevicePath(string name)
        {
            bool unix = Environment.OSVersion.Platform == PlatformID.Unix;
            return unix && !name.StartsWith("/") ? DevicePrefix + name : name;
        }
    }
}
