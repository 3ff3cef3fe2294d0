/*
 * Runs the invdbcon model dialog, the exporter call and a plain query against a TdsServer.exe
 * started under mono on port 14331 and loaded from invmark.sql and its data script. xUnit builds a
 * new instance for each test, so each test starts its own server and Dispose kills it. Drive runs
 * the blocking openDialog on an STA thread, finds the opendbModForm through Application.OpenForms,
 * and makes act run on the form's thread. act must close the dialog with a button or a double
 * click, or the join fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using nvdbcon;
using Xunit;

public class NvdbconTests : IDisposable
{
    /// <summary>
    /// The port matches the server the constructor starts, and Connect Timeout keeps a failed
    /// attempt short.
    /// </summary>
    const string Connection = "Data Source=127.0.0.1,14331;Initial Catalog=invmark;User ID=sa;Password=x;Connect Timeout=5";
    readonly Process server;

    public NvdbconTests()
    {
        server = Helpers.Mono(Helpers.BinDir, "TdsServer.exe", "14331", Path.Combine(Helpers.BinDir, "invmark.sql"), Path.Combine(Helpers.BinDir, "data", "invmark-data.sql"));
        // Blocks until the server writes its first line, taken as its signal of readiness, so no
        // test connects too early.
        server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
    }

    /// <summary>
    /// OnClick and OnDoubleClick are protected members of Control, so reflection is used to raise
    /// them with EventArgs.Empty, which runs the handlers the dialog attached to the list.
    /// </summary>
    static void Raise(Control c, string handler) =>
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });

    // opens the dialog on a thread of its own, drives it with act, returns what openDialog returned
    static DialogResult Drive(invdbcon db, string filter, Action<opendbModForm> act)
    {
        DialogResult result = DialogResult.Abort;
        // openDialog blocks until the dialog closes, so it runs on its own STA thread while the
        // test thread drives the form.
        var t = new Thread(() => result = db.openDialog(filter));
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        opendbModForm form = null;
        // IsHandleCreated must be true before Invoke can marshal onto the form's thread.
        Assert.True(Helpers.WaitFor(() => (form = Application.OpenForms.OfType<opendbModForm>().FirstOrDefault()) != null && form.IsHandleCreated));
        form.Invoke((Action)(() => act(form)));
        Assert.True(t.Join(10000));
        return result;
    }

    [Fact]
    public void DialogListsModelsAndSizesAndReturnsTheChoice()
    {
        var db = new invdbcon(Connection);
        Assert.True(db.IsOpen);
        DialogResult r = Drive(db, "A*", f =>
        {
            // With filter A*, the model list holds ALFA and ARCO, in that order.
            Assert.Equal(new object[] { "ALFA", "ARCO" }, f.listMods.Items.Cast<object>().ToArray());
            f.listMods.SelectedIndex = 0;
            Raise(f.listMods, "OnClick");
            Assert.Equal(new object[] { "S", "M", "L" }, f.listBoxTaglie.Items.Cast<object>().ToArray());
            Assert.Equal("Adulto", f.labelTsetName.Text);
            f.btoSeltutte.PerformClick();
            Assert.Equal(3, f.listBoxTaglie.SelectedItems.Count);
            // After selecting all sizes with the button, the export text still reads S.
            Assert.Equal("S", f.txtElencoTaglieDAesportare.Text);
            f.btoClearSelection.PerformClick();
            Assert.Empty(f.listBoxTaglie.SelectedItems);
            Assert.Equal("", f.txtElencoTaglieDAesportare.Text);
            // btoSoloTB sets the export text to T, which is also what the second and third runs
            // return with no size picked.
            f.btoSoloTB.PerformClick();
            Assert.Equal("T", f.txtElencoTaglieDAesportare.Text);
            for (int i = 0; i < 3; i++) f.listBoxTaglie.SetSelected(i, true);
            Raise(f.listBoxTaglie, "OnClick");
            // Once the list's click is raised, the export text follows the selection: three sizes
            // give S,M,L.
            Assert.Equal("S,M,L", f.txtElencoTaglieDAesportare.Text);
            f.button1.PerformClick();
        });
        Assert.Equal(DialogResult.OK, r);
        // The dialog's choice is read back from db after openDialog has returned.
        Assert.Equal(("ALFA", "Adulto", "S,M,L"), (db.ModSelect, db.Nomeset, db.ElencoTaglie));

        r = Drive(db, "A*", f =>
        {
            f.listMods.SelectedIndex = 1;
            Raise(f.listMods, "OnClick");
            f.button1.PerformClick();
        });
        Assert.Equal(("ARCO", "Bambino", "T"), (db.ModSelect, db.Nomeset, db.ElencoTaglie));

        // a double click (its first click shows the model) confirms what the dialog shows
        r = Drive(db, "B*", f =>
        {
            f.listMods.SelectedIndex = 0;
            Raise(f.listMods, "OnClick");
            Raise(f.listMods, "OnDoubleClick");
        });
        Assert.Equal(DialogResult.OK, r);
        Assert.Equal(("BETA", "Adulto", "T"), (db.ModSelect, db.Nomeset, db.ElencoTaglie));
    }

    [Fact]
    public void AFailedConnectionOpensNoDialog()
    {
        var db = new invdbcon("Data Source=127.0.0.1,14339;Initial Catalog=invmark;User ID=sa;Password=x;Connect Timeout=2");
        Assert.False(db.IsOpen);
        // No connection was made, so openDialog returns None without showing a form.
        Assert.Equal(DialogResult.None, db.openDialog("A*"));
    }

    [Fact]
    public void GenerateFileRunsTheExporterAndCollectsItsDxfFiles()
    {
        // After a call, the newest file in dxfSpoolParam under BinDir is read as the job written
        // for that export, and FileCreated lists the dxf files found.
        var db = new invdbcon(Connection) { ExePAth = Path.Combine(Helpers.BinDir, "PXCadSpools.exe") };
        Assert.True(db.generateFile("ALFA", "S,M", "Adulto"));
        Assert.Equal(new[] { "ALFA_M.dxf", "ALFA_S.dxf" }, db.FileCreated.Select(Path.GetFileName).OrderBy(n => n).ToArray());
        string job = File.ReadAllText(Directory.GetFiles(Path.Combine(Helpers.BinDir, "dxfSpoolParam")).OrderBy(File.GetLastWriteTime).Last());
        // The job names the model on an MO line and the sizes on an SS line; carriage returns are
        // dropped so the lines compare the same on any platform.
        Assert.Contains("MO ALFA\nSS S,M\nSZ\n", job.Replace("\r", ""));

        Assert.True(db.generateFile("ALFA", "T", "Adulto"));
        // Size T gives one file named after the model alone, with no size suffix.
        Assert.Equal("ALFA.dxf", Path.GetFileName(db.FileCreated.Single()));

        // an exporter that writes nothing
        db.ExePAth = "/bin/true";
        // /bin/true exits at once, successfully, but writes no dxf; the call still returns false
        // and FileCreated is empty.
        Assert.False(db.generateFile("ALFA", "T", "Adulto"));
        Assert.Empty(db.FileCreated);
    }

    [Fact]
    public void ExecuteQueryReturnsTheTable()
    {
        var t = new invdbcon(Connection).executequery("select nombre from TSIM where idset = 2 order by nombre");
        // Row values come back as objects, in the order the query sorted them.
        Assert.Equal(new object[] { "4A", "6A" }, t.Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToArray());
    }
}
