using System.Runtime.InteropServices;
using System.Text;

namespace CaptureCommon
{
    /// <summary>
    /// The keys of the plug-in's Settings.ini section that its import reads back (Category,
    /// ImageDescription). Each part names its section and file in its own partial piece:
    /// <c>static partial class ImportSettings { const string Section = "..."; static string FileName => ...; }</c>
    /// </summary>
    static partial class ImportSettings
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default,
                                                          StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        public static string Read(string key)
        {
            StringBuilder value = new StringBuilder(256);
            GetPrivateProfileString(Section, key, "", value, 256, FileName);
            return value.ToString();
        }

        public static void Write(string key, string value)
        {
            WritePrivateProfileString(Section, key, value, FileName);
        }
    }
}
