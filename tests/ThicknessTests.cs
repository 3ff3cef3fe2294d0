/*
 * These tests check thicknessSensor against a virtual serial port created by the gauge helper,
 * which replays the readings it is given. Each test runs in a new working directory so the
 * sensor's parameter file starts absent. Dispose restores the directory and stops the gauge.
 */
using System;
using System.Diagnostics;
using System.IO;
using thickness;
using Xunit;

public class ThicknessTests : IDisposable
{
    const string Port = "/dev/ttyUSB9";
    Process gauge;
    readonly string cwd = Environment.CurrentDirectory;

    public ThicknessTests()
    {
        // thicknessSensor.param is read from and written to the working directory
        Environment.CurrentDirectory = Helpers.NewDir();
    }

    void Gauge(params string[] readings)
    {
        // The gauge takes the port path followed by the readings, and the link file shows when the
        // port is ready.
        gauge = Process.Start(new ProcessStartInfo(Path.Combine(Helpers.BinDir, "gauge"), Port + " " + string.Join(" ", readings)) { UseShellExecute = false });
        Assert.True(Helpers.WaitFor(() => File.Exists(Port)));
    }

    public void Dispose()
    {
        // The directory is restored first so later tests are not left in the temporary one.
        Environment.CurrentDirectory = cwd;
        if (gauge != null)
        {
            // a terminated socat removes its link
            Helpers.Run("kill", gauge.Id.ToString());
            gauge.WaitForExit();
        }
    }

    [Fact]
    public void ReadingGivesDeltaAndMillimetresAndSetsTheZero()
    {
        Gauge("2.50");
        var s = new thicknessSensor(Port);
        Assert.True(s.Com_connect);
        // Without a parameter file, Kmm starts at 100.3.
        Assert.Equal(100.3f, s.Kmm);
        Assert.Equal("2.50", s.readValueOnPort());
        Assert.Equal(2.5f, s.Delta);
        // Valuemm is Delta times Kmm: 2.5 * 100.3.
        Assert.Equal(2.5f * 100.3f, s.Valuemm);

        // The zero takes the last reading, 2.5, so the next reading of 2.50 gives a delta of 0.
        s.setZeroThicknessValue("");
        Assert.Equal(2.5f, s.ZeroValue);
        s.readValueOnPort();
        Assert.Equal(0f, s.Delta);
        s.Close();
        // After Close, a read throws instead of returning a value.
        Assert.Throws<InvalidOperationException>(() => s.readValueOnPort());
    }

    [Fact]
    public void SavedSettingsReadBack()
    {
        var s = new thicknessSensor("/dev/ttyUSB98");
        Assert.Equal(0f, s.ZeroValue);
        // saveparam stores Kmm, the zero and the port name. A sensor built with an empty port name
        // then reads all three back.
        s.saveparam(2f, 0.5f);
        var t = new thicknessSensor("");
        Assert.Equal(2f, t.Kmm);
        Assert.Equal(0.5f, t.ZeroValue);
        Assert.Equal("/dev/ttyUSB98", t.Com_port_name);
    }

    [Fact]
    public void AnUnlistedPortDoesNotConnectAndTheGaugeIsListed()
    {
        Gauge("1.00");
        // getListSerial includes the gauge's link.
        Assert.Contains(Port, thicknessSensor.getListSerial());
        var s = new thicknessSensor("/dev/ttyUSB98");
        Assert.False(s.Com_connect);
        // no port, no reading
        Assert.Equal("", s.readValueOnPort());
        s.Close();
    }
}
