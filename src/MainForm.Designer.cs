namespace SpectrumUpdater
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            // The loader's event is static and would otherwise still reach the disposed form.
            ds30Loader.Ds30Events.Ds30Event -= new ds30Loader.Ds30Events.ds30EventDelegate(Ds30LoaderEventHandler);
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.textBoxFirmware = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupFirmware = new System.Windows.Forms.GroupBox();
            this.textDetails = new System.Windows.Forms.TextBox();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.textLog = new System.Windows.Forms.TextBox();
            this.comboPorts = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.linkIxroLiaPage = new System.Windows.Forms.LinkLabel();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.groupLoader = new System.Windows.Forms.GroupBox();
            this.textDS30 = new System.Windows.Forms.TextBox();
            this.ledLoader = new System.Windows.Forms.Panel();
            this.labelVersion = new System.Windows.Forms.Label();
            this.groupFirmware.SuspendLayout();
            this.groupLoader.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxFirmware
            // 
            this.textBoxFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFirmware.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBoxFirmware.Location = new System.Drawing.Point(9, 62);
            this.textBoxFirmware.Name = "textBoxFirmware";
            this.textBoxFirmware.ReadOnly = true;
            this.textBoxFirmware.Size = new System.Drawing.Size(196, 20);
            this.textBoxFirmware.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(115, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "SPECTRUM Firmware:";
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.Location = new System.Drawing.Point(209, 60);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(65, 23);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.ButtonBrowse_Click);
            // 
            // groupFirmware
            // 
            this.groupFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupFirmware.Controls.Add(this.textDetails);
            this.groupFirmware.Location = new System.Drawing.Point(286, 13);
            this.groupFirmware.Name = "groupFirmware";
            this.groupFirmware.Size = new System.Drawing.Size(187, 33);
            this.groupFirmware.TabIndex = 3;
            this.groupFirmware.TabStop = false;
            this.groupFirmware.Text = "Firmware Details:";
            // 
            // textDetails
            // 
            this.textDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textDetails.Location = new System.Drawing.Point(6, 19);
            this.textDetails.Multiline = true;
            this.textDetails.Name = "textDetails";
            this.textDetails.ReadOnly = true;
            this.textDetails.Size = new System.Drawing.Size(175, 8);
            this.textDetails.TabIndex = 7;
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Enabled = false;
            this.buttonUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUpdate.Location = new System.Drawing.Point(94, 88);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(111, 45);
            this.buttonUpdate.TabIndex = 4;
            this.buttonUpdate.Text = "UPDATE";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.ButtonUpdate_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(13, 139);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(263, 23);
            this.progressBar.TabIndex = 5;
            this.progressBar.Visible = false;
            // 
            // textLog
            // 
            this.textLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textLog.Location = new System.Drawing.Point(13, 180);
            this.textLog.Multiline = true;
            this.textLog.Name = "textLog";
            this.textLog.ReadOnly = true;
            this.textLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textLog.Size = new System.Drawing.Size(263, 121);
            this.textLog.TabIndex = 6;
            // 
            // comboPorts
            // 
            this.comboPorts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboPorts.FormattingEnabled = true;
            this.comboPorts.Location = new System.Drawing.Point(66, 18);
            this.comboPorts.Name = "comboPorts";
            this.comboPorts.Size = new System.Drawing.Size(179, 21);
            this.comboPorts.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "COM Port:";
            // 
            // linkIxroLiaPage
            // 
            this.linkIxroLiaPage.AutoSize = true;
            this.linkIxroLiaPage.Location = new System.Drawing.Point(124, 43);
            this.linkIxroLiaPage.Name = "linkIxroLiaPage";
            this.linkIxroLiaPage.Size = new System.Drawing.Size(121, 13);
            this.linkIxroLiaPage.TabIndex = 9;
            this.linkIxroLiaPage.TabStop = true;
            this.linkIxroLiaPage.Text = "Download from IxroLia";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonRefresh.BackgroundImage")));
            this.buttonRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonRefresh.Location = new System.Drawing.Point(246, 16);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(28, 24);
            this.buttonRefresh.TabIndex = 11;
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.ButtonRefresh_Click);
            // 
            // groupLoader
            // 
            this.groupLoader.Controls.Add(this.textDS30);
            this.groupLoader.Location = new System.Drawing.Point(286, 195);
            this.groupLoader.Name = "groupLoader";
            this.groupLoader.Size = new System.Drawing.Size(187, 87);
            this.groupLoader.TabIndex = 12;
            this.groupLoader.TabStop = false;
            this.groupLoader.Text = "Bootloader Details:";
            // 
            // textDS30
            // 
            this.textDS30.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textDS30.Location = new System.Drawing.Point(6, 19);
            this.textDS30.Multiline = true;
            this.textDS30.Name = "textDS30";
            this.textDS30.ReadOnly = true;
            this.textDS30.Size = new System.Drawing.Size(175, 68);
            this.textDS30.TabIndex = 7;
            // 
            // ledLoader
            // 
            this.ledLoader.BackColor = System.Drawing.Color.Silver;
            this.ledLoader.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ledLoader.Location = new System.Drawing.Point(218, 103);
            this.ledLoader.Name = "ledLoader";
            this.ledLoader.Size = new System.Drawing.Size(18, 18);
            this.ledLoader.TabIndex = 13;
            // 
            // labelVersion
            // 
            this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(237, 144);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(35, 13);
            this.labelVersion.TabIndex = 14;
            this.labelVersion.Text = "v1.x.x";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(286, 170);
            this.Controls.Add(this.ledLoader);
            this.Controls.Add(this.groupLoader);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.linkIxroLiaPage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboPorts);
            this.Controls.Add(this.textLog);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.groupFirmware);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxFirmware);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "IxroLia Firmware Updater";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupFirmware.ResumeLayout(false);
            this.groupFirmware.PerformLayout();
            this.groupLoader.ResumeLayout(false);
            this.groupLoader.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxFirmware;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.GroupBox groupFirmware;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TextBox textLog;
        private System.Windows.Forms.ComboBox comboPorts;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkIxroLiaPage;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.TextBox textDetails;
        private System.Windows.Forms.GroupBox groupLoader;
        private System.Windows.Forms.TextBox textDS30;
        private System.Windows.Forms.Panel ledLoader;
        private System.Windows.Forms.Label labelVersion;
    }
}
