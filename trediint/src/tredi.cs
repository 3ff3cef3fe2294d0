/*
 * Turns a style's polygon records into a text file of subdivided contour points. gggg3d then
 * starts objcrea.exe from the application folder with that file and the OBJ path. Each record from
 * getVr2 is loaded into a Poligono and shifted so the first vertex of its first contour lands on
 * its zeroPointGlobal. Every block with a main contour then writes a "contorno" header, an "img="
 * line and one "X;Y" line per vertex of its subdivided pieces. createFace writes the same format
 * to a fixed folder and also returns the pieces, cross-linked by createLinkbtwFaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using piece;

namespace trediint
{
    public class tredi
    {
        public static void gggg3d(int w, int h, string tempdir, string fileOBJ, modello tempStyle, string pezzonome, System.Globalization.NumberFormatInfo nfi)
        {
            bool traslaAnno = true;
            // Keeps everything up to and including the last backslash, so "C:\out\part.obj" gives
            // "C:\out\". With no backslash, LastIndexOf is -1 and path is empty, putting the text
            // file in the working directory.
            string path = fileOBJ.Substring(0, fileOBJ.LastIndexOf("\\") + 1);
            // The sanitized name becomes the text file name, so "Part (2)" turns into "Part-_2_".
            pezzonome = pezzonome.Replace(" ", "-").Replace("(", "_").Replace(")", "_");
            StreamWriter sr = new StreamWriter(path + pezzonome + ".txt");
            string tempfile = "C:\\vect\\3d\\assets\\aaa.png";
            List<string> vr2 = tempStyle.getVr2();
            List<Contorno> subresult = new List<Contorno>();
            foreach (string strp in vr2)
            {
                Poligono temp = new Poligono();
                temp.load(strp, false, nfi);
                temp.rovesciamentoy(false, 0, false, false, false);

                if (traslaAnno)
                {
                    // This delta moves the first vertex of contour 0 onto zeroPointGlobal: a zero
                    // point of (10,5) and a vertex at (3,2) give (7,3). It needs at least one
                    // contour with one vertex.
                    PointF deltacollo = new PointF(temp.zeroPointGlobal.X - temp.cntr[0].vertici[0].X, temp.zeroPointGlobal.Y - temp.cntr[0].vertici[0].Y);
                    temp.trasla(deltacollo, false);
                }
                else
                {
                    PointF tr = temp.getMinxyPol(true);
                    temp.trasla(new PointF(-tr.X, -tr.Y), false);
                }
                int[] idblocks = temp.getListIdBlock();
                foreach (int iblok in idblocks)
                {
                    int ic = temp.getMainContornoIdByBlock(iblok);
                    // A value of -1 marks a block without a main contour, and such blocks write
                    // nothing.
                    if (ic != -1)
                    {
                        tempfile = tempStyle.path + "/" + temp.linkedIMG;
                        sr.WriteLine("contorno");
                        sr.WriteLine("img=" + tempfile);
                        subresult = temp.cntr[ic].subdivide(w, h, Contorno.tipocontorno.uniondl);
                        foreach (Contorno item in subresult)
                        {
                            for (int i = 0; i <= item.vertici.Length - 1; i++)
                            {
                                punto p = item.vertici[i];
                                // Pieces follow one another with no separator line; only the next
                                // "contorno" header starts a new group.
                                sr.WriteLine(p.X.ToString() + ";" + p.Y.ToString());
                            }
                        }
                    }
                }
            }
            // Closing flushes the buffered lines, which must happen before objcrea.exe is started
            // on the file.
            sr.Close();
            string filetxt = pezzonome + ".txt";

            // The arguments in order are the output folder, the bare text file name (not its full
            // path), the width, the height and the OBJ path.
            string tempx = quoteArg(path) + " " + quoteArg(filetxt) + " " + w.ToString() + " " + h.ToString() + " " + quoteArg(fileOBJ);
            Process process = new Process();

            process.StartInfo.FileName = Application.StartupPath + "\\objcrea.exe";
            process.StartInfo.Arguments = tempx;
            // Does not wait for objcrea.exe, so the OBJ file may not exist yet when this returns;
            // the handle is released, the program runs on.
            process.Start();
            process.Dispose();
        }

        /// <summary>
        /// Quotes one argument for Windows command-line parsing. Embedded quotes become \", and a
        /// trailing backslash is doubled so it cannot escape the closing quote, e.g. C:\out\
        /// becomes "C:\out\\". Null gives an empty quoted string.
        /// </summary>
        private static string quoteArg(string value)
        {
            string escaped = (value ?? "").Replace("\"", "\\\"");
            if (escaped.EndsWith("\\"))
                escaped += "\\";
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Writes the same text file as gggg3d, without the y flip, and returns the linked faces
        /// for each block that has a main contour.
        /// </summary>
        public static List<List<Contorno>> createFace(modello tempStyle, int w, int h, string pezzonome, System.Globalization.NumberFormatInfo nfi)
        {
            bool traslaAnno = true;
            string path = "C:\\vect\\3d\\";
            // Unlike gggg3d, the name is used as given and the folder is fixed.
            StreamWriter sr = new StreamWriter(path + pezzonome + ".txt");
            string tempfile = "C:\\vect\\3d\\assets\\aaa.png";
            List<string> vr2 = tempStyle.getVr2();
            List<List<Contorno>> result = new List<List<Contorno>>();
            List<Contorno> subresult = new List<Contorno>();
            foreach (string strp in vr2)
            {
                Poligono temp = new Poligono();
                temp.load(strp, false, nfi);
                if (traslaAnno)
                {
                    PointF deltacollo = new PointF(temp.zeroPointGlobal.X - temp.cntr[0].vertici[0].X, temp.zeroPointGlobal.Y - temp.cntr[0].vertici[0].Y);
                    temp.trasla(deltacollo, false);
                }
                else
                {
                    PointF tr = temp.getMinxyPol(true);
                    temp.trasla(new PointF(-tr.X, -tr.Y), false);
                }
                int[] idblocks = temp.getListIdBlock();
                foreach (int iblok in idblocks)
                {
                    int ic = temp.getMainContornoIdByBlock(iblok);
                    if (ic != -1)
                    {
                        tempfile = tempStyle.path + "/" + temp.linkedIMG;
                        sr.WriteLine("contorno");
                        sr.WriteLine("img=" + tempfile);
                        subresult = temp.cntr[ic].subdivide(w, h, Contorno.tipocontorno.uniondl);
                        foreach (Contorno item in subresult)
                        {
                            for (int i = 0; i <= item.vertici.Length - 1; i++)
                            {
                                punto p = item.vertici[i];
                                sr.WriteLine(p.X.ToString() + ";" + p.Y.ToString());
                            }
                        }
                        // The clone is marked metal and appended after the pieces, and
                        // createLinkbtwFaces neither links from nor to it.
                        Contorno subResultsub = temp.cntr[ic].clone();
                        subResultsub.Tipopoligono = Contorno.tipocontorno.metal;
                        subresult.Add(subResultsub);
                        createLinkbtwFaces(subresult);
                        // Each inner list belongs to one block, and the Linked indices inside
                        // refer to positions in that list, so it must keep its order.
                        result.Add(subresult);
                    }
                }
            }
            sr.Close();

            return result;



        }

        /// <summary>
        /// For every vertex of each uniondl contour, records Point(contour index, vertex index) for
        /// every other vertex of any non-metal contour with equal coordinates, including the same
        /// contour. For example, if contour 0 vertex 2 and contour 1 vertex 0 are both (5,5), the
        /// first gains (1,0).
        /// </summary>
        private static void createLinkbtwFaces(List<Contorno> subresult)
        {
            for (int i = 0; i < subresult.Count; i++)
                for (int j = 0; j < subresult[i].vertici.Length; j++)
                    if (subresult[i].Tipopoligono == Contorno.tipocontorno.uniondl)
                    {
                        PointF pa = subresult[i].vertici[j].p;
                        for (int frace = 0; frace < subresult.Count; frace++)
                        {
                            if (subresult[frace].Tipopoligono != Contorno.tipocontorno.metal)
                                for (int vkfrace = 0; vkfrace < subresult[frace].vertici.Length; vkfrace++)
                                {
                                    if (frace != i || vkfrace != j)
                                    {
                                        PointF pb = subresult[frace].vertici[vkfrace].p;
                                        // PointF equality compares exact floats, so points that
                                        // differ only by rounding are not linked.
                                        if (pa == pb)
                                        {
                                            // Skips pairs already present in Linked, for instance
                                            // from an earlier call on the same list.
                                            if (!subresult[i].vertici[j].Linked.Contains(new Point(frace, vkfrace)))
                                            {
                                                subresult[i].vertici[j].Linked.Add(new Point(frace, vkfrace));
                                            }
                                        }
                                    }
                                }
                        }
                    }
        }

        public static void createobj()
        { }
    }
}
