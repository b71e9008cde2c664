/*
 * Copies a block of unmanaged floats into a new managed array.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeRen
{

public partial class Tools
{
    public static float[] IntPtr2FloatArr(IntPtr p, int len)
    {
        // A null pointer or a non-positive length gives null rather than an empty array.
        if (p == IntPtr.Zero || len < 1)
        {
            return null;
        }
        float[] data = new float[len];
        // Reads len floats starting at p; for example, len 4 reads 16 bytes.
        Marshal.Copy(p, data, 0, len);

        return data;
    }
}
}
