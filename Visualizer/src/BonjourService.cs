/*
 * Publishes this machine on the local network through multicast DNS service discovery, with
 * properties pointing to an MJPEG stream. createBonjourService stores the profile and discovery
 * object in static fields, and stopBonjourService uses them to withdraw the advertisement, so stop
 * should follow create.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Cvb;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.Xml.XPath;
using Makaretu.Dns;
using System.Runtime.CompilerServices;


namespace com.dormetro.windows.Visualizer
{
    public class BonjourService

    {
        private static string serviceInstanceName = "Visualizer_Win";
        private static ServiceDiscovery sd;
        private static ServiceProfile service2;

        public static async void createBonjourService()
        {

            string nameWithUnderline = System.Net.Dns.GetHostName();

            // Dots and spaces become underscores, so host "my pc.lan" yields the instance name
            // "Visualizer_Win_my_pc_lan".
            nameWithUnderline = nameWithUnderline.Replace('.', '_');
            nameWithUnderline = nameWithUnderline.Replace(' ', '_');
            serviceInstanceName = "Visualizer_Win_" + nameWithUnderline;
            service2 = new ServiceProfile(serviceInstanceName, "_dormetroIpCam._tcp", 5000);
            service2.AddProperty("mjpeg_path", "/?action=stream");
            service2.AddProperty("mjpeg_port", "8080");
            service2.AddProperty("system_name", serviceInstanceName);
            service2.AddProperty("capabilities", "0");
            service2.AddProperty("model", serviceInstanceName);



            sd = new ServiceDiscovery();
            // Announce pushes the records out unprompted; Advertise keeps answering later queries
            // for this service type.
            sd.Announce(service2);
            sd.Advertise(service2);
        }

        public async static void stopBonjourService()
        {
            try
            {
                // Before create, or after an earlier stop, sd is null; the exception that follows
                // is caught, so the call does nothing.
                sd.Unadvertise(service2);
                sd.Dispose();
                sd = null;
            }
            catch (Exception)
            {

            }
        }


    }
}
