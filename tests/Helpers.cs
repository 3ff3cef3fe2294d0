/*
 * Shared plumbing for the tests: fresh temp directories, build outputs started under mono,
 * commands run for their output, polling a condition, and a form hosted on its own STA thread with
 * a message loop. Show and Close work as a pair: Show returns that thread once the form is shown,
 * and Close marshals the form's Close onto it and then joins it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

static class Helpers
{
    /// <summary>
    /// The directory of the test assembly; Mono looks for the programs under test here, and other
    /// tests read data files from it.
    /// </summary>
    public static string BinDir => Path.GetDirectoryName(typeof(Helpers).Assembly.Location);

    public static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "arctest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Starts a program of the build's output under mono, in dir.</summary>
    public static Process Mono(string dir, string exe, params string[] args)
    {
        var psi = new ProcessStartInfo("mono") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.Arguments = "\"" + Path.Combine(BinDir, exe) + "\"";
        // Each argument is wrapped in double quotes, so an argument containing spaces stays a
        // single argument.
        foreach (string a in args) psi.Arguments += " \"" + a + "\"";
        return Process.Start(psi);
    }

    /// <summary>Runs a command and returns its standard output.</summary>
    public static string Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        // Output is read to its end before WaitForExit, so a child that fills the pipe is not left
        // blocked on it.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>
    /// The condition is checked at least once, even with seconds at 0, and then every 100 ms; the
    /// result is false only when the time is up and the condition still fails.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Thread.Sleep(100);
        }
        return true;
    }

    /// <summary>Runs form on a thread of its own with a message loop; returns once it is shown.</summary>
    public static Thread Show(Func<Form> create, out Form form)
    {
        Form made = null;
        var shown = new ManualResetEvent(false);
        var t = new Thread(() =>
        {
            made = create();
            made.Shown += (s, e) => shown.Set();
            Application.Run(made);
        });
        // Windows Forms needs an STA thread to run the message loop.
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // Waits at most 20 seconds; if the form was not shown by then, form gets whatever the
        // thread has assigned so far, possibly null, which is why ArcTests checks it before
        // closing.
        shown.WaitOne(20000);
        form = made;
        return t;
    }

    public static void Close(Form form, Thread t)
    {
        // Close must run on the form's own thread, so it goes through Invoke; Application.Run then
        // returns and the thread ends, which Join waits up to 10 seconds for.
        form.Invoke((Action)form.Close);
        t.Join(10000);
    }
}
