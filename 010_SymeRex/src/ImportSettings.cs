/*
 * Gives the ini section name and the Settings.ini path under ProgramFilesx86().
 */
namespace CaptureCommon
{
    static partial class ImportSettings
    {
        const string Section = "PRIRINIX";
        static string FileName => ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini";
    }
}
