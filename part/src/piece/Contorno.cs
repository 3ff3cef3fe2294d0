using System;
using System.Collections.Generic;
using System.Drawing;

namespace piece
{
    /// <summary>
    /// A closed contour of a piece. idblock groups a main contour with its holes.
    /// </summary>
    public class Contorno
    {
        public enum tipocontorno
        {
            esterno,
            uniondl,
            metal
        }

        public punto[] vertici = new punto[0];
        public tipocontorno Tipopoligono = tipocontorno.esterno;
        public int idblock;
        public bool principale;

        public Contorno clone()
        {
            Contorno c = new Contorno();
            c.Tipopoligono = Tipopoligono;
            c.idblock = idblock;
            c.principale = principale;
            c.vertici = new punto[vertici.Length];
            for (int i = 0; i < vertici.Length; i++)
            {
                c.vertici[i] = new punto(vertici[i].X, vertici[i].Y);
                c.vertici[i].Linked.AddRange(vertici[i].Linked);
            }
            return c;
        }

        /// <summary>
        /// Cuts the contour along a grid of w by h cells starting at 0,0 and returns the part in
        /// each cell as a new contour of the given type. Coordinates are rounded to thousandths,
        /// so a point cut on a shared cell side is the same in both cells.
        /// </summary>
        public List<Contorno> subdivide(int w, int h, tipocontorno tipo)
        {
            List<Contorno> parti = new List<Contorno>();
            if (vertici.Length < 3)
                return parti;
            double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
            foreach (punto v in vertici)
            {
                minx = Math.Min(minx, v.X); maxx = Math.Max(maxx, v.X);
                miny = Math.Min(miny, v.Y); maxy = Math.Max(maxy, v.Y);
            }
            for (int cy = (int)Math.Floor(miny / h); cy * h < maxy; cy++)
            {
                for (int cx = (int)Math.Floor(minx / w); cx * w < maxx; cx++)
                {
                    List<double[]> poli = new List<double[]>();
                    foreach (punto v in vertici)
                        poli.Add(new double[] { v.X, v.Y });
                    poli = taglia(poli, 0, cx * w, 1);
                    poli = taglia(poli, 0, (cx + 1) * w, -1);
                    poli = taglia(poli, 1, cy * h, 1);
                    poli = taglia(poli, 1, (cy + 1) * h, -1);
                    // A point on a cut line comes both as a vertex and as a crossing: after
                    // rounding, a point equal to the one before it (the last: to the first) is
                    // dropped, and a part with no area, only lines along cell sides, is not kept.
                    List<punto> punti = new List<punto>();
                    foreach (double[] q in poli)
                    {
                        punto r = new punto((float)Math.Round(q[0], 3), (float)Math.Round(q[1], 3));
                        if (punti.Count == 0 || punti[punti.Count - 1].p != r.p)
                            punti.Add(r);
                    }
                    if (punti.Count > 1 && punti[0].p == punti[punti.Count - 1].p)
                        punti.RemoveAt(punti.Count - 1);
                    double area = 0;
                    for (int i = 0; i < punti.Count; i++)
                    {
                        punto b = punti[(i + 1) % punti.Count];
                        area += (double)punti[i].X * b.Y - (double)b.X * punti[i].Y;
                    }
                    if (punti.Count < 3 || area == 0)
                        continue;
                    Contorno parte = new Contorno();
                    parte.Tipopoligono = tipo;
                    parte.idblock = idblock;
                    parte.vertici = punti.ToArray();
                    parti.Add(parte);
                }
            }
            return parti;
        }

        /// <summary>
        /// Keeps the part of the polygon where verso * (coordinate asse - limite) is not negative.
        /// </summary>
        private static List<double[]> taglia(List<double[]> poli, int asse, double limite, int verso)
        {
            List<double[]> result = new List<double[]>();
            for (int i = 0; i < poli.Count; i++)
            {
                double[] a = poli[i];
                double[] b = poli[(i + 1) % poli.Count];
                bool dentroA = verso * (a[asse] - limite) >= 0;
                bool dentroB = verso * (b[asse] - limite) >= 0;
                if (dentroA)
                    result.Add(a);
                if (dentroA != dentroB)
                {
                    double t = (limite - a[asse]) / (b[asse] - a[asse]);
                    double[] q = new double[] { a[0] + t * (b[0] - a[0]), a[1] + t * (b[1] - a[1]) };
                    q[asse] = limite;
                    result.Add(q);
                }
            }
            return result;
        }
    }
}
