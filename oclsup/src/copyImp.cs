/*
 * Declares P/Invoke entry points into copybufferkernel.dll, the library oclper uses when its
 * binaries flag is false. It repeats every signature of binimp and adds a second antialiasing
 * entry, scaling on separate axes, polygon barrel mapping, a fill stage and a kernel-source
 * loader. Byte pointers address 32-bit ARGB pixel rows of four bytes per pixel. w and h describe
 * the input, while wout and hout describe the output buffer that the caller has already allocated
 * at that size.
 */
using System.Runtime.InteropServices;
namespace ocl_sup
{
    public class copyImp
    {
        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern float* calcolaAumento(int plataformid, int deviceid, int w, int h, float* param);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int barrellrgb(int plataformid, int deviceid, byte* ini, byte* outi, float* param, int w, int h, int wout, int hout);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int antialiasing(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int antialiasing2(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern float* calcolaAumentoDopoRotazione(int plataformid, int deviceid, int w, int h, float angle, float* newsize);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int rotazionergb(int plataformid, int deviceid, byte* ini, byte* outi, float angle, int w, int h, int wout, int hout, int fillR, int fillG, int fillB, int fillA);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern byte* performAlltrasformation(int plataformid, int deviceid, byte* ini, float* param, int w, int h, float angle, int conantialiasing, float scale);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int interop(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout, float scale);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int clean_up(int plataformid, int deviceid);

        /// <summary>
        /// oclper passes scalex and scaley together with wout and hout already computed from them,
        /// and passes correzionex as 1 for the starting scale and -1.5 for the final scale.
        /// </summary>
        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int scalewh(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout, float scalex, float scaley, float correzionex);

        /// <summary>
        /// ini holds interleaved x,y floats, two per point, and oclper reads two floats per point
        /// back from the returned pointer.
        /// </summary>
        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern float* barrellpoligono(int plataformid, int deviceid, float* ini, float* param, int w, int h);

        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int emptyBlackimage(int plataformid, int deviceid, byte* ini, byte* outi, int w, int h, int wout, int hout, int fillR, int fillG, int fillB, int fillA);

        /// <summary>
        /// ks is the UTF-8 kernel source and len is its byte count; oclper calls this before any
        /// pixel stage of performseparated.
        /// </summary>
        [DllImport("copybufferkernel.dll", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int getKprogram(int plataformid, int deviceid, byte* ks, int len);
    } 
}
