using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace ClinicalHelpdeskConnector
{
    /// <summary>
    /// The VNC server runs the desktop server (ADS) beside the
    /// agent, and hands it the control state through the registry,
    /// where the desktop server reads its settings
    /// </summary>
    public class VNCServer : IDisposable
    {
        /// <summary>
        /// The live application running the desktop server
        /// </summary>
        protected Process m_ServerProcess = new Process();

        private Logger m_Logger = new Logger("VNCServer");

        /// <summary>
        /// Start the desktop server in a separate process, the way
        /// Agent.StartAgent starts the agent
        /// </summary>
        /// <param name="mainform"></param>
        public VNCServer(MainForm mainform)
        {
            m_ServerProcess.StartInfo.FileName = mainform.ApplicationPath + "\\Connector\\ADS.exe";
            m_ServerProcess.StartInfo.UseShellExecute = true;
            m_ServerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            m_ServerProcess.StartInfo.WorkingDirectory = mainform.ApplicationPath + "\\Connector";
            m_Logger.Log("Attempting to start desktop server at " + m_ServerProcess.StartInfo.FileName);
            try
            {
                m_ServerProcess.Start();
                m_Logger.Log("Desktop server started successfully...");
            }
            catch (Exception e)
            {
                m_Logger.Log("Failed to start desktop server", e, Logger.LogType.ERROR);
            }
        }
        /// <summary>
        /// Record the control state where the desktop server reads it
        /// </summary>
        /// <param name="controlState"></param>
        public void SetControlState(MainForm.DesktopServerControlState controlState)
        {
            m_Logger.Log("Setting control state to " + controlState + "...");
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\ClinicalHelpdeskConnector\\ADS", "ControlState", controlState.ToString());
        }
        /// <summary>
        /// Stop the desktop server
        /// </summary>
        public void Dispose()
        {
            m_Logger.Log("Stopping desktop server...");
            try
            {
                m_ServerProcess.Kill();
                m_ServerProcess.WaitForExit();
            }
            catch (Exception e)
            {
                m_Logger.Log("Failed to stop desktop server", e, Logger.LogType.ERROR);
            }
        }
    }
}
