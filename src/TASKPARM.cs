/*
 * Parameter block laid out sequentially with 4-byte packing so it can be passed across the native
 * boundary; CreatePanTask receives it by reference from the host.
 */
using System;
using System.Runtime.InteropServices;

namespace IxroTor
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct TASKPARM
    {
        public int Language;
        public int Resource;
        public IntPtr HelpName;
        public IntPtr IniName;
        public IntPtr PathShell;
        public IntPtr ApplicationName;
        public IntPtr Handle;

        public void Init()
        {
            // Language defaults to 1 and every pointer to zero, so an initialised block carries no
            // host strings or window handle.
            Language = 1;
            Resource = 0;
            HelpName = System.IntPtr.Zero;
            IniName = System.IntPtr.Zero;
            PathShell = System.IntPtr.Zero;
            ApplicationName = System.IntPtr.Zero;
            Handle = System.IntPtr.Zero;
        }
    };
}
