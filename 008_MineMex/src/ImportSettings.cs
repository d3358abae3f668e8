namespace CaptureCommon
{
    static partial class ImportSettings
    {
        // The plug-in's import reads Category and ImageDescription from here (Plugin.cs).
        const string Section = "OPENDENTAL";
        static string FileName => FormImageFloatP.ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini";
    }
}
