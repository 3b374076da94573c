// Stand-in for Emgu CV's Emgu.CV.Util vector types. Each holds a managed list; an element taken from a
// vector of vectors is a view of the container's list (pushing into it changes the container, disposing it
// frees nothing), as in Emgu.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV.Util
{
    /// <summary>The shared part of the vector types: a managed list, possibly a view of a container's element.</summary>
    public abstract class VectorOf<T> : IDisposable
    {
        internal readonly List<T> Items;

        protected VectorOf(List<T> items)
        {
            Items = items;
        }

        public int Size
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public void Push(T[] value)
        {
            Items.AddRange(value);
        }

        public T[] ToArray()
        {
            return Items.ToArray();
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfPoint : VectorOf<Point>
    {
        public VectorOfPoint() : base(new List<Point>())
        {
        }

        internal VectorOfPoint(List<Point> items) : base(items)
        {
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
    }

    public class VectorOfPointF : VectorOf<PointF>
    {
        public VectorOfPointF() : base(new List<PointF>())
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

    public class VectorOfRect : VectorOf<Rectangle>
    {
        public VectorOfRect() : base(new List<Rectangle>())
        {
        }

        public VectorOfRect(Rectangle[] values) : base(new List<Rectangle>(values))
        {
        }

        internal VectorOfRect(List<Rectangle> items) : base(items)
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

    public class VectorOfInt : VectorOf<int>
    {
        public VectorOfInt() : base(new List<int>())
        {
        }

        /// <summary>A vector of <paramref name="size"/> zeros.</summary>
        public VectorOfInt(int size) : base(new List<int>(new int[size]))
        {
        }

        public VectorOfInt(int[] values) : base(new List<int>(values))
        {
        }
    }
}
