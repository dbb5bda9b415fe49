/*
 * Each test drives MainForm through its buttons and reads back the enabled controls and labels
 * with Describe. Until polls a condition while pumping the window's messages, so the form's
 * handlers and timers keep running on the test thread. Items reads and sets the agent's key=value
 * items over HTTP. Private fields and methods are reached by reflection, and modal dialogs are
 * answered by a timer armed before the click that opens them. Parallel runs are turned off because
 * every test shares Settings.Default, the registry key, the agent's port and the Connector folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ClinicalHelpdeskConnector;
using ClinicalHelpdeskConnector.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test drives the main window as a user does, with the agent's stand-in from
// bin/Connector, and pumps the window's messages while it waits
public class MainFormTests
{
    /// <summary>
    /// Describe's text for an idle window: only Allow, Reset Site ID and Uninstall are enabled, and
    /// both state labels read Disconnected.
    /// </summary>
    const string Stopped = "Allow, Reset Site ID, Uninstall; Helpdesk: Disconnected; Remote session: Disconnected; Waiting to Connect...";
    const string ControlState = "HKEY_CURRENT_USER\\Software\\ClinicalHelpdeskConnector\\ADS";

    /// <summary>
    /// Lists the texts of the enabled controls in a fixed order, joined by ", ", then appends the
    /// three label texts, each after "; ".
    /// </summary>
    static string Describe(MainForm form)
    {
        Control[] controls = { form.AllowButton, form.TerminateButton, form.ResetSiteIDButton, form.UninstallButton, form.ViewRadioButton, form.ViewControlRadioButton };
        return string.Join(", ", controls.Where(c => c.Enabled).Select(c => c.Text)) + "; "
            + form.EnterpriseStateLabel.Text + "; " + form.RemoteSessionStateLabel.Text + "; " + form.StatusLabel.Text;
    }

    /// <summary>
    /// Fails the test after 30 seconds; each pass pumps messages with DoEvents, then sleeps 20 ms
    /// so the loop does not spin.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    // The stand-in's data items, after setting those in the query; null while no agent answers
    static Dictionary<string, string> Items(string query = "")
    {
        try
        {
            // Each line "key=value" becomes one entry and empty lines are dropped. For example,
            // "NeedHelp=1\nStopRemoteSessions=0\n" gives two entries.
            return new WebClient().DownloadString("http://127.0.0.1:8084/" + query).Split('\n')
                .Where(line => line != "").ToDictionary(line => line.Split('=')[0], line => line.Split('=')[1]);
        }
        catch (WebException)
        {
            // Nothing listening raises WebException, so null is how the tests tell that the agent
            // has gone.
            return null;
        }
    }

    static object Field(object owner, string name)
    {
        // Reads a private instance field by name; a wrong name makes GetField return null and the
        // call throw.
        return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static Agent AgentOf(MainForm form)
    {
        return (Agent)Field(form, "m_Agent");
    }

    // Answers the next dialog: fills its text box and clicks the button for the result
    static void Answer(string text, DialogResult result)
    {
        // The timer must be armed before the click, because the click blocks in the dialog's modal
        // loop. That loop still delivers these ticks, and every 200 ms the timer looks for any
        // open form other than MainForm.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (sender, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm));
            if (dialog != null)
            {
                timer.Stop();
                foreach (TextBox box in dialog.Controls.OfType<TextBox>())
                {
                    box.Text = text;
                }
                // Matches a button by its DialogResult, or by its text without the access-key
                // ampersand: "&Yes" becomes "Yes", which equals DialogResult.Yes.ToString().
                dialog.Controls.OfType<Button>().First(b => b.DialogResult == result || b.Text.Replace("&", "") == result.ToString()).PerformClick();
            }
        };
        timer.Start();
    }

    static MainForm Open(string siteID)
    {
        // The site ID is written to the shared settings before the form is built, so each test
        // starts from its own value.
        Settings.Default.SiteID = siteID;
        MainForm form = new MainForm();
        form.Show();
        return form;
    }

    static MainForm Allow(string siteID)
    {
        MainForm form = Open(siteID);
        form.AllowButton.PerformClick();
        // Waits for both the Terminate button and the agent's HTTP answer, so callers can set
        // items at once.
        Until(() => form.TerminateButton.Enabled && Items() != null);
        return form;
    }

    static void Terminate(MainForm form)
    {
        form.TerminateButton.PerformClick();
        Until(() => Describe(form) == Stopped);
        form.Dispose();
    }

    static string License(MainForm form)
    {
        XmlDocument license = new XmlDocument();
        license.Load(Path.Combine(form.ApplicationPath, "Connector", "ELicense.xml"));
        // Returns the inner text of the root's fourth child node, which the tests compare with the
        // site ID in quotes.
        return license.DocumentElement.ChildNodes[3].InnerText;
    }

    [Fact]
    public void StartOpensTheWindowStopped()
    {
        string state = null;
        EventHandler idle = null;
        // The handler unhooks itself first so it runs only once. Closing the form ends the message
        // loop that EntryPoint started, which lets Invoke return.
        idle = (sender, e) =>
        {
            Application.Idle -= idle;
            MainForm form = Application.OpenForms.OfType<MainForm>().Last();
            state = Describe(form);
            form.Close();
        };
        Application.Idle += idle;
        typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
        Assert.Equal(Stopped, state);
    }

    [Fact]
    public void AllowFollowsTheHelpdeskAndTerminateStopsTheSession()
    {
        MainForm form = Allow("4711");
        Assert.Equal("\"4711\"", License(form));
        // Setting these items makes the agent report an online helpdesk and a running remote
        // session, which the labels must follow.
        Items("?EnterpriseOnline=1&RemoteSessionInProgress=1&NeedHelp=1");
        Until(() => form.EnterpriseStateLabel.Text == "Helpdesk: Connected" && form.RemoteSessionStateLabel.Text == "Remote session: Connected");
        // The process is captured now so that its exit can be checked after the stop.
        Process agent = (Process)Field(AgentOf(form), "m_AgentProcess");
        form.TerminateButton.PerformClick();
        Dictionary<string, string> items = null;
        // With a session running, Terminate must ask the agent to stop remote sessions and also
        // clear NeedHelp and RemoteSessionInProgress.
        Until(() => (items = Items()) != null && items["StopRemoteSessions"] == "1");
        Assert.Equal("0", items["NeedHelp"]);
        Assert.Equal("0", items["RemoteSessionInProgress"]);
        Until(() => Describe(form) == Stopped);
        Assert.True(agent.HasExited);
        Assert.Contains("Agent: Agent stopped successfully...", File.ReadAllText(Path.Combine(form.ApplicationPath, "LORVIRA.log")));
        form.Dispose();
    }

    [Fact]
    public void TerminateWithoutSessionClearsNeedHelpOnly()
    {
        MainForm form = Allow("4711");
        Items("?NeedHelp=1");
        form.TerminateButton.PerformClick();
        List<Dictionary<string, string>> seen = new List<Dictionary<string, string>>();
        // Every snapshot is kept until the agent stops answering, so a short-lived NeedHelp=0 is
        // still seen.
        Until(() =>
        {
            Dictionary<string, string> items = Items();
            if (items != null)
            {
                seen.Add(items);
            }
            return items == null;
        });
        Assert.Contains(seen, seenItems => seenItems["NeedHelp"] == "0");
        Assert.DoesNotContain(seen, seenItems => seenItems["StopRemoteSessions"] == "1");
        Terminate(form);
    }

    [Fact]
    public void NoAgentAnsweringShowsErrorUntilItAnswers()
    {
        MainForm form = Open("4711");
        string kernel = Path.Combine(form.ApplicationPath, "Connector", "EKernel.exe");
        // With EKernel.exe moved away, Allow ends in the error state, with Terminate and both
        // radio buttons enabled.
        File.Move(kernel, kernel + ".away");
        try
        {
            form.AllowButton.PerformClick();
            Until(() => Describe(form) == "Terminate, View only, View and control; Helpdesk: Error; Remote session: Error; Unable to communicate with helpdesk-hub.example...");
        }
        finally
        {
            // Restored in finally, so later tests find the executable even if the wait times out.
            File.Move(kernel + ".away", kernel);
        }
        // The agent answers only after the first lookup of its device
        Process.Start(kernel);
        Until(() => Describe(form) == "Terminate, View only, View and control; Helpdesk: Disconnected; Remote session: Disconnected; ");
        Terminate(form);
    }

    [Fact]
    public void TimeLimitEndsAConnectedSession()
    {
        MainForm form = Allow("4711");
        Items("?RemoteSessionInProgress=1");
        Until(() => form.RemoteSessionStateLabel.Text == "Remote session: Connected");
        Agent agent = AgentOf(form);
        // Calls TimerTimeout with a null sender and null arguments on a pool thread. This thread
        // stays free to pump messages in the Until that follows.
        Task.Run(() => typeof(Agent).GetMethod("TimerTimeout", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(agent, new object[] { null, null }));
        Until(() => Items()?["StopRemoteSessions"] == "1");
        Until(() => Describe(form) == Stopped);
        form.Dispose();
    }

    [Fact]
    public void ClosingWhileHelpingLeavesNoAgent()
    {
        MainForm form = Allow("4711");
        Process agent = (Process)Field(AgentOf(form), "m_AgentProcess");
        form.Close();
        // Checked at once, without waiting: Close must already have ended the agent process and
        // its HTTP endpoint.
        Assert.True(agent.HasExited);
        Assert.Null(Items());
    }

    [Fact]
    public void ViewAndControlGoesToTheDesktopServer()
    {
        // Cleared first, so "ViewControl" can only come from choosing view and control.
        Registry.SetValue(ControlState, "ControlState", "");
        MainForm form = Allow("4711");
        Process server = (Process)Field(AgentOf(form).ADS, "m_ServerProcess");
        Assert.False(server.HasExited);
        form.ViewControlRadioButton.Checked = true;
        Until(() => (string)Registry.GetValue(ControlState, "ControlState", null) == "ViewControl" && form.TerminateButton.Enabled);
        Terminate(form);
        Assert.True(server.HasExited);
    }

    [Fact]
    public void SiteIdIsNeededAndReset()
    {
        MainForm form = Open("");
        // An empty site ID with OK leaves the site ID empty, so Allow creates no agent and shows
        // the message instead.
        Answer("", DialogResult.OK);
        form.AllowButton.PerformClick();
        Assert.Null(AgentOf(form));
        Assert.Equal("A site ID is needed to allow the helpdesk...", form.StatusLabel.Text);
        Answer("0815", DialogResult.OK);
        form.ResetSiteIDButton.PerformClick();
        // Cancel on the second reset keeps "0815", as the license then shows.
        Answer("", DialogResult.Cancel);
        form.ResetSiteIDButton.PerformClick();
        form.AllowButton.PerformClick();
        Assert.Equal("\"0815\"", License(form));
        Until(() => form.TerminateButton.Enabled);
        Terminate(form);
    }

    [Fact]
    public void UninstallAsksFirst()
    {
        // A Windows Installer that notes what it is asked for
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "msiexec")).FullName;
        string asked = Path.Combine(folder, "asked");
        File.Delete(asked);
        // Writes a shell script named msiexec.exe that appends its arguments to the "asked" file.
        // The ':' in PATH and the call to chmod need a Unix-like host.
        File.WriteAllText(Path.Combine(folder, "msiexec.exe"), "#!/bin/sh\necho \"$@\" >> " + asked + "\n");
        Process.Start("chmod", "+x " + Path.Combine(folder, "msiexec.exe")).WaitForExit();
        Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        MainForm form = Open("4711");
        // No leaves the window open. Yes runs msiexec with /x and the product code, and disposes
        // the form.
        Answer("", DialogResult.No);
        form.UninstallButton.PerformClick();
        Assert.True(form.Visible);
        Answer("", DialogResult.Yes);
        form.UninstallButton.PerformClick();
        Until(() => File.Exists(asked));
        Assert.Equal("/x " + Settings.Default.ProductCode + "\n", File.ReadAllText(asked));
        Assert.True(form.IsDisposed);
    }
}
