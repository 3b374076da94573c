// Helpers of the wireless-camera tests: an mDNS advertiser on the loopback interface (Makaretu.Dns.Multicast, as
// Visualizer's BonjourService advertises), a recorder of NSNotificationCenter posts, and the test picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using com.dormetro.windows.ToolKit;
using HarmonyLib;
using Makaretu.Dns;

namespace Visualizer.Tests.CameraKit.Wireless
{
    internal static class Loopback
    {
        /// <summary>
        /// Harmony patches are process-wide, so the lock and flag make sure SetSocketOption is
        /// patched only once, however many tests call KeepMulticastOnLoopback.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _isPatched;

        public static bool IsLoopback(NetworkInterface nic)
        {
            return nic.NetworkInterfaceType == NetworkInterfaceType.Loopback;
        }

        // Keeps the tests' mDNS on the loopback interface: the browser (Tmds.MDns stand-in) uses loopback only, and as
        // Makaretu's sending sockets join the mDNS group without naming an interface (the kernel would then report the
        // membership on the default route's interface), such a join is made on 127.0.0.1.
        public static void KeepMulticastOnLoopback()
        {
            // The filter is set on every call, outside the lock; only the socket patch is one-off.
            Tmds.MDns.ServiceBrowser.NetworkInterfaceFilter = IsLoopback;
            lock (_lock)
            {
                if (!_isPatched)
                {
                    // The prefix runs before Socket.SetSocketOption(level, name, object) and may
                    // swap the option value through its ref parameter before the original sees it.
                    new Harmony("Visualizer.Tests.LoopbackMulticast").Patch(
                        AccessTools.Method(typeof(Socket), "SetSocketOption", new[] { typeof(SocketOptionLevel), typeof(SocketOptionName), typeof(object) }),
                        new HarmonyMethod(typeof(Loopback), nameof(JoinPrefix)));
                    _isPatched = true;
                }
            }
        }

        /// <summary>
        /// Returns void, so the original SetSocketOption always runs afterwards. Only IPv4
        /// MulticastOption joins and drops that name no interface (index 0 and no or any local
        /// address) are rewritten; every other option passes unchanged.
        /// </summary>
        private static void JoinPrefix(SocketOptionName optionName, ref object optionValue)
        {
            MulticastOption join = optionValue as MulticastOption;
            if (join != null && (optionName == SocketOptionName.AddMembership || optionName == SocketOptionName.DropMembership)
                && join.InterfaceIndex == 0 && (join.LocalAddress == null || join.LocalAddress.Equals(IPAddress.Any)))
            {
                // The same group, with the membership made on 127.0.0.1.
                optionValue = new MulticastOption(join.Group, IPAddress.Loopback);
            }
        }

        // waits until the condition holds; false after the timeout
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            // The condition is tested before the clock, so one that already holds returns true
            // even with a timeout of 0. The wait can overrun the timeout by one sleep plus one
            // evaluation.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }

    // advertises one _dormetroIpCam._tcp instance on the loopback interface only
    internal sealed class LoopbackAdvertiser : IDisposable
    {
        private readonly MulticastService _mdns;
        private readonly ServiceDiscovery _discovery;
        private readonly ServiceProfile _profile;

        public LoopbackAdvertiser(string instance, ushort port, IPAddress[] addresses, params string[] txt)
        {
            // The interfaces Makaretu offers are ignored: only the loopback ones are used.
            _mdns = new MulticastService(nics => NetworkInterface.GetAllNetworkInterfaces().Where(Loopback.IsLoopback));
            // JoinPrefix rewrites only MulticastOption, which is IPv4, so IPv6 is kept off.
            _mdns.UseIpv6 = false;
            _discovery = new ServiceDiscovery(_mdns);
            _profile = new ServiceProfile(instance, "_dormetroIpCam._tcp", port, addresses);
            foreach (string kv in txt)
            {
                // Each entry must be "key=value". An entry without '=' throws
                // IndexOutOfRangeException, and in "a=b=c" only "b" is kept.
                _profile.AddProperty(kv.Split('=')[0], kv.Split('=')[1]);
            }
            // The service is started before the profile is advertised and announced, so the
            // announcement can be sent.
            _mdns.Start();
            _discovery.Advertise(_profile);
            _discovery.Announce(_profile);
        }

        public void Dispose()
        {
            // The profile is withdrawn while the multicast service is still running; Stop comes
            // last.
            _discovery.Unadvertise(_profile);
            _discovery.Dispose();
            _mdns.Stop();
        }
    }

    // records the posts of one notification
    internal sealed class Posts : IDisposable
    {
        private readonly string _name;
        private readonly List<object> _userInfos = new List<object>();

        public Posts(string name)
        {
            _name = name;
            // Received is registered here and removed in Dispose under the same name and method.
            // Posts can arrive on other threads, hence the lock around the list.
            NSNotificationCenter.defaultCenter.addNotificationObserver(name, Received);
        }

        private void Received(string notificationName, object sender, object userInfo)
        {
            lock (_userInfos)
            {
                _userInfos.Add(userInfo);
            }
        }

        public object[] UserInfos
        {
            get
            {
                lock (_userInfos)
                {
                    // A copy, so callers can read it while posts keep arriving.
                    return _userInfos.ToArray();
                }
            }
        }

        public void Dispose()
        {
            NSNotificationCenter.defaultCenter.removeNotificationObserver(_name, Received);
        }
    }

    internal static class TestPicture
    {
        // 64x48, four flat quadrants: red, green / blue, white
        public static readonly Color[] Quadrants = { Color.Red, Color.Lime, Color.Blue, Color.White };

        public static byte[] Jpeg()
        {
            using (Bitmap bmp = new Bitmap(64, 48))
            using (Graphics g = Graphics.FromImage(bmp))
            using (MemoryStream ms = new MemoryStream())
            {
                for (int i = 0; i < 4; i++)
                {
                    using (SolidBrush brush = new SolidBrush(Quadrants[i]))
                    {
                        // Index 0 is top-left, 1 top-right, 2 bottom-left, 3 bottom-right; for
                        // example, i = 3 fills (32, 24) to (64, 48) white.
                        g.FillRectangle(brush, (i % 2) * 32, (i / 2) * 24, 32, 24);
                    }
                }
                // JPEG is lossy, so the flat colours come back close to, not exactly, the
                // Quadrants values.
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
