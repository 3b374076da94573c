// Stand-in for MediaFoundation.Net's MediaFoundation.ReadWrite.IMFSinkWriter and the sink writer that
// MFCreateSinkWriterFromURL makes. Windows' encoders (H.264, WMV) are not here: this sink writer encodes each
// frame as JPEG (System.Drawing) and writes one Motion-JPEG video stream in an AVI file (RIFF AVI 1.0 with idx1),
// whatever the file's extension, at the output type's constant frame rate: a sample fills the frames its
// time and duration cover (repeated when it covers several, left out when it covers none).
// Input: RGB32 rows bottom-up, as Media Foundation takes an RGB32 buffer of positive stride.
namespace MediaFoundation.ReadWrite
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using MediaFoundation.Misc;

    public interface IMFSinkWriter
    {
        HResult AddStream(IMFMediaType pTargetMediaType, out int pdwStreamIndex);
        HResult SetInputMediaType(int dwStreamIndex, IMFMediaType pInputMediaType, IMFAttributes pEncodingParameters);
        HResult BeginWriting();
        HResult WriteSample(int dwStreamIndex, IMFSample pSample);
        HResult Finalize_();
    }

    internal class AviMjpegSinkWriter : IMFSinkWriter, IDisposable
    {
        private const int AVIF_HASINDEX = 0x10;
        private const int AVIIF_KEYFRAME = 0x10;
        private const long HNS_PER_SECOND = 10000000L;

        private readonly string path;
        private MFAttributesObject outputType;
        private int width, height, rateNum, rateDen;
        private bool hasInput;
        private FileStream file;
        private BinaryWriter writer;
        private long moviListPos, avihPos, strhPos;
        private readonly List<int[]> index = new List<int[]>();
        private long framesWritten;
        private int maxChunkSize;
        private long dataBytes;
        private ImageCodecInfo jpegCodec;
        private EncoderParameters jpegParams;
        private bool finalized;

        public AviMjpegSinkWriter(string path)
        {
            this.path = path;
        }

        public HResult AddStream(IMFMediaType pTargetMediaType, out int pdwStreamIndex)
        {
            pdwStreamIndex = -1;
            MFAttributesObject type = pTargetMediaType as MFAttributesObject;
            if (type == null)
            {
                return HResult.E_POINTER;
            }
            if (outputType != null || file != null)
            {
                // one video stream only
                return HResult.E_NOTIMPL;
            }
            Guid major, subtype;
            long size, rate;
            // The output subtype is read but never compared, and MF_MT_AVG_BITRATE goes unread, so
            // every stream becomes Motion-JPEG at JPEG quality 90. Media Foundation instead
            // encodes to the subtype and bit rate the type asks for.
            if (type.GetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, out major) != HResult.S_OK || major != MFMediaType.Video
                || type.GetGUID(MFAttributesClsid.MF_MT_SUBTYPE, out subtype) != HResult.S_OK
                || type.GetUINT64(MFAttributesClsid.MF_MT_FRAME_SIZE, out size) != HResult.S_OK
                || type.GetUINT64(MFAttributesClsid.MF_MT_FRAME_RATE, out rate) != HResult.S_OK)
            {
                return HResult.MF_E_INVALIDMEDIATYPE;
            }
            width = (int)(size >> 32);
            height = (int)(size & 0xFFFFFFFF);
            rateNum = (int)(rate >> 32);
            rateDen = (int)(rate & 0xFFFFFFFF);
            if (width <= 0 || height <= 0 || rateNum <= 0 || rateDen <= 0)
            {
                return HResult.MF_E_INVALIDMEDIATYPE;
            }
            outputType = type;
            pdwStreamIndex = 0;
            return HResult.S_OK;
        }

        /// <summary>
        /// pEncodingParameters is ignored here, while Media Foundation hands it on to the encoder.
        /// </summary>
        public HResult SetInputMediaType(int dwStreamIndex, IMFMediaType pInputMediaType, IMFAttributes pEncodingParameters)
        {
            if (dwStreamIndex != 0 || outputType == null)
            {
                return HResult.MF_E_INVALIDSTREAMNUMBER;
            }
            MFAttributesObject type = pInputMediaType as MFAttributesObject;
            Guid major, subtype;
            long size;
            if (type == null
                || type.GetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, out major) != HResult.S_OK || major != MFMediaType.Video
                || type.GetGUID(MFAttributesClsid.MF_MT_SUBTYPE, out subtype) != HResult.S_OK
                || type.GetUINT64(MFAttributesClsid.MF_MT_FRAME_SIZE, out size) != HResult.S_OK)
            {
                return HResult.MF_E_INVALIDMEDIATYPE;
            }
            if (subtype != MFMediaType.RGB32)
            {
                return HResult.MF_E_TOPO_CODEC_NOT_FOUND;
            }
            if ((int)(size >> 32) != width || (int)(size & 0xFFFFFFFF) != height)
            {
                // this stand-in does not scale
                return HResult.MF_E_INVALIDMEDIATYPE;
            }
            hasInput = true;
            return HResult.S_OK;
        }

        public HResult BeginWriting()
        {
            if (!hasInput || file != null)
            {
                return HResult.MF_E_INVALIDREQUEST;
            }
            try
            {
                file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception)
            {
                return HResult.E_INVALIDARG;
            }
            writer = new BinaryWriter(file, Encoding.ASCII);
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpegCodec = codec;
                }
            }
            jpegParams = new EncoderParameters(1);
            jpegParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);

            writeFourCC("RIFF");
            writer.Write(0);
            writeFourCC("AVI ");
            writeFourCC("LIST");
            writer.Write(4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40)));
            writeFourCC("hdrl");

            writeFourCC("avih");
            writer.Write(56);
            avihPos = file.Position;
            writer.Write((int)(1000000L * rateDen / rateNum));
            writer.Write(0);                 // max bytes per second, set at the end
            writer.Write(0);
            writer.Write(AVIF_HASINDEX);
            writer.Write(0);                 // total frames, set at the end
            writer.Write(0);
            writer.Write(1);                 // streams
            writer.Write(0);                 // suggested buffer size, set at the end
            writer.Write(width);
            writer.Write(height);
            writer.Write(new byte[16]);

            writeFourCC("LIST");
            writer.Write(4 + (8 + 56) + (8 + 40));
            writeFourCC("strl");
            writeFourCC("strh");
            writer.Write(56);
            strhPos = file.Position;
            writeFourCC("vids");
            writeFourCC("MJPG");
            writer.Write(0);                 // flags
            writer.Write((short)0);          // priority
            writer.Write((short)0);          // language
            writer.Write(0);                 // initial frames
            writer.Write(rateDen);           // scale
            writer.Write(rateNum);           // rate
            writer.Write(0);                 // start
            writer.Write(0);                 // length, set at the end
            writer.Write(0);                 // suggested buffer size, set at the end
            writer.Write(-1);                // quality
            writer.Write(0);                 // sample size
            writer.Write((short)0);
            writer.Write((short)0);
            writer.Write((short)width);
            writer.Write((short)height);

            writeFourCC("strf");
            writer.Write(40);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writeFourCC("MJPG");
            writer.Write(width * height * 3);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);

            writeFourCC("LIST");
            moviListPos = file.Position;
            writer.Write(0);                 // movi size, set at the end
            writeFourCC("movi");
            return HResult.S_OK;
        }

        public HResult WriteSample(int dwStreamIndex, IMFSample pSample)
        {
            if (dwStreamIndex != 0)
            {
                return HResult.MF_E_INVALIDSTREAMNUMBER;
            }
            if (file == null || finalized)
            {
                return HResult.MF_E_INVALIDREQUEST;
            }
            MFSampleObject sample = pSample as MFSampleObject;
            if (sample == null || sample.Buffers.Count == 0 || !(sample.Buffers[0] is MFMemoryBuffer))
            {
                return HResult.E_INVALIDARG;
            }
            MFMemoryBuffer buffer = (MFMemoryBuffer)sample.Buffers[0];
            int stride = width * 4;
            if (buffer.CurrentLength < stride * height)
            {
                return HResult.E_INVALIDARG;
            }

            long endFrame = (long)Math.Round((double)(sample.Time + sample.Duration) * rateNum / ((double)rateDen * HNS_PER_SECOND));
            long count = endFrame - framesWritten;
            if (count <= 0)
            {
                return HResult.S_OK;
            }

            byte[] jpeg = encodeJpeg(buffer, stride);
            for (long i = 0; i < count; i++)
            {
                index.Add(new int[] { (int)(file.Position - (moviListPos + 4)), jpeg.Length });
                writeFourCC("00dc");
                writer.Write(jpeg.Length);
                writer.Write(jpeg);
                if ((jpeg.Length & 1) == 1)
                {
                    writer.Write((byte)0);
                }
                framesWritten++;
            }
            maxChunkSize = Math.Max(maxChunkSize, jpeg.Length);
            dataBytes += jpeg.Length * count;
            return HResult.S_OK;
        }

        private byte[] encodeJpeg(MFMemoryBuffer buffer, int stride)
        {
            buffer.Lock(out IntPtr data, out _, out _);
            try
            {
                using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb))
                {
                    BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                    byte[] row = new byte[stride];
                    for (int y = 0; y < height; y++)
                    {
                        // bottom-up input -> top-down bitmap
                        Marshal.Copy(new IntPtr(data.ToInt64() + (long)(height - 1 - y) * stride), row, 0, stride);
                        Marshal.Copy(row, 0, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), stride);
                    }
                    bmp.UnlockBits(bd);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        if (jpegCodec != null)
                        {
                            bmp.Save(ms, jpegCodec, jpegParams);
                        }
                        else
                        {
                            bmp.Save(ms, ImageFormat.Jpeg);
                        }
                        return ms.ToArray();
                    }
                }
            }
            finally
            {
                buffer.Unlock();
            }
        }

        public HResult Finalize_()
        {
            if (file == null || finalized)
            {
                return HResult.MF_E_INVALIDREQUEST;
            }
            finalized = true;
            long moviEnd = file.Position;

            writeFourCC("idx1");
            writer.Write(index.Count * 16);
            foreach (int[] entry in index)
            {
                writeFourCC("00dc");
                writer.Write(AVIIF_KEYFRAME);
                writer.Write(entry[0]);
                writer.Write(entry[1]);
            }
            long fileEnd = file.Position;
            int suggested = maxChunkSize + 8;
            double seconds = framesWritten * (double)rateDen / rateNum;
            int bytesPerSec = seconds > 0 ? (int)Math.Min(int.MaxValue, dataBytes / seconds) : 0;

            patch(4, (int)(fileEnd - 8));
            patch(moviListPos, (int)(moviEnd - moviListPos - 4));
            patch(avihPos + 4, bytesPerSec);
            patch(avihPos + 16, (int)framesWritten);
            patch(avihPos + 28, suggested);
            patch(strhPos + 32, (int)framesWritten);
            patch(strhPos + 36, suggested);
            writer.Flush();
            file.Dispose();
            file = null;
            return HResult.S_OK;
        }

        private void patch(long position, int value)
        {
            file.Position = position;
            writer.Write(value);
        }

        private void writeFourCC(string fourCC)
        {
            writer.Write(Encoding.ASCII.GetBytes(fourCC));
        }

        public void Dispose()
        {
            if (file != null)
            {
                // released without Finalize_: the file stays incomplete, as with Media Foundation
                file.Dispose();
                file = null;
            }
        }
    }
}
