namespace Dental.Acquisition.Camera.Properties
{
    /// <summary>
    /// The part's strings (its resource file is not here).
    /// </summary>
    internal static class Resources
    {
        internal static string WaterMarkAnnotation_DrawWaterMark_Not_For_Clinical_Use => "Not For Clinical Use";
    }
}
