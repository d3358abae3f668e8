/*
 * Runs two console programs under Mono, each with a fresh test folder, and checks what they print
 * and what they leave in that folder.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>003 EditDexisINI and 004's launcher, each run by its own Main.</summary>
    public class ConsoleProgramsTests
    {
        /// <summary>
        /// On Unix this Windows path is not rooted, so Path.Combine(dir, DexisIni) names a file,
        /// backslashes and all, inside the test folder.
        /// </summary>
        const string DexisIni = @"C:\DEXIS\Dexis.ini";

        [Fact]
        public void EditDexisIniSetsTheVideoKeysAndKeepsTheRest()
        {
            string dir = Support.NewFolder();
            Support.Put(dir, DexisIni, "[VIDEO]\r\ndevice=Old Camera\r\nother=1\r\n[PATH]\r\nimages=x\r\n");

            string output = Support.RunMono("EditDexisINI.exe", dir);

            Assert.Contains("INI file updated successfully.", output);
            string ini = File.ReadAllText(Path.Combine(dir, DexisIni));
            // Only device changes and board is added at the end of [VIDEO], before [PATH]; the
            // other keys, the section order and the \r\n line ends stay as they were.
            Assert.Equal("[VIDEO]\r\ndevice=Virtual Camera\r\nother=1\r\nboard=6 - WDM 640x480\r\n[PATH]\r\nimages=x\r\n", ini);
        }

        [Fact]
        public void EditDexisIniLeavesAMissingFileMissing()
        {
            string dir = Support.NewFolder();

            string output = Support.RunMono("EditDexisINI.exe", dir);

            Assert.Contains("INI file does not exist: " + DexisIni, output);
            // The program reports the missing file and does not create it.
            Assert.False(File.Exists(Path.Combine(dir, DexisIni)));
        }

        [Fact]
        public void LauncherStartsTheHelperOfThisOsBitness()
        {
            // Mono checks the helper at /Program Files (x86)/… and then runs it under the name as
            // given, relative to the working folder: the helper stand-in is put at both places.
            const string helper = @"C:\Program Files (x86)\IOC Snapshot\Files\DetectOpenFiles\DetectOpenFiles64.exe";
            // An absolute Unix path at the file system root, shared by every run; the copy
            // overwrites it each time.
            string rootCopy = "/Program Files (x86)/IOC Snapshot/Files/DetectOpenFiles/DetectOpenFiles64.exe";
            Directory.CreateDirectory(Path.GetDirectoryName(rootCopy));
            File.Copy(Path.Combine(Support.Bin, "DetectOpenFiles64.exe"), rootCopy, true);
            string dir = Support.NewFolder();
            File.Copy(Path.Combine(Support.Bin, "DetectOpenFiles64.exe"), Path.Combine(dir, helper));

            Support.RunMono("DetectOpenFiles.exe", dir);

            string log = Path.Combine(dir, "started.log");
            // Waits at most 100 × 100 ms = 10 s for the helper to write its log, since it may do
            // so only after the launcher has returned.
            for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
            // The log holds the helper's path exactly as the launcher gave it.
            Assert.Equal(helper + " started", File.ReadAllText(log).Trim());
        }
    }
}
