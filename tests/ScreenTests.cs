/*
 * These tests check Screenset and screenForm on a display with two screens. A screenForm runs on
 * its own UI thread through Helpers.Show, so its properties and methods are reached through
 * Invoke. What it paints is checked by copying single pixels from the screen after zooming and
 * panning.
 */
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
        // The constructor must return within four seconds even though it is asked to switch
        // screens.
        Assert.True((System.DateTime.Now - start).TotalSeconds < 4);
        Assert.Equal(2, s.screenConnected.Length);
        Assert.Equal(2, new Screenset(5, 2).screenConnected.Length);
    }

    [Fact]
    public void ScreenFormShowsItsImageInTheDeskOnItsBackgroundAndRedrawsOnZoomAndPan()
    {
        var bm = new Bitmap(40, 24);
        using (var g = Graphics.FromImage(bm)) g.Clear(Color.Gold);
        // A black background, a 200 x 100 desk, and a 40 x 24 gold image.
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
            // Painting happens asynchronously, so the pixel is polled for up to five seconds.
            Assert.True(Helpers.WaitFor(() => Shows(f, 6, 50, Color.Gold), 5));
            // A point outside the image shows the background colour.
            Assert.True(Shows(f, 300, 50, Color.Black));
            f.Invoke((System.Action)(() => f.zoom(10)));
            // zoom(10) takes 10 off each horizontal side and 5 off each vertical one, keeping the
            // 2:1 ratio: (0, 0, 200, 100) becomes (10, 5, 180, 90).
            Assert.Equal(new RectangleF(10, 5, 180, 90), f.Desk);
            Assert.True(Helpers.WaitFor(() => Shows(f, 6, 50, Color.Black), 5));
            f.Invoke((System.Action)(() => { f.moveLR(-8); f.moveUD(3); }));
            // moveLR(-8) moves x from 10 to 2, and moveUD(3) moves y from 5 to 8.
            Assert.Equal(new RectangleF(2, 8, 180, 90), f.Desk);
            Assert.True(Helpers.WaitFor(() => Shows(f, 6, 50, Color.Gold), 5));
        }
        finally
        {
            // The form and its thread are closed even when an assertion fails.
            Helpers.Close(f, t);
        }
        // A form built without arguments has an empty desk and a scale of 1.
        var plain = new screenForm();
        Assert.Equal(RectangleF.Empty, plain.Desk);
        Assert.Equal(1.0, plain.Scala);
    }

    // the colour on screen at x, y of pbMain
    static bool Shows(screenForm f, int x, int y, Color c)
    {
        // PointToScreen must run on the form's thread, so it goes through Invoke.
        Point p = (Point)f.Invoke((System.Func<Point>)(() => f.pbMain.PointToScreen(new Point(x, y))));
        using (var b = new Bitmap(1, 1))
        {
            using (var g = Graphics.FromImage(b)) g.CopyFromScreen(p, Point.Empty, new Size(1, 1));
            return b.GetPixel(0, 0).ToArgb() == c.ToArgb();
        }
    }
}
