/*
 * Starts the 32- or 64-bit helper executable that matches the operating system, without waiting
 * for it to finish.
 */
using System;
using System.Diagnostics;

class Program
{
    static void Main(string[] args)
    {
        if (Is64BitOperatingSystem())
        {
            Process.Start(@"C:\Program Files (x86)\IOC Snapshot\Files\DetectOpenFiles\DetectOpenFiles64.exe");
        }
        else
        {
            Process.Start(@"C:\Program Files\IOC Snapshot\Files\DetectOpenFiles\DetectOpenFiles32.exe");
        }
    }
    /// <summary>
    /// Checks the OS, not the process, so 32-bit builds on 64-bit Windows still pick the 64-bit
    /// helper.
    /// </summary>
    static bool Is64BitOperatingSystem()
    {
        return Environment.Is64BitOperatingSystem;
    }
}
