// Stand-in for Emgu CV's Emgu.CV.Util vector types. Each holds a managed list; an element taken from a
// vector of vectors is a view of the container's list (pushing into it changes the container, disposing it
// frees nothing), as in Emgu.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV.Util
{
    public class VectorOfPoint : IDisposable
    {
        internal readonly List<Point> Items;

        public VectorOfPoint()
        {
            Items = new List<Point>();
        }

        internal VectorOfPoint(List<Point> items)
        {
            Items = items;
        }

        public int Size
        {
            get { return Items.Count; }
        }

        public Point this[int index]
        {
            get { return Items[index]; }
        }

        public void Push(Point[] value)
        {
            Items.AddRange(value);
        }

        public Point[] ToArray()
        {
            return Items.ToArray();
        }

        internal OpenCvSharp.Point[] ToCv()
        {
            return Items.ConvertAll(p => new OpenCvSharp.Point(p.X, p.Y)).ToArray();
        }

        internal void Set(OpenCvSharp.Point[] points)
        {
            Items.Clear();
            foreach (OpenCvSharp.Point p in points)
            {
                Items.Add(new Point(p.X, p.Y));
            }
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfPointF : IDisposable
    {
        internal readonly List<PointF> Items = new List<PointF>();

        public int Size
        {
            get { return Items.Count; }
        }

        public PointF this[int index]
        {
            get { return Items[index]; }
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfVectorOfPoint : IDisposable
    {
        internal readonly List<List<Point>> Items = new List<List<Point>>();

        public int Size
        {
            get { return Items.Count; }
        }

        /// <summary>A view of the element (not a copy).</summary>
        public VectorOfPoint this[int index]
        {
            get { return new VectorOfPoint(Items[index]); }
        }

        internal void Set(OpenCvSharp.Point[][] contours)
        {
            Items.Clear();
            foreach (OpenCvSharp.Point[] contour in contours)
            {
                VectorOfPoint element = new VectorOfPoint();
                element.Set(contour);
                Items.Add(element.Items);
            }
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfRect : IDisposable
    {
        internal readonly List<Rectangle> Items;

        public VectorOfRect()
        {
            Items = new List<Rectangle>();
        }

        public VectorOfRect(Rectangle[] values)
        {
            Items = new List<Rectangle>(values);
        }

        internal VectorOfRect(List<Rectangle> items)
        {
            Items = items;
        }

        public int Size
        {
            get { return Items.Count; }
        }

        public Rectangle this[int index]
        {
            get { return Items[index]; }
        }

        public void Push(Rectangle[] value)
        {
            Items.AddRange(value);
        }

        public Rectangle[] ToArray()
        {
            return Items.ToArray();
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfVectorOfRect : IDisposable
    {
        private readonly List<List<Rectangle>> _items = new List<List<Rectangle>>();

        public int Size
        {
            get { return _items.Count; }
        }

        /// <summary>A view of the element (not a copy).</summary>
        public VectorOfRect this[int index]
        {
            get { return new VectorOfRect(_items[index]); }
        }

        /// <summary>Appends a copy of <paramref name="value"/>.</summary>
        public void Push(VectorOfRect value)
        {
            _items.Add(new List<Rectangle>(value.Items));
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfInt : IDisposable
    {
        private readonly List<int> _items;

        public VectorOfInt()
        {
            _items = new List<int>();
        }

        /// <summary>A vector of <paramref name="size"/> zeros.</summary>
        public VectorOfInt(int size)
        {
            _items = new List<int>(new int[size]);
        }

        public VectorOfInt(int[] values)
        {
            _items = new List<int>(values);
        }

        public int Size
        {
            get { return _items.Count; }
        }

        public int this[int index]
        {
            get { return _items[index]; }
        }

        public void Push(int[] value)
        {
            _items.AddRange(value);
        }

        public int[] ToArray()
        {
            return _items.ToArray();
        }

        public void Dispose()
        {
        }
    }
}
