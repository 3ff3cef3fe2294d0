using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

namespace filter {
    /// <summary>
    /// Static helpers for the cleaning pipeline. Some return a new bitmap and leave their input
    /// alone (to24bit, to32bit, dilatation, erosion). Others change the bitmap they are given and
    /// return that same instance (Contrasto, and the threshold steps on an 8bpp indexed input). The
    /// caller owns every bitmap returned.
    /// </summary>
    public class filterlab {
        /// <summary>
        /// The bitmap is locked in its own pixel format and the raw data goes to
        /// Contrast.ProcessFilter. The bitmap is therefore changed in place, and the same instance
        /// is returned.
        /// </summary>
        public static Bitmap Contrasto(Bitmap bm, double fattore) {
            Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
            BitmapData bmpData = bm.LockBits(rect, ImageLockMode.ReadWrite, bm.PixelFormat);
            // process image
            Contrast.ProcessFilter(bmpData, fattore);
            // unlock image
            bm.UnlockBits(bmpData);
            return bm;
        }
        // A bitmap made in memory has no resolution under Mono's libgdiplus (0, which
        // SetResolution refuses): then the copy keeps its own.
        private static void copiaRisoluzione(Bitmap source, Bitmap copy) {
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0) copy.SetResolution(source.HorizontalResolution, source.VerticalResolution);
        }
        /// <summary>
        /// Returns a new 32bpp ARGB copy; the source is neither modified nor disposed.
        /// </summary>
        public static Bitmap to32bit(Bitmap b) {
            Bitmap result = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppArgb);
            // DrawImage at a Point draws at the image's physical size, so the copy takes the
            // source resolution. With differing DPI the drawing would be scaled: a 300 dpi source
            // on a 96 dpi target would shrink to about a third.
            copiaRisoluzione(b, result);
            Graphics g = Graphics.FromImage(result);
            g.DrawImage(b, new Point(0, 0));
            g.Dispose();
            return result;
        }
        /// <summary>
        /// Returns a new 24bpp RGB copy; the alpha channel is not kept. Drawing also expands an
        /// 8bpp indexed image through its palette. Unlike an indexed bitmap, the result can be used
        /// with Graphics.FromImage.
        /// </summary>
        public static Bitmap to24bit(Bitmap b) {
            Bitmap result = new Bitmap(b.Width, b.Height, PixelFormat.Format24bppRgb);
            // The resolution is copied for the same reason as in to32bit.
            copiaRisoluzione(b, result);
            Graphics g = Graphics.FromImage(result);
            g.DrawImage(b, new Point(0, 0));
            g.Dispose();
            return result;
        }
        /// <summary>
        /// Black and white with a threshold computed from the image itself. The result is always a
        /// new 24bpp bitmap. An 8bpp indexed input is also thresholded in place along the way.
        /// </summary>
        public static Bitmap SIStrhesholdAuto(Bitmap image) {

            // SI threshold, then the same steps as with a threshold given by the caller
            int threshold = SISCalculateThreshold(image);
            return SIStrheshold(image, threshold);

        }
        /// <summary>
        /// Same as SIStrhesholdAuto, but with a threshold given by the caller. Gray values at or
        /// above it become white, so 0 turns everything white and anything above 255 turns
        /// everything black.
        /// </summary>
        public static Bitmap SIStrheshold(Bitmap image, int threshold) {

            // black pixel count (not used)
            int black = 0;
            // convert image to black and white
            Bitmap bw8 = toBW8bit(image, threshold, ref black);
            // convert to 24 bit (3 plane image), then release the 8bpp bitmap if toBW8bit made it
            Bitmap result = to24bit(bw8);
            if (bw8 != image) bw8.Dispose();


            return result;

        }
        // Convert to grayscale

        private static Bitmap grayscale(Bitmap source) {


            // -- Classe Perceptiva -- //
            // RGB
            double redRatio = 0.2125;
            // These perceptual weights sum to 1.0 (0.2125 + 0.7154 + 0.0721). White (255,255,255)
            // therefore stays at the top of the range, and the weighted sum never leaves the byte
            // range.
            double greenRatio = 0.7154;
            double blueRatio = 0.0721;


            // Returns a new 8bpp indexed image with a gray-ramp palette; the source is locked only
            // to read it. Source bytes are stored blue, green, red, so src[2] is red.
            // A 1bpp scan, or another format under 24 bits a pixel, is read from a 24bpp copy.
            Bitmap copia24 = (Image.GetPixelFormatSize(source.PixelFormat) < 24) ? to24bit(source) : null;
            if (copia24 != null) source = copia24;
            BitmapData sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, source.PixelFormat);


            // -- MAPPER -- //
            Bitmap destination = new Bitmap(source.Width, source.Height, PixelFormat.Format8bppIndexed);
            // Palette index i must display as gray level i. A new 8bpp indexed bitmap does not
            // come with that palette, so without this loop the gray values would show as unrelated
            // colours.
            ColorPalette palette = destination.Palette;
            for (int i = 0; i < palette.Entries.Length; i++) {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            // Palette returns a copy, so the edited palette only takes effect once it is assigned
            // back.
            destination.Palette = palette;
            // A new bitmap has no resolution under Mono's libgdiplus, and to24bit copies it.
            copiaRisoluzione(source, destination);


            BitmapData dstData = destination.LockBits(new Rectangle(0, 0,
                destination.Width, destination.Height),
                ImageLockMode.ReadWrite, destination.PixelFormat);
            unsafe {
                // get source image size
                int width = sourceData.Width;
                int height = sourceData.Height;
                // color components count in RGB - can be 3 or 4
                PixelFormat srcFormat = sourceData.PixelFormat;
                switch (srcFormat) {
                    case PixelFormat.Format24bppRgb:
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppArgb:
                    case PixelFormat.Format32bppPArgb:
                        // The 32bpp formats carry a fourth byte (alpha or unused), which is
                        // stepped over and not weighted.
                        int pixelSize = (srcFormat == PixelFormat.Format24bppRgb) ? 3 : 4;

                        // This is the padding at the end of each source row, because Stride is
                        // rounded up to a multiple of 4. For a 24bpp image 10 pixels wide: 30
                        // bytes of pixels, Stride 32, offset 2.
                        int srcOffset = sourceData.Stride - width * pixelSize;
                        // The destination has one byte per pixel, so the same 10-pixel row is 10
                        // bytes inside a 12-byte stride, an offset of 2.
                        int dstOffset = dstData.Stride - width;

                        byte* src = (byte*)sourceData.Scan0.ToPointer();
                        byte* dst = (byte*)dstData.Scan0.ToPointer();

                        // for each line
                        for (int y = 0; y < height; y++) {
                            // for each pixel
                            for (int x = 0; x < width; x++, src += pixelSize, dst++) {
                                *dst = (byte)((redRatio * src[2]) + (greenRatio * src[1]) + (blueRatio * src[0]));
                            }
                            src += srcOffset;
                            dst += dstOffset;
                        }

                        break;

                    default:

                        ushort* src16;
                        byte* dst8;

                        // Row starts are kept as pointers, which hold a 64-bit address whole.
                        byte* src16Offset = (byte*)sourceData.Scan0.ToPointer();
                        byte* dst8Offset = (byte*)dstData.Scan0.ToPointer();

                        int srcStride = sourceData.Stride;
                        int dstStride = dstData.Stride;

                        // color components count in source image - 3 or 4
                        int pixelSize16 = (srcFormat == PixelFormat.Format48bppRgb) ? 3 : 4;

                        // for each line
                        for (int y = 0; y < height; y++) {
                            src16 = (ushort*)(src16Offset + y * srcStride);
                            dst8 = dst8Offset + y * dstStride;
                            // for each pixel: the 16-bit gray value goes into the 8-bit row as its high byte
                            for (int x = 0; x < width; x++, src16 += pixelSize16, dst8++) {
                                *dst8 = (byte)(((redRatio * src16[2]) + (greenRatio * src16[1]) + (blueRatio * src16[0])) / 256);
                            }
                        }
                        break;
                }
            }
            // Both bitmaps are unlocked before the destination is returned, since a locked bitmap
            // cannot be locked again or drawn.
            source.UnlockBits(sourceData);
            destination.UnlockBits(dstData);
            if (copia24 != null) copia24.Dispose();
            return destination;
        }

        /// <summary>
        /// Thresholds to an 8bpp indexed image of pure 0 and 255, and counts the pixels set to 0 in
        /// black. A non-indexed input is first converted into a new bitmap by grayscale. An input
        /// already in 8bpp indexed format is overwritten and returned as is.
        /// </summary>
        private static Bitmap toBW8bit(
                         Bitmap image, int threshold, ref int black) {

            // Reset here so black counts this call only, even if the caller passes a variable that
            // already holds a value.
            black = 0;

            // area of the image
            Rectangle area = new Rectangle(0, 0, image.Width, image.Height);

            // check if we got a 8 bpp grayscale image already
            if (image.PixelFormat != PixelFormat.Format8bppIndexed) {
                image = grayscale(image);
            }
            // lock source bitmap data
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);

            // The area is the whole image, so the loops start at 0,0 and cover every pixel.
            int startX = area.Left;
            int startY = area.Top;
            int stopX = startX + area.Width;
            int stopY = startY + area.Height;

            // processing start and stop X,Y positions
            unsafe {
                if (image.PixelFormat == PixelFormat.Format8bppIndexed) {
                    // do the job
                    int offset = data.Stride - area.Width;
                    byte* ptr = (byte*)data.Scan0.ToPointer();

                    // allign pointer to the first pixel to process
                    ptr += (startY * data.Stride + startX);

                    // for each line
                    for (int y = startY; y < stopY; y++) {
                        // for each pixel
                        for (int x = startX; x < stopX; x++, ptr++) {
                            // The comparison is "at or above", so a pixel equal to the threshold
                            // becomes white.
                            if (*ptr >= threshold)
                                *ptr = 255;
                            else {
                                *ptr = 0;
                                black++;
                            }
                        }
                        ptr += offset;
                    }
                } else {
                    // do the job
                    byte* ptr = (byte*)data.Scan0.ToPointer() + (startX * 2);
                    int stride = data.Stride;

                    // for each line
                    for (int y = startY; y < stopY; y++) {
                        ushort* p = (ushort*)(ptr + stride * y);
                        // for each pixel
                        for (int x = startX; x < stopX; x++, p++) {
                            if (*p >= threshold)
                                *p = ushort.MaxValue;
                            else {
                                *p = 0;
                                black++;
                            }
                        }
                    }
                }
            }
            // unlock bitmap data 
            image.UnlockBits(data);


            return image;
        }




        // calculate threshold using an SIS algorithm 
        private static int SISCalculateThreshold(Bitmap source) {
            // area of the image
            Rectangle area = new Rectangle(0, 0, source.Width, source.Height);

            // check if we got a 8 bpp grayscale image already
            Bitmap grigia = null;
            if (source.PixelFormat != PixelFormat.Format8bppIndexed) {
                // The grayscale conversion makes a local copy, released at the end, so the
                // caller's bitmap is read but not changed.
                source = grigia = grayscale(source);
            }

            // lock source bitmap data
            BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, source.PixelFormat);

            // processing start and stop X,Y positions
            int startX = area.Left;
            int startY = area.Top;
            int stopX = startX + area.Width;
            int stopY = startY + area.Height;
            // The last column and row are left out, like the first ones, because each pixel used
            // needs a neighbour on every side.
            int xx = stopX - 1;
            int yy = stopY - 1;

            // The threshold is the gray mean weighted by gradient: sum(g * I) / sum(g), where g is
            // the larger of the horizontal and vertical differences around the pixel. Pixels on
            // edges therefore dominate. Example: gray 100 with g 50 and gray 200 with g 150 give
            // (5000 + 30000) / 200 = 175.
            unsafe {
                int stride = data.Stride;
                int offset = stride - area.Width;
                double dH;
                double dV;
                double dSum;
                // gradien and image sums
                double diffSum = 0;
                double imgSum = 0;

                // do the job
                byte* ptr = (byte*)data.Scan0.ToPointer() + startY * data.Stride + startX;
                // skip first line
                ptr += stride;

                //  inner image for mean gradient
                for (int y = startY + 1; y < yy; y++) {
                    // skip first pixel
                    ptr++;

                    // for each pixel
                    for (int x = startX + 1; x < xx; x++, ptr++) {
                        // calculate differences
                        dH = System.Math.Abs(ptr[1] - ptr[-1]);
                        // ptr[-stride] stays inside the image because the first row was skipped,
                        // and ptr[stride] does too because the last row is excluded.
                        dV = System.Math.Abs(ptr[stride] - ptr[-stride]);
                        // select maximum, add to sum
                        diffSum += dSum = (dH > dV) ? dH : dV;
                        // weight image values as well
                        imgSum += dSum * (*ptr);
                    }
                    // skip last pixel of the row and next row's first pixel
                    ptr += (offset + 1);
                }

                // The quotient is a weighted mean of values in 0..255, so the byte cast never
                // wraps. With no gradient at all (a flat image, or one under 3 pixels wide or
                // high) the threshold is 0. SIStrhesholdAuto then turns that into an all-white
                // image.
                int threshold = (diffSum != 0) ? (byte)(imgSum / diffSum) : (byte)0;
                source.UnlockBits(data);
                if (grigia != null) grigia.Dispose();
                return threshold;


            }

        }



        //Defining The Morphological Center
        public static Bitmap dilatation(Bitmap b) {
            // Returns a new bitmap where each pixel is the maximum of its 3x3 neighbourhood.
            // Bright areas grow by one pixel and isolated dark pixels vanish; the input is not
            // changed.
            return processFilter(b, "dilatation");
        }

        /// <summary>
        /// Returns a new bitmap where each pixel is the minimum of its 3x3 neighbourhood. Dark
        /// areas grow by one pixel and isolated bright pixels vanish; the input is not changed.
        /// </summary>
        public static Bitmap erosion(Bitmap b) {
            return processFilter(b, "erosion");
        }

        /// <summary>
        /// The output goes into a separate bitmap of the same size and format (and palette), so
        /// every neighbourhood is read from unmodified source pixels. Working in place would let
        /// values already changed on a row spread further along the scan. A 1bpp or 4bpp scan, or
        /// a 32bpp image, is filtered as a 24bpp copy and gives 24bpp. A name other than the two
        /// handled returns the new bitmap with no filter applied.
        /// </summary>
        private static Bitmap processFilter(Bitmap bm, String filtername) {
            int bitPixel = Image.GetPixelFormatSize(bm.PixelFormat);
            if (bitPixel < 8 || bitPixel == 32) {
                using (Bitmap copia = to24bit(bm)) return processFilter(copia, filtername);
            }
            Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
            BitmapData bmpData = bm.LockBits(rect, ImageLockMode.ReadWrite, bm.PixelFormat);
            Bitmap result = new Bitmap(bm.Width,bm.Height,bm.PixelFormat);
            if (bm.PixelFormat == PixelFormat.Format8bppIndexed) result.Palette = bm.Palette;
            copiaRisoluzione(bm, result);
            BitmapData resultBmpData = result.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
            switch (filtername) {
                case "dilatation":
                    dilatation(bmpData, resultBmpData, rect);
                    break;
                case "erosion":
                    erosion(bmpData, resultBmpData, rect);
                    break;
            }
            bm.UnlockBits(bmpData);
            result.UnlockBits(resultBmpData);
            return result;
        }

        //Morphological Dilatation For Grayscale Images..
        private static unsafe void dilatation(BitmapData sourceData, BitmapData destinationData, Rectangle rect) {
            // Every entry is 1, so the coverage check below never skips; a 0 would drop that
            // position from the neighbourhood. The kernel must stay rectSize by rectSize. 8bpp
            // indexed and 24bpp images are read as bytes, and every other format goes to the
            // 16-bit branch.
            short[,] kernel = {
            { 1, 1, 1 },
            { 1, 1, 1 },
            { 1, 1, 1 },
        };

            // With rectSize 3, rh is 1, giving row and column offsets of -1, 0 and +1 around the
            // centre.
            int rectSize = 3;

            PixelFormat pixelFormat = sourceData.PixelFormat;
            int startX = rect.Left;
            int startY = rect.Top;
            int stopX = startX + rect.Width;
            int stopY = startY + rect.Height;

            // center of the kernel
            int rh = rectSize >> 1;

            // we have two cases - processing 8 bits per pixel and then 24 bits per pixel as the most general case
            if ((pixelFormat == PixelFormat.Format8bppIndexed) || (pixelFormat == PixelFormat.Format24bppRgb)) {
                // get pixel size
                int step = (pixelFormat == PixelFormat.Format8bppIndexed) ? 1 : 3;

                // get destination image line length (stride = offset in bytes)
                int dstStride = destinationData.Stride;
                int srcStride = sourceData.Stride;

                unsafe {
                    // do image processing job
                    byte* src = (byte*)sourceData.Scan0.ToPointer();
                    byte* dst = (byte*)destinationData.Scan0.ToPointer();
                    // move to the first column to process
                    src += startX * step;
                    // startX is 0 here; this offset only matters for a rectangle that does not
                    // start at column 0.
                    dst += startX * step;
                    // for 8 bpp images
                    if (pixelFormat == PixelFormat.Format8bppIndexed) {
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            byte* p = src + y * srcStride;
                            byte* c = dst + y * dstStride;
                            byte max, pixel;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p++, c++) {
                                // Starting from 0 means any covered pixel replaces it. The centre
                                // is always covered, so the result always comes from a real pixel.
                                max = 0;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    // Rows above the image are skipped with continue, because
                                    // later kernel rows can still be inside. A row below the image
                                    // ends the loop, because every later row lies further down.
                                    // Columns follow the same rule, so a corner pixel takes its
                                    // maximum over 4 pixels and an edge pixel over 6.
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;
                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {

                                        // p points at (x, y), so the neighbour j rows and kt
                                        // columns away is at p + j * srcStride + kt.
                                        kt = jt - rh;
                                        ii = x + kt;

                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;

                                        // update maximum
                                        pixel = *(p + j * srcStride + kt);
                                        if (pixel > max)
                                            max = pixel;
                                    }

                                }

                                // get final value for the pixel
                                *c = max;
                            }
                        }
                    } else {
                        // for 24 bpp images
                        // for each line
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            byte* p = src + y * srcStride;
                            byte* c = dst + y * dstStride;
                            byte redMax, greenMax, blueMax;
                            byte* point;
                            byte red, green, blue;
                            int i, j, ii, jj, jt, kt;
                            // for each column
                            for (int x = startX; x < stopX; x++, p += 3, c += 3) {
                                redMax = greenMax = blueMax = 0;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {
                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;
                                        // update maximum
                                        point = p + j * srcStride + kt * 3;

                                        // Pixels are 3 bytes in blue, green, red order, so
                                        // point[2] is red.
                                        red = point[2];
                                        if (red > redMax)
                                            redMax = red;

                                        green = point[1];
                                        if (green > greenMax)
                                            greenMax = green;

                                        blue = point[0];
                                        if (blue > blueMax)
                                            blueMax = blue;
                                    }

                                }

                                // get final value for the pixel
                                c[2] = redMax;
                                c[1] = greenMax;
                                c[0] = blueMax;
                            }
                        }
                    }
                }
            // For 16 Bit
            } else {
                // get pixel size
                int step = (pixelFormat == PixelFormat.Format16bppGrayScale) ? 1 : 3;

                // get destination image line length (stride = offset in bytes)
                int dstStride = destinationData.Stride / 2;
                // Strides are in bytes, but these pointers step in 16-bit units, hence the
                // halving. A 48bpp row 10 pixels wide is 60 bytes, or 30 ushorts.
                int srcStride = sourceData.Stride / 2;

                unsafe {
                    // do image processing job
                    ushort* src = (ushort*)sourceData.Scan0.ToPointer();
                    ushort* dst = (ushort*)destinationData.Scan0.ToPointer();
                    // move to the first column to process
                    src += startX * step;
                    dst += startX * step;

                    // for 16 bpp images
                    if (pixelFormat == PixelFormat.Format16bppGrayScale) {
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            ushort* p = src + y * srcStride;
                            ushort* c = dst + y * dstStride;
                            ushort max, pixel;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p++, c++) {
                                max = 0;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {
                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;

                                        // update maximum
                                        pixel = *(p + j * srcStride + kt);
                                        if (pixel > max)
                                            max = pixel;
                                    }
                                }

                                // get final value for the pixel
                                *c = max;
                            }
                        }
                    } else {
                        // for 48 bpp images
                        // for each line
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            ushort* p = src + y * srcStride;
                            ushort* c = dst + y * dstStride;
                            ushort redMax, greenMax, blueMax;
                            ushort* point;
                            ushort red, green, blue;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p += 3, c += 3) {
                                redMax = greenMax = blueMax = 0;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {
                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;

                                        // update maximum
                                        point = p + j * srcStride + kt * 3;

                                        red = point[2];
                                        if (red > redMax)
                                            redMax = red;

                                        green = point[1];
                                        if (green > greenMax)
                                            greenMax = green;

                                        blue = point[0];
                                        if (blue > blueMax)
                                            blueMax = blue;
                                    }

                                }

                                // get final value for the pixel
                                c[2] = redMax;
                                c[1] = greenMax;
                                c[0] = blueMax;
                            }
                        }
                    }
                }

            }
        }


        //Morphological Erosion For Grayscale Images
        private static unsafe void erosion(BitmapData sourceData, BitmapData destinationData, Rectangle rect) {
            // This mirrors dilatation using the minimum. Running values start at the largest
            // possible sample, and each covered neighbour can only lower them. The variables named
            // max hold that running minimum, and borders use the same clipped window.
            short[,] kernel = {
            { 1, 1, 1 },
            { 1, 1, 1 },
            { 1, 1, 1 },
        };
            int rectSize = 3;

            PixelFormat pixelFormat = sourceData.PixelFormat;
            int startX = rect.Left;
            int startY = rect.Top;
            int stopX = startX + rect.Width;
            int stopY = startY + rect.Height;

            // center of the kernel
            int rh = rectSize >> 1;

            // we have two cases - processing 8 bits per pixel and then 24 bits per pixel as the most general case
            if ((pixelFormat == PixelFormat.Format8bppIndexed) || (pixelFormat == PixelFormat.Format24bppRgb)) {
                // get pixel size
                int step = (pixelFormat == PixelFormat.Format8bppIndexed) ? 1 : 3;

                // get destination image line length (stride = offset in bytes)
                int dstStride = destinationData.Stride;
                int srcStride = sourceData.Stride;

                unsafe {
                    // do image processing job
                    byte* src = (byte*)sourceData.Scan0.ToPointer();
                    byte* dst = (byte*)destinationData.Scan0.ToPointer();
                    // move to the first column to process
                    src += startX * step;
                    dst += startX * step;

                    // for 8 bpp images
                    if (pixelFormat == PixelFormat.Format8bppIndexed) {
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            byte* p = src + y * srcStride;
                            byte* c = dst + y * dstStride;
                            byte max, pixel;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p++, c++) {
                                // Starting at 255, the top of the byte range, guarantees that the
                                // result is always the value of a real covered pixel, because the
                                // centre is always covered.
                                max = 255;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {
                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;

                                        // update minimum
                                        pixel = *(p + j * srcStride + kt);
                                        if (pixel < max)
                                            max = pixel;
                                    }

                                }

                                // get final value for the pixel
                                *c = max;
                            }
                        }
                    } else {
                        // for 24 bpp images
                        // for each line
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            byte* p = src + y * srcStride;
                            byte* c = dst + y * dstStride;
                            byte redMax, greenMax, blueMax;
                            byte* point;
                            byte red, green, blue;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p += 3, c += 3) {
                                redMax = greenMax = blueMax = 255;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {

                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;


                                        // update minimum
                                        point = p + j * srcStride + kt * 3;

                                        red = point[2];
                                        if (red < redMax)
                                            redMax = red;

                                        green = point[1];
                                        if (green < greenMax)
                                            greenMax = green;

                                        blue = point[0];
                                        if (blue < blueMax)
                                            blueMax = blue;
                                    }

                                }


                                // get final value for the pixel
                                c[2] = redMax;
                                c[1] = greenMax;
                                c[0] = blueMax;
                            }
                        }
                    }
                }
            } else {
                // get pixel size
                int step = (pixelFormat == PixelFormat.Format16bppGrayScale) ? 1 : 3;

                // get destination image line length (stride = offset in bytes)
                int dstStride = destinationData.Stride / 2;
                int srcStride = sourceData.Stride / 2;

                unsafe {
                    // do image processing job
                    ushort* src = (ushort*)sourceData.Scan0.ToPointer();
                    ushort* dst = (ushort*)destinationData.Scan0.ToPointer();
                    // move to the first column to process
                    src += startX * step;
                    dst += startX * step;

                    // for 16 bpp images
                    if (pixelFormat == PixelFormat.Format16bppGrayScale) {
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            ushort* p = src + y * srcStride;
                            ushort* c = dst + y * dstStride;
                            ushort max, pixel;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p++, c++) {
                                // ushort.MaxValue plays the role of 255 for 16-bit samples.
                                max = ushort.MaxValue;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {

                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;

                                        // update minimum
                                        pixel = *(p + j * srcStride + kt);
                                        if (pixel < max)
                                            max = pixel;
                                    }
                                }

                                // get final value for the pixel
                                *c = max;
                            }
                        }
                    } else {
                        // for 48 bpp images
                        // for each line
                        for (int y = startY; y < stopY; y++) {
                            // pixels in source and destination images
                            ushort* p = src + y * srcStride;
                            ushort* c = dst + y * dstStride;
                            ushort redMax, greenMax, blueMax;
                            ushort* point;
                            ushort red, green, blue;
                            int i, j, ii, jj, jt, kt;

                            // for each column
                            for (int x = startX; x < stopX; x++, p += 3, c += 3) {
                                redMax = greenMax = blueMax = ushort.MaxValue;

                                // for each kernel line
                                for (i = 0; i < rectSize; i++) {
                                    j = i - rh;
                                    jj = y + j;

                                    // skip the line if beyond image
                                    if (jj < startY) continue;
                                    if (jj >= stopY) break;

                                    // for each kernel column
                                    for (jt = 0; jt < rectSize; jt++) {
                                        kt = jt - rh;
                                        ii = x + kt;
                                        if (ii < startX) continue;
                                        if (ii >= stopX) break;

                                        // skip point if kernel does not cover it
                                        if (kernel[i, jt] != 1)
                                            continue;


                                        // update minimum
                                        point = p + j * srcStride + kt * 3;

                                        red = point[2];
                                        if (red < redMax)
                                            redMax = red;

                                        green = point[1];
                                        if (green < greenMax)
                                            greenMax = green;

                                        blue = point[0];
                                        if (blue < blueMax)
                                            blueMax = blue;
                                    }
                                }

                                // get final value for the pixel
                                c[2] = redMax;
                                c[1] = greenMax;
                                c[0] = blueMax;
                            }
                        }
                    }
                }
            }
        }

        // smoothMedian
        private static unsafe void smoothMedian(BitmapData source, BitmapData destination, Rectangle rect, String message) {
            // 3x3 median from source to destination, computed per channel for colour. The window
            // shrinks at borders, and the sample at index count >> 1 of the sorted values is
            // taken. Nine samples give the 5th value; a corner's 4 samples give the 3rd, which is
            // the higher of the two middle values.
            int rectSize = 3;
            // Bytes per pixel: 1 for 8bpp, 3 for 24bpp, 4 for 32bpp. The colour branch sorts only
            // the first three bytes; a 32bpp pixel keeps its own fourth byte from the source.
            int pixelSize = Image.GetPixelFormatSize(source.PixelFormat) / 8;

            int startX = rect.Left;
            int startY = rect.Top;
            int stopX = startX + rect.Width;
            int stopY = startY + rect.Height;

            int srcStride = source.Stride;
            int dstStride = destination.Stride;


            // The row padding in each buffer, skipped after every line.
            int isLine = srcStride - rect.Width * pixelSize;
            int idLine = dstStride - rect.Width * pixelSize;

            int i, j, ii;
            int max = rectSize >> 1;
            int count;

            // One buffer per channel, reused for every pixel. Nine slots are enough because count
            // never exceeds rectSize * rectSize; the grayscale branch uses rg only.
            byte[] rr = new byte[rectSize * rectSize];
            byte[] rg = new byte[rectSize * rectSize];
            byte[] rb = new byte[rectSize * rectSize];

            // do the job
            byte* src = (byte*)source.Scan0.ToPointer();
            byte* dst = (byte*)destination.Scan0.ToPointer();
            // allign pointers to the first pixel to process
            src += startY * srcStride + startX * pixelSize;
            // Both pointers start at the first pixel of the rectangle, and neighbours are reached
            // by offsets relative to them.
            dst += startY * dstStride + startX * pixelSize;
            byte* point;
            // for 8 bpp grayscale images
            if (destination.PixelFormat == PixelFormat.Format8bppIndexed) {
                // for each line
                for (int y = startY; y < stopY; y++) {
                    // for each pixel
                    for (int x = startX; x < stopX; x++, src++, dst++) {
                        // count is the number of samples the clipped window gathered; only that
                        // prefix of the buffers is sorted.
                        count = 0;

                        // for each kernel line
                        for (i = -max; i <= max; i++) {
                            j = y + i;
                            // skip line if outside
                            if (j < startY) continue;
                            if (j >= stopY) break;

                            // for each kernel column

                            for (ii = -max; ii <= max; ii++) {
                                // j is reused here as the column index.
                                j = x + ii;
                                // skip point if outside
                                if (j < startX) continue;
                                if (j >= stopX) break;

                                // update median
                                rg[count++] = *(src + i * srcStride + ii);
                            }
                        }

                        // sort it
                        Array.Sort(rg, 0, count);
                        // get the median
                        *dst = rg[count >> 1];
                    }
                    src += isLine;
                    dst += idLine;
                }
            } else {
                if (message != null) {
                    message = "    ";
                }
                // for 24 bpp color images
                double mediaIncrement = stopY - startY;
                // for each line
                for (int y = startY; y < stopY; y++) {
                    String percentualeIncremento = (Math.Round(y / mediaIncrement * 100, 0)).ToString();
                    if (percentualeIncremento.Equals("100")) {
                        percentualeIncremento = "99";
                    }
                    if (percentualeIncremento.Length == 1) {
                        percentualeIncremento = "  " + percentualeIncremento + "%";
                    }
                    if (percentualeIncremento.Length == 2) {
                        percentualeIncremento = " " + percentualeIncremento + "%";
                    }
                    if (message != null) {
                        message = message.Substring(0, message.Length - 4) + percentualeIncremento;
                    }
                    // for each pixel
                    for (int x = startX; x < stopX; x++, src += pixelSize, dst += pixelSize) {
                        count = 0;

                        // for each kernel line
                        for (i = -max; i <= max; i++) {
                            j = y + i;
                            // skip line if outside
                            if (j < startY) continue;
                            if (j >= stopY) break;

                            // for each kernel column

                            for (ii = -max; ii <= max; ii++) {
                                j = x + ii;
                                // skip point if outside
                                if (j < startX) continue;
                                if (j >= stopX) break;

                                // update median
                                point = src + i * srcStride + ii * pixelSize;
                                // The channels go into separate buffers and are sorted
                                // independently, so the output colour may combine values from
                                // different pixels.
                                rr[count] = point[2];
                                rg[count] = point[1];
                                rb[count] = point[0];
                                count++;
                            }
                        }

                        // sort it
                        Array.Sort(rr, 0, count);
                        Array.Sort(rg, 0, count);
                        Array.Sort(rb, 0, count);
                        // get the median
                        j = count >> 1;
                        dst[2] = rr[j];
                        dst[1] = rg[j];
                        dst[0] = rb[j];
                        if (pixelSize == 4) dst[3] = src[3];
                    }
                    src += isLine;
                    dst += idLine;
                }
            }
        }

        // Smoothing
        private static Bitmap Smoothing(Bitmap bm, String labelMessage) {
            // Runs one median pass into a new bitmap of the same size and format. The separate
            // output keeps every window reading original pixels, and the input is unlocked
            // unchanged.
            Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
            BitmapData bmpData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
            Bitmap result = new Bitmap(bm.Width, bm.Height, bmpData.PixelFormat);
            copiaRisoluzione(bm, result);
            BitmapData resultBmpData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, result.PixelFormat);
            smoothMedian(bmpData, resultBmpData, rect, labelMessage);
            bm.UnlockBits(bmpData);
            result.UnlockBits(resultBmpData);
            return result;
        }

        /// <summary>
        /// Applies the median filter UpDownSmoothValueValue times, each pass working on the
        /// previous result. The int cast cuts the count toward zero, so 2.7 gives 2 passes, and
        /// zero or a negative value returns mainBitmap itself.
        /// </summary>
        public static Bitmap doSmooth(Bitmap mainBitmap, decimal UpDownSmoothValueValue, String message) {
            for (int i = 0; i < (int)UpDownSmoothValueValue; i++) {
                Bitmap smussata = Smoothing(mainBitmap, message);
                // A pass's result is released once the next pass has read it; the caller's is kept.
                if (i > 0) mainBitmap.Dispose();
                mainBitmap = smussata;
            }
            return mainBitmap;
        }

        /// <summary>
        /// Applies steps written as "name|arg|arg" in list order, each taking the previous output.
        /// Names not handled by the switch are ignored. clusterprocessed ends true only if a
        /// cluster step completed.
        /// </summary>
        public static Bitmap applicasquenzaFiltri(Bitmap mainBitmap, List<string> sequence, ref Boolean clusterprocessed) {
            clusterprocessed = false;
            // A new NumberFormatInfo uses the culture-independent separator ".", so the contrast
            // value is read the same on every machine. The other numbers go through int.Parse and
            // decimal.Parse with the current culture, and a malformed one throws FormatException.
            NumberFormatInfo nfi = new NumberFormatInfo();
            foreach (string filter in sequence) {

                // A step with no '|' gives a single element, so its defaults apply.
                string[] parti = filter.Split('|');
                switch (parti[0]) {
                    case "bwauto":
                        mainBitmap = SIStrhesholdAuto(mainBitmap);
                        break;
                    case "bwmanual":
                        // 125 is used when no value is given; it is compared against 8-bit gray
                        // levels 0..255.
                        int threshold = 125;
                        if (parti.Length > 1) {
                            threshold = int.Parse(parti[1]);
                        }
                        mainBitmap = SIStrheshold(mainBitmap, threshold);
                        break;
                    case "erosion":
                        mainBitmap = erosion(mainBitmap);
                        break;
                    case "dilatation":
                        mainBitmap = dilatation(mainBitmap);
                        break;
                    case "smooth":
                        // The smooth step has no default: without a count, parti[1] throws
                        // IndexOutOfRangeException.
                        mainBitmap = doSmooth(mainBitmap, decimal.Parse(parti[1]), null);
                        break;
                    case "contrast":
                        double value = 125;
                        if (parti.Length > 1) {
                            // Both "." and "," become the "." of nfi, so "1,5" and "1.5" both give
                            // 1.5.
                            value = double.Parse(parti[1].Replace(".", nfi.NumberDecimalSeparator).Replace(",", nfi.NumberDecimalSeparator), nfi);
                        }
                        // The value is passed as the gamma factor, which createTable clamps to
                        // 0.1..5, so the default 125 acts as 5. A 24bpp bitmap is changed in
                        // place.
                        mainBitmap = gammaCorrection.gammaProcess(mainBitmap, value);
                        break;
                    case "cluster":
                        // The defaults are k = 2 and sigma = 0.05 when the arguments are missing.
                        decimal clusterK = 2;
                        if (parti.Length > 1) {
                            clusterK = decimal.Parse(parti[1]);
                        }
                        decimal clusterSigma = 5E-2M;
                        if (parti.Length > 2) {
                            clusterSigma = decimal.Parse(parti[2]);
                        }
                        mainBitmap = kmInt.imageModification.doClusteringKmeans(mainBitmap, clusterK, clusterSigma);
                        // The flag is set only after doClusteringKmeans returns, so a step that
                        // throws leaves it false.
                        clusterprocessed = true;
                        break;
                }
            }
            return mainBitmap;
        }
    }
}
