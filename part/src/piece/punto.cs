using System.Collections.Generic;
using System.Drawing;

namespace piece
{
    /// <summary>
    /// A vertex of a contour. Linked holds the vertices of other faces at the same point, as
    /// Point(face index, vertex index).
    /// </summary>
    public class punto
    {
        public PointF p;
        public List<Point> Linked = new List<Point>();

        public punto(float x, float y)
        {
            p = new PointF(x, y);
        }

        public float X { get => p.X; set => p.X = value; }
        public float Y { get => p.Y; set => p.Y = value; }
    }
}
