using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalriRia.Sharing;

namespace MJPEGStreamer
{
    /// <summary>
    /// Serves the shared picture as an MJPEG stream, http://this PC:8080/?action=stream (what BonjourService
    /// advertises as mjpeg_port and mjpeg_path), in mjpg-streamer's form: multipart/x-mixed-replace, one JPEG part
    /// per frame given to prepareFrame. Asks for userName/password (HTTP Basic) when they are set.
    /// </summary>
    public class MJPEGStreamer
    {
        private const int port = 8080;
        private const string streamPath = "/?action=stream";
        private const string boundary = "boundarydonotcross";

        public string userName;
        public string password;

        private TcpListener listener;
        private volatile bool isRunning;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly object frameLock = new object();
        private byte[] frame;
        private long frameNumber;

        public Task startServer(object manualResetEvent)
        {
            return Task.Run(() =>
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                isRunning = true;
                new Thread(acceptClients) { IsBackground = true, Name = "MJPEGStreamer" }.Start();
                (manualResetEvent as ManualResetEvent)?.Set();
            });
        }

        public void stopServer()
        {
            isRunning = false;
            try
            {
                // Stopping the listener makes the pending AcceptTcpClient throw; acceptClients
                // swallows that and exits on isRunning.
                listener?.Stop();
            }
            catch (Exception)
            {
            }
            lock (clients)
            {
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
            lock (frameLock)
            {
                // Wakes client threads blocked in Monitor.Wait so they see isRunning is false and
                // leave.
                Monitor.PulseAll(frameLock);
            }
        }

        // bitrate: the share-stream option of the settings, "level1" (lowest) to "level3"
        public void prepareFrame(Bitmap bitmap, string bitrate)
        {
            lock (clients)
            {
                // Nothing is encoded while no client is streaming, so frameNumber only advances
                // while someone watches.
                if (clients.Count == 0)
                {
                    return;
                }
            }
            // level1 gives quality 50, level2 gives 70, and anything else, including null, gives
            // 90.
            long quality = (bitrate == "level1") ? 50L : (bitrate == "level2") ? 70L : 90L;
            ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            using (MemoryStream jpeg = new MemoryStream())
            {
                bitmap.Save(jpeg, jpegCodec, parameters);
                lock (frameLock)
                {
                    frame = jpeg.ToArray();
                    // The counter, not the array, tells each client thread that a frame is new, so
                    // several clients can share one encoded frame.
                    frameNumber++;
                    Monitor.PulseAll(frameLock);
                }
            }
        }

        private void acceptClients()
        {
            while (isRunning)
            {
                try
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => serveClient(client)) { IsBackground = true, Name = "MJPEGStreamer client" }.Start();
                }
                catch (Exception)
                {
                }
            }
        }

        private void serveClient(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                List<string> head = ShareHttp.readRequestHead(stream);
                if (head == null || head.Count == 0)
                {
                    return;
                }
                if (!ShareHttp.isAuthorized(head, userName, password))
                {
                    ShareHttp.writeUnauthorized(stream);
                    return;
                }
                if (!ShareHttp.requestTarget(head).StartsWith(streamPath))
                {
                    ShareHttp.writeResponse(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("404 Not Found"));
                    return;
                }
                lock (clients)
                {
                    // Checked under the same lock stopServer takes to close clients, so a client
                    // arriving mid-stop is never added after the list is cleared.
                    if (!isRunning)
                    {
                        return;
                    }
                    clients.Add(client);
                }
                // Ends with the first boundary, so every part starts with its headers and each
                // partEnd opens the next part.
                byte[] streamHead = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nConnection: close\r\nServer: Visualizer\r\n"
                    + "Cache-Control: no-store, no-cache, must-revalidate, max-age=0\r\nPragma: no-cache\r\n"
                    + "Content-Type: multipart/x-mixed-replace;boundary=" + boundary + "\r\n\r\n--" + boundary + "\r\n");
                stream.Write(streamHead, 0, streamHead.Length);

                // Zero means nothing sent yet. A client joining after frames exist gets the
                // current frame at once; one joining before the first frame waits for it.
                long sentFrameNumber = 0;
                while (isRunning)
                {
                    byte[] jpeg;
                    lock (frameLock)
                    {
                        // Each client thread sleeps here until prepareFrame bumps frameNumber or
                        // stopServer pulses. The one-second timeout only re-checks isRunning, so a
                        // stream with no new frames sends nothing.
                        while (isRunning && frameNumber == sentFrameNumber)
                        {
                            Monitor.Wait(frameLock, 1000);
                        }
                        jpeg = frame;
                        sentFrameNumber = frameNumber;
                    }
                    // jpeg is null only when stopping before any frame arrived.
                    if (!isRunning || jpeg == null)
                    {
                        continue;
                    }
                    byte[] partHead = Encoding.ASCII.GetBytes("Content-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                    byte[] partEnd = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                    stream.Write(partHead, 0, partHead.Length);
                    stream.Write(jpeg, 0, jpeg.Length);
                    stream.Write(partEnd, 0, partEnd.Length);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs for rejected requests too; removing a client never added is harmless.
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }
    }
}
