using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using piece;
using trediint;
using System.Drawing;
using Xunit;

public class TrediTests
{
    public static void Main(string[] args)
    {
        if (args[0] == "gggg3d")
            tredi.gggg3d(10, 10, args[1], args[2], Modello(), "Pezzo (A)", Nfi);
    }

    // piece 1: a 20 x 10 rectangle with a hole (block 1); piece 2: a triangle (block 2) and a
    // block 3 that has only a hole
    const string Pezzo1 = "img=p1.png\nzero=100;50\ncontorno=1;1\n0;0\n20;0\n20;10\n0;10\ncontorno=1;0\n2;2\n4;2\n4;4\n";
    const string Pezzo2 = "img=p2.png\nzero=0;0\ncontorno=2;1\n0;0\n5;0\n0;5\ncontorno=3;0\n1;1\n2;1\n2;2\n";
    static readonly NumberFormatInfo Nfi = CultureInfo.InvariantCulture.NumberFormat;

    public static modello Modello() => new modello("/models/pieces", new List<string> { Pezzo1, Pezzo2 });

    [Fact]
    public void Gggg3dWritesTheFlippedSubdividedPieceAndObjcreaWritesTheObj()
    {
        string dir = Helpers.NewDir();
        string obj = dir + "\\modello.obj";
        // gggg3d starts objcrea.exe beside the program that calls it, so it runs in a program
        Assert.True(Helpers.Mono(dir, "Arc.Tests.exe", "gggg3d", dir, obj).WaitForExit(20000));

        string[] righe = File.ReadAllLines(Path.Combine(dir, "Pezzo-_A_.txt"));
        // block 1 of piece 1 (two cells), block 2 of piece 2; block 3 has no main contour
        Assert.Equal(2, righe.Count(r => r == "contorno"));
        Assert.Equal("img=/models/pieces/p1.png", righe[1]);
        // flipped in Y, then (0,0) moved onto the zero point (100,50): the rectangle spans 100..120 x 40..50
        var punti1 = righe.Skip(2).TakeWhile(r => r != "contorno").Select(r => r.Split(';').Select(float.Parse).ToArray()).ToList();
        Assert.Equal(8, punti1.Count);
        Assert.Equal(100, punti1.Min(p => p[0]));
        Assert.Equal(120, punti1.Max(p => p[0]));
        Assert.Equal(40, punti1.Min(p => p[1]));
        Assert.Equal(50, punti1.Max(p => p[1]));

        string objFile = Path.Combine(dir, "modello.obj");
        Assert.True(Helpers.WaitFor(() => File.Exists(objFile) && File.ReadAllText(objFile).Contains("f ")));
        Helpers.WaitFor(() => File.ReadAllLines(objFile).Count(l => l.StartsWith("f ")) == 2, 5);
        string[] objLines = File.ReadAllLines(objFile);
        Assert.Equal(righe.Length - 4, objLines.Count(l => l.StartsWith("v ")));
        Assert.Equal(2, objLines.Count(l => l.StartsWith("f ")));
    }

    [Fact]
    public void CreateFaceLinksTheVerticesThatFacesShare()
    {
        Directory.CreateDirectory("C:/vect/3d");
        List<List<Contorno>> facce = tredi.createFace(Modello(), 10, 10, "pezzo", Nfi);
        // blocks 1 and 2: block 3 has no main contour and no faces
        Assert.Equal(2, facce.Count);
        Assert.Equal(Contorno.tipocontorno.metal, facce[1].Last().Tipopoligono);
        Assert.Equal(3, facce[1].Last().vertici.Length);
        List<Contorno> blocco1 = facce[0];
        Assert.Equal(new[] { Contorno.tipocontorno.uniondl, Contorno.tipocontorno.uniondl, Contorno.tipocontorno.metal },
            blocco1.Select(c => c.Tipopoligono).ToArray());
        Assert.Equal(4, blocco1[2].vertici.Length);
        // the cut at x = 110 gives both cells the points (110,50) and (110,60)
        foreach (int f in new[] { 0, 1 })
            foreach (punto v in blocco1[f].vertici.Where(v => v.X == 110))
                Assert.Single(v.Linked);
        punto p = blocco1[0].vertici.First(v => v.X == 110);
        Point link = p.Linked[0];
        Assert.Equal(1, link.X);
        Assert.Equal(p.p, blocco1[1].vertici[link.Y].p);
        Assert.Empty(blocco1[0].vertici.First(v => v.X == 100).Linked);
        Assert.True(File.Exists("C:/vect/3d/pezzo.txt"));
    }

    [Fact]
    public void SubdivideBlocksAndDecimalCommaFollowTheirRules()
    {
        var c = new Poligono();
        // an L whose inner sides lie on the cell lines covers three cells
        c.load("img=x.png\nzero=0;0\ncontorno=7;1\n0;0\n20;0\n20;10\n10;10\n10;20\n0;20\ncontorno=8;0\n1;1\n2;1\n2;2\n", false, Nfi);
        List<Contorno> parti = c.cntr[0].subdivide(10, 10, Contorno.tipocontorno.uniondl);
        Assert.Equal(3, parti.Count);
        // each a square of four different points
        Assert.All(parti, parte =>
        {
            Assert.Equal(100, Area(parte));
            Assert.Equal(4, parte.vertici.Select(v => v.p).Distinct().Count());
            Assert.Equal(4, parte.vertici.Length);
        });
        Assert.Equal(new[] { 7, 8 }, c.getListIdBlock());
        Assert.Equal(0, c.getMainContornoIdByBlock(7));
        Assert.Equal(-1, c.getMainContornoIdByBlock(8));

        var nfi = new CultureInfo("it-IT").NumberFormat;
        var v = new Poligono();
        v.load("img=y.png\nzero=1,5;2,25\ncontorno=1;1\n0,5;0\n3;0,75\n3;3\n", false, nfi);
        Assert.Equal(new System.Drawing.PointF(1.5f, 2.25f), v.zeroPointGlobal);
        Assert.Equal(0.75f, v.cntr[0].vertici[1].Y);
    }

    static float Area(Contorno c)
    {
        float a = 0;
        for (int i = 0; i < c.vertici.Length; i++)
        {
            var p = c.vertici[i].p;
            var q = c.vertici[(i + 1) % c.vertici.Length].p;
            a += p.X * q.Y - q.X * p.Y;
        }
        return System.Math.Abs(a) / 2;
    }
}
