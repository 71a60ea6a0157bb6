/*
 * Runs a firmware update over a serial port through the ds30 Loader library. On load it
 * initializes the loader, picks a port and looks for a hex file in the working directory, then
 * parses the chosen file. Pressing the update button hands the parsed image, a device descriptor
 * and the shared bootloader settings to Ds30Loader.WriteDevice. Progress comes back as static
 * Ds30Events, which Ds30LoaderEventHandler marshals onto the UI thread and uses to advance
 * m_OpState and update the log, progress bar and colored status panel. StartDownload reads
 * m_OpState afterwards to choose its message, and the same button cancels while m_OpState is not
 * NOT_STARTED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ds30Loader;

namespace SpectrumUpdater
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Stages of one update run: the event handler advances them, StartDownload reads the last
        /// one reached, and ButtonUpdate_Click checks for NOT_STARTED to decide between starting
        /// and cancelling.
        /// </summary>
        private enum UpdateStage
        {
            NOT_STARTED,
            PARSE_HEX,
            CONNECT_BOOTLOADER,
            DOWNLOAD_IMAGE,
            UPDATE_COMPLETE
        }
        /// <summary>
        /// Milliseconds per second, so the timeouts below read in seconds: 10 * MSEC is 10000 ms.
        /// </summary>
        private const int MSEC = 1000;

        /// <summary>
        /// m_HexSettings and m_Hex stay null until a file is parsed; ButtonUpdate_Click checks
        /// m_Hex before StartDownload reads m_HexSettings.Device.
        /// </summary>
        private Ds30ParseSettings m_HexSettings;
        private Ds30Hex m_Hex;
        /// <summary>
        /// Shared settings: the constructor fixes the link parameters, LoadFirmwareDetails sets
        /// which regions get written, and StartDownload fills in the port name.
        /// </summary>
        private Ds30Settings m_BlSettings;
        /// <summary>
        /// Written by the event handler, StartDownload and CancelDownload; all run on the UI thread
        /// once the handler has re-queued itself there.
        /// </summary>
        UpdateStage m_OpState;
        public MainForm()
        {
            m_HexSettings = null;
            m_Hex = null;
            m_OpState = UpdateStage.NOT_STARTED;

            // Serial link at 115200 baud; the hello timeout (10000 ms) is five times the
            // per-operation timeout (2000 ms).
            m_BlSettings = new Ds30Settings();
            m_BlSettings.BaudRate = 115200;
            m_BlSettings.HelloTimeout = 10 * MSEC;
            m_BlSettings.Timeout = 2 * MSEC;

            InitializeComponent();
            // Subscribed after InitializeComponent so that the handler finds the controls it uses
            // already created; Dispose holds the matching unsubscribe.
            Ds30Events.Ds30Event += new Ds30Events.ds30EventDelegate(Ds30LoaderEventHandler);
            this.labelVersion.Text = "v" + Application.ProductVersion;
        }

        #region Methods
        /// <summary>
        /// With autoDetect it prefers a port whose name starts with "USB"; if there is none it
        /// prompts the user, re-scans and selects whichever port appeared or changed. Without
        /// autoDetect it only re-scans and lists every port.
        /// </summary>
        private void EnumerateComPorts(bool autoDetect)
        {
            if(autoDetect)
            {
                List<string> ports = Ds30Ports.AvailablePortNames;
                string uartPort = null;

                // There is no break, so with several matches the last "USB" port in the list is
                // the one selected.
                foreach(string port in ports)
                {
                    if(port.StartsWith("USB"))
                    {
                        uartPort = port;
                    }
                }
                comboPorts.DataSource = ports;

                // Cancel closes the form; OK re-initializes the port list and compares the new
                // list with the old one.
                if(ports.Count == 0 || uartPort == null)
                {
                    if(MessageBox.Show("Unable to detect USB cable, please insert device then press OK.", "Error: Device not Found", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    {
                        Close();
                    }
                    else
                    {
                        string workDir = Directory.GetCurrentDirectory();
                        bool result = false;
                        Ds30Loader.InitializePorts(workDir, 0, ref result);

                        List<string> newPorts = Ds30Ports.AvailablePortNames;

                        // Positions are compared in order, and the first position whose name
                        // changed, or the first one past the end of the old list, is picked.
                        for(int i = 0; i < newPorts.Count; i++)
                        {
                            // Example: old [COM1, COM3], new [COM1, COM3, USB0] picks USB0 at i =
                            // 2, past the old end; new [COM1, COM4] picks COM4 at i = 1. If the
                            // list is unchanged, uartPort stays null and nothing is selected.
                            if(i >= ports.Count || newPorts[i] != ports[i])
                            {
                                uartPort = newPorts[i];
                                break;
                            }
                        }
                        comboPorts.DataSource = newPorts;

                        if(uartPort != null)
                        {
                            comboPorts.SelectedItem = uartPort;
                        }
                    }
                }
                else if(uartPort != null)
                {
                    comboPorts.SelectedItem = uartPort;
                }
            }
            else
            {
                string workDir = Directory.GetCurrentDirectory();
                bool result = false;
                Ds30Loader.InitializePorts(workDir, 0, ref result);
                comboPorts.DataSource = Ds30Ports.AvailablePortNames;
            }

            // Update is enabled whenever at least one port is listed, even with no firmware
            // parsed; ButtonUpdate_Click checks the file.
            buttonUpdate.Enabled = comboPorts.Items.Count > 0;
        }

        /// <summary>
        /// Searches only the current directory for *.hex files whose path contains the fragment
        /// tested below, and the last match wins. When one is found, the text box grows over the
        /// browse button's space and the button is hidden, so no other file can be browsed; the
        /// file is then parsed.
        /// </summary>
        private void LocateFirmware()
        {
            string file = null;
            string dir = Environment.CurrentDirectory;

            foreach(string path in Directory.EnumerateFiles(dir, "*.hex"))
            {
                 if(path.Contains("Spectrum"))
                {
                    file = path;
                }
            }

            if(file != null)
            {
                textBoxFirmware.Text = Path.Combine(dir, file);
                textBoxFirmware.ReadOnly = false;
                textBoxFirmware.Width += buttonBrowse.Width + buttonBrowse.Padding.Horizontal;
                buttonBrowse.Hide();
                ParseHexFile(file);
            }
        }

        /// <summary>
        /// m_HexSettings is replaced on every call, and its fixed Device, looked up in the loader's
        /// device database, is what StartDownload later passes to WriteDevice.
        /// </summary>
        private void ParseHexFile(string fileName)
        {
            bool result = false;

            m_HexSettings = new Ds30ParseSettings
            {
                Device = Ds30DeviceDb.DeviceGet("PIC18F67K22"),
                GuessedBlProperties = true
            };

            m_Hex = new Ds30Hex("load", fileName);

            textLog.AppendText(string.Format("File Name:{0}", Path.GetFileName(m_Hex.Filename)) + Environment.NewLine);

            // result is only logged; whether Update proceeds depends on the flags of m_Hex
            // instead.
            m_Hex.ParseHexFile(m_HexSettings, true, 1, ref result);

            textLog.AppendText(string.Format("Parsed: {0}", result) + Environment.NewLine);
        }

        /// <summary>
        /// Shows the file's properties and sets the flash, EEPROM and config-bit write flags of
        /// m_BlSettings from what the file holds. Bootloader placement and size appear only for
        /// encrypted images.
        /// </summary>
        private void LoadFirmwareDetails(Ds30Hex hex)
        {
            AddDetail("Device", hex.Content.ParentDevice.Name);
            AddDetail("PIC Hex", hex.HasValidConfigs ? "YES" : "NO");
            AddDetail("FLASH", hex.HasValidMainFlash ? "YES" : "NO");
            AddDetail("EEPROM", hex.HasValidEeprom ? "YES" : "NO");
            AddDetail("Config Bits", hex.HasConfigs ? "YES" : "NO");
            AddDetail("Encrypted", hex.IsEncrypted ? "YES" : "NO");
            AddDetail("Signed", hex.IsSigned ? "YES" : "NO");
            AddDetail("Records", hex.HexRecords.Count.ToString());
            if(hex.IsEncrypted)
            {
                AddDetail("ds30 Start", hex.ParsedSettings.BlPlacementP.ToString());
                AddDetail("ds30 Pages", hex.ParsedSettings.BlSizeP.ToString());
            }
            m_BlSettings.WriteFlash = hex.HasValidMainFlash;
            m_BlSettings.WriteEeprom = hex.HasValidEeprom;
            m_BlSettings.WriteConfigs = hex.HasConfigs;
        }

        /// <summary>
        /// DisableInput and EnableInput toggle the same four controls; buttonUpdate is left enabled
        /// so it can act as the cancel button.
        /// </summary>
        private void DisableInput()
        {
            textBoxFirmware.Enabled = false;
            buttonBrowse.Enabled = false;
            comboPorts.Enabled = false;
            buttonRefresh.Enabled = false;
        }

        private void EnableInput()
        {
            textBoxFirmware.Enabled = true;
            buttonBrowse.Enabled = true;
            comboPorts.Enabled = true;
            buttonRefresh.Enabled = true;
        }

        /// <summary>
        /// Three outcomes: null means the connection failed (red), BadDevId shows the reported ID
        /// as 8 hex digits (yellow), and anything else lists the bootloader's properties (green).
        /// </summary>
        private void DisplayBootloader(Ds30BlProperties prop)
        {
            textDS30.Clear();
            if(prop == null)
            {
                ledLoader.BackColor = System.Drawing.Color.Red;
                AddDS30Detail("Connection", "Failed");
            }
            else if(prop.BadDevId)
            {
                ledLoader.BackColor = System.Drawing.Color.Yellow;
                AddDS30Detail("Bad DevID", prop.DeviceId.ToString("X8"));
            }
            else
            {
                ledLoader.BackColor = System.Drawing.Color.LimeGreen;
                AddDS30Detail("ds30 FW", prop.FwVer.ToString());
                AddDS30Detail("Device", prop.Device.Name);
                AddDS30Detail("Encryption", prop.Encryption ? "YES" : "NO");
                AddDS30Detail("Signature", prop.Sign ? "YES" : "NO");
            }
        }

        private void ResetDetails()
        {
            textDetails.Clear();
        }

        /// <summary>
        /// AddDetail and AddDS30Detail both append "field: text" and a newline, to the firmware and
        /// bootloader boxes respectively.
        /// </summary>
        private void AddDetail(string field, string text)
        {
            textDetails.AppendText(string.Format("{0}: {1}{2}", field, text, Environment.NewLine));
        }

        private void AddDS30Detail(string field, string text)
        {
            textDS30.AppendText(string.Format("{0}: {1}{2}", field, text, Environment.NewLine));
        }

        private void StartDownload()
        {
            bool result = false;

            // Set before the call so that NOT_STARTED afterwards can only come from
            // CancelDownload, which StartDownload then treats as an abort.
            m_OpState = UpdateStage.PARSE_HEX;
            m_BlSettings.PortName = comboPorts.Text;
            ledLoader.BackColor = System.Drawing.Color.Yellow;

            // On return m_OpState holds the furthest stage the events reached. A failure at
            // CONNECT_BOOTLOADER reports a cable problem and one at DOWNLOAD_IMAGE a failed
            // update, while PARSE_HEX or UPDATE_COMPLETE shows no box but still turns the LED red.
            Ds30Loader.WriteDevice(m_HexSettings.Device, m_Hex, m_BlSettings, 1, ref result);

            if(m_OpState == UpdateStage.NOT_STARTED)
            {
                //aborted
                ledLoader.BackColor = System.Drawing.Color.Silver;
            }
            else if(result == false)
            {
                if(m_OpState == UpdateStage.DOWNLOAD_IMAGE)
                {
                    MessageBox.Show("Unable to update device firmware, see log for details", "ERROR: Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if(m_OpState == UpdateStage.CONNECT_BOOTLOADER)
                {
                    MessageBox.Show("Unable to establish communication with\nSPECTRUM, please check cables", "ERROR: No Communication", MessageBoxButtons.OK);
                }
                ledLoader.BackColor = System.Drawing.Color.Red;
                buttonUpdate.Text = "UPDATE";//reset
                EnableInput();
            }
            else
            {
                // Only the failure path restores the button text and inputs here; on success the
                // write-flash success event does it, and only if the stage was DOWNLOAD_IMAGE.
                MessageBox.Show("Device was upgraded successfully. Rebooting now...", "Firmware Update Complete", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ledLoader.BackColor = System.Drawing.Color.LimeGreen;
            }
            // Returns to NOT_STARTED in every case so the next click starts a new update instead
            // of cancelling.
            m_OpState = UpdateStage.NOT_STARTED;
        }
        /// <summary>
        /// Resets the UI and state before Ds30Loader.Abort, so StartDownload sees NOT_STARTED and
        /// shows no error box.
        /// </summary>
        private void CancelDownload()
        {
            buttonUpdate.Text = "UPDATE";
            EnableInput();
            m_OpState = UpdateStage.NOT_STARTED;
            Ds30Loader.Abort();
            textLog.AppendText("Download cancelled." + Environment.NewLine);
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// If initialization fails, the form stays open with no ports or file, and Update stays
        /// disabled as the designer left it until Refresh lists a port.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            string workDir = Directory.GetCurrentDirectory();
            bool result = false;

            Ds30Loader.Initialize(workDir, 0, ref result);
            if(result == false)
            {
                MessageBox.Show("Failed to initialize ds30 Loader.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Cursor = Cursors.Default;
                return;
            }

            EnumerateComPorts(true);
            LocateFirmware();
        }

        private void Ds30LoaderEventHandler(object obj, Ds30EventArgs e)
        {
            // Since we're accessing items in the Form, we need to make sure
            // we're running in the Form's message loop, not in the thread
            // our event arrives on. So test if we need Invoke...
            if(textLog.InvokeRequired)
            {
                // Set up to re-call this same method (so it runs on the correct thread)
                Ds30Events.ds30EventDelegate method = new Ds30Events.ds30EventDelegate(Ds30LoaderEventHandler);
                // Use BeginInvoke to queue the call on the Form's thread
                this.BeginInvoke(method, obj, e);
                return; // Now return, since the queued call will re-run us
            }

            // Dispatch by operation; within each case the statuses are tested one by one, so only
            // the branch matching e.Status acts.
            switch(e.Operation)
            {
                case Ds30EventArgs.OperationT.UART_OP:
                    if(e.Status == Ds30EventArgs.StatusT.STARTED)
                    {
                        // Reaching the UART stage marks CONNECT_BOOTLOADER, which StartDownload
                        // turns into a "check cables" message on failure.
                        m_OpState = UpdateStage.CONNECT_BOOTLOADER;

                        buttonUpdate.Text = "CANCEL";
                        DisableInput();
                        progressBar.Visible = true;
                        progressBar.Minimum = 0;
                        // Countdown bar: it starts full at 40 and each INFO event removes one
                        // step, so 40 INFO events empty it; the check stops it at 0.
                        progressBar.Maximum = 40;
                        progressBar.Value = 40;
                    }
                    else if(e.Status == Ds30EventArgs.StatusT.INFO)
                    {
                        if(progressBar.Value > 0)
                        {
                            progressBar.Value--;
                        }
                    }
                    else if(e.Status == Ds30EventArgs.StatusT.SUCCESS)
                    {
                        // Data1 says whether the bootloader answered and Data2 carries its
                        // properties; false is shown as a failed connection.
                        if((bool)e.Data1)
                        {
                            DisplayBootloader((Ds30BlProperties)e.Data2);
                        }
                        else
                        {
                            DisplayBootloader(null);
                        }
                    }
                    else if(e.Status == Ds30EventArgs.StatusT.STOPPED)
                    {
                        progressBar.Visible = false;
                        textLog.AppendText("Established Connection with Booloader" + Environment.NewLine);
                    }
                    else
                    {
                        progressBar.Visible = false;
                    }
                    break;
                // Progress range comes from Data1 and Data2 at PROGRESS_START; during IN_PROGRESS,
                // Data1 is the current value.
                case Ds30EventArgs.OperationT.BL_READ_PROP_OP:
                case Ds30EventArgs.OperationT.BL_WRITE_FLASH_OP:
                    if(e.Status == Ds30EventArgs.StatusT.STARTED)
                    {
                        buttonUpdate.Text = "CANCEL";
                        DisableInput();
                    }
                    if (e.Status == Ds30EventArgs.StatusT.PROGRESS_START)
                    {
                        progressBar.Visible = true;
                        progressBar.Minimum = (int)e.Data1;
                        progressBar.Maximum = (int)e.Data2;
                        progressBar.Value = progressBar.Minimum;
                    }
                    if (e.Status == Ds30EventArgs.StatusT.IN_PROGRESS)
                    {
                        progressBar.Value = (int)e.Data1;
                    }
                    if (e.Status == Ds30EventArgs.StatusT.PROGRESS_END)
                    {
                        progressBar.Visible = false;
                    }
                    if(e.Status == Ds30EventArgs.StatusT.INFO)
                    {
                        textLog.AppendText(e.Operation + ": (" + e.Message + ")" + Environment.NewLine);
                    }
                    if(e.Status == Ds30EventArgs.StatusT.SUCCESS)
                    {
                        // Success finishes the update only after an erase or EEPROM-write stage
                        // has set DOWNLOAD_IMAGE, so an earlier successful property read does not.
                        if(m_OpState == UpdateStage.DOWNLOAD_IMAGE)
                        {
                            buttonUpdate.Text = "UPDATE";
                            m_OpState = UpdateStage.UPDATE_COMPLETE;
                            EnableInput();
                            textLog.AppendText(e.Operation + ": " + e.Message + Environment.NewLine);
                        }
                    }
                    break;
                case Ds30EventArgs.OperationT.HEX_PARSE_OP:
                    if(e.Status == Ds30EventArgs.StatusT.STARTED)
                    {
                        ResetDetails();
                    }
                    if(e.Status == Ds30EventArgs.StatusT.ERROR)
                    {
                        AddDetail("Error", e.Message);
                    }
                    break;
                case Ds30EventArgs.OperationT.INITIALIZATION_OP:
                    // Every initialization event first returns the LED to grey, whatever its
                    // status.
                    ledLoader.BackColor = System.Drawing.Color.Silver;
                    if(e.Status == Ds30EventArgs.StatusT.SUCCESS)
                    {
                        // Data1 true means Data2 is a parsed Ds30Hex, whose details fill the
                        // firmware box and set the write flags.
                        if((bool)e.Data1)
                        {
                            LoadFirmwareDetails((Ds30Hex)e.Data2);
                        }
                        else
                        {
                            AddDetail("HEX", "Invalid");
                        }
                    }
                    break;
                case Ds30EventArgs.OperationT.BL_ERASE_FLASH_OP:
                case Ds30EventArgs.OperationT.BL_ERASE_EE_OP:
                case Ds30EventArgs.OperationT.BL_WRITE_EE_OP:
                    if(e.Status == Ds30EventArgs.StatusT.STARTED)
                    {
                        // The first erase or EEPROM-write start moves to DOWNLOAD_IMAGE, so a
                        // failure from here on is reported as a failed update rather than a
                        // connection problem.
                        m_OpState = UpdateStage.DOWNLOAD_IMAGE;
                        textLog.AppendText(e.Operation + " Starting..." + Environment.NewLine);
                    }
                    if(e.Status == Ds30EventArgs.StatusT.IN_PROGRESS)
                    {
                        // Reuses the range set by the last PROGRESS_START in the flash cases; this
                        // case never sets its own.
                        progressBar.Value = (int)e.Data1;
                    }
                    if(e.Status == Ds30EventArgs.StatusT.SUCCESS)
                    {
                        textLog.AppendText(e.Operation + ": " + e.Message + Environment.NewLine);
                    }
                    break;
                default:
                    // Any operation not handled above is logged with its status and message.
                    textLog.AppendText(e.Operation + ": " + e.Status + " (" + e.Message + ")" + Environment.NewLine);
                    break;
            }
        }

        /// <summary>
        /// A chosen file is parsed at once; the LED returns to grey whether or not a file was
        /// chosen.
        /// </summary>
        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog diag = new OpenFileDialog();

            diag.Title = "Select SPECTRUM Firmware File";
            diag.CheckFileExists = true;
            diag.Filter = "HEX Files (*.hex)|*.hex";
            if(diag.ShowDialog() == DialogResult.OK)
            {
                textBoxFirmware.Text = diag.FileName;                
                ParseHexFile(diag.FileName);
            }
            diag.Dispose();
            ledLoader.BackColor = System.Drawing.Color.Silver;
        }

        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            EnumerateComPorts(false);
        }

        /// <summary>
        /// Starts only from NOT_STARTED and only for a parsed file that is encrypted with valid
        /// main flash; otherwise the file box is cleared. Both prompts are modal and come before
        /// StartDownload, and any other state cancels.
        /// </summary>
        private void ButtonUpdate_Click(object sender, EventArgs e)
        {
            if(m_OpState == UpdateStage.NOT_STARTED)
            {
                if(m_Hex != null && m_Hex.IsEncrypted && m_Hex.HasValidMainFlash)
                {
                    MessageBox.Show("Connect USB cable to Spectrum device now");
                    MessageBox.Show("Set switch to CENTER, then press INFO > RESET");
                    StartDownload();
                }
                else
                {
                    MessageBox.Show("Selected HEX is not valid for Secure Download");
                    textBoxFirmware.Text = "";
                }
            }
            else
            {
                CancelDownload();
            }
        }
        #endregion

    }
}
