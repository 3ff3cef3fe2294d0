/*
 * Drives Arc.exe under mono, alongside a MainFormgs built inside the test process, and counts
 * their visible windows through xdotool to check what a start does when another instance exists. A
 * later start given an argument hands it over to the instance listening on the named port and
 * exits. A later start without one shows a dialog and waits for it to be dismissed. With console
 * commands turned off, a second window opens. Each test writes its own arc.param into a fresh
 * directory and kills the processes it started in a finally block.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlveRa_Vect;
using Arc;
using Xunit;

public class ArcTests
{
    /// <summary>
    /// Returns the window ids xdotool prints, one per line, for visible windows whose title matches
    /// the pattern; callers anchor it with ^ and $ so that "Arc" does not also match "Arc - debug
    /// mode".
    /// </summary>
    static string[] Windows(string name) =>
        Helpers.Run("xdotool", "search --onlyvisible --name \"" + name + "\"").Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// The param text is a bare tag fragment saved as arc.param in the directory that Helpers.Mono
    /// makes the program's working directory.
    /// </summary>
    static string ArcDir(string param)
    {
        string dir = Helpers.NewDir();
        File.WriteAllText(Path.Combine(dir, "arc.param"), param);
        return dir;
    }

    [Fact]
    public void FirstStartOpensTheWindowAndLaterStartsHandTheirArgumentToIt()
    {
        string dir = ArcDir("<numerolayer>4</numerolayer>");
        var first = Helpers.Mono(dir, "Arc.exe", "-port 12076");
        Form form = null;
        Thread t = null;
        try
        {
            Assert.True(Helpers.WaitFor(() => Windows("^Arc$").Length == 1));
            // This form runs on its own thread inside the test process and is built with port
            // 12077, so later starts given -port 12077 reach it; its parametri and listMessaggi
            // can then be inspected directly.
            t = Helpers.Show(() => new MainFormgs(TipoUtente.singlefilegestionale, Path.Combine(dir, "arc.param"), 12077, false), out form);
            Assert.Equal(4, ((MainFormgs)form).parametri.dxfConfigOutput.numerolayer);

            var second = Helpers.Mono(dir, "Arc.exe", "-port 12077", "somecommand");
            Assert.True(second.WaitForExit(20000));
            var list = ((MainFormgs)form).listMessaggi;
            // The list is read on the form's thread through Invoke, and WaitFor polls because the
            // message arrives only after the second process has delivered it.
            Assert.True(Helpers.WaitFor(() => (bool)form.Invoke((System.Func<bool>)(() => list.Items.Contains("somecommand")))));
            // the switch and its number may also come as two arguments
            Assert.True(Helpers.Mono(dir, "Arc.exe", "othercommand", "-port", "12077").WaitForExit(20000));
            Assert.True(Helpers.WaitFor(() => (bool)form.Invoke((System.Func<bool>)(() => list.Items.Contains("othercommand")))));
            // the first window listens on the port it was started with
            using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", 12076)) { }

            // without an argument the later start shows "application already running" and exits
            var third = Helpers.Mono(dir, "Arc.exe");
            Assert.True(Helpers.WaitFor(() => Windows("^OK$").Length == 1));
            Assert.False(third.HasExited);
            Helpers.Run("xdotool", "mousemove --window " + Windows("^OK$")[0] + " 5 5 click 1");
            Assert.True(third.WaitForExit(10000));
            // The two windows are the external first instance and the in-process form; the third
            // start, now gone, left no Arc window of its own.
            Assert.Equal(2, Windows("^Arc$").Length);
        }
        finally
        {
            // form stays null if Show timed out, so it is closed only when it was made; the
            // external process is killed rather than asked to close.
            if (form != null) Helpers.Close(form, t);
            first.Kill();
            first.WaitForExit();
        }
    }

    [Fact]
    public void WithoutConsoleCommandsASecondWindowOpensAndDebugModeIsShown()
    {
        string dir = ArcDir("<allowconsolecommand>false</allowconsolecommand>");
        var first = Helpers.Mono(dir, "Arc.exe");
        var second = Helpers.Mono(dir, "Arc.exe", "-debugmode");
        try
        {
            Assert.True(Helpers.WaitFor(() => Windows("^Arc$").Length == 1 && Windows("^Arc - debug mode$").Length == 1));
        }
        finally
        {
            first.Kill();
            second.Kill();
            first.WaitForExit();
            second.WaitForExit();
        }
    }
}
