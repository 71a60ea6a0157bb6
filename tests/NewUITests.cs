/*
 * Drives the NewUI window through its buttons and checks what it shows, logs, writes to the
 * virtual device and asks in dialogs. Most tests first write hex files and start the device with
 * the UiTest helpers. They then act inside Run on the window's thread, using Until to pump
 * messages while waiting for a dialog, a log line or a flag. The two start tests instead run the
 * whole program through StartProgram, where Probe, installed in the program's own application
 * domain, answers dialogs, records the window's fields, closes it and ends the message loop. The
 * cancel test hooks the loader's static progress event to press CANCEL at a fixed point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ds30Loader;
using Xunit;

namespace SpectrumUpdater.Tests
{
    public class NewUITests : UiTest
    {
        /// <summary>Four flash pages, EEPROM and configuration bytes.</summary>
        private static readonly (int, byte[])[] Firmware =
        {
            (0, Enumerable.Range(0, 256).Select(i => (byte)(i * 7)).ToArray()),
            (0xF00000, new byte[] { 1, 2, 3, 4 }),
            (0x300000, new byte[] { 0x5D, 0x13, 0x7F }),
        };

        /// <summary>
        /// The loader LED's colour, which the tests use to tell the outcomes apart: LimeGreen, Red,
        /// Yellow and Silver each appear below.
        /// </summary>
        private Color Light => Get<Panel>("ledLoader").BackColor;

        private void Click(string button)
        {
            Get<Button>(button).PerformClick();
        }

        private void UpdateAndWait(string dialog)
        {
            // Presses UPDATE, then pumps messages until a recorded dialog contains the given text;
            // AnswerDialogs records a box and gives it its default answer in the same tick.
            Click("buttonUpdate");
            Until(() => Dialogs.Any(d => d.Contains(dialog)));
        }

        /// <summary>
        /// Runs Program.Main in an application domain of its own (so that the version comes from
        /// SpectrumUpdater.exe) and returns the dialogs it showed, then what its window showed.
        /// </summary>
        private static string[] StartProgram(string answer)
        {
            // Filled in from the program's domain after Main returns; it stays null if that domain
            // never set the "seen" data.
            string[] seen = null;
            Thread thread = new Thread(() =>
            {
                // The new domain loads from the tests' base directory, but its statics, including
                // Probe's list and Application's state, are its own.
                AppDomain domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
                // The answer travels as a string and is parsed into a DialogResult by Probe inside
                // the other domain.
                domain.SetData("answer", answer);
                // Runs Install inside the new domain on this thread before Main, so its timer
                // ticks once Main's message loop runs here.
                domain.DoCallBack(Probe.Install);
                // Blocks until the program's Main returns, which Probe brings about by closing the
                // window or exiting the thread.
                domain.ExecuteAssembly(typeof(NewUI).Assembly.Location);
                seen = (string[])domain.GetData("seen");
                AppDomain.Unload(domain);
            });
            // Windows Forms expects a single-threaded apartment for its UI thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return seen;
        }

        /// <summary>
        /// Nested and static so that DoCallBack can run Install in the program's domain; it reports
        /// through domain data because its list is not shared with the tests' domain.
        /// </summary>
        public static class Probe
        {
            private static readonly List<string> seen = new List<string>();

            private static void See(string text)
            {
                seen.Add(text);
                // A fresh array is published after each addition, so whatever the domain holds
                // when Main returns is complete.
                AppDomain.CurrentDomain.SetData("seen", seen.ToArray());
            }

            public static void Install()
            {
                // Handling ThreadException records an exception left unhandled on the UI thread
                // instead of letting it end the program.
                Application.ThreadException += (sender, e) => See(e.Exception.Message);
                var timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
                timer.Tick += (sender, e) =>
                {
                    // A snapshot of the open forms; on each 50 ms tick one of three cases applies.
                    List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
                    // The program's NewUI is loaded apart from the tests' one, so it is known by name.
                    Form dialog = forms.FirstOrDefault(f => f.Name != "NewUI" && f.DialogResult == DialogResult.None);
                    // Once its DialogResult is set, a dialog no longer matches, so each one is
                    // recorded once.
                    if (dialog != null)
                    {
                        See(DialogText(dialog));
                        // Parsed by name, so "Cancel" gives DialogResult.Cancel.
                        dialog.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), (string)AppDomain.CurrentDomain.GetData("answer"));
                    }
                    else if (forms.Count == 1 && forms[0].Visible)
                    {
                        // With only the main window open and visible, its four values are recorded
                        // in the order the start test expects, and then it is closed.
                        Form window = forms[0];
                        See(Field<Label>(window, "labelVersion").Text);
                        See(Field<TextBox>(window, "textBoxFirmware").Text);
                        See(Field<ComboBox>(window, "comboPorts").Text);
                        See(Field<Button>(window, "buttonUpdate").Enabled.ToString());
                        window.Close();
                    }
                    else if (forms.Count == 0)
                    {
                        // Here Mono's message loop outlives a window closed during its Load.
                        timer.Dispose();
                        // Ends this thread's message loop so that ExecuteAssembly can return.
                        Application.ExitThread();
                    }
                };
            }
        }

        [Fact]
        public void Start_NamesTheNewestSpectrumFileAndSelectsTheUsbPort()
        {
            Device("start");
            // Other.hex is written last and is newest, yet the test expects it to be passed over
            // and A_Spectrum.hex, one hour old against B's two, to be named.
            File.SetLastWriteTime(WriteHex("B_Spectrum.hex", true, Firmware), DateTime.Now.AddHours(-2));
            File.SetLastWriteTime(WriteHex("A_Spectrum.hex", true, Firmware), DateTime.Now.AddHours(-1));
            WriteHex("Other.hex", true, Firmware);
            // The version label is expected to read "v" followed by this informational version.
            string version = typeof(NewUI).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

            // Answering OK, the expected array holds only the window's four values, so a normal
            // start must show no dialog.
            Assert.Equal(new[] { "v" + version, "A_Spectrum.hex", "USB0", "True" }, StartProgram("OK"));
        }

        [Fact]
        public void Start_WithoutUsbPort_AsksForTheDeviceAndCancelClosesTheWindow()
        {
            // With no device started there is no USB port; answering Cancel must close the window
            // before it is ever seen visible, so only the dialog is recorded.
            Assert.Equal(new[] { "Error: Device not Found: Unable to detect USB cable, please insert device then press OK." }, StartProgram("Cancel"));
        }

        [Fact]
        public void Browse_NamesAndParsesTheChosenFile()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "elsewhere"));
            // The chosen file lies outside the working folder and holds only one EEPROM byte.
            FileAnswer = WriteHex(Path.Combine("elsewhere", "Chosen.hex"), true, (0xF00000, new byte[] { 9 }));
            Device("start");
            Run(() =>
            {
                Click("buttonBrowse");
                Until(() => Get<TextBox>("textBoxFirmware").Text == "Chosen.hex");
                // The hex keeps the full path, while the text box shows only the file name.
                Assert.Equal(FileAnswer, Get<Ds30Hex>("m_Hex").Filename);
                // With no flash data in the file, only EEPROM writing is expected to be switched
                // on.
                Assert.True(Get<Ds30Settings>("m_BlSettings").WriteEeprom);
                Assert.False(Get<Ds30Settings>("m_BlSettings").WriteFlash);
            });
        }

        [Fact]
        public void Refresh_ListsAPortAddedAfterTheStart()
        {
            Device("start");
            try
            {
                Run(() =>
                {
                    // Deleted first in case an earlier run left it; File.Delete does nothing when
                    // the file is absent.
                    File.Delete("/dev/ttyUSB9");
                    File.WriteAllText("/dev/ttyUSB9", "");
                    Click("buttonRefresh");
                    // Ports are listed without the /dev/tty prefix, as USB0 is elsewhere.
                    Assert.Contains("USB9", Get<ComboBox>("comboPorts").Items.Cast<string>());
                });
            }
            finally
            {
                // Removed even when the assertion fails, so later tests see only the device
                // script's port.
                File.Delete("/dev/ttyUSB9");
            }
        }

        [Fact]
        public void SerialSettings_ToggleThePanelAndTheEditedValuesReachTheLoader()
        {
            WriteHex("Spectrum.hex", true, Firmware);
            Device("start");
            Run(() =>
            {
                GroupBox group = Get<GroupBox>("groupSerial");
                // The width before the panel opens, for checking that opening adds the group's
                // width plus its horizontal padding and that closing restores it exactly.
                int width = Window.Width;
                Click("buttonSerial");
                Assert.True(group.Visible);
                Assert.Equal(width + group.Width + group.Padding.Horizontal, Window.Width);
                Get<TextBox>("textBaud").Text = "57600";
                Get<TextBox>("textStop").Text = "1.5";
                Get<ComboBox>("comboParity").SelectedIndex = (int)Parity.Even;
                // A unit suffix makes the handshake timeout unparseable, which must stop the
                // update with a dialog.
                Get<TextBox>("textHandTO").Text = "3 s";
                UpdateAndWait("Serial settings are not valid numbers");
                Get<TextBox>("textHandTO").Text = "3";
                Get<TextBox>("textPollTO").Text = "4";
                Get<CheckBox>("checkDTR").Checked = true;
                UpdateAndWait("Firmware Update Complete");
                Ds30Settings used = Get<Ds30Settings>("m_BlSettings");
                // Seconds in the text boxes become milliseconds (3 gives 3000, 4 gives 4000),
                // "1.5" maps to OnePointFive, and the combo's index is the Parity value itself.
                Assert.Equal((57600, StopBits.OnePointFive, Parity.Even, 3000, 4000, true), (used.BaudRate, used.StopBits, used.Parity, used.HelloTimeout, used.Timeout, used.ActivateDtr));
                Click("buttonSerial");
                Assert.False(group.Visible);
                Assert.Equal(width, Window.Width);
            });
        }

        [Fact]
        public void Update_WritesTheFileToTheDevice()
        {
            string file = WriteHex("Spectrum.hex", true, Firmware);
            Device("start");
            Run(() =>
            {
                UpdateAndWait("Firmware Update Complete: Device was upgraded successfully. Rebooting now...");
                Assert.Equal(Color.LimeGreen, Light);
                // ReadHex compares data bytes by address and leaves out the secure-download
                // header, so only the firmware itself must match.
                Assert.Equal(ReadHex(file), ReadHex(Image));
                Assert.Contains("Firmware Update completed.", Log());
            });
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 0xF00000)]
        public void Update_RefusesAFileNotValidForSecureDownloadAndClearsItsName(bool encrypted, int address)
        {
            // Two refused cases: a file without the header, and a file with the header whose only
            // data is two EEPROM bytes.
            WriteHex("Spectrum.hex", encrypted, (address, new byte[] { 1, 2 }));
            Device("start");
            Run(() =>
            {
                UpdateAndWait("Selected HEX is not valid for Secure Download");
                // The refusal also empties the firmware name and leaves the LED silver.
                Assert.Equal("", Get<TextBox>("textBoxFirmware").Text);
                Assert.Equal(Color.Silver, Light);
            });
        }

        [Fact]
        public void Update_WithNoDeviceAnswering_ReportsNoCommunication()
        {
            WriteHex("Spectrum.hex", true, Firmware);
            // No image is passed to the script, so no device answers on the port.
            Device("start --no-device");
            Run(() =>
            {
                // A handshake timeout of 1 (1000 ms by the mapping checked above) keeps the wait
                // for the absent device short.
                Get<TextBox>("textHandTO").Text = "1";
                UpdateAndWait("ERROR: No Communication: Unable to establish communication with\nSPECTRUM, please check cables");
                Assert.Equal(Color.Red, Light);
                // After the failure the port list is usable again, and a second UPDATE runs and
                // yields a second dialog.
                Assert.True(Get<ComboBox>("comboPorts").Enabled);
                Click("buttonUpdate");
                Until(() => Dialogs.Count == 2);
            });
        }

        [Fact]
        public void Update_WithAnotherDeviceId_ShowsTheYellowLightAndWritesNothing()
        {
            WriteHex("Spectrum.hex", true, Firmware);
            // The device reports an ID other than the one the window expects.
            Device("start --id 1234");
            Run(() =>
            {
                Click("buttonUpdate");
                // Once the connection is logged, the LED must be yellow with nothing written and
                // no dialog shown.
                Until(() => Log().Contains("Established Connection"));
                Assert.Equal(Color.Yellow, Light);
                Assert.Empty(ReadHex(Image));
                Assert.Empty(Dialogs);
            });
        }

        [Fact]
        public void Cancel_StopsARunningUpdate()
        {
            WriteHex("Spectrum.hex", true, Firmware);
            Device("start");
            var cancelled = new ManualResetEventSlim();
            // Holds the loader after its first flash block until CANCEL has been pressed.
            Ds30Events.ds30EventDelegate cancelAfterFirstBlock = (sender, e) =>
            {
                if (e.Operation == Ds30EventArgs.OperationT.OPER_LOAD_IMAGE && e.Status == Ds30EventArgs.StatusT.Progress && (int)e.Data1 == 1)
                {
                    // The click is posted to the window's thread and the event set only after it
                    // has run, so the loader thread resumes once CANCEL has been pressed.
                    Window.BeginInvoke((Action)(() => { Click("buttonUpdate"); cancelled.Set(); }));
                    cancelled.Wait();
                }
            };
            // Ds30Event is static, so the handler is removed in finally to keep it from reaching
            // later tests.
            Ds30Events.Ds30Event += cancelAfterFirstBlock;
            try
            {
                Run(() =>
                {
                    Click("buttonUpdate");
                    Until(() => cancelled.IsSet);
                    Until(() => Log().Contains("Download cancelled"));
                    // Half a second and one more pump give the window time to restore its state
                    // before it is checked.
                    Thread.Sleep(500);
                    Application.DoEvents();
                    Assert.Equal(Color.Silver, Light);
                    // The button reverts to UPDATE, the image holds only the 64 bytes written
                    // before the cancel, and no dialog appears.
                    Assert.Equal("UPDATE", Get<Button>("buttonUpdate").Text);
                    Assert.Equal(64, ReadHex(Image).Count);
                    Assert.Empty(Dialogs);
                });
            }
            finally
            {
                Ds30Events.Ds30Event -= cancelAfterFirstBlock;
            }
        }

        [Theory]
        [InlineData(typeof(Form), "OnHelpButtonClicked")]
        [InlineData(typeof(Control), "OnHelpRequested")]
        public void Help_SavesACopyOfTheLog(Type declaring, string raise)
        {
            Device("start");
            FileAnswer = Path.Combine(Folder, "copy.log");
            // An earlier copy, which the dialog asks before replacing.
            File.WriteAllText(FileAnswer, "earlier");
            // The save dialog starts on the desktop, which a new machine's root user lacks.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            Run(() =>
            {
                // Each way of asking for help takes its own argument type: CancelEventArgs for the
                // help button, HelpEventArgs for a help request.
                object args = raise == "OnHelpRequested" ? (object)new HelpEventArgs(Point.Empty) : new CancelEventArgs();
                // The protected raisers are called through reflection on the class that declares
                // them.
                declaring.GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window, new[] { args });
                Assert.StartsWith("TROUBLESHOOTING: Would you like to access the Error Log", Dialogs[0]);
                // By default AnswerDialogs says Yes to the troubleshooting question and to
                // replacing the earlier copy, so the copy must hold the log's port line.
                Assert.Contains("Auto-detected Port 'USB0'", File.ReadAllText(FileAnswer));
            });
        }

        [Fact]
        public void Closing_LeavesTheLogWithItsLastLines()
        {
            WriteHex("Spectrum.hex", true, Firmware);
            Device("start");
            string log = null;
            Run(() =>
            {
                // The log path is taken while the window exists; the file itself is read after Run
                // returns, once the window has been closed.
                log = Get<string>("logFilePath");
                Window.Close();
            });
            // The whole log must have reached the file by the time the window closes, ending with
            // the parse message and its line break.
            Assert.EndsWith("Parsing Complete" + Environment.NewLine, File.ReadAllText(log));
        }
    }
}
