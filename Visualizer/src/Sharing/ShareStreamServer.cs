using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using com.dormetro.windows.Visualizer;
using Newtonsoft.Json.Linq;

namespace DalriRia.Sharing
{
    /// <summary>
    /// Answers another Visualizer (CameraKit's SharingCam) about this PC's shared stream on port 5000, the port BonjourService
    /// advertises, in the device API's form: GET /public.fcgi?{"info":1} (what the share offers: one camera, its MJPEG
    /// port and resolution), /public.fcgi?{"key_status":1} (the camera's state) and /private.fcgi?{...} (a command, here
    /// only the log-in check: HTTP Basic with userName/password when they are set). Answers are JSON, Status 0 = OK.
    /// </summary>
    public static class ShareStreamServer
    {
        private const int port = 5000;
        private const int mjpegPort = 8080;
        private const string mjpegPath = "/?action=stream";

        /// <summary>
        /// Null and empty are treated alike. With both unset, /private.fcgi asks for no
        /// credentials.
        /// </summary>
        public static string userName;
        public static string password;
        /// <summary>
        /// When null, info leaves out the resolution list and key_status is the fixed default
        /// string.
        /// </summary>
        public static CameraStatus cameraStatusRef;

        private static TcpListener listener;
        /// <summary>
        /// Written by stopServer and read by the accept thread.
        /// </summary>
        private static volatile bool isRunning;

        public static Task startServer(ManualResetEvent manualResetEvent)
        {
            return Task.Run(() =>
            {
                // If Start throws, for example because the port is taken, the returned task faults
                // and manualResetEvent is never set.
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                isRunning = true;
                // The accept thread keeps its own listener, so after a restart an older thread
                // sees listener has changed and leaves its loop.
                TcpListener runningListener = listener;
                // Background, so it does not keep the process alive.
                new Thread(() => acceptClients(runningListener)) { IsBackground = true, Name = "ShareStreamServer" }.Start();
                manualResetEvent?.Set();
            });
        }

        public static void stopServer()
        {
            isRunning = false;
            try
            {
                // Stop makes the blocked AcceptTcpClient throw. The loop swallows that and then
                // sees isRunning false.
                listener?.Stop();
            }
            catch (Exception)
            {
            }
        }

        private static void acceptClients(TcpListener runningListener)
        {
            while (isRunning && runningListener == listener)
            {
                try
                {
                    TcpClient client = runningListener.AcceptTcpClient();
                    // One request per connection. serveClient closes the client when it is done.
                    ThreadPool.QueueUserWorkItem(_ => serveClient(client));
                }
                catch (Exception)
                {
                }
            }
        }

        private static void serveClient(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                List<string> head = ShareHttp.readRequestHead(stream);
                // null means the client left before the blank line. An empty head means the first
                // line was blank.
                if (head == null || head.Count == 0)
                {
                    return;
                }
                string target = ShareHttp.requestTarget(head);
                int queryStart = target.IndexOf('?');
                string path = queryStart < 0 ? target : target.Substring(0, queryStart);
                JObject command;
                try
                {
                    // The query is URL-encoded JSON. A missing or unparsable query becomes an
                    // empty object, so the answer is just {"Status":0}.
                    command = JObject.Parse(queryStart < 0 ? "{}" : HttpUtility.UrlDecode(target.Substring(queryStart + 1)));
                }
                catch (Exception)
                {
                    command = new JObject();
                }

                JObject answer = new JObject { ["Status"] = 0 };
                if (path == "/public.fcgi")
                {
                    if (command.ContainsKey("info"))
                    {
                        answer["camera_count"] = 1;
                        answer["capabilities"] = 0;
                        answer["remote_capabilities"] = 0;
                        answer["mjpeg_port"] = mjpegPort;
                        answer["mjpeg_path"] = mjpegPath;
                        string resolution = cameraStatusRef?.resolution;
                        if (!string.IsNullOrEmpty(resolution))
                        {
                            answer["mjpeg_resolution_list"] = new JArray(resolution);
                        }
                    }
                    if (command.ContainsKey("key_status"))
                    {
                        answer["key_status"] = keyStatus(cameraStatusRef);
                    }
                }
                else if (path == "/private.fcgi")
                {
                    // A passed log-in check is answered with {"Status":0} alone.
                    if (!ShareHttp.isAuthorized(head, userName, password))
                    {
                        ShareHttp.writeUnauthorized(stream);
                        return;
                    }
                }
                else
                {
                    ShareHttp.writeResponse(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("404 Not Found"));
                    return;
                }
                ShareHttp.writeResponse(stream, "200 OK", "application/json", Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None)));
            }
            catch (Exception)
            {
            }
            finally
            {
                client.Close();
            }
        }

        // keys;focus;light;exposure;resolution;rotate;whitebalance;zoom;codec;-;camera, as SharingCam reads it:
        // exposure = hex, bit 7 locked, low 4 bits the value; white balance = hex, bit 15 auto, low 15 bits the value
        private static string keyStatus(CameraStatus status)
        {
            if (status == null)
            {
                // All eleven fields at rest: white balance 8000 has only bit 15 set, which is
                // auto, and camera is 1.
                return "0;0;0;0;;0;8000;0;0;0;1";
            }
            // Example: isEV_Lock 1 and EV_Val 5 give 0x85, which is written as "85".
            uint exposure = ((status.isEV_Lock == 1) ? 0x80u : 0u) | (status.EV_Val & 0xF);
            // Example: isWB_Lock 0 and WB_Val 4500 give 0x8000 | 0x1194 = 0x9194, which is written
            // as "9194".
            uint whitebalance = ((status.isWB_Lock == 1) ? 0u : 0x8000u) | (status.WB_Val & 0x7FFF);
            // Focus keeps its low 12 bits and is written in hex. Resolution is inserted as it
            // stands.
            return string.Format("0;{0:x};0;{1:x};{2};0;{3:x};0;0;0;1", status.focusDistance & 0xFFF, exposure, status.resolution, whitebalance);
        }
    }
}
