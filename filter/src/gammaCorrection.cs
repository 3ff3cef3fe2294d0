/*
 * Brightens or darkens an image by passing every colour byte through a 256-entry power-curve
 * table. gammaProcess turns any non-24bpp input into a 24bpp copy, locks it, builds the table from
 * the factor and hands both to GammaFilterProcess, which rewrites the bytes in place before the
 * bitmap is unlocked and returned.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;


namespace filter {
    public static class gammaCorrection {
        // Create gamma correction table
        private static byte[] createTable(double fattore) {
            byte[] table = new byte[256];
            // The factor is clamped to 0.1–5, and its reciprocal is the exponent, so a factor
            // above 1 brightens. For example, a factor of 2 gives k = 0.5, so 64 maps to
            // (64/255)^0.5·255 + 0.5 ≈ 128.
            double valoreGamma = Math.Max(0.1, Math.Min(5, fattore));
            double k = 1.0 / valoreGamma;

            for (int i = 0; i < 256; i++) {
                table[i] = (byte)Math.Min(255, (int)((Math.Pow((double)i / 255.0, k) * 255.0) + 0.5));
            }

            return table;
        }

        public static Bitmap gammaProcess(Bitmap bm,double fattore) {
            //sempre per sicurezza di nuovo
            if (bm.PixelFormat != PixelFormat.Format24bppRgb) {
                // Only this path works on a new bitmap; a 24bpp input is changed in place and
                // returned.
                bm = filterlab.to24bit(bm);
            }
            Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
            BitmapData bmpData = bm.LockBits(rect, ImageLockMode.ReadWrite, bm.PixelFormat);
            byte[] table = createTable(fattore);
            GammaFilterProcess(bmpData, table);
            bm.UnlockBits(bmpData);
            return bm;
        }

        private static unsafe void GammaFilterProcess(BitmapData imageData, byte[] table) {
            // get image dimension
            int width = imageData.Width;
            int height = imageData.Height;
            // color components count in grayscale - 1, in RGB - 3
            int pixelSize = (imageData.PixelFormat == PixelFormat.Format8bppIndexed) ? 1 : 3;
            // align size
            int align = imageData.Stride - width * pixelSize;
            // do the job
            byte* ptr = (byte*)imageData.Scan0.ToPointer();
            // for each line
            for (int y = 0; y < height; y++) {
                // Blue, green and red bytes all use the same table.
                int n = width * pixelSize;
                // for each pixel
                for (int x = 0; x < n; x++, ++ptr) {
                    *ptr = table[*ptr];
                }
                // This skips the row's stride padding, which is never remapped.
                ptr += align;
            }
        }
    }
}
