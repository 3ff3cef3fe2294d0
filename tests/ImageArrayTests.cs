/*
 * Round-trips ImageArray remap tables through their text, binary and int file forms, and tests the
 * remap itself on a decoded PNG. Table builds a w x h table whose entries mirror x and carry the
 * fractions .123 and .456, so a reload shows how many decimals survive. checkImg compares the
 * settings stored with a table against the ones given. arrayImageComputation uses the loaded
 * ArrayPointf to fill a destination byte buffer from a source one.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public class ImageArrayTests
{
    static PointF[,] Table(int w, int h)
    {
        var t = new PointF[w, h];
        for (int i = 0; i < w; i++)
            for (int j = 0; j < h; j++)
                t[i, j] = new PointF(w - 1 - i + 0.123f, j + 0.456f);
        return t;
    }

    static readonly double[] Donut = { 1, 2, 3, 4 };

    [Fact]
    public void TextTableKeepsHundredthsAndABrokenFileIsDeleted()
    {
        string file = Path.Combine(Helpers.NewDir(), "table.txt");
        var a = new ImageArray(file, 0.1, 0.2, 3, 4);
        a.saveImageArrayTofile(Table(3, 2), 0.1, 0.2, 3, 4, 3, 2);
        var b = new ImageArray(file, 0, 0, 0, 0);
        PointF[,] t = b.loadImageArrayPointf_old();
        Assert.True(b.loaded);
        // Entry (0,1) was saved as (2.123, 1.456) and comes back rounded to hundredths, 2.12 and
        // 1.46.
        Assert.Equal(new PointF(2.12f, 1.46f), t[0, 1]);

        // A value that does not parse makes the load fail; loaded stays false and the file is
        // deleted.
        File.WriteAllText(file, "1\n0.1\nnot a number\n");
        var c = new ImageArray(file, 0, 0, 0, 0);
        c.loadImageArrayPointf_old();
        Assert.False(c.loaded);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void BinaryTableReloadsAndChecksItsSettings()
    {
        string file = Path.Combine(Helpers.NewDir(), "table.bin");
        PointF tl = new PointF(1, 2), bl = new PointF(3, 4), tr = new PointF(5, 6), br = new PointF(7, 8), sh = new PointF(9, 10);
        new ImageArray(file, 0, 0, 0, 0).saveImageArrayTofile2(Table(4, 3), 0.1, 0.2, 3, 4.5, 4, 3, 0, 1.1, 1.2, true, Donut, tl, bl, tr, br, sh);
        var b = new ImageArray(file, 0, 0, 0, 0);
        PointF[,] t = b.loadImageArrayPointF2();
        // Entry (0,2) of the 4 x 3 table was (3.123, 2.456); the binary form also keeps
        // hundredths.
        Assert.Equal(new PointF(3.12f, 2.46f), t[0, 2]);
        Assert.True(b.checkImg(new Size(4, 3), 0.1, 0.2, 3, 4.5, 0, 1.1, 1.2, true, Donut, tl, bl, tr, br, sh));
        // Changing only the donut flag, or only the width, is enough to make the check fail.
        Assert.False(b.checkImg(new Size(4, 3), 0.1, 0.2, 3, 4.5, 0, 1.1, 1.2, false, Donut, tl, bl, tr, br, sh));
        Assert.False(b.checkImg(new Size(5, 3), 0.1, 0.2, 3, 4.5, 0, 1.1, 1.2, true, Donut, tl, bl, tr, br, sh));

        b.deleteFileImageArray();
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void IntTableKeepsEveryThirdValueAndMarksTheEmptyPixels()
    {
        string file = Path.Combine(Helpers.NewDir(), "table.int");
        new ImageArray(file, 0, 0, 0, 0).saveImageArrayTofile(new[] { 5, 6, 7, 0, 1, 1, 9, 0, 0, 4, 4, 4 }, 1, 2, 3, 4, 2, 2);
        var b = new ImageArray(file, 0, 0, 0, 0);
        // Twelve values were saved for a 2 x 2 table, and the load keeps those at indices 0, 3, 6
        // and 9.
        Assert.Equal(new[] { 5, 0, 9, 4 }, b.loadImageArray());
        // an int table has no donut settings, so the same first settings do not match
        Assert.False(b.checkImg(new Size(2, 2), 1, 2, 3, 4, 0, 0, 0, false, Donut, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty));
        byte[] mask = b.noPixel(2, 2, 8);
        // The second loaded value is the table's only 0; the mask marks it at byte 3 and leaves
        // bytes 0 to 2, 4 and 5 at 0.
        Assert.Equal(new byte[] { 0, 0, 0, 255, 0, 0 }, new[] { mask[0], mask[1], mask[2], mask[3], mask[4], mask[5] });
    }

    [Fact]
    public void RemapMovesThePixelsOfARealImageAndFillsEmptyEntries()
    {
        string png = Path.Combine(Helpers.NewDir(), "src.png");
        using (var made = new Bitmap(10, 8, PixelFormat.Format24bppRgb))
        {
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 8; y++)
                    made.SetPixel(x, y, Color.FromArgb(100, 150, 200));
            // the byte offset of table entry (0,0) is the image's pixel (1,0)
            made.SetPixel(1, 0, Color.Red);
            made.SetPixel(8, 3, Color.Lime);
            made.Save(png, ImageFormat.Png);
        }
        // The source is saved as PNG and decoded again, and its bytes are copied out as 24-bit
        // rows of the bitmap's own stride.
        var src = new Bitmap(png);
        var data = src.LockBits(new Rectangle(0, 0, 10, 8), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        byte[] bytes = new byte[data.Stride * 8];
        Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
        int stride = data.Stride;
        src.UnlockBits(data);

        var table = new PointF[10, 8];
        for (int i = 0; i < 10; i++)
            for (int j = 0; j < 8; j++)
                table[i, j] = new PointF(8 - i, j);
        // (0,0) marks an empty entry; without filling, it reads the bytes at the source offset of
        // (0,0), which hold the red pixel.
        table[4, 4] = new PointF(0, 0);
        // an empty entry on the last row has no row below to fill from: it reads the source's (0,0)
        table[4, 7] = new PointF(0, 0);
        var a = new ImageArray { ArrayPointf = table };

        // dest starts as all zeros, so any byte the remap does not write stays 0.
        byte[] dest = new byte[bytes.Length];
        a.arrayImageComputation(0, 0, false, ref dest, bytes, 9, 8, 10, 8, stride, 3, 0, stride);
        // entry (1,3) reads (7,3), the image pixel (8,3): both offsets carry the same extra pixel
        Assert.Equal(new byte[] { 0, 255, 0 }, new[] { dest[3 * stride + 6], dest[3 * stride + 7], dest[3 * stride + 8] });
        // 24-bit bytes are stored as B, G, R, so red reads 0, 0, 255 and lime 0, 255, 0; offset 4
        // * stride + 15 is pixel 5 of row 4, which is entry (4,4) shifted by the same extra pixel.
        Assert.Equal(new byte[] { 0, 0, 255 }, new[] { dest[4 * stride + 15], dest[4 * stride + 16], dest[4 * stride + 17] });

        dest = new byte[bytes.Length];
        a.arrayImageComputation(0, 0, true, ref dest, bytes, 9, 8, 10, 8, stride, 3, 0, stride);
        // With filling on, the empty entry (4,4) takes the background colour (100,150,200) from
        // the row below, stored as 200, 150, 100.
        Assert.Equal(new byte[] { 200, 150, 100 }, new[] { dest[4 * stride + 15], dest[4 * stride + 16], dest[4 * stride + 17] });
        Assert.Equal(new byte[] { 0, 0, 255 }, new[] { dest[7 * stride + 15], dest[7 * stride + 16], dest[7 * stride + 17] });
    }
}
