using System;
using System.Runtime.InteropServices;

namespace CaptureCommon
{
    /// <summary>oleaut32's OleCreatePropertyFrame, as the capture forms call it (with the object by ref).</summary>
    static class PropertyFrame
    {
        // The frame gets the object as its IUnknown and hands it back: the runtime maps the pointer
        // back to the object's wrapper, one more reference that the callers' ReleaseComObject gives
        // back. Mono leaves an unchanged pointer unmapped, so the mapping is done here.
        public static int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, string lpszCaption,
            int cObjects, ref object ppUnk, int cPages, IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(ppUnk);
            try
            {
                return OleCreatePropertyFrame(hwndOwner, x, y, lpszCaption, cObjects, ref unknown, cPages, lpPageClsID, lcid, dwReserved, lpvReserved);
            }
            finally
            {
                ppUnk = Marshal.GetObjectForIUnknown(unknown);
                Marshal.Release(unknown);
            }
        }
        [DllImport("oleaut32.dll")]
        private static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, [MarshalAs(UnmanagedType.LPWStr)] string lpszCaption,
            int cObjects, ref IntPtr ppUnk, int cPages, IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved);
    }
}
