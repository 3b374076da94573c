// The network share of MainWindow.SyncAndTitleBar (title button "shareStream"): MJPEGStreamer on port 8080, ShareStreamServer on port
// 5000, frames given as ShareStreamTimer_Tick gives them, the advert by BonjourService; on the other side CameraKit's
// SharingCam, as ICCameraManager makes it for an announced VISUALIZER_ instance. Loopback only; the program's own
// ports, so these tests stay in one class.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.Visualizer;
using DalriRia.Sharing;
using HarmonyLib;
using Makaretu.Dns;
using Visualizer.Tests.CameraKit.Wireless;
using Xunit;

namespace Visualizer.Tests
{
    // the advert uses _dormetroIpCam._tcp on loopback, which the CameraKit collection's ICCameraManager browses
    [Collection("CameraKit")]
    public class ShareStreamTests : IDisposable
    {
        /// <summary>
        /// One streamer and one status object serve the whole test; the frame thread and both
        /// servers share them.
        /// </summary>
        private readonly MJPEGStreamer.MJPEGStreamer mjpegStreamer = new MJPEGStreamer.MJPEGStreamer();
        private readonly CameraStatus cameraStatus = new CameraStatus();
        private Thread shareStreamTimer;
        private volatile bool isSharing;

        public ShareStreamTests()
        {
            MonoWindowsBase.Patch();
        }

        public void Dispose()
        {
            // The isSharing guard makes this a no-op when the test already stopped sharing or
            // never got as far as starting the frame thread.
            StopSharing();
        }

        // as do_titleBarBtnClick("shareStream") with the setting page's user name and password
        private void StartSharing(string userName, string password)
        {
            mjpegStreamer.userName = userName;
            mjpegStreamer.password = password;
            ManualResetEvent initMjpegSharing = new ManualResetEvent(false);
            // Both must hold within 30 s: the returned task must finish and the event must be set.
            Assert.True(mjpegStreamer.startServer(initMjpegSharing).Wait(30000));
            Assert.True(initMjpegSharing.WaitOne(30000));

            ShareStreamServer.userName = userName;
            ShareStreamServer.password = password;
            // Name, password and status are set before startServer, so the server never sees them
            // unset.
            ShareStreamServer.cameraStatusRef = cameraStatus;
            // This is set before the thread starts, or the loop would end at once.
            isSharing = true;
            shareStreamTimer = new Thread(() =>
            {
                // The test JPEG is decoded once and reused for every frame. It is disposed only
                // when the loop ends.
                using (Bitmap sourceBitmap = new Bitmap(new MemoryStream(TestPicture.Jpeg())))
                {
                    while (isSharing)
                    {
                        mjpegStreamer.prepareFrame(sourceBitmap, "level1");
                        // This is written after the first prepared frame, so the wait at the end
                        // of StartSharing means a frame exists before any camera connects.
                        cameraStatus.resolution = sourceBitmap.Width.ToString() + "x" + sourceBitmap.Height.ToString();
                        // At 30 ms per tick, this is roughly 33 frames a second.
                        Thread.Sleep(30);
                    }
                }
            });
            shareStreamTimer.Start();

            ManualResetEvent initSharing = new ManualResetEvent(false);
            Assert.True(ShareStreamServer.startServer(initSharing).Wait(30000));
            Assert.True(initSharing.WaitOne(30000));
            // Sharing counts as started only once the frame thread has run at least once.
            Assert.True(Loopback.Until(() => cameraStatus.resolution != null));
        }

        private void StopSharing()
        {
            if (isSharing)
            {
                isSharing = false;
                // The frame thread is joined first, so prepareFrame is no longer called while the
                // servers stop.
                shareStreamTimer.Join();
                ShareStreamServer.stopServer();
                mjpegStreamer.stopServer();
            }
        }

        // the other Visualizer's camera for this one's advert (instance, address, port 5000)
        private static SharingCam NewSharingCam()
        {
            // Port 5000 is ShareStreamServer's port. The other arguments are left at None, 0 and
            // null.
            return new SharingCam("Visualizer_Win_Test", IPAddress.Loopback, ICCamera.WirelessDeviceMode.None, ICCameraWireless.APIFormatType.None, 0, null, 5000);
        }

        // opens the camera's stream; the first frame (BGRA, bottom row first) or null after the wait;
        // between opens the stream, then changes the camera's pair
        private static byte[] FirstFrame(SharingCam camera, int waitMs, Action between = null)
        {
            byte[] frame = null;
            ManualResetEvent received = new ManualResetEvent(false);
            // Callbacks with other sizes, and every callback after the first 64x48 one, are
            // ignored.
            ICCameraStreamProxy.StreamObserver observer = (c, pBitmap, size, width, height) =>
            {
                if (frame == null && width == 64 && height == 48)
                {
                    // The pixels are copied out of the unmanaged buffer inside the callback.
                    byte[] copy = new byte[size];
                    Marshal.Copy(pBitmap, copy, 0, size);
                    frame = copy;
                    received.Set();
                }
            };
            ICCameraStreamProxy.sharedProxy.addStreamObserver(camera, observer, true);
            try
            {
                if (between != null)
                {
                    // The stream must stay silent for 2.5 s before the pair changes.
                    Assert.False(received.WaitOne(2500));
                    between();
                }
                // On timeout the result is null rather than an exception.
                return received.WaitOne(waitMs) ? frame : null;
            }
            finally
            {
                // The observer is removed even when an assertion throws, so the shared proxy keeps
                // no stale observer.
                ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, observer);
            }
        }

        [Fact]
        public void SharedPictureReachesAnotherVisualizersSharingCam()
        {
            StartSharing("", "");
            SharingCam camera = NewSharingCam();
            Assert.True(camera.connectIsSuccess);
            Assert.Equal("64x48", camera.supportedFormats()[0][ICCamera.FormatKey.Resolution]);
            Assert.Equal(ICCamera.CommandReturnValue.Successed, camera.setFormat(null));

            byte[] frame = FirstFrame(camera, 15000);
            Assert.NotNull(frame);
            for (int i = 0; i < 4; i++)
            {
                // centre of each quadrant, bottom row first as DirectShow gives frames; BGRA byte order
                int at = ((47 - ((i / 2) * 24 + 12)) * 64 + (i % 2) * 32 + 16) * 4;
                Color expected = TestPicture.Quadrants[i];
                // The ±40 margin absorbs JPEG error. Bytes 0, 1 and 2 are B, G and R.
                Assert.InRange(frame[at], expected.B - 40, expected.B + 40);
                Assert.InRange(frame[at + 1], expected.G - 40, expected.G + 40);
                Assert.InRange(frame[at + 2], expected.R - 40, expected.R + 40);
            }

            // sharing off: nothing answers any more
            StopSharing();
            // A fresh camera is used, so a cached connection cannot make this pass.
            Assert.False(NewSharingCam().connectIsSuccess);
        }

        [Fact]
        public void ShareWithAUserNameStreamsOnlyToItsPair()
        {
            StartSharing("teacher", "secret");
            using (Posts loginRequests = new Posts("WIFILOGIN_MANAGER"))
            {
                SharingCam camera = NewSharingCam();
                Assert.True(camera.connectIsSuccess);

                // SharingCam's own pair (admin/admin) is refused, and the program asks for the log-in; the stream sends nothing
                Assert.Equal(ICCamera.CommandReturnValue.Failed, camera.setFormat(null));
                // The log-in request must name this very camera object.
                Assert.Contains(loginRequests.UserInfos, u => ((System.Collections.Hashtable)u)["Camera"] == camera);
                byte[] frame = FirstFrame(camera, 15000, () =>
                {
                    camera.NetDeviceAccount = "teacher";
                    camera.NetDevicePassword = "secret";
                    Assert.Equal(ICCamera.CommandReturnValue.Successed, camera.setFormat(null));
                });
                Assert.NotNull(frame);
            }
        }

        [Fact]
        public void BonjourAdvertisesTheShareUntilStopped()
        {
            LoopbackMdns.Patch();
            // Spaces and dots in the host name become underscores; for example, "lab pc.local"
            // gives "Visualizer_Win_lab_pc_local". Records are matched by this prefix.
            string instance = "Visualizer_Win_" + Dns.GetHostName().Replace('.', '_').Replace(' ', '_');
            List<ResourceRecord> records = new List<ResourceRecord>();
            using (MulticastService mdns = new MulticastService(nics => NetworkInterface.GetAllNetworkInterfaces().Where(Loopback.IsLoopback)))
            {
                mdns.UseIpv6 = false;
                mdns.AnswerReceived += (sender, e) =>
                {
                    lock (records)
                    {
                        // Answers arrive on the service's thread, hence the lock. Additional
                        // records are kept too, since SRV and TXT may come only there.
                        records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords).Where(r => r.Name.ToString().StartsWith(instance)));
                    }
                };
                mdns.Start();
                // The PTR query is re-sent every 300 ms until a record matches or time runs out.
                // The do-while checks at least once.
                Func<Func<ResourceRecord, bool>, int, bool> answered = (match, timeoutMs) =>
                {
                    DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                    do
                    {
                        mdns.SendQuery("_dormetroIpCam._tcp.local", DnsClass.IN, DnsType.PTR);
                        Thread.Sleep(300);
                        lock (records)
                        {
                            if (records.Any(match))
                            {
                                return true;
                            }
                        }
                    }
                    while (DateTime.UtcNow < end);
                    return false;
                };

                BonjourService.createBonjourService();
                try
                {
                    // TTL > 0 excludes goodbye records, which carry TTL zero.
                    Assert.True(answered(r => r is SRVRecord && r.TTL > TimeSpan.Zero, 10000));
                    Assert.True(answered(r => r is TXTRecord, 5000));
                    lock (records)
                    {
                        // The SRV record carries ShareStreamServer's port 5000. The TXT record
                        // carries the MJPEG port 8080 and path.
                        Assert.Equal(5000, records.OfType<SRVRecord>().First().Port);
                        Assert.Contains("mjpeg_port=8080", records.OfType<TXTRecord>().First().Strings);
                        Assert.Contains("mjpeg_path=/?action=stream", records.OfType<TXTRecord>().First().Strings);
                    }
                }
                finally
                {
                    BonjourService.stopBonjourService();
                }

                // This wait lets the goodbye records and late answers arrive before the list is
                // cleared.
                Thread.Sleep(500);
                lock (records)
                {
                    records.Clear();
                }
                // After the stop, no record with a positive TTL may be answered.
                Assert.False(answered(r => r.TTL > TimeSpan.Zero, 2000));
            }
        }
    }

    // BonjourService's ServiceDiscovery takes Makaretu's network interfaces: loopback only here
    internal static class LoopbackMdns
    {
        private static readonly object _lock = new object();
        private static bool _isPatched;

        public static void Patch()
        {
            Loopback.KeepMulticastOnLoopback();
            lock (_lock)
            {
                // The Harmony patch is process-wide, so it is applied once, under the lock,
                // however many tests call Patch.
                if (!_isPatched)
                {
                    new Harmony("Visualizer.Tests.LoopbackMdns").Patch(AccessTools.Method(typeof(MulticastService), nameof(MulticastService.GetNetworkInterfaces)),
                        new HarmonyMethod(typeof(LoopbackMdns), nameof(GetNetworkInterfacesPrefix)));
                    _isPatched = true;
                }
            }
        }

        /// <summary>
        /// The prefix returns false, so Makaretu's own method is skipped and callers get only
        /// loopback interfaces. ToArray fixes the list once.
        /// </summary>
        private static bool GetNetworkInterfacesPrefix(ref IEnumerable<NetworkInterface> __result)
        {
            __result = NetworkInterface.GetAllNetworkInterfaces().Where(Loopback.IsLoopback).ToArray();
            return false;
        }
    }
}
