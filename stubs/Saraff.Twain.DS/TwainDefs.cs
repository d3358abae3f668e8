// Stand-in for the TWAIN data source library Saraff.Twain.DS (not served): of it the screen of
// the data source (005) uses only the pixel type of its ICAP_PIXELTYPE list. The values are the
// TWAIN specification's TWPT_ constants.
namespace Saraff.Twain.DS
{
    public enum TwPixelType : ushort
    {
        BW = 0,
        Gray = 1,
        RGB = 2,
    }
}
