// Stand-in for ExifLibrary (ExifLibNet) ImageFile, JPEG only: FromFile, Properties, Save.
// Mono's System.Drawing does not write EXIF, so this writes the APP1 "Exif" segment into the JPEG itself.
// The original TIFF block is kept as it is (so offsets in it stay valid) and a new IFD0 is appended after it.
namespace ExifLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A JPEG file with its EXIF IFD0 entries.
    /// </summary>
    public class ImageFile
    {
        /// <summary>
        /// "Exif\0\0", the APP1 identifier.
        /// </summary>
        private static readonly byte[] _exifHeader = { 0x45, 0x78, 0x69, 0x66, 0x00, 0x00 };

        /// <summary>
        /// The segments before the image data (APPn, DQT, ...) without the EXIF APP1, each with its marker.
        /// </summary>
        private readonly List<byte[]> _segments = new List<byte[]>();

        /// <summary>
        /// From the first SOS marker to the end of the file.
        /// </summary>
        private byte[] _imageData;

        /// <summary>
        /// The TIFF block of the EXIF APP1 as read, or null.
        /// </summary>
        private byte[] _tiff;

        /// <summary>
        /// Whether the TIFF block is big-endian ("MM").
        /// </summary>
        private bool _bigEndian;

        /// <summary>
        /// The next-IFD offset of the IFD0 as read (the thumbnail IFD1), or 0.
        /// </summary>
        private uint _nextIFD;

        private ImageFile()
        {
            Properties = new ExifPropertyCollection();
        }

        /// <summary>
        /// Gets the EXIF properties.
        /// </summary>
        public ExifPropertyCollection Properties { get; private set; }

        /// <summary>
        /// Reads a JPEG file and its EXIF IFD0.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <returns>The image file.</returns>
        public static ImageFile FromFile(string filename)
        {
            byte[] data = File.ReadAllBytes(filename);
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                throw new InvalidDataException("Not a JPEG file: " + filename);
            }

            ImageFile file = new ImageFile();
            int pos = 2;
            while (true)
            {
                if (pos + 4 > data.Length || data[pos] != 0xFF)
                {
                    throw new InvalidDataException("Broken JPEG segment at " + pos + ": " + filename);
                }

                byte marker = data[pos + 1];
                if (marker == 0xDA || marker == 0xD9)
                {
                    file._imageData = new byte[data.Length - pos];
                    Array.Copy(data, pos, file._imageData, 0, file._imageData.Length);
                    break;
                }

                int length = (data[pos + 2] << 8) | data[pos + 3];
                if (pos + 2 + length > data.Length)
                {
                    throw new InvalidDataException("Broken JPEG segment at " + pos + ": " + filename);
                }

                if (marker == 0xE1 && file._tiff == null && length >= 2 + _exifHeader.Length + 8 && StartsWith(data, pos + 4, _exifHeader))
                {
                    int start = pos + 4 + _exifHeader.Length;
                    file._tiff = new byte[pos + 2 + length - start];
                    Array.Copy(data, start, file._tiff, 0, file._tiff.Length);
                    file.ReadIFD0();
                }
                else
                {
                    byte[] segment = new byte[2 + length];
                    Array.Copy(data, pos, segment, 0, segment.Length);
                    file._segments.Add(segment);
                }

                pos += 2 + length;
            }

            return file;
        }

        /// <summary>
        /// Writes the JPEG with the EXIF APP1 (after the JFIF APP0, if any).
        /// </summary>
        /// <param name="filename">The file name.</param>
        public void Save(string filename)
        {
            byte[] tiff = BuildTiff();
            using (MemoryStream output = new MemoryStream())
            {
                output.WriteByte(0xFF);
                output.WriteByte(0xD8);
                int index = 0;
                if (_segments.Count > 0 && _segments[0][1] == 0xE0)
                {
                    output.Write(_segments[0], 0, _segments[0].Length);
                    index = 1;
                }

                int length = 2 + _exifHeader.Length + tiff.Length;
                if (length > 0xFFFF)
                {
                    throw new InvalidOperationException("EXIF block too large for one APP1 segment.");
                }

                output.WriteByte(0xFF);
                output.WriteByte(0xE1);
                output.WriteByte((byte)(length >> 8));
                output.WriteByte((byte)length);
                output.Write(_exifHeader, 0, _exifHeader.Length);
                output.Write(tiff, 0, tiff.Length);
                for (; index < _segments.Count; index++)
                {
                    output.Write(_segments[index], 0, _segments[index].Length);
                }

                output.Write(_imageData, 0, _imageData.Length);
                File.WriteAllBytes(filename, output.ToArray());
            }
        }

        private static bool StartsWith(byte[] data, int offset, byte[] prefix)
        {
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[offset + i] != prefix[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the IFD0 entries of the TIFF block as they are.
        /// </summary>
        private void ReadIFD0()
        {
            _bigEndian = _tiff[0] == 0x4D;
            uint ifd = ReadUInt32(_tiff, 4);
            int count = ReadUInt16(_tiff, (int)ifd);
            for (int i = 0; i < count; i++)
            {
                int entry = (int)ifd + 2 + 12 * i;
                byte[] raw = new byte[4];
                Array.Copy(_tiff, entry + 8, raw, 0, 4);
                ExifEntry e = new ExifEntry { Tag = ReadUInt16(_tiff, entry), Type = ReadUInt16(_tiff, entry + 2), Count = ReadUInt32(_tiff, entry + 4), Raw = raw };
                Properties.Entries[e.Tag] = e;
            }

            _nextIFD = ReadUInt32(_tiff, (int)ifd + 2 + 12 * count);
        }

        /// <summary>
        /// The TIFF block to write: the one read (or a new header) with a new IFD0 appended and pointed at.
        /// </summary>
        /// <returns>The TIFF block.</returns>
        private byte[] BuildTiff()
        {
            List<byte> tiff = new List<byte>();
            if (_tiff != null)
            {
                tiff.AddRange(_tiff);
            }
            else
            {
                _bigEndian = false;
                tiff.AddRange(new byte[] { 0x49, 0x49, 0x2A, 0x00, 0, 0, 0, 0 });
            }

            if (tiff.Count % 2 != 0)
            {
                tiff.Add(0);
            }

            uint ifd = (uint)tiff.Count;
            int count = Properties.Entries.Count;
            uint valueOffset = ifd + 2 + 12 * (uint)count + 4;
            List<byte> values = new List<byte>();
            tiff.AddRange(UInt16Bytes((ushort)count));
            foreach (ExifEntry e in Properties.Entries.Values)
            {
                tiff.AddRange(UInt16Bytes(e.Tag));
                tiff.AddRange(UInt16Bytes(e.Type));
                tiff.AddRange(UInt32Bytes(e.Count));
                if (e.Raw != null)
                {
                    tiff.AddRange(e.Raw);
                }
                else if (e.Value.Length <= 4)
                {
                    byte[] inline = new byte[4];
                    Array.Copy(e.Value, inline, e.Value.Length);
                    tiff.AddRange(inline);
                }
                else
                {
                    tiff.AddRange(UInt32Bytes(valueOffset + (uint)values.Count));
                    values.AddRange(e.Value);
                    if (values.Count % 2 != 0)
                    {
                        values.Add(0);
                    }
                }
            }

            tiff.AddRange(UInt32Bytes(_nextIFD));
            tiff.AddRange(values);
            byte[] result = tiff.ToArray();
            Array.Copy(UInt32Bytes(ifd), 0, result, 4, 4);
            return result;
        }

        private ushort ReadUInt16(byte[] data, int offset)
        {
            return _bigEndian ? (ushort)((data[offset] << 8) | data[offset + 1]) : (ushort)(data[offset] | (data[offset + 1] << 8));
        }

        private uint ReadUInt32(byte[] data, int offset)
        {
            return _bigEndian
                ? ((uint)ReadUInt16(data, offset) << 16) | ReadUInt16(data, offset + 2)
                : ReadUInt16(data, offset) | ((uint)ReadUInt16(data, offset + 2) << 16);
        }

        private byte[] UInt16Bytes(ushort value)
        {
            return _bigEndian ? new[] { (byte)(value >> 8), (byte)value } : new[] { (byte)value, (byte)(value >> 8) };
        }

        private byte[] UInt32Bytes(uint value)
        {
            return _bigEndian
                ? new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }
                : new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }
    }
}
