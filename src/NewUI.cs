/*
 * Writes a firmware HEX image to a device through the ds30 Loader library over a serial port, all
 * from one window. On load it initializes the loader, lists COM ports (preferring a USB-named one
 * or prompting for a device), finds the newest matching HEX file and parses it into m_Hex. The
 * Update button copies the serial fields into m_BlSettings and starts Ds30Loader.WriteDevice on a
 * worker thread. The loader reports back through the static Ds30Event, which
 * Ds30LoaderEventHandler re-posts onto the UI thread to drive m_OpState, the progress bar, the
 * status light and the result dialogs. Steps are written to a debug log that the help actions can
 * copy out.
 */
using ds30Loader;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SpectrumUpdater
{
    /// <summary>
    /// Keeps loader state in the m_ fields, shared by the click handlers and the loader event
    /// handler. m_OpState is what both sides read to decide whether a click starts or cancels, and
    /// whether a failure report still needs a dialog.
    /// </summary>
    public class NewUI : Form
    {
        /// <summary>
        /// Converts between the seconds shown in the timeout boxes and the milliseconds held in
        /// m_BlSettings, so 10 s becomes 10000 ms and back.
        /// </summary>
        private const int MSEC = 1000;
        /// <summary>
        /// Stages advance NOT_STARTED, PARSE_HEX (StartDownload), CONNECT_BOOTLOADER (port detect
        /// starts), DOWNLOAD_IMAGE (a write or image load starts), then UPDATE_COMPLETE (final
        /// result). A cancel or a failed connection returns to NOT_STARTED.
        /// </summary>
        private enum UpdateStage { NOT_STARTED, PARSE_HEX, CONNECT_BOOTLOADER, DOWNLOAD_IMAGE, UPDATE_COMPLETE };
        /// <summary>
        /// Built anew by each ParseHexFile together with m_Hex; its Device is handed to
        /// WriteDevice.
        /// </summary>
        private Ds30ParseSettings m_HexSettings;
        /// <summary>
        /// Null until a file is parsed; ButtonUpdate_Click requires it non-null, encrypted and with
        /// valid main flash before starting.
        /// </summary>
        private Ds30Hex m_Hex;
        /// <summary>
        /// Read by the loader thread. LoadPortSettings copies the serial fields in, StartDownload
        /// sets PortName, and LoadFirmwareDetails sets the write flags when the loader reports the
        /// configured image.
        /// </summary>
        private Ds30Settings m_BlSettings;
        /// <summary>
        /// Every read and write happens on the UI thread, because loader events are re-posted there
        /// before they touch it.
        /// </summary>
        private UpdateStage m_OpState;
        /// <summary>
        /// Opened in the constructor and closed in NewUI_FormClosing; every log line goes through
        /// it, so the help handlers flush it before copying the file.
        /// </summary>
        private TextWriter textLog;
        /// <summary>
        /// Fixed once the constructor picks the folder; both help handlers copy this file.
        /// </summary>
        private readonly string logFilePath;

        private IContainer components = null;
        private Label label1;
        private Button buttonDownload;
        private Label label2;
        private TextBox textBoxFirmware;
        private Button buttonBrowse;
        private Label label3;
        private Button buttonRefresh;
        private Label label4;
        private Button buttonUpdate;
        /// <summary>
        /// Status light: silver when idle or reset, yellow while running or when the bootloader
        /// reports a bad device id, red on failure, lime green on a good bootloader or a finished
        /// update.
        /// </summary>
        private Panel ledLoader;
        private ProgressBar progressBar;
        private Panel panelLogo;
        /// <summary>
        /// Its text becomes PortName in StartDownload.
        /// </summary>
        private ComboBox comboPorts;
        private Button buttonSerial;
        /// <summary>
        /// Starts visible and is collapsed by the ButtonSerial_Click call in NewUI_Load; its fields
        /// are read only when an update starts.
        /// </summary>
        private GroupBox groupSerial;
        private Label label5;
        private TextBox textBaud;
        private Label label7;
        private TextBox textHandTO;
        private Label label6;
        private Label label9;
        private TextBox textPollTO;
        private Label label8;
        private CheckBox checkDTR;
        private Label label12;
        private Label label11;
        private TextBox textStop;
        private CheckBox checkRTS;
        private Label label10;
        /// <summary>
        /// Item order matches the Handshake values 0 to 3, because LoadPortSettings casts
        /// SelectedIndex directly.
        /// </summary>
        private ComboBox comboFlow;
        /// <summary>
        /// Item order matches the Parity values 0 to 4, because LoadPortSettings casts
        /// SelectedIndex directly.
        /// </summary>
        private ComboBox comboParity;
        private Label labelVersion;

        /// <summary>
        /// The defaults here (115200 baud, 10 s hello, 2 s poll) match the designer's text box
        /// values, and ShowPortSettings writes them into the fields before they are first read.
        /// </summary>
        public NewUI()
        {
            this.m_HexSettings = null;
            this.m_Hex = null;

            this.m_OpState = UpdateStage.NOT_STARTED;
            this.m_BlSettings = new Ds30Settings
            {
                BaudRate = 115200,
                HelloTimeout = 10000,
                Timeout = 2000,
            };

            // Must come before labelVersion is used, because the controls are created here.
            InitializeComponent();

            String version = Application.ProductVersion;
            labelVersion.Text = "v" + version;

            try
            {
                // UserAppDataPath is tried first; if access is refused, the log goes next to the
                // executable.
                this.logFilePath = Path.Combine(Application.UserAppDataPath, "debug.log");
            }
            catch (UnauthorizedAccessException)
            {
                this.logFilePath = Path.Combine(Application.StartupPath, "debug.log");
            }

            // A static event, which is why NewUI_FormClosing removes this handler.
            Ds30Events.Ds30Event += new Ds30Events.ds30EventDelegate(this.Ds30LoaderEventHandler);

            // append is false, so each run overwrites the previous log.
            textLog = new StreamWriter(this.logFilePath, false);
            textLog.WriteLine("Application Version v{0}", version);
        }

        
        /// <summary>
        /// Picks the worker-thread branch of StartDownload. With it set, the UI learns about
        /// progress and outcome only through loader events.
        /// </summary>
        private readonly bool THREADED = true;
        // ==========================
        //  User Interface Functions
        // ==========================
        private void EnumerateComPorts(bool autoDetect)
        {
            // With autoDetect, lists ports and selects a USB-named one. If there is none, it asks
            // the user to plug in, re-scans, and takes the first difference between scans as the
            // new device. Example: old COM1, COM3 and new COM1, COM3, COM7 give COM7 (index past
            // the old end); new COM1, COM2, COM3 gives COM2. Identical scans select nothing.
            if (autoDetect)
            {
                List<string> comPorts = Ds30Ports.AvailablePortNames;
                LogComPorts(comPorts);

                // Use the last port whose name starts with "USB"
                string autoDetectPort = null;
                foreach(string port in comPorts)
                {
                    if (port.StartsWith("USB"))
                    {
                        autoDetectPort = port;
                    }
                }

                this.comboPorts.DataSource = comPorts;
                
                // Dialog box asking user to insert device if no COM ports are available or if USB device is not listed as a COM port
                if (comPorts.Count == 0 || autoDetectPort == null)
                {
                    // Cancel closes the window, which is why NewUI_Load checks IsDisposed
                    // afterwards.
                    if(MessageBox.Show("Unable to detect USB cable, please insert device then press OK.", "Error: Device not Found", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    {
                        this.Close();
                    }
                    else
                    {
                        textLog.WriteLine("Refreshing Available Com Ports...");

                        string directoryPath = Directory.GetCurrentDirectory();

                        bool status = false;
                        // Re-scans in the loader so AvailablePortNames includes a device plugged
                        // in while the prompt was open.
                        Ds30Loader.InitializePorts(directoryPath, 0, ref status);

                        List<string> newComPorts = Ds30Ports.AvailablePortNames;
                        LogComPorts(newComPorts);

                        // Old and new lists are compared index by index, and the first differing
                        // entry, or the first one past the end of the old list, is taken as the
                        // newly inserted port.
                        for(int i = 0; i < newComPorts.Count; i++)
                        {
                            if(i >= comPorts.Count || newComPorts[i] != comPorts[i])
                            {
                                autoDetectPort = newComPorts[i];
                                break;
                            }
                        }

                        // The new list is bound first, because SelectedItem must name an item
                        // already in the combo.
                        this.comboPorts.DataSource = newComPorts;
                        if (autoDetectPort != null)
                        {
                            this.comboPorts.SelectedItem = autoDetectPort;
                            textLog.WriteLine("Auto-detected Port '{0}'", autoDetectPort);
                        }
                    }
                }
                else if(autoDetectPort != null)
                {
                    this.comboPorts.SelectedItem = autoDetectPort;
                    textLog.WriteLine("Auto-detected Port '{0}'", autoDetectPort);
                }
            }
            else
            {
                textLog.WriteLine("Refreshing Available Com Ports...");

                string directoryPath = Directory.GetCurrentDirectory();

                bool status = false;
                Ds30Loader.InitializePorts(directoryPath, 0, ref status);

                List<string> comPorts = Ds30Ports.AvailablePortNames;
                this.comboPorts.DataSource = comPorts;
                LogComPorts(comPorts);
            }

            // Update is enabled only with at least one port and a firmware name; ParseHexFile
            // repeats this check after a file loads.
            buttonUpdate.Enabled = this.comboPorts.Items.Count > 0 && this.textBoxFirmware.Text.Length > 0;
        }

        /// <summary>
        /// Writes a header and a numbered list, e.g. "2 Ports Found:" then " 1. COM1" and " 2.
        /// COM3".
        /// </summary>
        private void LogComPorts(List<string> comPorts)
        {
            textLog.WriteLine("{0} Ports Found:", comPorts.Count);
            int i = 1;
            foreach (string port in comPorts)
            {
                textLog.WriteLine(" {0}. {1}", i++, port);
            }
        }
        
        /// <summary>
        /// Last() is the newest file because EnumerateHexFiles sorts oldest first. The desktop
        /// folder is searched only when the working directory has no match.
        /// </summary>
        private void LocateFirmware()
        {
            // Looks for firmware in one of two places
            // 1. The current working directory
            // 2. Desktop\SpectrumUpdate\Firmware
            // Selects the newest HEX file whose name contains "Spectrum"

            textLog.WriteLine("Searching for HEX File...");
            string pathName = Environment.CurrentDirectory;
            List<string> possibleCandidates = this.EnumerateHexFiles(pathName);
            
            if (possibleCandidates.Count > 0)
            {
                this.SelectFWCandidate(possibleCandidates.Last(), true);
            }
            else
            {
                pathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "SpectrumUpdate", "Firmware");
                if(Directory.Exists(pathName))
                {
                    possibleCandidates = this.EnumerateHexFiles(pathName);
                    if (possibleCandidates.Count > 0)
                    {
                        this.SelectFWCandidate(possibleCandidates.Last(), true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns matching .hex paths, oldest write time first, by keying a dictionary on write
        /// time. Equal times are nudged 1 ms until free, so two files both stamped 10:00:00.000
        /// become .000 and .001, keep enumeration order, and both survive.
        /// </summary>
        private List<string> EnumerateHexFiles(string directory)
        {
            textLog.WriteLine("Searching directory: '{0}'", directory);
            Dictionary<DateTime, string> results = new Dictionary<DateTime, string>();
            foreach (string path in Directory.EnumerateFiles(directory, "*.hex"))
            {
                textLog.WriteLine(path);
                if (Path.GetFileName(path).Contains("Spectrum"))
                {
                    DateTime time = File.GetLastWriteTime(path);
                    while (results.ContainsKey(time))
                    {
                        time = time.AddMilliseconds(1);
                    }
                    results.Add(time, path);
                }
            }
            List<DateTime> timeKey = results.Keys.ToList();
            timeKey.Sort();

            List<string> finalList = new List<string>();
            foreach (DateTime d in timeKey)
            {
                finalList.Add(results[d]);
            }

            return finalList;
        }

        /// <summary>
        /// allowMultiple false locks the choice: the box becomes read-only and widens into the
        /// space of the hidden Browse button. Both shown callers pass true.
        /// </summary>
        private void SelectFWCandidate(string candidate, bool allowMultiple)
        {
            textLog.WriteLine("Found Spectrum Firmware!");
            textBoxFirmware.Text = Path.GetFileName(candidate);
            if (!allowMultiple)
            {
                textBoxFirmware.ReadOnly = true;
                textBoxFirmware.Width += buttonBrowse.Width + buttonBrowse.Padding.Horizontal;
                buttonBrowse.Hide();
            }
            ParseHexFile(candidate);
        }

        private void ParseHexFile(String fileName)
        {
            bool status = false;
            // A fixed device entry from the loader's device database is used for every file.
            this.m_HexSettings = new Ds30ParseSettings
            {
                Device = Ds30DeviceDb.DeviceGet("PIC18F67K22"),
                GuessedBlProperties = true,
            };

            this.m_Hex = new Ds30Hex("load", fileName);
            textLog.WriteLine("File Name: {0}", Path.GetFileName(this.m_Hex.Filename));
            // status is only logged; whether the image may be sent is decided later from m_Hex's
            // flags in ButtonUpdate_Click.
            this.m_Hex.ParseHexFile(this.m_HexSettings, true /* parse */, 1, ref status);
            textLog.WriteLine("Parsing {0}", status ? "Complete" : "Failed");

            this.buttonUpdate.Enabled = this.comboPorts.Items.Count > 0 && this.textBoxFirmware.Text.Length > 0;
        }

        /// <summary>
        /// Runs on the OPER_CONFIGURE data event, so flash, EEPROM and configs are written only
        /// when the image has them.
        /// </summary>
        private void LoadFirmwareDetails(Ds30Hex hex)
        {
            this.m_BlSettings.WriteFlash = hex.HasValidMainFlash;
            this.m_BlSettings.WriteEeprom = hex.HasValidEeprom;
            this.m_BlSettings.WriteConfigs = hex.HasConfigs;
        }

        /// <summary>
        /// Locks the firmware, port and serial-setting inputs. The Update button stays live so it
        /// can act as Cancel.
        /// </summary>
        private void DisableInput()
        {
            this.textBoxFirmware.Enabled = false;
            this.buttonBrowse.Enabled = false;
            this.comboPorts.Enabled = false;
            this.buttonRefresh.Enabled = false;
            this.groupSerial.Enabled = false;
        }

        private void EnableInput()
        {
            this.textBoxFirmware.Enabled = true;
            this.buttonBrowse.Enabled = true;
            this.comboPorts.Enabled = true;
            this.buttonRefresh.Enabled = true;
            this.groupSerial.Enabled = true;
        }

        /// <summary>
        /// Receives Data2 of a successful detect event; null shows the failed state.
        /// </summary>
        private void DisplayBootloader(Ds30BlProperties prop)
        {
            if (prop == null)
            {
                this.ledLoader.BackColor = Color.Red;
            }
            else if (prop.BadDevId)
            {
                this.ledLoader.BackColor = Color.Yellow;
            }
            else
            {
                this.ledLoader.BackColor = Color.LimeGreen;
            }
        }

        /// <summary>
        /// PARSE_HEX is set before the loader starts, so a second click (any stage but NOT_STARTED
        /// or UPDATE_COMPLETE) cancels instead of starting again.
        /// </summary>
        private void StartDownload()
        {
            this.m_OpState = UpdateStage.PARSE_HEX;
            this.m_BlSettings.PortName = this.comboPorts.Text;
            this.ledLoader.BackColor = Color.Yellow;

            bool result = false;
            if (THREADED)
            {
                Ds30Loader.SeparateThread = true;
                // The worker owns the loader call, so this method returns at once and the UI stays
                // responsive while events report back.
                Thread WriteDeviceThread = new Thread(() =>
                {
                    Ds30Loader.WriteDevice(m_HexSettings.Device, m_Hex, m_BlSettings, 1, ref result);
                })
                { Name = "WriteDevice Thread" };
                WriteDeviceThread.Start();
            }
            else
            {
                Ds30Loader.WriteDevice(m_HexSettings.Device, m_Hex, m_BlSettings, 1, ref result);
                // NOT_STARTED here means a cancel or the connection-failure event already reset
                // the run, so no result dialog follows.
                if (this.m_OpState == UpdateStage.NOT_STARTED)
                {
                    this.ledLoader.BackColor = Color.Silver;
                    return;
                }

                // The stage reached picks the message: DOWNLOAD_IMAGE means the device answered
                // but writing failed, and CONNECT_BOOTLOADER means it never answered.
                if (!result)
                {
                    if (this.m_OpState == UpdateStage.DOWNLOAD_IMAGE)
                    {
                        MessageBox.Show("Unable to update device firmware, see log for details", "ERROR: Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        textLog.WriteLine("Unable to update device firmware!");
                        NewUI_HelpButtonClicked(this, null);
                    }
                    else if (this.m_OpState == UpdateStage.CONNECT_BOOTLOADER)
                    {
                        MessageBox.Show("Unable to establish communication with\nSPECTRUM, please check cables", "ERROR: No Communication", MessageBoxButtons.OK);
                        textLog.WriteLine("Unable to establish Bootloader communication!");
                    }
                    this.ledLoader.BackColor = Color.Red;
                    this.buttonUpdate.Text = "UPDATE";
                }
                else
                {
                    MessageBox.Show("Device was upgraded successfully. Rebooting now...", "Firmware Update Complete", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    textLog.WriteLine("Firmware Update completed.");
                    this.ledLoader.BackColor = Color.LimeGreen;
                }
                this.EnableInput();
                this.m_OpState = UpdateStage.NOT_STARTED;
            }
        }

        /// <summary>
        /// Returning to NOT_STARTED makes later detect-failure and final-result events skip their
        /// dialogs, since they check for CONNECT_BOOTLOADER or DOWNLOAD_IMAGE.
        /// </summary>
        private void CancelDownload()
        {
            this.buttonUpdate.Text = "UPDATE";
            this.m_OpState = UpdateStage.NOT_STARTED;
            this.ledLoader.BackColor = Color.Silver;
            Ds30Loader.Abort();
            this.EnableInput();
            textLog.WriteLine("Download cancelled");
        }


        // ========================
        // == User Interface Controls
        // ========================
        private void NewUI_Load(object sender, EventArgs e)
        {
            // Startup order is: initialize the loader, pick a port, find firmware, then fill and
            // collapse the serial panel. If initialization fails, all later steps are skipped and
            // no ports are listed.
            Trace.WriteLine(string.Format("LogFile Path: {0}", logFilePath));

            string directoryPath = Directory.GetCurrentDirectory();

            bool status = false;
            Ds30Loader.Initialize(directoryPath, 0, ref status);
            if (status == false)
            {
                MessageBox.Show("Failed to initialize ds30 Loader.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Cursor = Cursors.Default;
                return;
            }

            EnumerateComPorts(true);
            // Cancel on the insert-device prompt has closed the window, and its log, already.
            if (this.IsDisposed)
            {
                return;
            }
            LocateFirmware();
            // The serial group starts visible, so this first toggle fills its fields from
            // m_BlSettings, hides it and narrows the form.
            ButtonSerial_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every loader report passes through here, keyed on operation and status; Data1 and Data2
        /// carry a payload whose type depends on the status.
        /// </summary>
        private void Ds30LoaderEventHandler(Object obj, Ds30EventArgs e)
        {
            // The ds30Loader runs on a separate thread so it must use the Invoke method to update the UI
            if (this.buttonUpdate.InvokeRequired)
            {
                // BeginInvoke posts this same call to the UI thread without blocking the loader
                // thread; there, InvokeRequired is false and the switch runs.
                Ds30Events.ds30EventDelegate update = Ds30LoaderEventHandler;
                this.BeginInvoke(update, obj, e);
                return;
            }

            switch (e.Operation)
            {
                case Ds30EventArgs.OperationT.OPER_DETECT_PORT:
                    if(e.Status == Ds30EventArgs.StatusT.Start)
                    {
                        this.m_OpState = UpdateStage.CONNECT_BOOTLOADER;
                        this.buttonUpdate.Text = "CANCEL";
                        this.DisableInput();
                        progressBar.Visible = true;
                        progressBar.Minimum = 0;
                        // Four ticks per second of hello timeout: 10000 ms gives 10000 / 1000 * 4
                        // = 40, counted down from full by each Message event.
                        progressBar.Maximum = m_BlSettings.HelloTimeout / MSEC * 4;
                        progressBar.Value = progressBar.Maximum;
                    }
                    else if(e.Status == Ds30EventArgs.StatusT.Message)
                    {
                        // Stops at zero, because ProgressBar rejects a Value below Minimum.
                        if(progressBar.Value > 0)
                        {
                            progressBar.Value--;
                        }
                    }
                    else if(e.Status == Ds30EventArgs.StatusT.Data)
                    {
                        // Data1 is the detect result; on success Data2 holds the bootloader
                        // properties.
                        if ((bool)e.Data1)
                        {
                            DisplayBootloader((Ds30BlProperties)e.Data2);
                        }
                        else if(this.m_OpState == UpdateStage.CONNECT_BOOTLOADER)
                        {
                            DisplayBootloader(null);
                            MessageBox.Show("Unable to establish communication with\nSPECTRUM, please check cables", "ERROR: No Communication", MessageBoxButtons.OK);
                            textLog.WriteLine("Unable to establish Bootloader communication!");
                            this.buttonUpdate.Text = "UPDATE";
                            // As after the unthreaded call: the next click starts a new run.
                            this.EnableInput();
                            this.m_OpState = UpdateStage.NOT_STARTED;
                        }
                    }
                    else if(e.Status == Ds30EventArgs.StatusT.Success)
                    {
                        progressBar.Visible = false;
                        textLog.WriteLine("Established Connection with Booloader");
                    }
                    else
                    {
                        progressBar.Visible = false;
                    }
                    break;
                case Ds30EventArgs.OperationT.OPER_MASS_ERASE:
                case Ds30EventArgs.OperationT.OPER_ERASE_AUTO:
                    if(e.Status == Ds30EventArgs.StatusT.Start)
                    {
                        this.buttonUpdate.Text = "CANCEL";
                        this.DisableInput();
                    }
                    // Setup supplies the range in Data1 and Data2; later write Progress events
                    // reuse whatever range was set last.
                    if(e.Status == Ds30EventArgs.StatusT.Setup)
                    {
                        progressBar.Visible = true;
                        progressBar.Minimum = (int)e.Data1;
                        progressBar.Maximum = (int)e.Data2;
                        progressBar.Value = progressBar.Minimum;
                    }
                    if(e.Status == Ds30EventArgs.StatusT.Progress)
                    {
                        progressBar.Value = (int)e.Data1;
                    }
                    if(e.Status == Ds30EventArgs.StatusT.Finish)
                    {
                        progressBar.Visible = false;
                    }
                    if(e.Status == Ds30EventArgs.StatusT.Message)
                    {
                        textLog.WriteLine("{0}: ({1})", e.Operation, e.Message);
                    }
                    // The final result arrives as a Data event under an erase operation. It is
                    // acted on only after writing has started, and moving to UPDATE_COMPLETE lets
                    // the next click start a new run.
                    if(e.Status == Ds30EventArgs.StatusT.Data && this.m_OpState == UpdateStage.DOWNLOAD_IMAGE)
                    {
                        this.buttonUpdate.Text = "UPDATE";
                        this.m_OpState = UpdateStage.UPDATE_COMPLETE;
                        if (!(bool)e.Data1)
                        {
                            MessageBox.Show("Unable to update device firmware, see log for details", "ERROR: Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            textLog.WriteLine("Unable to update device firmware!");
                            NewUI_HelpButtonClicked(this, null);
                            this.ledLoader.BackColor = Color.Red;
                            this.buttonUpdate.Text = "UPDATE";
                        }
                        else
                        {
                            MessageBox.Show("Device was upgraded successfully. Rebooting now...", "Firmware Update Complete", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            textLog.WriteLine("Firmware Update completed.");
                            this.ledLoader.BackColor = Color.LimeGreen;
                        }
                        this.EnableInput();
                        textLog.WriteLine("{0}: ({1})", e.Operation, e.Message);
                    }
                    break;
                case Ds30EventArgs.OperationT.OPER_LOAD:
                    break;
                case Ds30EventArgs.OperationT.OPER_CONFIGURE:
                    // Every configure event resets the light to silver.
                    this.ledLoader.BackColor = Color.Silver;
                    // Data2 is the image the loader will write; its flags set which regions are
                    // written.
                    if(e.Status == Ds30EventArgs.StatusT.Data && (bool)e.Data1)
                    {
                        LoadFirmwareDetails((Ds30Hex)e.Data2);
                    }
                    break;
                case Ds30EventArgs.OperationT.OPER_WRITE_EE:
                case Ds30EventArgs.OperationT.OPER_LOAD_IMAGE:
                case Ds30EventArgs.OperationT.OPER_WRITE_CFG:
                    if(e.Status == Ds30EventArgs.StatusT.Start)
                    {
                        // Entering DOWNLOAD_IMAGE makes a later failure count as a write failure,
                        // not a connection failure.
                        this.m_OpState = UpdateStage.DOWNLOAD_IMAGE;
                        textLog.WriteLine(e.Operation + " Starting...");
                    }
                    if(e.Status == Ds30EventArgs.StatusT.Progress)
                    {
                        progressBar.Value = (int)e.Data1;
                    }
                    if(e.Status == Ds30EventArgs.StatusT.Data)
                    {
                        textLog.WriteLine("{0}: ({1})", e.Operation, e.Message);
                    }
                    break;
                default:
                    textLog.WriteLine("{0}: {1} ({2})", e.Operation, e.Status, e.Message);
                    break;
            }
        }
        

        /// <summary>
        /// A chosen file replaces the current image; the light is reset to silver whether or not a
        /// file was chosen.
        /// </summary>
        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog fdlg = new OpenFileDialog()
            {
                Title = "Select SPECTRUM Firmware File",
                CheckFileExists = true,
                Filter = "HEX Files (*.hex)|*.hex",
                InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "SpectrumUpdate", "Firmware")
            };

            if (fdlg.ShowDialog() == DialogResult.OK)
            {
                textLog.WriteLine("User selected HEX File...");
                this.textBoxFirmware.Text = Path.GetFileName(fdlg.FileName);
                ParseHexFile(fdlg.FileName);
            }
            fdlg.Dispose();
            this.ledLoader.BackColor = Color.Silver;
        }

        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            EnumerateComPorts(false);
        }
        
        /// <summary>
        /// One button both starts and cancels: NOT_STARTED or UPDATE_COMPLETE starts a run, any
        /// other stage cancels.
        /// </summary>
        private void ButtonUpdate_Click(object sender, EventArgs e)
        {
            if(this.m_OpState == UpdateStage.NOT_STARTED || this.m_OpState == UpdateStage.UPDATE_COMPLETE)
            {
                try
                {
                    // Settings are read before the image check, so bad numbers stop the start.
                    // Fields assigned before the bad one stay in m_BlSettings.
                    LoadPortSettings();
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    MessageBox.Show("Serial settings are not valid numbers");
                    return;
                }
                // Only encrypted images with valid main flash are sent; anything else clears the
                // name box.
                if (this.m_Hex != null && this.m_Hex.IsEncrypted && this.m_Hex.HasValidMainFlash)
                {
                    textLog.WriteLine("User initiated Firmware update.");
                    StartDownload();
                }
                else
                {
                    MessageBox.Show("Selected HEX is not valid for Secure Download");
                    this.textBoxFirmware.Text = "";
                    textLog.WriteLine("Unable to load Unencrypted Firmware file!");
                }
            }
            else
            {
                CancelDownload();
            }
        }

        /// <summary>
        /// Copies the serial panel into m_BlSettings, turning seconds into milliseconds, so "2"
        /// becomes 2000.
        /// </summary>
        private void LoadPortSettings()
        {
            // int.Parse throws FormatException on non-numeric text in these fields, which
            // ButtonUpdate_Click reports. "1.5" is how ShowPortSettings writes OnePointFive.
            m_BlSettings.BaudRate = int.Parse(this.textBaud.Text);
            // Other stop values cast by number: "1" gives StopBits.One and "2" gives StopBits.Two.
            m_BlSettings.StopBits = this.textStop.Text == "1.5" ? StopBits.OnePointFive : (StopBits)int.Parse(this.textStop.Text);
            // SelectedIndex maps straight onto Parity because the combo lists the values in enum
            // order.
            m_BlSettings.Parity = (Parity)this.comboParity.SelectedIndex;
            m_BlSettings.FlowControl = (Handshake)this.comboFlow.SelectedIndex;
            m_BlSettings.HelloTimeout = int.Parse(this.textHandTO.Text) * NewUI.MSEC;
            m_BlSettings.Timeout = int.Parse(this.textPollTO.Text) * NewUI.MSEC;
            m_BlSettings.ActivateDtr = this.checkDTR.Checked;
            m_BlSettings.ActivateRts = this.checkRTS.Checked;
        }

        /// <summary>
        /// Inverse of LoadPortSettings. Integer division drops fractions of a second, so 2500 ms
        /// shows as "2" and returns as 2000.
        /// </summary>
        private void ShowPortSettings()
        {
            this.textBaud.Text = m_BlSettings.BaudRate.ToString();
            switch (m_BlSettings.StopBits)
            {
                case StopBits.None:
                    this.textStop.Text = "0";
                    break;
                case StopBits.One:
                    this.textStop.Text = "1";
                    break;
                case StopBits.OnePointFive:
                    this.textStop.Text = "1.5";
                    break;
                case StopBits.Two:
                    this.textStop.Text = "2";
                    break;
            }
            this.comboParity.SelectedIndex = (int)m_BlSettings.Parity;
            this.comboFlow.SelectedIndex = (int)m_BlSettings.FlowControl;
            this.checkDTR.Checked = m_BlSettings.ActivateDtr;
            this.checkRTS.Checked = m_BlSettings.ActivateRts;
            this.textHandTO.Text = (m_BlSettings.HelloTimeout / MSEC).ToString();
            this.textPollTO.Text = (m_BlSettings.Timeout / MSEC).ToString();
        }

        /// <summary>
        /// Opens the download page with the system's default handler.
        /// </summary>
        private void ButtonDownload_Click(object sender, EventArgs e)
        {
            Process.Start("https://www.ixrolia.com/firmware");
        }

        private void NewUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The loader's static event would otherwise still reach this window and its closed log.
            Ds30Events.Ds30Event -= new Ds30Events.ds30EventDelegate(this.Ds30LoaderEventHandler);
            // Closed after unsubscribing, so no loader event can write to the closed log.
            textLog.Close();
        }


        /// <summary>
        /// Also called directly after a failed download with null event data, which this method
        /// never reads.
        /// </summary>
        private void NewUI_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            DialogResult res = MessageBox.Show("Would you like to access the Error Log for troubleshooting?", "TROUBLESHOOTING", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if(res == DialogResult.Yes)
            {
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    FileName = string.Format("errors_{0:yyyyMMdd_HHmm}.log", DateTime.Now),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Flushing first moves lines still buffered in the writer into the file before
                    // it is copied.
                    this.textLog.Flush();
                    // The dialog has asked before an existing file is replaced.
                    File.Copy(this.logFilePath, dialog.FileName, true);
                }
            }
        }

        /// <summary>
        /// Works like NewUI_HelpButtonClicked, but also opens the copy with its default program and
        /// shows a message if copying or opening fails.
        /// </summary>
        private void NewUI_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            DialogResult res = MessageBox.Show("Would you like to access the Error Log for troubleshooting?", "TROUBLESHOOTING", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if(res == DialogResult.Yes)
            {
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    FileName = string.Format("errors_{0:yyyyMMdd_HHmm}.log", DateTime.Now),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.textLog.Flush();
                    try
                    {
                        // The dialog has asked before an existing file is replaced, so an unreadable
                        // log lands in the catch.
                        File.Copy(this.logFilePath, dialog.FileName, true);
                        Process.Start(dialog.FileName);
                    }
                    catch (Exception) { MessageBox.Show("Unable to access error log"); }
                }
            }
        }

        /// <summary>
        /// Toggles the serial panel, growing or shrinking the form by the group's width plus
        /// padding. The fields are refilled from m_BlSettings on each toggle, so edits not yet
        /// applied by an update are replaced.
        /// </summary>
        private void ButtonSerial_Click(object sender, EventArgs e)
        {
            ShowPortSettings();
            if (this.groupSerial.Visible)
            {
                this.Width -= (this.groupSerial.Width + this.groupSerial.Padding.Horizontal);
                this.groupSerial.Visible = false;
                this.buttonSerial.BackgroundImage = Properties.Resources.Next_16x;
            }
            else
            {
                this.Width += (this.groupSerial.Width + this.groupSerial.Padding.Horizontal);
                this.groupSerial.Visible = true;
                this.buttonSerial.BackgroundImage = Properties.Resources.Previous_16x;
            }
        }

        /// <summary>
        /// Releases designer components only; textLog is closed in NewUI_FormClosing instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the click, load, closing and help events.
        /// The port settings methods rely on the combo item orders and text box defaults set here.
        /// The top-right anchor on groupSerial makes it follow the right edge as ButtonSerial_Click
        /// resizes the form.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NewUI));
            this.label1 = new Label();
            this.buttonDownload = new Button();
            this.label2 = new Label();
            this.textBoxFirmware = new TextBox();
            this.buttonBrowse = new Button();
            this.label3 = new Label();
            this.buttonRefresh = new Button();
            this.label4 = new Label();
            this.buttonUpdate = new Button();
            this.ledLoader = new Panel();
            this.progressBar = new ProgressBar();
            this.panelLogo = new Panel();
            this.comboPorts = new ComboBox();
            this.buttonSerial = new Button();
            this.groupSerial = new GroupBox();
            this.comboFlow = new ComboBox();
            this.comboParity = new ComboBox();
            this.label10 = new Label();
            this.checkRTS = new CheckBox();
            this.checkDTR = new CheckBox();
            this.label12 = new Label();
            this.label11 = new Label();
            this.textStop = new TextBox();
            this.label9 = new Label();
            this.textPollTO = new TextBox();
            this.label8 = new Label();
            this.label7 = new Label();
            this.textHandTO = new TextBox();
            this.label6 = new Label();
            this.label5 = new Label();
            this.textBaud = new TextBox();
            this.labelVersion = new Label();
            this.groupSerial.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(145, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(58, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Download:";
            // 
            // buttonDownload
            // 
            this.buttonDownload.Location = new Point(205, 10);
            this.buttonDownload.Name = "buttonDownload";
            this.buttonDownload.Size = new Size(177, 23);
            this.buttonDownload.TabIndex = 2;
            this.buttonDownload.Text = "Download from IxroLia.com";
            this.buttonDownload.UseVisualStyleBackColor = true;
            this.buttonDownload.Click += new EventHandler(this.ButtonDownload_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(118, 41);
            this.label2.Name = "label2";
            this.label2.Size = new Size(85, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Select Firmware:";
            // 
            // textBoxFirmware
            // 
            this.textBoxFirmware.Location = new Point(205, 38);
            this.textBoxFirmware.Name = "textBoxFirmware";
            this.textBoxFirmware.Size = new Size(123, 20);
            this.textBoxFirmware.TabIndex = 4;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new Point(331, 36);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new Size(51, 23);
            this.buttonBrowse.TabIndex = 5;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.ButtonBrowse_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(147, 70);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "COM Port:";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.BackgroundImage = ((Image)(resources.GetObject("buttonRefresh.BackgroundImage")));
            this.buttonRefresh.BackgroundImageLayout = ImageLayout.Center;
            this.buttonRefresh.Location = new Point(356, 65);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new Size(26, 23);
            this.buttonRefresh.TabIndex = 8;
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new EventHandler(this.ButtonRefresh_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(158, 99);
            this.label4.Name = "label4";
            this.label4.Size = new Size(45, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Update:";
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonUpdate.Location = new Point(205, 94);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new Size(123, 23);
            this.buttonUpdate.TabIndex = 10;
            this.buttonUpdate.Text = "UPDATE";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new EventHandler(this.ButtonUpdate_Click);
            // 
            // ledLoader
            // 
            this.ledLoader.BackColor = Color.Silver;
            this.ledLoader.BorderStyle = BorderStyle.Fixed3D;
            this.ledLoader.Location = new Point(332, 95);
            this.ledLoader.Name = "ledLoader";
            this.ledLoader.Size = new Size(20, 20);
            this.ledLoader.TabIndex = 14;
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(121, 121);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(261, 23);
            this.progressBar.TabIndex = 15;
            this.progressBar.Visible = false;
            // 
            // panelLogo
            // 
            this.panelLogo.BackgroundImage = ((Image)(resources.GetObject("panelLogo.BackgroundImage")));
            this.panelLogo.BackgroundImageLayout = ImageLayout.Stretch;
            this.panelLogo.Location = new Point(8, 10);
            this.panelLogo.Name = "panelLogo";
            this.panelLogo.Size = new Size(104, 135);
            this.panelLogo.TabIndex = 16;
            // 
            // comboPorts
            // 
            this.comboPorts.FormattingEnabled = true;
            this.comboPorts.Location = new Point(205, 66);
            this.comboPorts.Name = "comboPorts";
            this.comboPorts.Size = new Size(148, 21);
            this.comboPorts.TabIndex = 8;
            // 
            // buttonSerial
            // 
            this.buttonSerial.BackgroundImage = ((Image)(resources.GetObject("buttonSerial.BackgroundImage")));
            this.buttonSerial.BackgroundImageLayout = ImageLayout.Center;
            this.buttonSerial.Location = new Point(356, 94);
            this.buttonSerial.Name = "buttonSerial";
            this.buttonSerial.Size = new Size(26, 23);
            this.buttonSerial.TabIndex = 17;
            this.buttonSerial.UseVisualStyleBackColor = true;
            this.buttonSerial.Click += new EventHandler(this.ButtonSerial_Click);
            // 
            // groupSerial
            // 
            this.groupSerial.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.groupSerial.Controls.Add(this.comboFlow);
            this.groupSerial.Controls.Add(this.comboParity);
            this.groupSerial.Controls.Add(this.label10);
            this.groupSerial.Controls.Add(this.checkRTS);
            this.groupSerial.Controls.Add(this.checkDTR);
            this.groupSerial.Controls.Add(this.label12);
            this.groupSerial.Controls.Add(this.label11);
            this.groupSerial.Controls.Add(this.textStop);
            this.groupSerial.Controls.Add(this.label9);
            this.groupSerial.Controls.Add(this.textPollTO);
            this.groupSerial.Controls.Add(this.label8);
            this.groupSerial.Controls.Add(this.label7);
            this.groupSerial.Controls.Add(this.textHandTO);
            this.groupSerial.Controls.Add(this.label6);
            this.groupSerial.Controls.Add(this.label5);
            this.groupSerial.Controls.Add(this.textBaud);
            this.groupSerial.Location = new Point(388, 4);
            this.groupSerial.Name = "groupSerial";
            this.groupSerial.Size = new Size(146, 141);
            this.groupSerial.TabIndex = 18;
            this.groupSerial.TabStop = false;
            this.groupSerial.Text = "Serial Port";
            // 
            // comboFlow
            // 
            this.comboFlow.FormattingEnabled = true;
            this.comboFlow.Items.AddRange(new object[] {
            "None",
            "XOn/XOff",
            "RTS/CTS",
            "Both"});
            this.comboFlow.Location = new Point(78, 64);
            this.comboFlow.Name = "comboFlow";
            this.comboFlow.Size = new Size(64, 21);
            this.comboFlow.TabIndex = 17;
            this.comboFlow.Text = "None";
            // 
            // comboParity
            // 
            this.comboParity.FormattingEnabled = true;
            this.comboParity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even",
            "Mark",
            "Space"});
            this.comboParity.Location = new Point(45, 39);
            this.comboParity.Name = "comboParity";
            this.comboParity.Size = new Size(40, 21);
            this.comboParity.TabIndex = 16;
            this.comboParity.Text = "None";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(7, 68);
            this.label10.Name = "label10";
            this.label10.Size = new Size(68, 13);
            this.label10.TabIndex = 15;
            this.label10.Text = "Flow Control:";
            // 
            // checkRTS
            // 
            this.checkRTS.AutoSize = true;
            this.checkRTS.Location = new Point(73, 90);
            this.checkRTS.Name = "checkRTS";
            this.checkRTS.RightToLeft = RightToLeft.Yes;
            this.checkRTS.Size = new Size(48, 17);
            this.checkRTS.TabIndex = 14;
            this.checkRTS.Text = "RTS";
            this.checkRTS.UseVisualStyleBackColor = true;
            // 
            // checkDTR
            // 
            this.checkDTR.AutoSize = true;
            this.checkDTR.Location = new Point(7, 90);
            this.checkDTR.Name = "checkDTR";
            this.checkDTR.RightToLeft = RightToLeft.Yes;
            this.checkDTR.Size = new Size(49, 17);
            this.checkDTR.TabIndex = 13;
            this.checkDTR.Text = "DTR";
            this.checkDTR.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(7, 43);
            this.label12.Name = "label12";
            this.label12.Size = new Size(36, 13);
            this.label12.TabIndex = 12;
            this.label12.Text = "Parity:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(87, 44);
            this.label11.Name = "label11";
            this.label11.Size = new Size(32, 13);
            this.label11.TabIndex = 10;
            this.label11.Text = "Stop:";
            // 
            // textStop
            // 
            this.textStop.Location = new Point(122, 40);
            this.textStop.Name = "textStop";
            this.textStop.Size = new Size(20, 20);
            this.textStop.TabIndex = 9;
            this.textStop.Text = "1";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(127, 116);
            this.label9.Name = "label9";
            this.label9.Size = new Size(12, 13);
            this.label9.TabIndex = 8;
            this.label9.Text = "s";
            // 
            // textPollTO
            // 
            this.textPollTO.Location = new Point(102, 112);
            this.textPollTO.Name = "textPollTO";
            this.textPollTO.Size = new Size(23, 20);
            this.textPollTO.TabIndex = 7;
            this.textPollTO.Text = "2";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(88, 116);
            this.label8.Name = "label8";
            this.label8.Size = new Size(12, 13);
            this.label8.TabIndex = 5;
            this.label8.Text = "s";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(113, 20);
            this.label7.Name = "label7";
            this.label7.Size = new Size(24, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "bps";
            // 
            // textHandTO
            // 
            this.textHandTO.Location = new Point(63, 112);
            this.textHandTO.Name = "textHandTO";
            this.textHandTO.Size = new Size(23, 20);
            this.textHandTO.TabIndex = 3;
            this.textHandTO.Text = "10";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(7, 116);
            this.label6.Name = "label6";
            this.label6.Size = new Size(53, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Timeouts:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(7, 20);
            this.label5.Name = "label5";
            this.label5.Size = new Size(35, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Baud:";
            // 
            // textBaud
            // 
            this.textBaud.Location = new Point(44, 16);
            this.textBaud.Name = "textBaud";
            this.textBaud.Size = new Size(67, 20);
            this.textBaud.TabIndex = 0;
            this.textBaud.Text = "115200";
            // 
            // labelVersion
            // 
            this.labelVersion.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(341, 130);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new Size(35, 13);
            this.labelVersion.TabIndex = 19;
            this.labelVersion.Text = "v1.x.x";
            this.labelVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // NewUI
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.LightGray;
            this.ClientSize = new Size(539, 154);
            this.Controls.Add(this.buttonSerial);
            this.Controls.Add(this.comboPorts);
            this.Controls.Add(this.panelLogo);
            this.Controls.Add(this.ledLoader);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBoxFirmware);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonDownload);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupSerial);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "NewUI";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "IxroLia Firmware Updater";
            this.HelpButtonClicked += new CancelEventHandler(this.NewUI_HelpButtonClicked);
            this.FormClosing += new FormClosingEventHandler(this.NewUI_FormClosing);
            this.Load += new EventHandler(this.NewUI_Load);
            this.HelpRequested += new HelpEventHandler(this.NewUI_HelpRequested);
            this.groupSerial.ResumeLayout(false);
            this.groupSerial.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
