/*
 * Applies a chain of native image stages to a bitmap. performseparated decrypts the kernel source
 * file, creating it from kernel.cl when it is absent, hands it to the native side and copies the
 * 32-bit pixels out. It then runs fill, starting scale, barrel remap, final scale, antialiasing
 * and rotation in that order; each stage writes a new buffer that becomes the next stage's input,
 * and a skipped stage passes its input through. The last buffer is copied into a new bitmap and
 * the native side is cleaned up, while performall makes one combined native call instead and
 * barrellPoligono maps lists of points.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using System.Collections.Generic;

using System.Diagnostics;

using System.IO;
using System.Text;
using System.Runtime.InteropServices;


namespace ocl_sup
{
    public class oclper

    {
        /// <summary>
        /// Redraws the bitmap into a new 32bpp ARGB bitmap so native code always sees four bytes
        /// per pixel; the source is left unchanged and the caller owns the result.
        /// </summary>
        public static Bitmap to32bit(Bitmap b)
        {
            Bitmap n = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppArgb);
            // Matching the DPI keeps DrawImage at a Point drawing pixel for pixel, because GDI+
            // otherwise scales by the ratio of the two resolutions.
            n.SetResolution(b.HorizontalResolution, b.VerticalResolution);
            Graphics g = Graphics.FromImage(n);
            g.DrawImage(b, new Point(0, 0));
            g.Dispose();
            return n;
        }

        /// <summary>
        /// Flattens the points into x,y floats, runs the native barrel mapping and reads the result
        /// back. When binaries is true no native call is made, ondulazionesize stays null and the
        /// list comes back empty.
        /// </summary>
        public unsafe static List<PointF> barrellPoligono(List<PointF> lp, bool binaries, int platformid, int deviceid, float[] param, int w, int h)
        {
            float* ondulazionesize = null;
            float[] pfp = new float[lp.Count * 2];
            for (int i = 0; i < pfp.Length; i++)
            {
                // Index i maps to point i / 2 and coordinate i % 2, so the points (1,2) and (3,4)
                // become [1, 2, 3, 4].
                int b = i / 2;
                int index = 0;
                Math.DivRem(i, 2, out index);
                if (index == 0)
                {
                    pfp[i] = lp[b].X;
                }
                else
                {
                    pfp[i] = lp[b].Y;
                }
            }
            fixed (float* pointpolys = pfp)
               
            fixed (float* pparam = param)
            {
                if (binaries)
                {
                }
                else
                {
                    // Runs with the same width, height and param before barrellpoligono; its
                    // returned pointer is not stored.
                    copyImp.calcolaAumento(platformid, deviceid, w, h, pparam);
                    ondulazionesize = copyImp.barrellpoligono(platformid, deviceid, pointpolys, pparam, w, h);
                }
            }

            List<PointF> lpretu = new List<PointF>();
            // Two floats are read back for each input point, so the result has the same count and
            // order as lp.
            for (int i = 0; ondulazionesize != null && i < lp.Count; i++)
            {
                lpretu.Add(new PointF(ondulazionesize[2 * i], ondulazionesize[2 * i + 1]));
            }
            return lpretu;
        }
        static string decryptkprogram(string kernelfiile)
        {
            
            byte[] encryptedkernel = File.ReadAllBytes(kernelfiile);
            byte[] bdecryptekernel = StringEncryptionCompression.Decrypt(encryptedkernel, "#oclk@ernel");
            // A file that fails to decrypt makes Decrypt return null, and GetString then throws.
            string decryptekernel = Encoding.UTF8.GetString(bdecryptekernel);
            return decryptekernel;
        }
        static void cryptkprogram( string kernelfiile)
        {   
            // Only a kernel.cl in the working directory serves as the source; without it nothing
            // is written, and the later ReadAllBytes throws FileNotFoundException.
            if (File.Exists("kernel.cl"))
            {
                StreamReader sr = new StreamReader("kernel.cl");
                string baseckernel = sr.ReadToEnd();
                sr.Close();
                byte[] encryptffkernel = StringEncryptionCompression.Encrypt(Encoding.UTF8.GetBytes(baseckernel), "#oclk@ernel");
                // FileMode.Create overwrites any existing file of that name.
                FileStream fs = new FileStream(kernelfiile,FileMode.Create);
               fs.Write(encryptffkernel,0,encryptffkernel.Length);
                fs.Close();
            }
        }
        /// <summary>
        /// fillblack, startsscale, scalex and scaley, antialia and angle each switch one stage on.
        /// param goes to the native barrel stages and needs at least 29 entries, since param[27]
        /// and param[28] are read directly.
        /// </summary>
        public unsafe static Bitmap performseparated(
            bool fillblack, PointF startsscale,
            bool binaries, int platformid, int deviceid, Bitmap bm, float[] param, float scalex, float scaley, float angle, int antialia)
        {
            String kernelfile = "kernelOCL.dll";

            // The encrypted kernel file is built once from kernel.cl and reused on later calls.
            if (!File.Exists(kernelfile))
            {
                cryptkprogram(kernelfile);
            }

          string decryptkernel=  decryptkprogram(kernelfile);
            byte[]pkernel = Encoding.UTF8.GetBytes(decryptkernel);
            // Without braces, fixed pins pkernel only for the getKprogram call that follows, which
            // is the only place the pointer is used.
            fixed(byte *kr=pkernel)

            copyImp.getKprogram(platformid, deviceid, kr, pkernel.Length);


            // bm now refers to the 32bpp copy; the caller's bitmap is not disposed here.
            bm = to32bit(bm);
            int pixelSize = 4;//4 byte per pixel
            BitmapData BufferIni = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, bm.PixelFormat);
            byte[] allpixelini = new byte[BufferIni.Stride * BufferIni.Height];
            Marshal.Copy(BufferIni.Scan0, allpixelini, 0, BufferIni.Stride * BufferIni.Height);
            // The pixels are copied into a managed buffer before unlocking, so each native stage
            // works on managed arrays that are pinned only during its own call.
            bm.UnlockBits(BufferIni);


            // Timing starts after the kernel load and the pixel copy, so RunTime covers only the
            // stage chain and the output copy.
            Stopwatch sw1 = new Stopwatch();
            sw1.Start();
            Console.WriteLine("inizio...");
            int initconewNewWidth = bm.Width;
            int initconewNewHeight = bm.Height;

            int actualwidth = initconewNewWidth;
            int actualheight = initconewNewHeight;

            // Row stride is rounded up to a multiple of 4 bytes, which with four bytes per pixel
            // equals width * 4. For example, 101 pixels give (404 + 3) / 4 * 4 = 404, the same
            // stride GDI+ uses for the output bitmap, so the final Marshal.Copy fits exactly.
            int alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
            byte[] allpixelout = new byte[alignementscanline * actualheight];

            if (fillblack)
            {

                {
                    actualwidth = initconewNewWidth;
                    actualheight = initconewNewHeight;
                    alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
                    allpixelout = new byte[alignementscanline * actualheight];

                    fixed (byte* inn = allpixelini, outt = allpixelout)
                    {
                        if (binaries)
                        {
                        }
                        else
                        {
                            // Writes into a buffer the same size as the input, with all fill
                            // colour components zero.
                            copyImp.emptyBlackimage(platformid, deviceid, inn, outt, initconewNewWidth, initconewNewHeight, actualwidth, actualheight, 0, 0, 0, 0);
                        }
                    }
                }
            }
            else
            {
                // With fillblack off, the input buffer itself passes on without a copy.
                allpixelout = allpixelini;
            }
            // The filled image is the starting scale's input.
            allpixelini = allpixelout;
            actualwidth = initconewNewWidth;
            actualheight = initconewNewHeight;

            alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
            allpixelout = new byte[alignementscanline * actualheight];


            // Starting scale: sizes are truncated by the int cast, so 101 * 0.5 = 50.5 becomes 50.
            if (startsscale.X != 1 || startsscale.Y != 1)
            {

                {
                    actualwidth = (int)(initconewNewWidth * startsscale.X);
                    actualheight = (int)(initconewNewHeight * startsscale.Y);
                    alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
                    allpixelout = new byte[alignementscanline * actualheight];

                    fixed (byte* inn = allpixelini, outt = allpixelout)
                    {
                        if (binaries)
                        {
                        }
                        else
                        {
                            copyImp.scalewh(platformid, deviceid, inn, outt, initconewNewWidth, initconewNewHeight, actualwidth, actualheight, startsscale.X, startsscale.Y, 1);
                        }
                    }
                }
            }
            else
            {
                allpixelout = allpixelini;
            }
            // From here on, initconewNewWidth and initconewNewHeight hold the size of the buffer
            // in allpixelini, which each stage reads as its input size.
            initconewNewWidth = actualwidth;
            initconewNewHeight = actualheight;
            allpixelini = allpixelout;

            float* ondulazionesize;
            fixed (float* pparam = param)
            {
                if (binaries)
                {
                    ondulazionesize = binimp.calcolaAumento(platformid, deviceid, initconewNewWidth, initconewNewHeight, pparam);

                }
                else
                {
                    ondulazionesize = copyImp.calcolaAumento(platformid, deviceid, initconewNewWidth, initconewNewHeight, pparam);
                }

            }


            // param[27] and param[28] give the barrel margin; any nonzero value grows the output
            // on that axis by twice the value's truncated whole part.
            float cx = param[27];
            float cy = param[28];

            alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
            allpixelout = new byte[alignementscanline * actualheight];

            if (cx != 0 || cy != 0)
            {

                // The cast binds before the multiply, so 640x480 with cx = 10.7 and cy = 0 gives
                // 640 + 10 * 2 = 660 by 480.
                actualwidth = initconewNewWidth + (int)cx * 2;
                actualheight = initconewNewHeight + (int)cy * 2;
                alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
                allpixelout = new byte[alignementscanline * actualheight];

                fixed (float* pparam = param)
                {
                    fixed (byte* inn = allpixelini, outt = allpixelout)
                    {
                        if (binaries)
                        {
                            binimp.barrellrgb(platformid, deviceid, inn, outt, pparam, initconewNewWidth, initconewNewHeight, actualwidth, actualheight);
                        }
                        else
                        {
                            copyImp.barrellrgb(platformid, deviceid, inn, outt, pparam, initconewNewWidth, initconewNewHeight, actualwidth, actualheight);
                        }

                    }
                }
            }
            else
            {
                allpixelout = allpixelini;
            }
            initconewNewWidth = actualwidth;
            initconewNewHeight = actualheight;
            allpixelini = allpixelout;

            if (scalex != 1 || scaley != 1)
            {
                float correzionex = -1.5f;
                // Math.Round with no mode rounds halves to even, so 101 * 0.5 = 50.5 gives 50
                // while 103 * 0.5 = 51.5 gives 52; the starting scale truncates instead.
                actualwidth = (int)Math.Round(initconewNewWidth * scalex, 0);
                actualheight = (int)Math.Round(initconewNewHeight * scaley, 0);
                alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
                allpixelout = new byte[alignementscanline * actualheight];
                fixed (byte* inn = allpixelini, outt = allpixelout)
                {
                    if (binaries)
                    {
                    }
                    else
                    {
                        copyImp.scalewh(platformid, deviceid, inn, outt, initconewNewWidth, initconewNewHeight, actualwidth, actualheight, scalex, scaley, correzionex);
                    }
                }

            }
            else
            {
                allpixelout = allpixelini;
            }
            initconewNewWidth = actualwidth;
            initconewNewHeight = actualheight;
            allpixelini = allpixelout;

            // This stage runs only when antialia == 1; any other value passes the buffer through.
            if (antialia == 1)

            {
                // Antialiasing keeps the size, so input and output are both actualwidth by
                // actualheight and the current stride still applies.
                allpixelout = new byte[alignementscanline * actualheight];
                fixed (byte* inn = allpixelini, outt = allpixelout)
                {
                    if (binaries)
                    {
                        binimp.antialiasing(platformid, deviceid, inn, outt, actualwidth, actualheight, actualwidth, actualheight);

                    }
                    else
                    {
                        copyImp.antialiasing2(platformid, deviceid, inn, outt, actualwidth, actualheight, actualwidth, actualheight);

                    }
                }
            }
            else
            {
                allpixelout = allpixelini;
            }
            initconewNewWidth = actualwidth;
            initconewNewHeight = actualheight;
            allpixelini = allpixelout;

            // Any nonzero angle rotates the image; newsize is read after the native sizing call as
            // float width and height, which are truncated here to whole pixels.
            if (angle != 0)
            {
                float[] newsize = new float[2];
                fixed (float* pnewsize = newsize)
                {
                  if (binaries)
                    {
                        binimp.calcolaAumentoDopoRotazione(platformid, deviceid, initconewNewWidth, initconewNewHeight, angle, pnewsize);
                    }
                    else
                    {
                      copyImp.calcolaAumentoDopoRotazione(platformid, deviceid, initconewNewWidth, initconewNewHeight, angle, pnewsize);
                    }
                }
                actualwidth = (int)newsize[0];
                actualheight = (int)newsize[1];

                alignementscanline = (4 * (((actualwidth) * pixelSize + 3) / 4));
                allpixelout = new byte[alignementscanline * actualheight];

                fixed (byte* inn = allpixelini, outt = allpixelout)
                {
                    if (binaries)
                    {
                        // Areas outside the rotated image get fill components that are all zero.
                        binimp.rotazionergb(platformid, deviceid, inn, outt, angle, initconewNewWidth, initconewNewHeight, actualwidth, actualheight, 0,0,0,0);
                    }
                    else
                    {
                        copyImp.rotazionergb(platformid, deviceid, inn, outt, angle, initconewNewWidth, initconewNewHeight, actualwidth, actualheight, 0, 0, 0, 0);
                    }

                }


            }
            else
            {
                allpixelout = allpixelini;
            }

            // Uses the pixel format of bm, which to32bit made 32bpp ARGB, so Stride * Height
            // matches the length of allpixelout.
            Bitmap newbitmap = new Bitmap(actualwidth, actualheight, bm.PixelFormat);
            newbitmap.SetResolution(bm.HorizontalResolution, bm.VerticalResolution);
            // bm is the converted copy, no longer needed.
            bm.Dispose();
            BitmapData outputData = newbitmap.LockBits(new Rectangle(0, 0, newbitmap.Width, newbitmap.Height), ImageLockMode.WriteOnly, newbitmap.PixelFormat);
            Marshal.Copy(allpixelout, 0, outputData.Scan0, outputData.Stride * outputData.Height);
            newbitmap.UnlockBits(outputData);
            TimeSpan ts = sw1.Elapsed;
            // Milliseconds / 10 gives hundredths, so 1234 ms prints as 00:00:01.23.
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            Console.WriteLine("RunTime " + elapsedTime);
            // Called at the end of each completed performseparated run, after the result bitmap is
            // filled.
            copyImp.clean_up(platformid, deviceid);
            return newbitmap;
        }


        /// <summary>
        /// Hands the whole chain to a single performAlltrasformation call; angle, scale and
        /// antialia pass straight through, and the pixels come back through a native pointer.
        /// </summary>
        public unsafe static Bitmap performall(bool binaries, int plataformid, int deviceid, Bitmap bm, float[] param, float angle, float scale, int antialia)
        {
            bm = to32bit(bm);
            int pixelSize = 4;//4 byte per pixel
            BitmapData BufferIni = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, bm.PixelFormat);
            byte[] allpixelini = new byte[BufferIni.Stride * BufferIni.Height];
            Marshal.Copy(BufferIni.Scan0, allpixelini, 0, BufferIni.Stride * BufferIni.Height);
            bm.UnlockBits(BufferIni);


            // Timing covers the native call and the copy into the new bitmap.
            Stopwatch sw1 = new Stopwatch();
            sw1.Start();
            Console.WriteLine("inizio...");

            byte* allpixelout1;
            fixed (float* pparam = param)
            {
                fixed (byte* inn = allpixelini)
                {
                    if (binaries)
                    {
                        allpixelout1=binimp.performAlltrasformation(plataformid, deviceid, inn, pparam, bm.Width, bm.Height,angle, antialia, scale);
                    }
                    else
                    {
                        allpixelout1=copyImp.performAlltrasformation(plataformid, deviceid, inn, pparam, bm.Width, bm.Height, angle, antialia, scale);
                    }
                }
            }
            // The result's width and height are read from param[29] and param[30] after the call;
            // 200 by 100 gives 800 * 100 = 80000 bytes to copy.
            int aligmentscan = (4 * (((int)param[29] * pixelSize + 3) / 4));
            Byte[] allpixelout = new byte[aligmentscan * (int)param[30]];
            // Copies the pixels from native memory into a managed array so that Marshal.Copy can
            // write them into the bitmap.
            for (int i = 0; i < allpixelout.Length; i++)
            {
                allpixelout[i] = allpixelout1[i];
            }
            Bitmap newbitmap = new Bitmap((int)param[29], (int)param[30], bm.PixelFormat);
         


            newbitmap.SetResolution(bm.HorizontalResolution, bm.VerticalResolution);
            // bm is the converted copy, no longer needed.
            bm.Dispose();
            BitmapData outputData = newbitmap.LockBits(new Rectangle(0, 0, newbitmap.Width, newbitmap.Height), ImageLockMode.WriteOnly, newbitmap.PixelFormat);
            Marshal.Copy(allpixelout, 0, outputData.Scan0, outputData.Stride * outputData.Height);
            newbitmap.UnlockBits(outputData);
            sw1.Stop();
            TimeSpan ts = sw1.Elapsed;
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            Console.WriteLine("RunTime " + elapsedTime);
            return newbitmap;
        }
    }
}
