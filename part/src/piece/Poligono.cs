using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace piece
{
    /// <summary>
    /// A piece: its image, its zero point and its contours. The text form, one item a line:
    ///   img=name of the image
    ///   zero=X;Y
    ///   contorno=idblock;main (main 1 for the block's main contour, 0 for a hole)
    ///   X;Y for each vertex of that contour
    /// Numbers are read with the NumberFormatInfo given to load.
    /// </summary>
    public class Poligono
    {
        public List<Contorno> cntr = new List<Contorno>();
        public PointF zeroPointGlobal;
        public string linkedIMG = "";

        /// <summary>
        /// Reads a piece in the text form above. The flag is kept for the callers' form; this
        /// form has nothing for it to change.
        /// </summary>
        public void load(string piece, bool flag, NumberFormatInfo nfi)
        {
            cntr = new List<Contorno>();
            List<punto> vertici = null;
            foreach (string riga in piece.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string r = riga.Trim();
                if (r.StartsWith("img="))
                {
                    linkedIMG = r.Substring(4);
                }
                else if (r.StartsWith("zero="))
                {
                    string[] xy = r.Substring(5).Split(';');
                    zeroPointGlobal = new PointF(float.Parse(xy[0], nfi), float.Parse(xy[1], nfi));
                }
                else if (r.StartsWith("contorno="))
                {
                    chiudi(vertici);
                    string[] campi = r.Substring(9).Split(';');
                    Contorno c = new Contorno();
                    c.idblock = int.Parse(campi[0], nfi);
                    c.principale = campi[1].Trim() == "1";
                    cntr.Add(c);
                    vertici = new List<punto>();
                }
                else
                {
                    string[] xy = r.Split(';');
                    vertici.Add(new punto(float.Parse(xy[0], nfi), float.Parse(xy[1], nfi)));
                }
            }
            chiudi(vertici);
        }

        private void chiudi(List<punto> vertici)
        {
            if (vertici != null)
                cntr[cntr.Count - 1].vertici = vertici.ToArray();
        }

        /// <summary>
        /// Mirrors every vertex about the line y = asse. The flags are kept for the callers' form;
        /// every caller passes false.
        /// </summary>
        public void rovesciamentoy(bool flag1, int asse, bool flag2, bool flag3, bool flag4)
        {
            foreach (Contorno c in cntr)
                foreach (punto v in c.vertici)
                    v.Y = 2 * asse - v.Y;
        }

        /// <summary>
        /// Moves every vertex by delta. The flag is kept for the callers' form.
        /// </summary>
        public void trasla(PointF delta, bool flag)
        {
            foreach (Contorno c in cntr)
                foreach (punto v in c.vertici)
                    v.p = new PointF(v.X + delta.X, v.Y + delta.Y);
        }

        /// <summary>
        /// The smallest X and the smallest Y of all vertices. The flag is kept for the callers'
        /// form.
        /// </summary>
        public PointF getMinxyPol(bool flag)
        {
            float minx = float.MaxValue, miny = float.MaxValue;
            foreach (Contorno c in cntr)
                foreach (punto v in c.vertici)
                {
                    minx = Math.Min(minx, v.X);
                    miny = Math.Min(miny, v.Y);
                }
            return new PointF(minx, miny);
        }

        public int[] getListIdBlock()
        {
            List<int> id = new List<int>();
            foreach (Contorno c in cntr)
                if (!id.Contains(c.idblock))
                    id.Add(c.idblock);
            return id.ToArray();
        }

        /// <summary>
        /// The index in cntr of the block's main contour, -1 when the block has none.
        /// </summary>
        public int getMainContornoIdByBlock(int id)
        {
            for (int i = 0; i < cntr.Count; i++)
                if (cntr[i].idblock == id && cntr[i].principale)
                    return i;
            return -1;
        }
    }
}
