// Stand-in for Emgu CV: namespaces that the code imports but takes nothing from (Emgu.CV.Cuda, Emgu.CV.Flann,
// Emgu.CV.Cvb). Each holds one internal marker type so that the namespace exists.
namespace Emgu.CV.Cuda
{
    internal static class CudaMarker
    {
    }
}

namespace Emgu.CV.Flann
{
    internal static class FlannMarker
    {
    }
}

namespace Emgu.CV.Cvb
{
    internal static class CvbMarker
    {
    }
}
