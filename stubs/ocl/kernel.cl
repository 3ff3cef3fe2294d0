// Stand-in kernel source: the OpenCL kernels can't be had here, and the stand-in library
// (stubs/ocl/oclstub.c) does the work on the CPU without compiling this text.
__kernel void copybuffer(__global const uchar4 *ini, __global uchar4 *outi)
{
    int i = get_global_id(0);
    outi[i] = ini[i];
}
