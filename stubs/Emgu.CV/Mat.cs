// Stand-in for Emgu CV's Emgu.CV.Mat, UMat and the IInputArray / IOutputArray / IInputOutputArray interfaces.
// Each Mat or UMat holds one OpenCvSharp.Mat; outputs are written into the caller's object, ROI mats share pixels.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public interface IInputArray
    {
    }

    public interface IOutputArray
    {
    }

    public interface IInputOutputArray : IInputArray, IOutputArray
    {
    }

    /// <summary>What the stand-in hands to OpenCvSharp: the backing matrix, and the depth an output must keep (-1: any).</summary>
    internal interface ICvArray
    {
        OpenCvSharp.Mat CvMat { get; }

        int FixedDepth { get; }
    }

    public class Mat : IInputOutputArray, ICvArray, IDisposable
    {
        internal OpenCvSharp.Mat CvMat;

        public Mat()
        {
            CvMat = new OpenCvSharp.Mat();
        }

        public Mat(int rows, int cols, DepthType type, int channels)
        {
            CvMat = new OpenCvSharp.Mat(rows, cols, OpenCvSharp.MatType.MakeType((int)type, channels));
        }

        /// <summary>A view of the region of interest of <paramref name="mat"/>: it shares the pixels.</summary>
        public Mat(Mat mat, Rectangle roi)
        {
            CvMat = new OpenCvSharp.Mat(mat.CvMat, new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height));
        }

        internal Mat(OpenCvSharp.Mat mat)
        {
            CvMat = mat;
        }

        OpenCvSharp.Mat ICvArray.CvMat
        {
            get { return CvMat; }
        }

        int ICvArray.FixedDepth
        {
            get { return -1; }
        }

        public int Rows
        {
            get { return CvMat.Rows; }
        }

        public int Cols
        {
            get { return CvMat.Cols; }
        }

        public int Width
        {
            get { return CvMat.Cols; }
        }

        public int Height
        {
            get { return CvMat.Rows; }
        }

        public Size Size
        {
            get { return new Size(CvMat.Cols, CvMat.Rows); }
        }

        public int NumberOfChannels
        {
            get { return CvMat.Channels(); }
        }

        /// <summary>The bytes from one row to the next.</summary>
        public int Step
        {
            get { return (int)CvMat.Step(); }
        }

        /// <summary>The address of the first pixel (of the region, for a ROI view).</summary>
        public IntPtr DataPointer
        {
            get { return CvMat.Data; }
        }

        public IntPtr GetDataPointer()
        {
            return CvMat.Data;
        }

        public void CopyTo(Mat m)
        {
            CvMat.CopyTo(m.CvMat);
        }

        /// <summary>scalar - mat, element by element, into a new Mat.</summary>
        public static Mat operator -(MCvScalar scalar, Mat mat)
        {
            OpenCvSharp.Mat result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Subtract(OpenCvSharp.InputArray.Create(scalar.ToScalar()), mat.CvMat, result);
            return new Mat(result);
        }

        public void Dispose()
        {
            CvMat?.Dispose();
        }
    }

    public class UMat : IInputOutputArray, ICvArray, IDisposable
    {
        internal OpenCvSharp.Mat CvMat;

        public UMat()
        {
            CvMat = new OpenCvSharp.Mat();
        }

        internal UMat(OpenCvSharp.Mat mat)
        {
            CvMat = mat;
        }

        OpenCvSharp.Mat ICvArray.CvMat
        {
            get { return CvMat; }
        }

        int ICvArray.FixedDepth
        {
            get { return -1; }
        }

        /// <summary>A Mat sharing this UMat's pixels.</summary>
        public Mat GetMat(AccessType access)
        {
            return new Mat(new OpenCvSharp.Mat(CvMat, OpenCvSharp.Range.All, OpenCvSharp.Range.All));
        }

        public void Dispose()
        {
            CvMat?.Dispose();
        }
    }
}
