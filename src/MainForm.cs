using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using ClinicalHelpdeskConnector.Properties;

namespace ClinicalHelpdeskConnector
{
    /// <summary>
    /// The main window lets the user allow the helpdesk onto
    /// this machine, choose what it may do, and end the session
    /// </summary>
    public partial class MainForm : Form
    {
        public enum ConnectionState
        {
            Connected,
            Disconnected,
            Error
        }

        public enum DesktopServerControlState
        {
            View,
            ViewControl
        }

        /// <summary>
        /// The agent of the latest session, created by Allow
        /// </summary>
        protected Agent m_Agent = null;
        /// <summary>
        /// The status message; the worker thread sets it too, so it
        /// reaches the screen on the GUI thread's next panel update
        /// </summary>
        protected volatile string m_StatusMessage = "Waiting to Connect...";
        protected volatile bool m_IsClosing = false;

        private Logger m_Logger = new Logger("MainForm");

        public MainForm()
        {
            InitializeComponent();
            UpdateStatusPanel();
        }

        /// <summary>
        /// The program's folder, which holds the Connector folder; the
        /// code base, as for the log, is where the program was loaded from
        /// </summary>
        public string ApplicationPath
        {
            get { return Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.EscapedCodeBase).LocalPath); }
        }
        public bool IsClosing
        {
            get { return m_IsClosing; }
        }
        public bool ViewEnabled
        {
            set { ViewRadioButton.Enabled = value; }
        }
        public bool ViewControlEnabled
        {
            set { ViewControlRadioButton.Enabled = value; }
        }
        public string StatusMessage
        {
            set
            {
                m_StatusMessage = value;
                if (!InvokeRequired)
                {
                    StatusLabel.Text = value;
                }
            }
        }

        /// <summary>
        /// Show the agent's helpdesk and remote session states
        /// and the status message
        /// </summary>
        public void UpdateStatusPanel()
        {
            EnterpriseStateLabel.Text = "Helpdesk: " + (m_Agent == null ? ConnectionState.Disconnected : m_Agent.EnterpriseState);
            RemoteSessionStateLabel.Text = "Remote session: " + (m_Agent == null ? ConnectionState.Disconnected : m_Agent.RemoteSessionState);
            StatusLabel.Text = m_StatusMessage;
        }
        /// <summary>
        /// The session time limit is reached, end the session
        /// </summary>
        public void TimeoutReached()
        {
            m_Logger.Log("Session time limit reached...");
            TerminateButton_Click(this, EventArgs.Empty);
        }
        /// <summary>
        /// The stored site ID, asked for when none is stored
        /// </summary>
        public string GetSiteID()
        {
            if (Settings.Default.SiteID == "")
            {
                AskSiteID();
            }
            return Settings.Default.SiteID;
        }
        /// <summary>
        /// Ask for a site ID and store it, an empty answer or
        /// Cancel keeps the stored one
        /// </summary>
        protected void AskSiteID()
        {
            string siteID = Interaction.InputBox("Please enter the site ID:", "Site ID");
            if (siteID != "")
            {
                Settings.Default.SiteID = siteID;
                Settings.Default.Save();
                m_Logger.Log("Site ID set to " + siteID);
            }
        }

        private void AllowButton_Click(object sender, EventArgs e)
        {
            if (GetSiteID() == "")
            {
                StatusMessage = "A site ID is needed to allow the helpdesk...";
                return;
            }
            AllowButton.Enabled = false;
            ResetSiteIDButton.Enabled = false;
            UninstallButton.Enabled = false;
            m_Agent = new Agent(this);
        }

        private void TerminateButton_Click(object sender, EventArgs e)
        {
            m_Agent.Dispose();
        }

        private void ResetSiteIDButton_Click(object sender, EventArgs e)
        {
            AskSiteID();
        }

        private void UninstallButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Remove the Clinical Helpdesk Connector from this machine?", "Uninstall", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                m_Logger.Log("Uninstalling " + Settings.Default.ProductCode + "...");
                try
                {
                    Process.Start("msiexec.exe", "/x " + Settings.Default.ProductCode);
                    Close();
                }
                catch (Exception ex)
                {
                    m_Logger.Log("Failed to start the uninstall", ex, Logger.LogType.ERROR);
                }
            }
        }

        private void ViewRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (ViewRadioButton.Checked)
            {
                m_Agent.SetDesktopServerControl(DesktopServerControlState.View);
            }
        }

        private void ViewControlRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (ViewControlRadioButton.Checked)
            {
                m_Agent.SetDesktopServerControl(DesktopServerControlState.ViewControl);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_IsClosing = true;
            // Allow stays disabled from the click that creates the agent
            // until its worker has shut the agent down
            if (m_Agent != null && !AllowButton.Enabled)
            {
                m_Agent.Dispose();
                // The worker may still be in an Invoke, so messages are
                // pumped while waiting for it to finish
                while (!m_Agent.ShutdownEvent.WaitOne(100, false))
                {
                    Application.DoEvents();
                }
            }
        }
    }
}
