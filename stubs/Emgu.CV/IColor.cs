// Stand-in for Emgu CV's Emgu.CV.IColor: a colour type (Bgr, Bgra, Gray, Rgb) names its number of channels.
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public interface IColor
    {
        int Dimension { get; }

        MCvScalar MCvScalar { get; }
    }
}
