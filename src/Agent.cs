using System;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Security.Principal;

using System.ComponentModel;

// Visual Studio 2005 .Net Web Services - right click on References (Add Web Reference) in Solution Explorer
// Create a proxy called AxedaWebServices and specify the following URL:
// http://localhost:8084
using ClinicalHelpdeskConnector.AxedaWebServices;

namespace ClinicalHelpdeskConnector
{
    /// <summary>
    /// The agent class manages all communication to and 
    /// from the enterprise, web services, and the ADS 
    /// VNC Server, also the ADS server is managed through 
    /// the Agent class.
    /// </summary>
    public class Agent : IDisposable
    {

        /// <summary>
        /// The web service class to communicate with the agent
        /// through SOAP calls
        /// </summary>
        protected Service m_WebService = null;
        /// <summary>
        /// Background worker thread that acts as the central 
        /// point for operation of the agent and the VNC 
        /// server.  The worker thread manages SOAP 
        /// communication, and thus communication to the enterprise
        /// </summary>
        protected BackgroundWorker m_BackgroundWorker = null;
        /// <summary>
        /// The live application running the IMC agent 
        /// </summary>
        protected Process m_AgentProcess = null;
        /// <summary>
        /// The VNC server object which runs and configures the 
        /// remote desktop
        /// </summary>
        protected VNCServer m_ADS = null;
        /// <summary>
        /// Store the remote session state, connected or disconnected
        /// </summary>
        protected MainForm.ConnectionState m_RemoteSessionState = MainForm.ConnectionState.Disconnected;
        /// <summary>
        /// The enterprise state, connected or disconnected
        /// </summary>
        protected MainForm.ConnectionState m_EnterpriseState = MainForm.ConnectionState.Disconnected;
        /// <summary>
        /// Thread signalling object, indicates whether the
        /// background thread is operational or not
        /// </summary>
        protected AutoResetEvent m_ShutdownEvent = null;
        /// <summary>
        /// Reference to the GUI thread running on the 
        /// main application Form
        /// </summary>
        protected MainForm m_MainForm = null;
        /// <summary>
        /// 20 minute timer to it detect activity from the WebEX
        /// agent - if there is no activity, issue a STOP, store
        /// the timer object
        /// </summary>
        protected System.Timers.Timer m_Timer = new System.Timers.Timer();

        private Logger m_Logger = new Logger("Agent");

        private bool disposed;

        /// <summary>
        /// These paths are relative to MainForm.ApplicationPath and are joined to it with a
        /// backslash. Windows accepts the forward slashes inside them.
        /// </summary>
        protected static string m_ELicenseFilePath = "Connector/ELicense.xml";
        protected static string m_EEnterpriseProxyFilePath = "Connector/DefaultProject/EEnterpriseProxy.xml";
        protected static string m_DependenciesFilePath = "Connector/Dependencies.xml";

        public MainForm.ConnectionState EnterpriseState
        {
            get { return m_EnterpriseState; }
        }
        public MainForm.ConnectionState RemoteSessionState
        {
            get { return m_RemoteSessionState; }
        }
        public AutoResetEvent ShutdownEvent
        {
            get { return m_ShutdownEvent; }
        }
        public VNCServer ADS
        {
            get { return m_ADS; }
        }

        /// <summary>
        /// Constructor for the Agent object.  Creates the web service
        /// communication classes and synchronizaton objects.  Allows
        /// manipulation of the agent elicense 
        /// </summary>
        /// <param name="mainform"></param>
        public Agent(MainForm mainform)
        {
            m_WebService = new Service();
            m_BackgroundWorker = new BackgroundWorker();
            m_ShutdownEvent = new AutoResetEvent(true);
            m_AgentProcess = new Process();
            m_MainForm = mainform;
            m_Logger.Log("Starting up...");

            // The agent's web service listens on the loopback interface, port 8084. This overrides
            // whatever URL the proxy class was generated with.
            m_WebService.Url = "http://127.0.0.1:8084";

            // This runs before RunWorkerAsync, and the worker is what calls StartAgent, so the
            // licence is written before the agent process is launched.
            ModifyLicense();

            // The event was created signalled and is reset here, before the worker starts. It
            // stays unsignalled while the worker runs and is set only when the worker cancels or
            // completes, which is what Dispose waits on.
            m_ShutdownEvent.Reset();
            m_BackgroundWorker.WorkerReportsProgress = true;
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += new DoWorkEventHandler(m_BackgroundWorker_DoWork);
            m_BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(m_BackgroundWorker_ProgressChanged);
            m_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_BackgroundWorker_RunWorkerCompleted);
            m_BackgroundWorker.RunWorkerAsync();
        }
        ~Agent()
        {
            m_Logger.Log("Shutting Down...");
            m_ADS = null;
            Dispose(false);
        }
        /// <summary>
        /// When the user is done with the agent, shut it down
        /// gracefully.
        /// Note: this implements the IDiposable Pattern - 
        /// some resource cleanup is done in the Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed so it will not run Dispose a second time after an
            // explicit call.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            m_Logger.Log("Dipose() called...", Logger.LogType.DEBUG);
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                try
                {
                    m_BackgroundWorker.CancelAsync();
                    // This waits at most one second for the worker to signal shutdown. A timeout
                    // returns false without throwing, so disposal carries on whether or not the
                    // worker has finished.
                    m_ShutdownEvent.WaitOne(1000, false);
                }
                catch (Exception e)
                {
                    m_Logger.Log("Encountered exception while disposing", e, Logger.LogType.WARN);
                }
                disposed = true;
            }
        }

        public void StartTimer()
        {
            m_Logger.Log("Starting 20 minute timer...");
            // Start the WebEX Watch Dog 20 Timer
            m_Timer.Interval = 20 * 60 * 1000; //20 Minutes
            m_Timer.Enabled = true;
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerTimeout);
            m_Timer.Start();
        }
        public void StopTimer()
        {
            m_Logger.Log("Stopping 20 minute timer...");
            // Stop the WebEX Watch Dog 20 Timer
            if (m_Timer.Enabled == true)
            {
                m_Timer.Stop();
            }
        }
        /// <summary>
        /// Called when the WebEX watchdog 20 minute timer is triggered, the 
        /// agent will then shutdown the remote control session
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_Logger.Log("20 Minute Timer triggered, checking connection status...");
            // Elapsed fires on a thread-pool thread, so the form is reached through Invoke.
            // Because AutoReset defaults to true, this repeats every 20 minutes until StopTimer,
            // but it acts only while a remote session is connected.
            if (m_RemoteSessionState == MainForm.ConnectionState.Connected && !m_MainForm.Disposing)
            {
                m_MainForm.Invoke((MethodInvoker)delegate()
                {
                    m_MainForm.TimeoutReached();
                });
            }
        }
        /// <summary>
        /// Start the agent running in a separate process, invoking 
        /// the agent service executable, and setting the global
        /// object to reference it
        /// </summary>
        public void StartAgent()
        {
            Cursor.Current = Cursors.WaitCursor;
            m_AgentProcess.StartInfo.FileName = m_MainForm.ApplicationPath + "\\Connector\\EKernel.exe";
            // With UseShellExecute set to true, WindowStyle Hidden is what hides the window.
            // CreateNoWindow only takes effect when UseShellExecute is false.
            m_AgentProcess.StartInfo.UseShellExecute = true;
            m_AgentProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            m_AgentProcess.StartInfo.CreateNoWindow = true;
            m_AgentProcess.StartInfo.WorkingDirectory = m_MainForm.ApplicationPath + "\\Connector";
            // Log the variables in the process start info
            m_Logger.Log("Attempting to start Agent at " + m_AgentProcess.StartInfo.FileName);
            try
            {
                m_AgentProcess.Start();
                m_Logger.Log("Agent started successfully...");
            }
            catch (Exception e)
            {
                m_Logger.Log("Failed to start Agent", e, Logger.LogType.ERROR);
            }
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Stop the agent gracefully allowing it to complete it's
        /// housekeeping operations
        /// </summary>
        public void StopAgent()
        {
            m_Logger.Log("Stopping Agent...");
            Cursor.Current = Cursors.WaitCursor;
            // Shutdown nicely
            try
            {
                // Shutdown StopAgent
                m_WebService.Shutdown(AxedaWebServices.ShutdownMode.StopAgent);
                // This has no timeout, so the worker thread blocks until EKernel exits. If
                // Shutdown throws, the wait is skipped, and both states below are still forced to
                // Disconnected.
                m_AgentProcess.WaitForExit();
                m_Logger.Log("Agent stopped successfully...");
            }
            catch (Exception e)
            {
                m_Logger.Log("Failed to stop Agent", e, Logger.LogType.ERROR);
            }
            m_EnterpriseState = MainForm.ConnectionState.Disconnected;
            m_RemoteSessionState = MainForm.ConnectionState.Disconnected;
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Set the desktop server to one of the server control states
        /// by executing the modify method in a separate thread, stopping
        /// the GUI focus
        /// </summary>
        /// <param name="controlState"></param>
        public void SetDesktopServerControl(MainForm.DesktopServerControlState controlState)
        {
            m_Logger.Log("SetDesktopServerControl() called...", Logger.LogType.DEBUG);
            // The control change runs on its own thread so the GUI thread stays responsive.
            // ModifyDesktopServerControl therefore reaches the form only through Invoke.
            Thread threadCallingKernel = new Thread(new ParameterizedThreadStart(ModifyDesktopServerControl));
            threadCallingKernel.Start(controlState);
        }
        /// <summary>
        /// Modify the desktop server control state by invoking
        /// the ADS library method - disable the GUI control
        /// while this method is running
        /// </summary>
        /// <param name="data"></param>
        protected void ModifyDesktopServerControl(object data)
        {
            MainForm.DesktopServerControlState controlState = (MainForm.DesktopServerControlState)data;
            if (!m_MainForm.IsClosing)
            {
                m_MainForm.Invoke((MethodInvoker)delegate()
                {
                    m_MainForm.AllowButton.Enabled = false;
                    m_MainForm.TerminateButton.Enabled = false;
                    m_MainForm.ResetSiteIDButton.Enabled = false;
                    m_MainForm.UninstallButton.Enabled = false;
                    m_MainForm.Cursor = Cursors.WaitCursor;
                    m_MainForm.ViewControlEnabled = false;
                    m_MainForm.ViewEnabled = false;
                });
            }
            // m_ADS is null before DoWork creates it and after shutdown, and in that case the
            // control state is left unchanged. The worker may null it meanwhile, so it is read once.
            VNCServer ads = m_ADS;
            if (ads != null)
            {
                ads.SetControlState(controlState);
            }
            if (!m_MainForm.IsClosing)
            {
                m_MainForm.Invoke((MethodInvoker)delegate()
                {
                    m_MainForm.AllowButton.Enabled = false;
                    // After a control change, Terminate is the only button re-enabled. Allow,
                    // Reset Site ID and Uninstall stay disabled until the worker shuts down.
                    m_MainForm.TerminateButton.Enabled = true;
                    m_MainForm.ResetSiteIDButton.Enabled = false;
                    m_MainForm.UninstallButton.Enabled = false;
                    m_MainForm.Cursor = Cursors.Default;
                    m_MainForm.ViewControlEnabled = true;
                    m_MainForm.ViewEnabled = true;
                });
            }
        }
        /// <summary>
        /// Modify the license file to include a editable site id field
        /// </summary>
        protected void ModifyLicense()
        {
            m_Logger.Log("ModifyLicense() called...", Logger.LogType.DEBUG);
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(m_MainForm.ApplicationPath + "\\" + m_ELicenseFilePath);
            }
            catch (Exception e)
            {
                m_Logger.Log("Failed to load ELicense.xml, unable to set SiteID", e, Logger.LogType.FATAL);
            }
            try
            {
                XmlElement elemRoot = doc.DocumentElement;

                XmlNodeList nodes = elemRoot.ChildNodes;
                // The site ID goes into the fourth child of the licence root (index 3), wrapped in
                // literal double quotes, so an ID of 1234 is stored as "1234" with the quotes. If
                // the root has fewer than four children, or the load above failed and
                // DocumentElement is null, the exception lands here and the method returns without
                // saving.
                nodes[3].InnerText = "\"" + m_MainForm.GetSiteID() + "\"";
            }
            catch (Exception)
            {
                //Failed, license does not exist, leave it 
                return;
            }
            try
            {
                doc.Save(m_MainForm.ApplicationPath + "\\" + m_ELicenseFilePath);
            }
            catch (Exception e)
            {
                m_Logger.Log("Failed to save ELicense.xml, unable to set SiteID", e, Logger.LogType.FATAL);
            }
        }
        /// <summary>
        /// Cleanup the background thread and the GUI state
        /// </summary>
        protected void Cleanup()
        {
            // The worker has stopped the agent, so the panel shows its final states
            if (!m_MainForm.IsClosing)
            {
                m_MainForm.UpdateStatusPanel();
            }
        }
        /// <summary>
        /// Background worker completed, ancillary tasks,
        /// update the GUI - set shutdown event allowing 
        /// the agent to safely close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void m_BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This runs after DoWork returns, whether it broke out on cancellation or threw. The
            // event may already be set by the cancel path.
            m_ShutdownEvent.Set();
            // Reset all of the settings off the main form, stop
            // any active calls and update the main windows	    
            Cleanup();
            m_MainForm.StatusMessage = "Waiting to Connect...";
            m_Logger.Log("Background thread ended...", Logger.LogType.DEBUG);
        }
        /// <summary>
        /// Backgroun worker progress, update the status
        /// of the GUI when a tick is generated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void m_BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            m_MainForm.UpdateStatusPanel();
        }
        /// <summary>
        /// Background worker thread managing the agent operation
        /// This is a blocking function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void m_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_Logger.Log("Background thread started...", Logger.LogType.DEBUG);
            if (!m_MainForm.IsClosing)
            {
                m_MainForm.Invoke((MethodInvoker)delegate()
                {
                    m_MainForm.AllowButton.Enabled = false;
                    m_MainForm.TerminateButton.Enabled = false;
                    m_MainForm.Cursor = Cursors.WaitCursor;
                    m_MainForm.ViewControlEnabled = false;
                    m_MainForm.ViewEnabled = false;
                });
            }
            BackgroundWorker worker = sender as BackgroundWorker;
            // This worker starts the ADS server thread, to increase 
            // the speed of the GUI update
            m_ADS = new VNCServer(m_MainForm);
            StartTimer();
            // This runs the agent as a separate process
            StartAgent();
            DeviceIdentification id = null;
            // Announce presence, wait for agent to start
            Thread.Sleep(3000);
            if (!m_MainForm.IsClosing)
            {
                m_MainForm.Invoke((MethodInvoker)delegate()
                {
                    m_MainForm.Cursor = Cursors.Default;
                    m_MainForm.TerminateButton.Enabled = true;
                    m_MainForm.ViewEnabled = true;
                    m_MainForm.ViewControlEnabled = true;
                });
            }
            try
            {
                // From here on, id is passed to every data item call, so all status polling
                // depends on a device id lookup succeeding.
                DeviceIdentification[] devices = m_WebService.GetDeviceIds();
                // Only the first device is used. An empty array throws here and leaves id null, and
                // the poll below looks it up again until the agent answers.
                id = devices[0];
                m_MainForm.StatusMessage = "";
            }
            catch (Exception e2)
            {
                //Do nothing - this may not be a critical error
                m_Logger.Log("Failed to get DeviceID from Agent via Web Services...", e2, Logger.LogType.WARN);
            }
            while (true)
            {
                // Perform a break if cancel has been pressed
                if (worker.CancellationPending == true)
                {
                    // Invoke can still fail if the form starts closing after the IsClosing check.
                    // The failure is swallowed so the shutdown steps below still run.
                    try
                    {
                        if (!m_MainForm.IsClosing)
                        {
                            m_MainForm.Invoke((MethodInvoker)delegate()
                            {
                                m_MainForm.AllowButton.Enabled = false;
                                m_MainForm.TerminateButton.Enabled = false;
                                m_MainForm.ResetSiteIDButton.Enabled = false;
                                m_MainForm.UninstallButton.Enabled = false;
                                m_MainForm.Cursor = Cursors.WaitCursor;
                                m_MainForm.ViewControlEnabled = false;
                                m_MainForm.ViewEnabled = false;
                            });
                        }
                    }
                    catch (System.Exception)
                    { }
                    try
                    {
                        // Try to clean up and shutdown the ADS server
                        DataitemValue SESSIONINPROGRESS = m_WebService.GetDataitem("RemoteSessionInProgress", id);
                        DataitemValue STOPSESSIONS = m_WebService.GetDataitem("StopRemoteSessions", id);
                        DataitemValue NEEDHELP = m_WebService.GetDataitem("NeedHelp", id);

                        // NeedHelp is always cleared. StopRemoteSessions is raised only when a
                        // session is in progress, and that path waits 7 s instead of 3 s so the
                        // session can close before the agent is stopped.
                        NEEDHELP.value = "0";
                        NEEDHELP.timestamp = DateTime.Now;
                        m_WebService.SetDataitem(NEEDHELP, id);
                        if (SESSIONINPROGRESS.value == "1")
                        {
                            STOPSESSIONS.value = "1";
                            STOPSESSIONS.timestamp = DateTime.Now;
                            m_WebService.SetDataitem(STOPSESSIONS, id);
                            // Delay to disconnect
                            Thread.Sleep(7000);
                        }
                        else
                        {
                            // Delay to disconnect, reconnect
                            Thread.Sleep(3000);
                        }
                    }
                    catch (Exception e3)
                    {
                        m_Logger.Log("Unable to communicate via web services during shutdown", e3, Logger.LogType.ERROR);
                    }
                    // Clean up memory first
                    m_ADS.Dispose();
                    m_ADS = null;
                    StopTimer();
                    StopAgent();
                    try
                    {
                        if (!m_MainForm.IsClosing)
                        {
                            m_MainForm.Invoke((MethodInvoker)delegate()
                            {
                                m_MainForm.AllowButton.Enabled = true;
                                m_MainForm.TerminateButton.Enabled = false;
                                m_MainForm.ResetSiteIDButton.Enabled = true;
                                m_MainForm.UninstallButton.Enabled = true;
                                m_MainForm.Cursor = Cursors.Default;
                                // The choices act on a running agent only, so they are disabled with it
                                m_MainForm.ViewControlEnabled = false;
                                m_MainForm.ViewEnabled = false;
                            });
                        }
                    }
                    catch (System.Exception)
                    { }
                    m_ShutdownEvent.Set();
                    // Marking the result as cancelled makes RunWorkerCompletedEventArgs.Cancelled
                    // true in the completion handler.
                    e.Cancel = true;
                    break;
                }
                // Check for agent status
                try
                {
                    // The agent may not have answered the lookup above yet
                    if (id == null)
                    {
                        id = m_WebService.GetDeviceIds()[0];
                    }
                    // Check for connect to EnterpriseOnline on the enterprise server = false, disconnect = true
                    DataitemValue ENTERPRISE = m_WebService.GetDataitem("EnterpriseOnline", id);
                    // Check for remote company open to access (desktop server) = true
                    DataitemValue SESSIONINPROGRESS = m_WebService.GetDataitem("RemoteSessionInProgress", id);


                    // Any value other than "0" counts as connected, including a null value.
                    if (ENTERPRISE.value == "0")
                    {
                        m_EnterpriseState = MainForm.ConnectionState.Disconnected;
                    }
                    else
                    {
                        m_EnterpriseState = MainForm.ConnectionState.Connected;
                    }
                    if (SESSIONINPROGRESS.value == "0")
                    {
                        m_RemoteSessionState = MainForm.ConnectionState.Disconnected;
                    }
                    else
                    {
                        m_RemoteSessionState = MainForm.ConnectionState.Connected;
                    }
                    // Update the status label messages depending on the 
                    // connection state
                    if (m_EnterpriseState == MainForm.ConnectionState.Disconnected && m_RemoteSessionState == MainForm.ConnectionState.Disconnected)
                    {
                        m_MainForm.StatusMessage = "";
                    }
                    if (m_EnterpriseState == MainForm.ConnectionState.Connected && m_RemoteSessionState == MainForm.ConnectionState.Disconnected)
                    {
                        m_MainForm.StatusMessage = "";
                    }
                    if (m_EnterpriseState == MainForm.ConnectionState.Disconnected && m_RemoteSessionState == MainForm.ConnectionState.Connected)
                    {
                        m_MainForm.StatusMessage = "Trying to communicate with helpdesk-hub.example...";
                    }
                    // The idle timer only needs to run while a remote session is open, so it is
                    // stopped as soon as a poll shows no session.
                    if (m_RemoteSessionState == MainForm.ConnectionState.Disconnected)
                    {
                        if (m_Timer.Enabled == true)
                        {
                            StopTimer();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure in the poll marks both states as Error, including a missing
                    // device id or an agent that is not yet answering.
                    m_EnterpriseState = MainForm.ConnectionState.Error;
                    m_RemoteSessionState = MainForm.ConnectionState.Error;
                    m_MainForm.StatusMessage = "Unable to communicate with helpdesk-hub.example...";
                }
                // Wait for the delay
                Thread.Sleep(500);
                // ProgressChanged is raised through the synchronization context captured when
                // RunWorkerAsync was called, not on this worker thread. The progress value carries
                // nothing; only the tick matters, because it triggers UpdateStatusPanel.
                worker.ReportProgress(0);
            }
        }
    }
}
