using com.dormetro.windows.CameraKit;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace com.dormetro.tools
{
    /// <summary>
    /// The stream of a wireless camera that sends MJPEG over HTTP (multipart/x-mixed-replace at /?action=stream):
    /// a SharingCam at its m_mjpeg_port, an ICCameraWireless with StreamFormat MJPEG at its DeviceIPEndPoint. Each JPEG
    /// part goes to the receivers as bottom-up BGRA32, 4 * width * height bytes, like the DirectShow frames.
    /// </summary>
    public partial class ICCaptureSession
    {
        private const string MjpegStreamPath = "/?action=stream";

        private Thread _mjpegThread;
        private volatile bool _isMjpegStopping;
        private WebResponse _mjpegResponse;
        private IntPtr _mjpegFrameBuffer = IntPtr.Zero;
        private int _mjpegFrameLength;

        private string MjpegStreamUrl()
        {
            // Looked at first: a SharingCam uses its MJPEG port whatever its StreamFormat.
            if (ActionCamera is SharingCam sharingCam)
            {
                return "http://" + sharingCam.deviceIPAddress + ":" + sharingCam.m_mjpeg_port + MjpegStreamPath;
            }
            ICCameraWireless wirelessCamera = ActionCamera as ICCameraWireless;
            if (wirelessCamera != null && wirelessCamera.StreamFormat == ICCameraWireless.WirelessStreamFormat.MJPEG && wirelessCamera.DeviceIPEndPoint != null)
            {
                // IPEndPoint prints as address:port.
                return "http://" + wirelessCamera.DeviceIPEndPoint + MjpegStreamPath;
            }
            // null means no MJPEG source; StartMjpegCapture then returns false.
            return null;
        }

        private bool StartMjpegCapture()
        {
            string url = MjpegStreamUrl();
            if (url == null)
            {
                return false;
            }
            // Cleared before the thread starts, so an earlier stop does not end the new reader at
            // once.
            _isMjpegStopping = false;
            _mjpegThread = new Thread(() => ReadMjpegStream(url)) { IsBackground = true, Name = "MJPEG " + url };
            _mjpegThread.Start();
            return true;
        }

        private void StopMjpegCapture()
        {
            Thread thread = _mjpegThread;
            if (thread == null)
            {
                return;
            }
            // Set before the response is closed, so a reader whose read fails then leaves instead
            // of reconnecting.
            _isMjpegStopping = true;
            try
            {
                // Closing the response ends a read the reader is blocked in.
                _mjpegResponse?.Close();
            }
            catch (Exception)
            {
            }
            // a reader still in a receiver (waiting on this thread's dispatcher) keeps the frame it was handed
            bool isReaderEnded = thread == Thread.CurrentThread || thread.Join(3000);
            _mjpegThread = null;
            // DeliverJpeg writes the buffer under this lock and checks _isMjpegStopping first, so
            // it never writes into a freed buffer. A call from the reader thread itself cannot
            // join it, so it counts as ended.
            lock (_lockObject)
            {
                _isCapturing = false;
                if (isReaderEnded && _mjpegFrameBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_mjpegFrameBuffer);
                    _mjpegFrameBuffer = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Reads the stream until the session stops; a dropped connection is opened again after a second.
        /// </summary>
        private void ReadMjpegStream(string url)
        {
            ICCameraWireless camera = (ICCameraWireless)ActionCamera;
            while (!_isMjpegStopping)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    // 15 s for the connection and for each read; a stalled stream fails and is
                    // opened again.
                    request.Timeout = 15000;
                    request.ReadWriteTimeout = 15000;
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(camera.NetDeviceAccount + ":" + camera.NetDevicePassword));
                    _mjpegResponse = request.GetResponse();
                    using (Stream stream = _mjpegResponse.GetResponseStream())
                    {
                        byte[] jpeg;
                        // null from ReadMjpegPart means the stream ended; the connection is then
                        // reopened.
                        while (!_isMjpegStopping && (jpeg = ReadMjpegPart(stream)) != null)
                        {
                            DeliverJpeg(jpeg);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    _mjpegResponse?.Close();
                    _mjpegResponse = null;
                }
                // The one-second pause as 10 steps of 100 ms, so a stop is noticed within about
                // 100 ms.
                for (int i = 0; i < 10 && !_isMjpegStopping; i++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// One part of the multipart stream: its headers, then Content-Length bytes, or up to the JPEG end marker
        /// when the part has no length. null at the end of the stream.
        /// </summary>
        private static byte[] ReadMjpegPart(Stream stream)
        {
            // -1 means no Content-Length header was seen.
            int contentLength = -1;
            bool isInPart = false;
            string line;
            while ((line = ReadMjpegLine(stream)) != null)
            {
                // Blank lines before a part, such as the line end after the previous part's data,
                // are skipped; a blank line after headers ends them.
                if (line.Length == 0)
                {
                    if (isInPart)
                    {
                        break;
                    }
                    continue;
                }
                // Any non-empty line, the boundary included, starts the part.
                isInPart = true;
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    // 15 is the length of "Content-Length:". A bad value throws, which ends the
                    // connection.
                    contentLength = int.Parse(line.Substring(15).Trim());
                }
            }
            if (line == null)
            {
                return null;
            }
            if (contentLength >= 0)
            {
                byte[] data = new byte[contentLength];
                int read = 0;
                while (read < contentLength)
                {
                    int n = stream.Read(data, read, contentLength - read);
                    // The stream ended inside a part: the part is dropped.
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
                return data;
            }
            MemoryStream jpeg = new MemoryStream();
            int previous = -1, current;
            while ((current = stream.ReadByte()) >= 0)
            {
                jpeg.WriteByte((byte)current);
                // FF D9 ends the JPEG; the marker is part of the returned bytes.
                if (previous == 0xFF && current == 0xD9)
                {
                    return jpeg.ToArray();
                }
                previous = current;
            }
            return null;
        }

        private static string ReadMjpegLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    return line.ToString();
                }
                if (b != '\r')
                {
                    // Each byte becomes one char; bytes are not decoded as UTF-8.
                    line.Append((char)b);
                }
            }
            // Text after the last newline at the end of the stream is dropped.
            return null;
        }

        private void DeliverJpeg(byte[] jpeg)
        {
            using (MemoryStream ms = new MemoryStream(jpeg))
            using (Bitmap bitmap = new Bitmap(ms))
            {
                int width = bitmap.Width;
                int height = bitmap.Height;
                // Example: 640 by 480 gives 4 * 640 * 480 = 1,228,800 bytes.
                int length = 4 * width * height;
                // Format32bppArgb lies in memory as B, G, R, A per pixel, which gives the BGRA32
                // the receivers expect.
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    lock (_lockObject)
                    {
                        // Checked under the lock StopMjpegCapture takes before it frees the
                        // buffer.
                        if (_isMjpegStopping)
                        {
                            return;
                        }
                        // Reallocated only when the frame size changes.
                        if (_mjpegFrameBuffer == IntPtr.Zero || _mjpegFrameLength != length)
                        {
                            if (_mjpegFrameBuffer != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(_mjpegFrameBuffer);
                            }
                            _mjpegFrameBuffer = Marshal.AllocHGlobal(length);
                            _mjpegFrameLength = length;
                        }
                        // Copied row by row because Stride may differ from 4 * width.
                        byte[] row = new byte[4 * width];
                        for (int y = 0; y < height; y++)
                        {
                            Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                            // Rows are flipped to bottom-up: with height 480, row 0 goes to row
                            // 479.
                            Marshal.Copy(row, 0, _mjpegFrameBuffer + (height - 1 - y) * row.Length, row.Length);
                        }
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }

                StreamReceiver[] receivers;
                lock (_receivers)
                {
                    // A snapshot, so receivers can be added or removed while a frame is handed
                    // out.
                    receivers = _receivers.ToArray();
                }
                foreach (StreamReceiver receiver in receivers)
                {
                    // After a stop the remaining receivers get no frame.
                    if (_isMjpegStopping || _mjpegFrameBuffer == IntPtr.Zero)
                    {
                        break;
                    }
                    // Called outside the lock on the reader thread; the next frame overwrites the
                    // same buffer, so a receiver copies what it keeps.
                    receiver(this, _mjpegFrameBuffer, length, null, width, height);
                }
            }
        }
    }
}
