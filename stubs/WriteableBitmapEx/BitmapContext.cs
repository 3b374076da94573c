// Stand-in for WriteableBitmapEx's BitmapContext and ReadWriteMode (WPF build): the pixels of a locked WriteableBitmap,
// one premultiplied BGRA int each; disposing unlocks it (and marks it changed unless it was opened read-only).
namespace System.Windows.Media.Imaging
{
    public enum ReadWriteMode
    {
        ReadOnly,
        ReadWrite
    }

    public unsafe struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap writeableBitmap;
        private readonly ReadWriteMode mode;

        public BitmapContext(WriteableBitmap writeableBitmap, ReadWriteMode mode)
        {
            if (writeableBitmap.Format.BitsPerPixel != 32)
            {
                throw new NotSupportedException("Only 32 bits per pixel BGRA bitmaps are supported, not " + writeableBitmap.Format);
            }
            this.writeableBitmap = writeableBitmap;
            this.mode = mode;
            writeableBitmap.Lock();
            Pixels = (int*)writeableBitmap.BackBuffer;
            Width = writeableBitmap.PixelWidth;
            Height = writeableBitmap.PixelHeight;
        }

        public int* Pixels { get; }

        public int Width { get; }

        public int Height { get; }

        public void Dispose()
        {
            if (writeableBitmap == null)
            {
                return;
            }
            if (mode == ReadWriteMode.ReadWrite)
            {
                writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            }
            writeableBitmap.Unlock();
        }
    }
}
