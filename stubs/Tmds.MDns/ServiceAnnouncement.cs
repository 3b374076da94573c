// Stand-in for Tmds.MDns (ServiceAnnouncement, ServiceAnnouncementEventArgs, QueryParameters): what a browsed
// DNS-SD service instance announced, with only the members CameraKit's ICCameraManager reads.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Tmds.MDns
{
    public class ServiceAnnouncement
    {
        public string Instance { get; internal set; }
        public string Type { get; internal set; }
        public string Hostname { get; internal set; }
        public ushort Port { get; internal set; }
        public IList<IPAddress> Addresses { get; internal set; }
        public IList<string> Txt { get; internal set; }
        public NetworkInterface NetworkInterface { get; internal set; }
    }

    public class ServiceAnnouncementEventArgs : EventArgs
    {
        public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement)
        {
            Announcement = announcement;
        }

        public ServiceAnnouncement Announcement { get; private set; }
    }

    public class QueryParameters
    {
        // how many times the browse query is sent, one second apart, after StartBrowse
        public int Robustness { get; set; } = 3;
    }
}
