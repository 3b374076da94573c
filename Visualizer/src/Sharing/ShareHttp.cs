using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalriRia.Sharing
{
    /// <summary>
    /// The bits of HTTP the share servers need: read a request's head, check its Basic credentials, answer.
    /// </summary>
    internal static class ShareHttp
    {
        // the request line and the header lines, up to the empty line; null when the client went away
        internal static List<string> readRequestHead(Stream stream)
        {
            // Reads one byte at a time so nothing after the blank line is taken from the stream.
            // Each byte becomes one char, so header bytes above 127 come through as Latin-1
            // characters.
            List<string> head = new List<string>();
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    if (line.Length == 0)
                    {
                        // A blank line ends the head. A blank first line gives an empty list.
                        return head;
                    }
                    head.Add(line.ToString());
                    line.Clear();
                }
                else if (b != '\r')
                {
                    // CR is dropped wherever it appears, so both CRLF and a bare LF end a line.
                    line.Append((char)b);
                }
            }
            // The stream ended before the blank line, so any partial head is discarded.
            return null;
        }

        // "/public.fcgi?..." from "GET /public.fcgi?... HTTP/1.1"
        internal static string requestTarget(List<string> head)
        {
            string[] parts = head[0].Split(' ');
            // A request line with no space yields "".
            return parts.Length > 1 ? parts[1] : "";
        }

        // the share asks for its user name and password when one is set (Basic, as SharingCam sends them)
        internal static bool isAuthorized(List<string> head, string userName, string password)
        {
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
            {
                return true;
            }
            foreach (string line in head)
            {
                if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                {
                    // 14 is the length of "Authorization:".
                    string value = line.Substring(14).Trim();
                    if (value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // The decoded text must equal "userName:password" exactly. Bad Base64
                            // answers false, and an Authorization line with another scheme is
                            // passed over.
                            string credentials = Encoding.Default.GetString(Convert.FromBase64String(value.Substring(6).Trim()));
                            return credentials == userName + ":" + password;
                        }
                        catch (FormatException)
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        internal static void writeResponse(Stream stream, string status, string contentType, byte[] body, string extraHeaders = "")
        {
            // Each extraHeaders line must end in CRLF. Content-Length is the body's byte count,
            // and Connection: close fits servers that answer one request per connection.
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nConnection: close\r\nServer: Visualizer\r\n" + extraHeaders
                + "Content-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        internal static void writeUnauthorized(Stream stream)
        {
            writeResponse(stream, "401 Unauthorized", "text/plain", Encoding.ASCII.GetBytes("401 Unauthorized"), "WWW-Authenticate: Basic realm=\"Visualizer\"\r\n");
        }
    }
}
