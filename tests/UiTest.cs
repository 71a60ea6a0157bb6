/*
 * Base for the UI tests: each instance gets a fresh working folder as the current directory, and
 * the device stub script is driven through Device. Run builds and shows NewUI on an STA thread of
 * its own. There a 50 ms timer calls AnswerDialogs to record and answer every message box and file
 * dialog while the body pumps messages through Until. Private controls and fields are reached by
 * reflection through Field and Get. WriteHex and ReadHex write and read back Intel HEX files, so a
 * test can compare the file it gave the program with the image the device stub keeps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpectrumUpdater.Tests
{
    /// <summary>
    /// Runs NewUI on a UI thread of its own in a fresh working folder, with the virtual serial port
    /// of stubs/device.sh, answers its dialogs and reaches its private controls.
    /// </summary>
    public abstract class UiTest : IDisposable
    {
        /// <summary>
        /// Two levels above the test binaries' folder; stubs/device.sh is found from here.
        /// </summary>
        protected static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        /// <summary>
        /// A new GUID for each instance, so each test starts in an empty folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "spectrum-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One path shared by every test: the image the device stub keeps when Device starts it.
        /// </summary>
        protected readonly string Image = Path.Combine(Path.GetTempPath(), "spectrum-test-device.hex");
        /// <summary>Each dialog shown, as "caption: text".</summary>
        protected readonly List<string> Dialogs = new List<string>();
        /// <summary>The answer to a dialog; null gives OK (Yes to a question).</summary>
        protected Func<string, DialogResult?> Answer = text => null;
        /// <summary>The path typed into a file dialog.</summary>
        protected string FileAnswer;
        /// <summary>
        /// Set by Run on its UI thread; Get reads the window's private fields through it.
        /// </summary>
        protected NewUI Window;
        /// <summary>
        /// File dialogs already filled in, so a later tick does not answer the same dialog twice.
        /// </summary>
        private readonly HashSet<Form> answeredFileDialogs = new HashSet<Form>();

        protected UiTest()
        {
            Directory.CreateDirectory(Folder);
            // Relative paths used by the program resolve into this folder, where WriteHex also
            // puts its files.
            Directory.SetCurrentDirectory(Folder);
        }

        public void Dispose()
        {
            // Stops the device stub, then moves the current directory out of the folder before
            // deleting the folder with all its contents.
            Device("stop");
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }

        /// <summary>Runs stubs/device.sh with these arguments; "start" uses Image.</summary>
        protected void Device(string arguments)
        {
            // Inserts the image after "start" and keeps the rest, so "start --id 1234" becomes
            // "start --image <Image> --id 1234"; with --no-device nothing is added.
            if (arguments.StartsWith("start") && !arguments.Contains("--no-device"))
            {
                arguments = "start --image " + Image + arguments.Substring(5);
            }
            // Waits for the script to exit, so the port's state is settled before the test goes
            // on.
            Process.Start(new ProcessStartInfo("sh", Path.Combine(Root, "stubs", "device.sh") + " " + arguments) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Creates and shows NewUI as Program does, runs the body on its thread, then closes it.
        /// </summary>
        protected void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // Created on this thread, so its ticks run whenever the body pumps messages,
                // including inside modal dialog loops.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (sender, e) => AnswerDialogs();
                timer.Start();
                try
                {
                    Window = new NewUI();
                    Window.Show();
                    // The body runs on the UI thread right after Show, so anything it waits for
                    // must be pumped with Until or DoEvents.
                    body();
                }
                catch (Exception ex)
                {
                    // Kept and rethrown on the test thread after Join, since an exception left on
                    // this thread would not reach xUnit.
                    error = ex;
                }
                finally
                {
                    // The window is closed only if the body has not already closed and disposed
                    // it.
                    if (Window != null && !Window.IsDisposed)
                    {
                        Window.Close();
                    }
                    timer.Dispose();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // Rethrows with the original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private void AnswerDialogs()
        {
            // Every visible form other than the window counts as a dialog; the list is copied
            // first because answering can close forms.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is NewUI) && f.Visible).ToList())
            {
                // A form whose private owner field holds a FileDialog is that dialog's window.
                if (Field(dialog, "owner") is FileDialog files)
                {
                    // Once: it stays open while it asks whether to replace an existing file.
                    if (!answeredFileDialogs.Add(dialog))
                    {
                        continue;
                    }
                    Dialogs.Add("file: " + files.Title);
                    // Types the path into the name box as a user would.
                    Field<ComboBox>(files, "fileNameComboBox").Text = FileAnswer;
                    // Clicked after this tick, so that the timer can answer what the click shows.
                    dialog.BeginInvoke((Action)Field<Button>(files, "openSaveButton").PerformClick);
                }
                else if (dialog.DialogResult == DialogResult.None)
                {
                    string text = DialogText(dialog);
                    Dialogs.Add(text);
                    // Only Yes/No boxes count as questions; any other box defaults to OK.
                    bool question = Field<MessageBoxButtons>(dialog, "msgbox_buttons") == MessageBoxButtons.YesNo;
                    // Once DialogResult is no longer None, later ticks skip this box, so each
                    // message box is recorded once.
                    dialog.DialogResult = Answer(text) ?? (question ? DialogResult.Yes : DialogResult.OK);
                }
            }
        }

        public static string DialogText(Form dialog)
        {
            // Reads the box's private text field, so caption "ERROR" with text "X" gives "ERROR:
            // X".
            return dialog.Text + ": " + Field(dialog, "msgbox_text");
        }

        /// <summary>Pumps the window's messages until the condition holds.</summary>
        protected static void Until(Func<bool> condition, int milliseconds = 20000)
        {
            // The condition is checked first, so one already true returns without pumping;
            // otherwise each pass asserts the time limit (20 s by default), pumps pending messages
            // and sleeps 10 ms.
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static object Field(object owner, string name)
        {
            // Walks up the base types because private fields of a base class are not returned when
            // looking on the derived type.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            // Null when no class in the chain declares the name.
            return null;
        }

        protected static T Field<T>(object owner, string name)
        {
            // A missing field gives null, which casts to a reference type but throws when T is a
            // value type such as MessageBoxButtons.
            return (T)Field(owner, name);
        }

        protected T Get<T>(string name)
        {
            return Field<T>(Window, name);
        }

        /// <summary>The window's log, read while it is open.</summary>
        protected string Log()
        {
            // Flushes the window's writer so that lines still buffered reach the file.
            Get<TextWriter>("textLog").Flush();
            // ReadWrite sharing lets the file be opened while the window still holds it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(Get<string>("logFilePath"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes an Intel HEX file: the secure-download header when encrypted, then each block's
        /// bytes from its address.
        /// </summary>
        protected string WriteHex(string name, bool encrypted, params (int Address, byte[] Data)[] blocks)
        {
            var lines = new List<string>();
            if (encrypted)
            {
                // The header block goes first, at 0xFF0000, the segment ReadHex skips.
                blocks = new[] { (0xFF0000, new byte[] { 0x44, 0x33, 0x30, 0x48, 1, 0x07, 0xF0, 16 }) }.Concat(blocks).ToArray();
            }
            foreach (var block in blocks)
            {
                // Each 16-byte slice gets an extended linear address record for the upper 16 bits
                // and a data record for the lower; 0xF00000 gives a type 4 record with 00 F0 and a
                // data record at offset 0000.
                for (int i = 0; i < block.Data.Length; i += 16)
                {
                    int address = block.Address + i;
                    lines.Add(Record(0, 4, new[] { (byte)(address >> 24), (byte)(address >> 16) }));
                    lines.Add(Record(address & 0xFFFF, 0, block.Data.Skip(i).Take(16).ToArray()));
                }
            }
            // End-of-file record.
            lines.Add(":00000001FF");
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static string Record(int offset, int type, byte[] data)
        {
            // Byte count, offset high and low bytes, record type, then the data.
            byte[] bytes = new[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, (byte)type }.Concat(data).ToArray();
            // The checksum is the two's complement of the byte sum: 02 00 00 04 00 F0 sums to
            // 0xF6, giving 0A and ":0200000400F00A"; the final % 256 turns a zero sum into 00
            // rather than 100.
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + ((256 - bytes.Sum(b => b) % 256) % 256).ToString("X2");
        }

        /// <summary>The data bytes of an Intel HEX file by address, the header left out.</summary>
        protected static SortedDictionary<int, byte> ReadHex(string path)
        {
            var bytes = new SortedDictionary<int, byte>();
            int upper = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                // Skips the colon: ":00000001FF" has 11 characters, which gives 5 bytes.
                byte[] record = Enumerable.Range(0, line.Length / 2).Select(i => Convert.ToByte(line.Substring(1 + 2 * i, 2), 16)).ToArray();
                if (record[3] == 4)
                {
                    // A type 4 record sets the upper address bits for the data records that follow
                    // it.
                    upper = (record[4] << 24) | (record[5] << 16);
                }
                // Only data records outside the 0xFF0000 segment count, so the header is left out;
                // a later byte at the same address replaces an earlier one.
                for (int i = 0; record[3] == 0 && upper != 0xFF0000 && i < record[0]; i++)
                {
                    // Address = upper bits + 16-bit record offset + position within the record.
                    bytes[upper + (record[1] << 8) + record[2] + i] = record[4 + i];
                }
            }
            return bytes;
        }
    }
}
