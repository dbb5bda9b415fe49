namespace ClinicalHelpdeskConnector
{
    partial class MainForm
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AllowButton = new System.Windows.Forms.Button();
            this.TerminateButton = new System.Windows.Forms.Button();
            this.ResetSiteIDButton = new System.Windows.Forms.Button();
            this.UninstallButton = new System.Windows.Forms.Button();
            this.ViewRadioButton = new System.Windows.Forms.RadioButton();
            this.ViewControlRadioButton = new System.Windows.Forms.RadioButton();
            this.StatusGroupBox = new System.Windows.Forms.GroupBox();
            this.EnterpriseStateLabel = new System.Windows.Forms.Label();
            this.RemoteSessionStateLabel = new System.Windows.Forms.Label();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.StatusGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // AllowButton
            // 
            this.AllowButton.Location = new System.Drawing.Point(12, 12);
            this.AllowButton.Name = "AllowButton";
            this.AllowButton.Size = new System.Drawing.Size(85, 25);
            this.AllowButton.TabIndex = 0;
            this.AllowButton.Text = "Allow";
            this.AllowButton.Click += new System.EventHandler(this.AllowButton_Click);
            // 
            // TerminateButton
            // 
            this.TerminateButton.Enabled = false;
            this.TerminateButton.Location = new System.Drawing.Point(103, 12);
            this.TerminateButton.Name = "TerminateButton";
            this.TerminateButton.Size = new System.Drawing.Size(85, 25);
            this.TerminateButton.TabIndex = 1;
            this.TerminateButton.Text = "Terminate";
            this.TerminateButton.Click += new System.EventHandler(this.TerminateButton_Click);
            // 
            // ResetSiteIDButton
            // 
            this.ResetSiteIDButton.Location = new System.Drawing.Point(194, 12);
            this.ResetSiteIDButton.Name = "ResetSiteIDButton";
            this.ResetSiteIDButton.Size = new System.Drawing.Size(85, 25);
            this.ResetSiteIDButton.TabIndex = 2;
            this.ResetSiteIDButton.Text = "Reset Site ID";
            this.ResetSiteIDButton.Click += new System.EventHandler(this.ResetSiteIDButton_Click);
            // 
            // UninstallButton
            // 
            this.UninstallButton.Location = new System.Drawing.Point(285, 12);
            this.UninstallButton.Name = "UninstallButton";
            this.UninstallButton.Size = new System.Drawing.Size(85, 25);
            this.UninstallButton.TabIndex = 3;
            this.UninstallButton.Text = "Uninstall";
            this.UninstallButton.Click += new System.EventHandler(this.UninstallButton_Click);
            // 
            // ViewRadioButton
            // 
            this.ViewRadioButton.AutoSize = true;
            this.ViewRadioButton.Enabled = false;
            this.ViewRadioButton.Location = new System.Drawing.Point(12, 48);
            this.ViewRadioButton.Name = "ViewRadioButton";
            this.ViewRadioButton.TabIndex = 4;
            this.ViewRadioButton.Text = "View only";
            this.ViewRadioButton.CheckedChanged += new System.EventHandler(this.ViewRadioButton_CheckedChanged);
            // 
            // ViewControlRadioButton
            // 
            this.ViewControlRadioButton.AutoSize = true;
            this.ViewControlRadioButton.Enabled = false;
            this.ViewControlRadioButton.Location = new System.Drawing.Point(150, 48);
            this.ViewControlRadioButton.Name = "ViewControlRadioButton";
            this.ViewControlRadioButton.TabIndex = 5;
            this.ViewControlRadioButton.Text = "View and control";
            this.ViewControlRadioButton.CheckedChanged += new System.EventHandler(this.ViewControlRadioButton_CheckedChanged);
            // 
            // StatusGroupBox
            // 
            this.StatusGroupBox.Controls.Add(this.EnterpriseStateLabel);
            this.StatusGroupBox.Controls.Add(this.RemoteSessionStateLabel);
            this.StatusGroupBox.Controls.Add(this.StatusLabel);
            this.StatusGroupBox.Location = new System.Drawing.Point(12, 80);
            this.StatusGroupBox.Name = "StatusGroupBox";
            this.StatusGroupBox.Size = new System.Drawing.Size(358, 100);
            this.StatusGroupBox.TabIndex = 6;
            this.StatusGroupBox.Text = "Status";
            // 
            // EnterpriseStateLabel
            // 
            this.EnterpriseStateLabel.AutoSize = true;
            this.EnterpriseStateLabel.Location = new System.Drawing.Point(10, 22);
            this.EnterpriseStateLabel.Name = "EnterpriseStateLabel";
            // 
            // RemoteSessionStateLabel
            // 
            this.RemoteSessionStateLabel.AutoSize = true;
            this.RemoteSessionStateLabel.Location = new System.Drawing.Point(10, 46);
            this.RemoteSessionStateLabel.Name = "RemoteSessionStateLabel";
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(10, 70);
            this.StatusLabel.Name = "StatusLabel";
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(382, 192);
            this.Controls.Add(this.AllowButton);
            this.Controls.Add(this.TerminateButton);
            this.Controls.Add(this.ResetSiteIDButton);
            this.Controls.Add(this.UninstallButton);
            this.Controls.Add(this.ViewRadioButton);
            this.Controls.Add(this.ViewControlRadioButton);
            this.Controls.Add(this.StatusGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Clinical Helpdesk Connector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.StatusGroupBox.ResumeLayout(false);
            this.StatusGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.Button AllowButton;
        internal System.Windows.Forms.Button TerminateButton;
        internal System.Windows.Forms.Button ResetSiteIDButton;
        internal System.Windows.Forms.Button UninstallButton;
        internal System.Windows.Forms.RadioButton ViewRadioButton;
        internal System.Windows.Forms.RadioButton ViewControlRadioButton;
        private System.Windows.Forms.GroupBox StatusGroupBox;
        internal System.Windows.Forms.Label EnterpriseStateLabel;
        internal System.Windows.Forms.Label RemoteSessionStateLabel;
        internal System.Windows.Forms.Label StatusLabel;
    }
}
