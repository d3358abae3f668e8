/*
 * Writes two values into the VIDEO section of a fixed INI file through the Win32 profile API when
 * that file exists, and otherwise prints the missing path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EditDexisINI
{
    class Program
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        static void Main(string[] args)
        {
            string filePath = @"C:\DEXIS\Dexis.ini";

            // Checking first keeps WritePrivateProfileString from creating a new file at this
            // path.
            if (File.Exists(filePath))
            {
                WritePrivateProfileString("VIDEO", "device", "Virtual Camera", filePath);
                WritePrivateProfileString("VIDEO", "board", "6 - WDM 640x480", filePath);

                Console.WriteLine("INI file updated successfully.");
            }
            else
            {
                Console.WriteLine("INI file does not exist: " + filePath);
            }
        }
    }
}
