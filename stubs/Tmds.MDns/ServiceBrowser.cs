// Stand-in for Tmds.MDns.ServiceBrowser (not served): browses one DNS-SD service type over multicast DNS and
// reports instances as they are announced, changed and withdrawn. Hands the mDNS traffic on to Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Makaretu.Dns;

namespace Tmds.MDns
{
    public class ServiceBrowser
    {
        // The interfaces to browse on; null = the ones Makaretu picks (every interface that is up, loopback only
        // when nothing else is). A setting, not called by the program: tests point the browser at loopback with it.
        public static Func<NetworkInterface, bool> NetworkInterfaceFilter { get; set; }

        private class InstanceState
        {
            public DomainName Name;
            public SRVRecord Srv;
            public List<string> Txt;
            public ServiceAnnouncement Announced;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<DomainName, InstanceState> _instances = new Dictionary<DomainName, InstanceState>();
        private readonly Dictionary<DomainName, List<IPAddress>> _hosts = new Dictionary<DomainName, List<IPAddress>>();
        private MulticastService _mdns;
        private Timer _queryTimer;
        private int _queriesLeft;
        private string _serviceType;
        private DomainName _serviceName;
        private SynchronizationContext _syncContext;

        public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;
        public event EventHandler<ServiceAnnouncementEventArgs> ServiceRemoved;
        public event EventHandler<ServiceAnnouncementEventArgs> ServiceChanged;

        public QueryParameters QueryParameters { get; } = new QueryParameters();

        public void StartBrowse(string serviceType, bool useSynchronizationContext = true)
        {
            StopBrowse();
            _serviceType = serviceType;
            _serviceName = new DomainName(serviceType + ".local");
            _syncContext = useSynchronizationContext ? SynchronizationContext.Current : null;

            Func<NetworkInterface, bool> filter = NetworkInterfaceFilter;
            _mdns = filter == null ? new MulticastService()
                                   : new MulticastService(nics => NetworkInterface.GetAllNetworkInterfaces().Where(filter));
            _mdns.AnswerReceived += OnAnswerReceived;
            _mdns.Start();

            _queriesLeft = Math.Max(1, QueryParameters.Robustness);
            _queryTimer = new Timer(OnQueryTimer, null, 0, 1000);
        }

        public void StopBrowse()
        {
            _queryTimer?.Dispose();
            _queryTimer = null;
            if (_mdns != null)
            {
                _mdns.AnswerReceived -= OnAnswerReceived;
                _mdns.Stop();
                _mdns.Dispose();
                _mdns = null;
            }
            lock (_lock)
            {
                _instances.Clear();
                _hosts.Clear();
            }
        }

        private void OnQueryTimer(object state)
        {
            MulticastService mdns = _mdns;
            if (mdns == null || Interlocked.Decrement(ref _queriesLeft) < 0)
            {
                _queryTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            try
            {
                mdns.SendQuery(_serviceName, DnsClass.IN, DnsType.PTR);
            }
            catch (Exception)
            {
            }
        }

        private void OnAnswerReceived(object sender, MessageEventArgs e)
        {
            List<KeyValuePair<EventHandler<ServiceAnnouncementEventArgs>, ServiceAnnouncement>> raise =
                new List<KeyValuePair<EventHandler<ServiceAnnouncementEventArgs>, ServiceAnnouncement>>();
            List<DomainName> toQuery = new List<DomainName>();
            IEnumerable<ResourceRecord> records = e.Message.Answers.Concat(e.Message.AdditionalRecords);

            lock (_lock)
            {
                foreach (ResourceRecord rr in records)
                {
                    if (rr is PTRRecord ptr && rr.Name == _serviceName)
                    {
                        InstanceState st;
                        _instances.TryGetValue(ptr.DomainName, out st);
                        if (ptr.TTL == TimeSpan.Zero)
                        {
                            if (st != null)
                            {
                                _instances.Remove(ptr.DomainName);
                                if (st.Announced != null)
                                    raise.Add(Pair(ServiceRemoved, st.Announced));
                            }
                        }
                        else if (st == null)
                        {
                            _instances[ptr.DomainName] = new InstanceState { Name = ptr.DomainName };
                        }
                    }
                }
                foreach (ResourceRecord rr in records)
                {
                    InstanceState st;
                    if (rr is SRVRecord srv && _instances.TryGetValue(rr.Name, out st))
                        st.Srv = srv;
                    else if (rr is TXTRecord txt && _instances.TryGetValue(rr.Name, out st))
                        st.Txt = new List<string>(txt.Strings);
                    else if (rr is AddressRecord a)
                    {
                        List<IPAddress> list;
                        if (!_hosts.TryGetValue(rr.Name, out list))
                            _hosts[rr.Name] = list = new List<IPAddress>();
                        if (!list.Contains(a.Address))
                        {
                            // IPv4 addresses first, as a caller that takes Addresses[0] expects a reachable one
                            if (a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                list.Insert(list.Count(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork), a.Address);
                            else
                                list.Add(a.Address);
                        }
                    }
                }

                foreach (InstanceState st in _instances.Values)
                {
                    if (st.Srv == null || st.Txt == null)
                    {
                        toQuery.Add(st.Name);
                        continue;
                    }
                    List<IPAddress> addresses;
                    if (!_hosts.TryGetValue(st.Srv.Target, out addresses) || addresses.Count == 0)
                    {
                        toQuery.Add(st.Srv.Target);
                        continue;
                    }
                    ServiceAnnouncement now = new ServiceAnnouncement
                    {
                        Instance = st.Name.Labels[0],
                        Type = _serviceType,
                        Hostname = st.Srv.Target.ToString(),
                        Port = st.Srv.Port,
                        Addresses = new List<IPAddress>(addresses),
                        Txt = new List<string>(st.Txt),
                        NetworkInterface = FindInterface(e.RemoteEndPoint.Address)
                    };
                    if (st.Announced == null)
                        raise.Add(Pair(ServiceAdded, now));
                    else if (!SameAnnouncement(st.Announced, now))
                        raise.Add(Pair(ServiceChanged, now));
                    st.Announced = now;
                }
            }

            MulticastService mdns = _mdns;
            foreach (DomainName name in toQuery)
            {
                try
                {
                    mdns?.SendQuery(name, DnsClass.IN, DnsType.ANY);
                }
                catch (Exception)
                {
                }
            }
            foreach (KeyValuePair<EventHandler<ServiceAnnouncementEventArgs>, ServiceAnnouncement> r in raise)
                Raise(r.Key, r.Value);
        }

        private static KeyValuePair<EventHandler<ServiceAnnouncementEventArgs>, ServiceAnnouncement> Pair(
            EventHandler<ServiceAnnouncementEventArgs> handler, ServiceAnnouncement announcement)
        {
            return new KeyValuePair<EventHandler<ServiceAnnouncementEventArgs>, ServiceAnnouncement>(handler, announcement);
        }

        private void Raise(EventHandler<ServiceAnnouncementEventArgs> handler, ServiceAnnouncement announcement)
        {
            if (handler == null)
                return;
            ServiceAnnouncementEventArgs args = new ServiceAnnouncementEventArgs(announcement);
            if (_syncContext != null)
                _syncContext.Post(_ => handler(this, args), null);
            else
                handler(this, args);
        }

        private static bool SameAnnouncement(ServiceAnnouncement a, ServiceAnnouncement b)
        {
            return a.Hostname == b.Hostname && a.Port == b.Port && a.Addresses.SequenceEqual(b.Addresses) && a.Txt.SequenceEqual(b.Txt);
        }

        // the interface the answer came in on: the one holding the sender's address or sharing its subnet
        private static NetworkInterface FindInterface(IPAddress remote)
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nic in nics)
            {
                foreach (UnicastIPAddressInformation u in nic.GetIPProperties().UnicastAddresses)
                {
                    if (u.Address.Equals(remote) || SameSubnet(u, remote))
                        return nic;
                }
            }
            return IPAddress.IsLoopback(remote)
                ? nics.FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback) ?? nics.FirstOrDefault()
                : nics.FirstOrDefault();
        }

        private static bool SameSubnet(UnicastIPAddressInformation u, IPAddress remote)
        {
            if (u.IPv4Mask == null || u.Address.AddressFamily != remote.AddressFamily
                || remote.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return false;
            byte[] a = u.Address.GetAddressBytes(), b = remote.GetAddressBytes(), m = u.IPv4Mask.GetAddressBytes();
            if (m.Length != 4 || m.All(x => x == 0))
                return false;
            for (int i = 0; i < 4; i++)
            {
                if ((a[i] & m[i]) != (b[i] & m[i]))
                    return false;
            }
            return true;
        }
    }
}
