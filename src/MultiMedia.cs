/*
 * Plays a tone through the Windows Kernel32 Beep function, converting signed frequency and
 * duration to its unsigned parameters.
 */
using System;
using System.Runtime.InteropServices;
namespace PeldeRen
{
    class MultiMediaHelper
    {
        [DllImport("Kernel32.dll")]
        public static extern bool Beep(UInt32 frequency, UInt32 duration);
    }
    class Multimedia
    {
        public static void Beep(int frequency, int duration)
        {
            // Convert.ToUInt32 throws OverflowException for negative arguments.
            MultiMediaHelper.Beep(System.Convert.ToUInt32(frequency), System.Convert.ToUInt32(duration));
        }
    }
}
