/*
 * These tests check the picture stages of oclper (performseparated, performall and
 * barrellPoligono) and the StringEncryptionCompression round trips. Each picture is generated with
 * known colours, so a result can be judged by sampling a few pixels. Param builds the 31-float
 * parameter array the stages take, with only indices 27 and 28 set.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ocl_sup;
using Xunit;

public class OclTests
{
    // a picture: a red square on white, with a blue top-left pixel
    static Bitmap Picture(int w, int h)
    {
        // The ARGB format lets a result hold fully transparent pixels, whose ToArgb is 0.
        var bm = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(bm))
        {
            g.Clear(Color.White);
            // The square spans w/4 to 3w/4 across and h/4 to 3h/4 down, so the centre pixel is
            // always red; for 1000 x 800 that is 250..749 x 200..599.
            g.FillRectangle(Brushes.Red, w / 4, h / 4, w / 2, h / 2);
        }
        // The single blue pixel marks the picture's origin, so any shift of it can be read from
        // the result.
        bm.SetPixel(0, 0, Color.Blue);
        bm.SetResolution(96, 96);
        return bm;
    }

    /// <summary>
    /// Indices 27 and 28 act as an offset in these tests; barrellPoligono adds (cx, cy) to each
    /// point.
    /// </summary>
    static float[] Param(float cx, float cy)
    {
        var p = new float[31];
        p[27] = cx;
        p[28] = cy;
        return p;
    }

    [Fact]
    public void PerformSeparatedGivesTheSizesOfEachStageWithThePictureInIt()
    {
        Bitmap src = Picture(1000, 800);
        // With factors 0.5 the 1000 x 800 picture becomes a 520 x 410 result. The blue origin
        // lands at (10, 5), the whole part of the (10.7, 5) offset, and pixels before it stay
        // transparent.
        Bitmap r = oclper.performseparated(true, new PointF(0.5f, 0.5f), false, 0, 0, src, Param(10.7f, 5), 1, 1, 0, 0);
        Assert.Equal(new Size(520, 410), r.Size);
        Assert.Equal(Color.Blue.ToArgb(), r.GetPixel(10, 5).ToArgb());
        Assert.Equal(Color.Red.ToArgb(), r.GetPixel(260, 205).ToArgb());
        Assert.Equal(0, r.GetPixel(5, 2).ToArgb());

        // Scale factors 1.5 turn 100 x 80 into 150 x 120, whose centre (75, 60) is still red.
        r = oclper.performseparated(false, new PointF(1, 1), false, 0, 0, Picture(100, 80), Param(0, 0), 1.5f, 1.5f, 0, 1);
        Assert.Equal(new Size(150, 120), r.Size);
        Assert.Equal(Color.Red.ToArgb(), r.GetPixel(75, 60).ToArgb());

        // A 90 degree rotation swaps the sides, so 100 x 80 becomes 80 x 100.
        r = oclper.performseparated(false, new PointF(1, 1), false, 0, 0, Picture(100, 80), Param(0, 0), 1, 1, 90, 0);
        Assert.Equal(new Size(80, 100), r.Size);
        Assert.Equal(Color.Red.ToArgb(), r.GetPixel(40, 50).ToArgb());

        // all stages neutral: the same pixels
        Bitmap p = Picture(30, 20);
        r = oclper.performseparated(false, new PointF(1, 1), false, 0, 0, p, Param(0, 0), 1, 1, 0, 0);
        for (int x = 0; x < 30; x++)
            for (int y = 0; y < 20; y++)
                Assert.Equal(p.GetPixel(x, y), r.GetPixel(x, y));
    }

    [Fact]
    public void PerformAllReturnsABitmapOfTheSizeItWritesIntoParam()
    {
        float[] param = Param(5, 10);
        // performall writes the result's width and height into param[29] and param[30], here 200
        // and 220.
        Bitmap r = oclper.performall(false, 0, 0, Picture(100, 80), param, 90, 2, 1);
        Assert.Equal(new[] { 200f, 220f }, new[] { param[29], param[30] });
        Assert.Equal(new Size(200, 220), r.Size);
        Assert.Equal(Color.Red.ToArgb(), r.GetPixel(100, 110).ToArgb());
    }

    [Fact]
    public void BarrellPoligonoMapsEveryPointItIsGiven()
    {
        var points = new List<PointF> { new PointF(1, 2), new PointF(3, 4), new PointF(5, 6) };
        // the native call maps w * h points
        List<PointF> r = oclper.barrellPoligono(points, false, 0, 0, Param(10, 20), points.Count, 1);
        // Every point moves by the (10, 20) held in param[27] and param[28].
        Assert.Equal(new[] { new PointF(11, 22), new PointF(13, 24), new PointF(15, 26) }, r);
        // binaries.dll has no polygon mapping: nothing comes back
        Assert.Empty(oclper.barrellPoligono(points, true, 0, 0, Param(10, 20), points.Count, 1));
    }

    [Fact]
    public void EncryptionGivesTheTextBackOnlyWithItsPassphrase()
    {
        string c1 = StringEncryptionCompression.Encrypt("kernel text", "pass");
        // The same text and passphrase encrypt to different strings, yet both decrypt; a wrong
        // passphrase gives null instead of throwing.
        Assert.NotEqual(c1, StringEncryptionCompression.Encrypt("kernel text", "pass"));
        Assert.Equal("kernel text", StringEncryptionCompression.Decrypt(c1, "pass"));
        Assert.Null(StringEncryptionCompression.Decrypt(c1, "wrong"));

        byte[] b = { 1, 2, 3, 250 };
        Assert.Equal(b, StringEncryptionCompression.Decrypt(StringEncryptionCompression.Encrypt(b, "p"), "p"));
        // The extension forms take no passphrase and still round-trip both strings and bytes.
        Assert.Equal("testo", "testo".Encrypt().Decrypt());
        Assert.Equal(b, b.Encrypt().Decrypt());
    }
}
