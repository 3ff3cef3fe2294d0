// Stand-in for objcrea.exe, which can't be had here. Arguments: directory, text file name, w, h,
// OBJ path. It reads the text file written by tredi.gggg3d ("contorno", "img=...", then "X;Y"
// lines) and writes an OBJ with a vertex a point and a face a contorno block.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

static class objcrea
{
    static int Main(string[] args)
    {
        if (args.Length != 5)
        {
            Console.Error.WriteLine("usage: objcrea directory textfile w h objfile");
            return 2;
        }
        string testo = File.ReadAllText(Path.Combine(args[0].Replace('\\', '/'), args[1]));
        StringBuilder vertici = new StringBuilder();
        StringBuilder facce = new StringBuilder();
        List<int> faccia = null;
        int n = 0;
        foreach (string riga in (testo + "\ncontorno").Split('\n'))
        {
            string r = riga.Trim();
            if (r == "contorno")
            {
                if (faccia != null && faccia.Count >= 3)
                    facce.AppendLine("f " + string.Join(" ", faccia));
                faccia = new List<int>();
            }
            else if (r.StartsWith("img="))
            {
                facce.AppendLine("# " + r);
            }
            else if (r.Length > 0)
            {
                string[] xy = r.Split(';');
                vertici.AppendLine("v " + double.Parse(xy[0]).ToString(System.Globalization.CultureInfo.InvariantCulture) + " "
                    + double.Parse(xy[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + " 0");
                faccia.Add(++n);
            }
        }
        File.WriteAllText(args[4].Replace('\\', '/'), "# w " + args[2] + " h " + args[3] + "\n" + vertici + facce);
        return 0;
    }
}
