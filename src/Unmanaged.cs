/*
 * Thin helpers over Marshal's HGlobal functions that allocate, zero, resize and free unmanaged
 * buffers sized as an element count times Marshal.SizeOf of a struct type. Memory from New,
 * NewAndInit or Resize must be released with Free.
 */
using System;
using System.Runtime.InteropServices;

static class Unmanaged
{
    static public unsafe void* New<T>(int elementCount) where T : struct
    {
        return Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)) * elementCount).ToPointer();
    }

    static public unsafe void* NewAndInit<T>(int elementCount) where T : struct
    {
        var objSize = Marshal.SizeOf(typeof(T)) * elementCount;
        var ptr = Marshal.AllocHGlobal(objSize);
        var ptr2 = (byte*)ptr.ToPointer();
        for (int i = 0; i < objSize; i++)
        {
            ptr2[i] = 0;
        }

        return ptr2;
    }

    static public unsafe void Free(void* pointerToUnmanagedMemory)
    {
        Marshal.FreeHGlobal(new IntPtr(pointerToUnmanagedMemory));
    }

    static public unsafe void* Resize<T>(void* oldPointer, int newElementCount) where T : struct
    {
        // ReAllocHGlobal may move the block, so only the returned pointer may be used afterwards.
        return Marshal.ReAllocHGlobal(new IntPtr(oldPointer), new IntPtr(Marshal.SizeOf(typeof(T)) * newElementCount)).ToPointer();
    }
}
