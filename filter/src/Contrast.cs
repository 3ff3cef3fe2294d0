using System;
using System.Drawing.Imaging;

namespace filter {
    /// <summary>
    /// Contrast through a 256-entry lookup table: each value is pushed away from mid-grey 128 by
    /// the factor. Works on 8bpp indexed, 24bpp and 32bpp data; alpha is left alone, and 1bpp and
    /// 4bpp data is left unchanged.
    /// </summary>
    public static class Contrast {
        private static byte[] createTable(double fattore) {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++) {
                table[i] = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(128 + (i - 128) * fattore)));
            }
            return table;
        }

        public static unsafe void ProcessFilter(BitmapData imageData, double fattore) {
            int bits = System.Drawing.Image.GetPixelFormatSize(imageData.PixelFormat);
            // packed pixels (1 or 4 bits) are palette indices with no byte of their own: unchanged
            if (bits < 8)
                return;
            byte[] table = createTable(fattore);
            int pixelSize = bits / 8;
            // colour bytes per pixel: the fourth byte of a 32bpp pixel is alpha
            int colorBytes = Math.Min(3, pixelSize);
            for (int y = 0; y < imageData.Height; y++) {
                // each row starts at its stride, so the padding is skipped
                byte* ptr = (byte*)imageData.Scan0.ToPointer() + y * imageData.Stride;
                for (int x = 0; x < imageData.Width; x++, ptr += pixelSize) {
                    for (int c = 0; c < colorBytes; c++) {
                        ptr[c] = table[ptr[c]];
                    }
                }
            }
        }
    }
}
