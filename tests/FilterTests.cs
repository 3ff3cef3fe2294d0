/*
 * Exercises the filterlab filters on small bitmaps made in memory. TwoAreas builds a 20 x 10
 * 24-bit picture with noise. Gray8 builds 8-bit grey images with a palette mapping each byte to
 * its own grey level. Bytes8 and Set8 reach the raw bytes through LockBits, because SetPixel
 * cannot be used on indexed formats. The tests cover the named-step sequence and its cluster flag,
 * in-place contrast, format conversion, median smoothing, thresholds, gamma, and how dilatation,
 * erosion and the median treat image borders.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using filter;
using Xunit;

public class FilterTests
{
    // dark left half, light right half, with a few noise pixels of the other shade
    static Bitmap TwoAreas()
    {
        var bm = new Bitmap(20, 10, PixelFormat.Format24bppRgb);
        for (int x = 0; x < 20; x++)
            for (int y = 0; y < 10; y++)
                bm.SetPixel(x, y, x < 10 ? Color.FromArgb(40, 50, 60) : Color.FromArgb(200, 190, 180));
        // (4,4) lies in the dark half and (15,5) in the light half, both away from the edges and
        // from the split at x = 10, so every 3 x 3 window round them holds eight pixels of the
        // surrounding shade.
        bm.SetPixel(4, 4, Color.White);
        bm.SetPixel(15, 5, Color.Black);
        // made in memory: no resolution under libgdiplus, as a frame a program builds itself
        return bm;
    }

    /// <summary>
    /// Every byte of every row, stride padding included, is set to value, and palette entry i is
    /// grey (i,i,i), so a byte reads as its grey level; for example Gray8(5,3,100) has rows padded
    /// to 8 bytes, 24 bytes in all.
    /// </summary>
    static Bitmap Gray8(int w, int h, byte value)
    {
        var bm = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
        var pal = bm.Palette;
        for (int i = 0; i < 256; i++) pal.Entries[i] = Color.FromArgb(i, i, i);
        bm.Palette = pal;
        var d = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bm.PixelFormat);
        var bytes = new byte[d.Stride * h];
        for (int i = 0; i < bytes.Length; i++) bytes[i] = value;
        Marshal.Copy(bytes, 0, d.Scan0, bytes.Length);
        bm.UnlockBits(d);
        return bm;
    }

    /// <summary>
    /// Copies the raw rows with their padding, so for 8-bit images pixel (x,y) is at y * stride +
    /// x; tests recover the stride as length divided by height.
    /// </summary>
    static byte[] Bytes8(Bitmap bm)
    {
        var d = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, bm.PixelFormat);
        var bytes = new byte[d.Stride * bm.Height];
        Marshal.Copy(d.Scan0, bytes, 0, bytes.Length);
        bm.UnlockBits(d);
        return bytes;
    }

    /// <summary>
    /// Writes one byte at y * stride + x, which is exactly one pixel only in 8-bit formats; the
    /// whole image is locked for that single write.
    /// </summary>
    static void Set8(Bitmap bm, int x, int y, byte v)
    {
        var d = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.WriteOnly, bm.PixelFormat);
        Marshal.WriteByte(d.Scan0, y * d.Stride + x, v);
        bm.UnlockBits(d);
    }

    /// <summary>
    /// cluster goes in true and must come back false, since no cluster step is in the list; the
    /// unknown step nosuchstep is passed over without an error, and the remaining steps leave x
    /// &lt; 10 black and the rest white.
    /// </summary>
    [Fact]
    public void SequenceOfStepsCleansTheImageAndSkipsUnknownSteps()
    {
        bool cluster = true;
        var steps = new List<string> { "smooth|1", "contrast|1.5", "erosion", "dilatation", "nosuchstep", "bwmanual|128" };
        Bitmap r = filterlab.applicasquenzaFiltri(TwoAreas(), steps, ref cluster);
        Assert.False(cluster);
        Assert.Equal(PixelFormat.Format24bppRgb, r.PixelFormat);
        for (int x = 0; x < 20; x++)
            for (int y = 0; y < 10; y++)
                Assert.Equal(x < 10 ? Color.Black.ToArgb() : Color.White.ToArgb(), r.GetPixel(x, y).ToArgb());

        // bwauto picks its own threshold; only the corners, far from the noise and the split, are
        // checked.
        r = filterlab.applicasquenzaFiltri(TwoAreas(), new List<string> { "bwauto" }, ref cluster);
        Assert.Equal(Color.Black.ToArgb(), r.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.White.ToArgb(), r.GetPixel(19, 9).ToArgb());
    }

    [Fact]
    public void ClusterStepGivesEachPixelItsClusterMeanColour()
    {
        bool cluster = false;
        Bitmap r = filterlab.applicasquenzaFiltri(TwoAreas(), new List<string> { "cluster|2|0.01" }, ref cluster);
        Assert.True(cluster);
        var colours = new HashSet<int>();
        for (int x = 0; x < 20; x++)
            for (int y = 0; y < 10; y++)
                colours.Add(r.GetPixel(x, y).ToArgb());
        Assert.Equal(2, colours.Count);
        // the dark cluster holds 99 dark pixels and the black noise pixel
        Color dark = r.GetPixel(0, 0);
        // The mean of 99 reds at 40 and one at 0 is 39.6; integer division here gives 39, and
        // ArgbNear allows one unit either way, so 39 or 40 passes; likewise 49.5 for green and
        // 59.4 for blue.
        Assert.Equal(Color.FromArgb(40 * 99 / 100, 50 * 99 / 100, 60 * 99 / 100).ToArgb(), dark.ToArgb(), new ArgbNear());
        Assert.Equal(dark.ToArgb(), r.GetPixel(15, 5).ToArgb());

        // the README's sequence gives the same colours on a 32bpp ARGB image: smooth keeps alpha
        var steps = new List<string> { "smooth|1", "contrast|1.5", "cluster|3|0.05" };
        Bitmap rgb = filterlab.applicasquenzaFiltri(TwoAreas(), steps, ref cluster);
        Bitmap argb = filterlab.applicasquenzaFiltri(filterlab.to32bit(TwoAreas()), steps, ref cluster);
        // Rules out the loop below passing on two equally wiped images: the light corner must not
        // be black.
        Assert.NotEqual(Color.Black.ToArgb(), argb.GetPixel(19, 9).ToArgb());
        for (int x = 0; x < 20; x++)
            for (int y = 0; y < 10; y++)
                Assert.Equal(rgb.GetPixel(x, y).ToArgb(), argb.GetPixel(x, y).ToArgb());
    }

    /// <summary>
    /// Treats colours as equal when R, G and B each differ by at most 1, ignoring alpha; the
    /// constant hash makes any hashing caller fall back to Equals for every pair.
    /// </summary>
    class ArgbNear : IEqualityComparer<int>
    {
        public bool Equals(int a, int b)
        {
            Color x = Color.FromArgb(a), y = Color.FromArgb(b);
            return System.Math.Abs(x.R - y.R) <= 1 && System.Math.Abs(x.G - y.G) <= 1 && System.Math.Abs(x.B - y.B) <= 1;
        }
        public int GetHashCode(int a) => 0;
    }

    [Fact]
    public void ContrastoPushesValuesAwayFromMidGreyInPlace()
    {
        Bitmap bm = TwoAreas();
        Assert.Same(bm, filterlab.Contrasto(bm, 2));
        // With factor 2 these values fit (v - 128) * 2 + 128, clamped to 0 to 255: 40 gives -48,
        // clamped to 0, while 200, 190 and 180 give 255 (clamped from 272), 252 and 232.
        Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), bm.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.FromArgb(255, 252, 232).ToArgb(), bm.GetPixel(19, 0).ToArgb());

        Bitmap g = Gray8(5, 3, 100);
        Set8(g, 4, 2, 150);
        Assert.Same(g, filterlab.Contrasto(g, 2));
        byte[] b = Bytes8(g);
        Assert.Equal(72, b[0]);
        // With stride 8 and 24 bytes, 24 - 8 + 4 = 20 is pixel (4,2), the one set to 150; it
        // becomes 172, while the other bytes, all 100, become 72.
        Assert.Equal(172, b[b.Length - (b.Length / 3) + 4]);

        // packed 1-bit pixels have no byte of their own: left as they are (4 wide, within a row's
        // 4 bytes, so a step that took a byte a pixel changes them without writing past the rows)
        var packed = new Bitmap(4, 4, PixelFormat.Format1bppIndexed);
        byte[] before = Bytes8(packed);
        before[0] = 0x5A;
        var pd = packed.LockBits(new Rectangle(0, 0, 4, 4), ImageLockMode.WriteOnly, packed.PixelFormat);
        Marshal.Copy(before, 0, pd.Scan0, before.Length);
        packed.UnlockBits(pd);
        Assert.Same(packed, filterlab.Contrasto(packed, 2));
        Assert.Equal(before, Bytes8(packed));
    }

    [Fact]
    public void ConversionsSmoothingThresholdsAndGammaDoWhatTheySay()
    {
        Bitmap src = TwoAreas();
        Assert.Equal(PixelFormat.Format32bppArgb, filterlab.to32bit(src).PixelFormat);
        Assert.Equal(PixelFormat.Format24bppRgb, filterlab.to24bit(filterlab.to32bit(src)).PixelFormat);

        // Radius 1 returns a new bitmap and leaves the source untouched, while radius 0 hands back
        // the same object.
        Bitmap smooth = filterlab.doSmooth(src, 1, null);
        Assert.NotSame(src, smooth);
        Assert.Equal(Color.FromArgb(40, 50, 60).ToArgb(), smooth.GetPixel(4, 4).ToArgb());
        Assert.Equal(Color.White.ToArgb(), src.GetPixel(4, 4).ToArgb());
        Assert.Same(src, filterlab.doSmooth(src, 0, null));

        // Threshold 0 leaves nothing black, not even the pure black pixel at (15,5).
        Bitmap white = filterlab.SIStrheshold(TwoAreas(), 0);
        Assert.Equal(Color.White.ToArgb(), white.GetPixel(15, 5).ToArgb());

        // a 1-bit scan keeps its black and white pixels
        var scan = new Bitmap(2, 2, PixelFormat.Format1bppIndexed);
        var sd = scan.LockBits(new Rectangle(0, 0, 2, 2), ImageLockMode.WriteOnly, scan.PixelFormat);
        // In Format1bppIndexed the leftmost pixel is the high bit and the default palette makes 1
        // white, so 0x40 gives row 0 black then white, and 0x80 one stride later gives white then
        // black.
        Marshal.WriteByte(sd.Scan0, 0x40);
        Marshal.WriteByte(sd.Scan0, sd.Stride, 0x80);
        scan.UnlockBits(sd);
        Bitmap bw = filterlab.SIStrheshold(scan, 128);
        Assert.Equal(new[] { Color.Black.ToArgb(), Color.White.ToArgb(), Color.White.ToArgb(), Color.Black.ToArgb() },
            new[] { bw.GetPixel(0, 0).ToArgb(), bw.GetPixel(1, 0).ToArgb(), bw.GetPixel(0, 1).ToArgb(), bw.GetPixel(1, 1).ToArgb() });

        // a flat image has no gradient, so the auto threshold is 0 and everything turns white
        Bitmap flat = filterlab.SIStrhesholdAuto(Gray8(6, 6, 30));
        Assert.Equal(Color.White.ToArgb(), flat.GetPixel(3, 3).ToArgb());

        var g = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
        g.SetPixel(0, 0, Color.FromArgb(64, 64, 64));
        Assert.Equal(128, gammaCorrection.gammaProcess(g, 2).GetPixel(0, 0).R);
    }

    [Fact]
    public void MorphologyAndMedianClipTheirWindowAtTheBorders()
    {
        Bitmap g = Gray8(4, 4, 0);
        Set8(g, 0, 0, 255);
        // The 3 x 3 window is clipped at the border, not wrapped: the 255 at (0,0) spreads only to
        // (1,0), (0,1) and (1,1), while column 2 and row 2 stay 0.
        byte[] d = Bytes8(filterlab.dilatation(g));
        // Four rows, and a 4-pixel 8-bit row fills exactly 4 bytes, so this is the stride.
        int stride = d.Length / 4;
        Assert.Equal(new byte[] { 255, 255, 0 }, new[] { d[0], d[1], d[2] });
        Assert.Equal(new byte[] { 255, 255, 0 }, new[] { d[stride], d[stride + 1], d[stride + 2] });
        Assert.Equal(0, d[2 * stride]);

        Bitmap w = Gray8(4, 4, 255);
        Set8(w, 3, 3, 0);
        byte[] e = Bytes8(filterlab.erosion(w));
        // Eroding the single 0 at (3,3) blackens its neighbour (2,2), while (1,1), two pixels
        // away, stays 255.
        Assert.Equal(0, e[2 * stride + 2]);
        Assert.Equal(255, e[stride + 1]);
        // an 8-bit result keeps the grey palette
        Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), filterlab.to24bit(filterlab.erosion(Gray8(4, 4, 100))).GetPixel(1, 1).ToArgb());

        // 32-bit pixels, red with a blue corner (2 x 2, so a step that took them for 48-bit ones
        // stays inside the buffer's slack)
        var argb = new Bitmap(2, 2, PixelFormat.Format32bppArgb);
        using (var gr = Graphics.FromImage(argb)) gr.Clear(Color.Red);
        argb.SetPixel(0, 0, Color.Blue);
        // Each channel is taken separately; on a 2 x 2 image every clipped window holds all four
        // pixels, so the maximum of red and blue is magenta (255,0,255) and the minimum is black.
        Bitmap dil = filterlab.dilatation(argb), ero = filterlab.erosion(argb);
        for (int x = 0; x < 2; x++)
            for (int y = 0; y < 2; y++)
            {
                Assert.Equal(Color.Magenta.ToArgb(), dil.GetPixel(x, y).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), ero.GetPixel(x, y).ToArgb());
            }

        // a corner gathers 4 samples and takes the 3rd sorted one
        Bitmap m = Gray8(3, 3, 10);
        Set8(m, 1, 0, 200);
        Set8(m, 1, 1, 200);
        byte[] s = Bytes8(filterlab.doSmooth(m, 1, null));
        // At (0,0) the sorted samples are 10, 10, 200, 200, so the third is 200; at (0,2) they are
        // 10, 10, 10, 200, giving 10. stride is still 4, because a 3-pixel 8-bit row is padded to
        // 4 bytes.
        Assert.Equal(200, s[0]);
        Assert.Equal(10, s[stride * 2]);
    }
}
