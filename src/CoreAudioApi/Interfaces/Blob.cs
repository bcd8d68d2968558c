/*
 * Length followed by a pointer to unmanaged memory, in sequential layout so the field order
 * matches what native code expects.
 */
using System;
using System.Runtime.InteropServices;
namespace CoreAudioApi.Interfaces
{
    [StructLayoutAttribute(LayoutKind.Sequential)]
    internal struct Blob
    {
        private void FixCS0649()
        {
            this.Length = 0;
            this.Data = System.IntPtr.Zero;
        }
        
        public int Length;
        
        public System.IntPtr Data;
    }
}
