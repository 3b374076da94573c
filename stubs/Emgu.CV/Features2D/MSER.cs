// Stand-in for Emgu CV's Emgu.CV.Features2D.MSER (maximally stable extremal regions), handing on to OpenCvSharp's MSER.
using System;
using System.Drawing;
using Emgu.CV.Util;

namespace Emgu.CV.Features2D
{
    public class MSER : IDisposable
    {
        private readonly OpenCvSharp.MSER _mser;

        public MSER(int delta, int minArea, int maxArea, double maxVariation, double minDiversity,
            int maxEvolution, double areaThreshold, double minMargin, int edgeBlurSize)
        {
            _mser = OpenCvSharp.MSER.Create(delta, minArea, maxArea, maxVariation, minDiversity,
                maxEvolution, areaThreshold, minMargin, edgeBlurSize);
        }

        /// <summary>Finds the regions of <paramref name="image"/>: their points and bounding boxes replace the vectors' contents.</summary>
        public void DetectRegions(IInputArray image, VectorOfVectorOfPoint msers, VectorOfRect bboxes)
        {
            OpenCvSharp.Point[][] regions;
            OpenCvSharp.Rect[] boxes;
            _mser.DetectRegions(((ICvArray)image).CvMat, out regions, out boxes);
            msers.Set(regions);
            bboxes.Items.Clear();
            foreach (OpenCvSharp.Rect r in boxes)
            {
                bboxes.Items.Add(new Rectangle(r.X, r.Y, r.Width, r.Height));
            }
        }

        public void Dispose()
        {
            _mser.Dispose();
        }
    }
}
