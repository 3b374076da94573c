// Test stand-in for a DORMETRO network camera: an HTTP listener on 127.0.0.1 that answers each request the CameraKit
// code sends with what the test chose, keeps the requests, and serves an MJPEG stream (/?action=stream) of a JPEG
// picture the test made. The device itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Visualizer.Tests.CameraKit.Wireless
{
    internal sealed class DeviceRequest
    {
        public string Path;          // "/public.fcgi"
        public string Query;         // unescaped query text, e.g. {"info":1}
        public string Credentials;   // "user:password" from a Basic Authorization header, else null
    }

    /// <summary>
    /// Each connection carries one request and gets one answer before it is closed, except the
    /// MJPEG stream, which stays open. Requests are kept in the order their headers were read.
    /// </summary>
    internal sealed class StandInDevice : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<DeviceRequest> _requests = new List<DeviceRequest>();
        /// <summary>
        /// Set by Dispose on the test thread and read by the accept loop and by every stream loop,
        /// so volatile makes the change seen without a lock.
        /// </summary>
        private volatile bool _stopped;

        // answers a request with (HTTP status, JSON body); null = 404
        public Func<DeviceRequest, Tuple<int, string>> Answer;

        // JPEG picture sent as every frame of the MJPEG stream
        public byte[] MjpegFrame;

        public StandInDevice(int port = 0, string address = "127.0.0.1")
        {
            _listener = new TcpListener(IPAddress.Parse(address), port);
            // Lets a fixed port such as 80 be bound again right after an earlier test's listener
            // has stopped.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            // With port 0 the system picks a free port, so the real one is read back for the
            // camera code to use.
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // A background thread does not keep the test process alive if Dispose is never
            // reached.
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public static Tuple<int, string> Json(string body, int status = 200)
        {
            return Tuple.Create(status, body);
        }

        public DeviceRequest[] Requests
        {
            get
            {
                lock (_requests)
                {
                    // A copy taken under the lock, so callers can enumerate it while Serve threads
                    // keep adding.
                    return _requests.ToArray();
                }
            }
        }

        // waits until a request with the path whose query contains the text has come in
        public DeviceRequest WaitFor(string path, string queryPart, int timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                // The latest match wins. Query is never null: it is empty when the target has no
                // '?'.
                DeviceRequest r = Requests.LastOrDefault(x => x.Path == path && x.Query.Contains(queryPart));
                if (r != null)
                {
                    return r;
                }
                // Because of do-while, a timeout of 0 still makes one check.
                Thread.Sleep(20);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Dispose stops the listener, which makes AcceptTcpClient throw; that is how
                    // this loop ends.
                    return;
                }
                // Each connection gets its own pool thread, so a 60 s MJPEG stream does not hold
                // up other requests.
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    // A client that sends nothing for 15 s makes the read throw; the catch below
                    // drops the connection unanswered.
                    stream.ReadTimeout = 15000;
                    string requestLine = ReadLine(stream);
                    string credentials = null;
                    string line;
                    // The headers end at the blank line, or at end of stream, where ReadLine also
                    // returns an empty string.
                    while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                    {
                        if (line.StartsWith("Authorization: Basic ", StringComparison.OrdinalIgnoreCase))
                        {
                            // 21 is the length of "Authorization: Basic ". Malformed base64 throws
                            // and the connection closes with no answer.
                            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(21).Trim()));
                        }
                    }
                    // The target is the second token of "GET /public.fcgi?... HTTP/1.1". An empty
                    // request line throws here and is dropped the same way.
                    string target = requestLine.Split(' ')[1];
                    int q = target.IndexOf('?');
                    // The query is unescaped, so tests can match plain JSON text such as
                    // {"codec":2}.
                    DeviceRequest request = new DeviceRequest
                    {
                        Path = q < 0 ? target : target.Substring(0, q),
                        Query = q < 0 ? string.Empty : Uri.UnescapeDataString(target.Substring(q + 1)),
                        Credentials = credentials
                    };
                    lock (_requests)
                    {
                        _requests.Add(request);
                    }

                    // Without a frame set, a stream request falls through to Answer like any
                    // other.
                    if (request.Path == "/" && request.Query == "action=stream" && MjpegFrame != null)
                    {
                        StreamMjpeg(stream);
                        return;
                    }
                    // An unset Answer, or one that returns null, gives a 404 with an empty body.
                    Tuple<int, string> answer = Answer?.Invoke(request) ?? Tuple.Create(404, string.Empty);
                    byte[] body = Encoding.UTF8.GetBytes(answer.Item2);
                    string head = "HTTP/1.1 " + answer.Item1 + (answer.Item1 == 200 ? " OK" : answer.Item1 == 401 ? " Unauthorized" : " Not Found") + "\r\n"
                        + (answer.Item1 == 401 ? "WWW-Authenticate: Basic realm=\"device\"\r\n" : string.Empty)
                        + "Content-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    // Content-Length counts the UTF-8 bytes of the body, not its characters.
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (Exception)
                {
                }
            }
        }

        // multipart/x-mixed-replace, one frame every 40 ms, for at most 60 s or until the client goes
        private void StreamMjpeg(NetworkStream stream)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (!_stopped && DateTime.UtcNow < end)
            {
                // The field is read once per frame, so a test may swap the picture mid-stream and
                // each part still matches its own length.
                byte[] frame = MjpegFrame;
                byte[] part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + frame.Length + "\r\n\r\n");
                stream.Write(part, 0, part.Length);
                stream.Write(frame, 0, frame.Length);
                // The CRLF closes the part before the next boundary line.
                stream.Write(new byte[] { 13, 10 }, 0, 2);
                // 40 ms gives about 25 frames a second. Once the client goes, a write throws and
                // Serve's catch ends the stream.
                Thread.Sleep(40);
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            // Returns at '\n' or at end of stream, and drops '\r'. Each byte becomes one char, so
            // only ASCII header text comes through as sent.
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            // Stream loops see the flag and end after their current frame. Connections already
            // open are not closed here.
            _stopped = true;
            _listener.Stop();
        }
    }
}
