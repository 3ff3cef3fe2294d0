using System.Drawing;
using System.Windows.Forms;
using screen;
using screenSet;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void ScreensetSwitchesAndEndsAtOnceWithTwoScreens()
    {
        // the tests run on an X server with two screens
        var start = System.DateTime.Now;
        var s = new Screenset(5, 0);
        Assert.True((System.DateTime.Now - start).TotalSeconds < 4);
        Assert.Equal(2, s.screenConnected.Length);
        Assert.Equal(2, new Screenset(5, 2).screenConnected.Length);
    }

    [Fact]
    public void ScreenFormOpensBorderlessAndZoomsAndPansItsDesk()
    {
        var bm = new Bitmap(8, 8);
        var t = Helpers.Show(() => new screenForm(Color.Black, new RectangleF(0, 0, 200, 100), 2, 0, bm), out Form shown);
        var f = (screenForm)shown;
        try
        {
            f.Invoke((System.Action)(() =>
            {
                Assert.Equal(FormBorderStyle.None, f.FormBorderStyle);
                Assert.True(f.TopMost);
                Assert.Equal(f.ClientSize, f.pbMain.Size);
            }));
            Assert.Same(bm, f.Image);
            f.zoom(10);
            Assert.Equal(new RectangleF(10, 5, 180, 90), f.Desk);
            f.moveLR(-4);
            f.moveUD(3);
            Assert.Equal(new RectangleF(6, 8, 180, 90), f.Desk);
        }
        finally
        {
            Helpers.Close(f, t);
        }
        var plain = new screenForm();
        Assert.Equal(RectangleF.Empty, plain.Desk);
        Assert.Equal(1.0, plain.Scala);
    }
}
