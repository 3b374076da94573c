// Stand-in for Emgu CV's Emgu.CV.Image<TColor, TDepth>: an image of TColor pixels (Bgr, Bgra, Gray) with byte or
// float channels, held in one OpenCvSharp.Mat. Mat and GetSubRect give views that share the pixels.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> : IInputOutputArray, ICvArray, IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        private OpenCvSharp.Mat _mat;

        public Image(int width, int height)
        {
            _mat = new OpenCvSharp.Mat(height, width, CvType, OpenCvSharp.Scalar.All(0));
        }

        public Image(Size size)
            : this(size.Width, size.Height)
        {
        }

        internal Image(OpenCvSharp.Mat mat)
        {
            _mat = mat;
        }

        internal static int CvDepth
        {
            get
            {
                if (typeof(TDepth) == typeof(byte))
                {
                    return OpenCvSharp.MatType.CV_8U;
                }
                if (typeof(TDepth) == typeof(float))
                {
                    return OpenCvSharp.MatType.CV_32F;
                }
                throw new NotSupportedException("Image depth " + typeof(TDepth).Name);
            }
        }

        internal static OpenCvSharp.MatType CvType
        {
            get { return OpenCvSharp.MatType.MakeType(CvDepth, default(TColor).Dimension); }
        }

        OpenCvSharp.Mat ICvArray.CvMat
        {
            get { return _mat; }
        }

        int ICvArray.FixedDepth
        {
            get { return CvDepth; }
        }

        public int Width
        {
            get { return _mat.Cols; }
        }

        public int Height
        {
            get { return _mat.Rows; }
        }

        public Size Size
        {
            get { return new Size(_mat.Cols, _mat.Rows); }
        }

        /// <summary>A Mat view of this image: it shares the pixels.</summary>
        public Mat Mat
        {
            get { return new Mat(new OpenCvSharp.Mat(_mat, OpenCvSharp.Range.All, OpenCvSharp.Range.All)); }
        }

        /// <summary>Copies the pixels in, row after row, from a packed array.</summary>
        public byte[] Bytes
        {
            set
            {
                int rowBytes = _mat.Cols * _mat.ElemSize();
                int rows = _mat.Rows;
                for (int y = 0; y < rows; y++)
                {
                    Marshal.Copy(value, y * rowBytes, _mat.Ptr(y), rowBytes);
                }
            }
        }

        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            OpenCvSharp.Mat colour = BitmapExtension.ConvertChannels(_mat, default(TOtherColor).Dimension);
            OpenCvSharp.Mat result = colour;
            if (colour.Depth() != Image<TOtherColor, TOtherDepth>.CvDepth)
            {
                result = new OpenCvSharp.Mat();
                colour.ConvertTo(result, Image<TOtherColor, TOtherDepth>.CvType);
                colour.Dispose();
            }
            return new Image<TOtherColor, TOtherDepth>(result);
        }

        /// <summary>
        /// Rotates by <paramref name="angle"/> degrees clockwise about <paramref name="center"/>, keeping the size;
        /// uncovered pixels take the background colour.
        /// </summary>
        public Image<TColor, TDepth> Rotate(double angle, PointF center, Inter interpolationMethod, TColor background)
        {
            using (OpenCvSharp.Mat rotation = OpenCvSharp.Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(center.X, center.Y), -angle, 1))
            {
                OpenCvSharp.Mat result = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.WarpAffine(_mat, result, rotation, _mat.Size(), (OpenCvSharp.InterpolationFlags)interpolationMethod,
                    OpenCvSharp.BorderTypes.Constant, background.MCvScalar.ToScalar());
                return new Image<TColor, TDepth>(result);
            }
        }

        /// <summary>Normalised box blur into a new image.</summary>
        public Image<TColor, TDepth> SmoothBlur(int width, int height)
        {
            OpenCvSharp.Mat result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Blur(_mat, result, new OpenCvSharp.Size(width, height));
            return new Image<TColor, TDepth>(result);
        }

        /// <summary>A view of the rectangle: it shares the pixels.</summary>
        public Image<TColor, TDepth> GetSubRect(Rectangle rect)
        {
            return new Image<TColor, TDepth>(new OpenCvSharp.Mat(_mat, new OpenCvSharp.Rect(rect.X, rect.Y, rect.Width, rect.Height)));
        }

        /// <summary>A UMat holding a copy of the pixels.</summary>
        public UMat ToUMat()
        {
            return new UMat(_mat.Clone());
        }

        public void Dispose()
        {
            _mat?.Dispose();
        }
    }
}
