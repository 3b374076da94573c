// Stand-in for ExifLibrary (ExifLibNet) ExifPropertyCollection: the IFD0 entries of an ImageFile.
namespace ExifLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// The IFD0 entries of an image, each as its 12-byte TIFF entry plus the value bytes it owns.
    /// </summary>
    public class ExifPropertyCollection
    {
        /// <summary>
        /// The entries by tag number: the raw entry as read (its offsets point into the original TIFF block) or, for a
        /// value set here, type ASCII with the value bytes.
        /// </summary>
        internal readonly SortedDictionary<ushort, ExifEntry> Entries = new SortedDictionary<ushort, ExifEntry>();

        /// <summary>
        /// Sets a text tag (EXIF type ASCII, NUL-terminated; characters outside ASCII are written as UTF-8).
        /// </summary>
        /// <param name="key">The tag.</param>
        /// <param name="value">The value.</param>
        public void Set(ExifTag key, string value)
        {
            byte[] text = Encoding.UTF8.GetBytes(value ?? string.Empty);
            byte[] data = new byte[text.Length + 1];
            Array.Copy(text, data, text.Length);
            Entries[(ushort)key] = new ExifEntry { Tag = (ushort)key, Type = 2, Count = (uint)data.Length, Value = data };
        }
    }

    /// <summary>
    /// One IFD entry: either raw (the 4 value/offset bytes as read) or a value to write.
    /// </summary>
    internal class ExifEntry
    {
        public ushort Tag;
        public ushort Type;
        public uint Count;

        /// <summary>
        /// The 4 value/offset bytes as read, in the file's byte order (null for a value set here).
        /// </summary>
        public byte[] Raw;

        /// <summary>
        /// The value bytes to write (null for an entry as read).
        /// </summary>
        public byte[] Value;
    }
}
