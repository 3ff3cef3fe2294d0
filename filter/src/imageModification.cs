/*
 * Reduces a bitmap's colours with k-means. The image is copied to 24bpp and its bytes are read
 * into one colour per pixel, scaled to 0..1. The colours are clustered, and each pixel is written
 * back as the mean colour of its cluster. doClusteringKmeans does all of this on one locked
 * buffer, and dist2 serves choosing the start centroids, assigning pixels and the stopping test.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using filter;

namespace kmInt {
    /// <summary>
    /// Colour clustering: every pixel takes the mean colour of the cluster it falls in.
    /// </summary>
    public static class imageModification {
        /// <summary>
        /// k-means on the pixel colours (scaled to 0..1) with k clusters, repeated until no
        /// centroid moves more than sigma. The start is deterministic: the first pixel, then each
        /// time the pixel farthest from the centroids already chosen. Returns a new 24bpp bitmap.
        /// </summary>
        public static Bitmap doClusteringKmeans(Bitmap bm, decimal k, decimal sigma) {
            Bitmap result = filterlab.to24bit(bm);
            Rectangle rect = new Rectangle(0, 0, result.Width, result.Height);
            BitmapData data = result.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte[] bytes = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);

            int n = result.Width * result.Height;
            double[][] colori = new double[n][];
            for (int y = 0, i = 0; y < result.Height; y++) {
                for (int x = 0; x < result.Width; x++, i++) {
                    // Rows are stepped by Stride, not Width*3, because rows are padded to a
                    // multiple of four bytes; the three bytes are kept in their memory order
                    // throughout.
                    int o = y * data.Stride + x * 3;
                    colori[i] = new double[] { bytes[o] / 255.0, bytes[o + 1] / 255.0, bytes[o + 2] / 255.0 };
                }
            }

            // k is clamped to 1..pixel count, and the cast truncates: k=10 on a 2x2 image gives 4
            // clusters, and k=2.7 gives 2.
            int nk = Math.Max(1, Math.Min(n, (int)k));
            double[][] centri = new double[nk][];
            // distanza holds each pixel's distance from the nearest centroid chosen so far
            double[] distanza = new double[n];
            for (int i = 0; i < n; i++) distanza[i] = double.MaxValue;
            centri[0] = (double[])colori[0].Clone();
            for (int c = 1; c < nk; c++) {
                int lontano = 0;
                for (int i = 0; i < n; i++) {
                    // Each round folds in the distance to the centroid just added, then picks the
                    // farthest pixel, the lowest index on ties; with grey levels 0, 0.5 and 1, the
                    // start centroids are 0, then 1 (squared distance 3), then 0.5.
                    distanza[i] = Math.Min(distanza[i], dist2(colori[i], centri[c - 1]));
                    if (distanza[i] > distanza[lontano]) lontano = i;
                }
                centri[c] = (double[])colori[lontano].Clone();
            }

            int[] gruppo = new int[n];
            double spostamento;
            int iterazioni = 0;
            do {
                for (int i = 0; i < n; i++) {
                    int best = 0;
                    double bestDist = dist2(colori[i], centri[0]);
                    for (int c = 1; c < nk; c++) {
                        double d = dist2(colori[i], centri[c]);
                        if (d < bestDist) { best = c; bestDist = d; }
                    }
                    gruppo[i] = best;
                }
                double[][] somme = new double[nk][];
                int[] conta = new int[nk];
                for (int c = 0; c < nk; c++) somme[c] = new double[3];
                for (int i = 0; i < n; i++) {
                    conta[gruppo[i]]++;
                    for (int b = 0; b < 3; b++) somme[gruppo[i]][b] += colori[i][b];
                }
                spostamento = 0;
                for (int c = 0; c < nk; c++) {
                    // A cluster that got no pixels keeps its old centroid and adds no movement.
                    if (conta[c] == 0) continue;
                    for (int b = 0; b < 3; b++) somme[c][b] /= conta[c];
                    // Movement is the largest Euclidean shift of any centroid, in the same 0..1
                    // units as sigma, so sigma 0.01 is about 2.55 levels out of 255.
                    spostamento = Math.Max(spostamento, Math.Sqrt(dist2(somme[c], centri[c])));
                    centri[c] = somme[c];
                }
                iterazioni++;
            } while (spostamento > (double)sigma && iterazioni < 100);

            for (int y = 0, i = 0; y < result.Height; y++) {
                for (int x = 0; x < result.Width; x++, i++) {
                    int o = y * data.Stride + x * 3;
                    // gruppo holds the last pass's assignment and centri the means computed from
                    // it, so each pixel gets the mean of the group it was last put in.
                    for (int b = 0; b < 3; b++) bytes[o + b] = (byte)Math.Round(centri[gruppo[i]][b] * 255);
                }
            }
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            result.UnlockBits(data);
            return result;
        }

        private static double dist2(double[] a, double[] b) {
            double d = 0;
            for (int i = 0; i < 3; i++) d += (a[i] - b[i]) * (a[i] - b[i]);
            return d;
        }
    }
}
