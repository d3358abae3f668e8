// Stand-in for WPF's PresentationCore, which Mono does not have: only the image types that the
// camera library (002) names in the members of its classes, so that those classes load under Mono
// (a source's DisplayImage is a BitmapSource). They hold nothing and do nothing; the WPF imaging
// that the still, frame and conversion code calls is not here, so that code stops under Mono at
// its first WPF call, as it would without this assembly (see the README).
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }
}
