/*
 * Declares P/Invoke entry points into binaries.dll for the native image stages that oclper picks
 * when its binaries flag is true: enlargement sizing, barrel remap, antialiasing, rotation sizing
 * and remap, a combined transformation and a cleanup call. Pointer arguments are expected to come
 * from arrays the caller pins with fixed for the length of each call.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace ocl_sup
{
    public class binimp
    {
        /// <summary>
        /// Cdecl has to match how the native exports were built; a mismatch leaves the stack
        /// unbalanced after every call.
        /// </summary>
        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern float* calcolaAumento(int plataformid, int deviceid, int w, int h, float* param);

        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int barrellrgb(int plataformid, int deviceid, byte* ini, byte* outi, float* param, int w, int h, int wout, int hout);

        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int antialiasing(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout);

        /// <summary>
        /// oclper passes a two-float array here and reads the rotated width and height back from it
        /// afterwards.
        /// </summary>
        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern float* calcolaAumentoDopoRotazione(int plataformid, int deviceid, int w, int h, float angle, float* newsize);

        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int rotazionergb(int plataformid, int deviceid, byte* ini, byte* outi, float angle, int w, int h, int wout, int hout, int fillR, int fillG, int fillB, int fillA);

        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern byte * performAlltrasformation(int plataformid, int deviceid, byte* ini, float* param, int w, int h,float angle, int conantialiasing, float scale);

        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int interop(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout, float scale);

        [DllImport("binaries.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int clean_up(int plataformid, int deviceid);

    }
}
