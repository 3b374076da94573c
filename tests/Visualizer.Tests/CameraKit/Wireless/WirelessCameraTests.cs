// The wireless-camera jobs of CameraKit, each from the entry points Visualizer calls, against a stand-in device on
// 127.0.0.1: discovery by mDNS, log-in, the MJPEG stream, and the controls of the Visualizer pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using com.dormetro.windows.CameraKit;
using Microsoft.MixedReality.WebRTC;
using Xunit;

namespace Visualizer.Tests.CameraKit.Wireless
{
    // In the CameraKit collection (one ICCameraManager, one stream proxy): its fixture has started the monitor, browsing
    // mDNS on loopback, without polling; these tests run with polling on, as the program does.
    [Collection("CameraKit")]
    public class WirelessCameraTests : IDisposable
    {
        private readonly bool _wasPolling;

        public WirelessCameraTests()
        {
            MonoWindowsBase.Patch();
            _wasPolling = ICCameraManager.IsSupportPolling;
            ICCameraManager.IsSupportPolling = true;
        }

        public void Dispose()
        {
            ICCameraManager.IsSupportPolling = _wasPolling;
        }

        // what the stand-in iDocCam reports: two lenses; the first with resolution, focus, light, light intensity and
        // camera switch, the second with resolution and camera switch only
        private const string IDocCamInfo = "{\"Status\":0,\"camera_count\":2,\"fw_version\":\"25\",\"sw_version\":\"3.4.0\",\"uuid\":\"5A1B\","
            + "\"capabilities\":4867,\"remote_capabilities\":4867,\"capabilities_2\":4097,\"remote_capabilities_2\":4097,"
            + "\"h264_resolution_list\":[\"1920x1080\",\"1280x720\"],\"h264_resolution_list_2\":[\"640x480\"],"
            + "\"light_range\":\"1;8\",\"cam_type\":\"Top\",\"cam_type_2\":\"Side\"}";

        // key_status: keys;focus;light;exposure/wb;resolution;rotate;wb/filter;zoom;codec;-;lens
        private const string KeyStatus = "{\"Status\":0,\"key_status\":\"0;0;0;88;1280x720;0;8000;0;1;0;1\"}";

        private static Tuple<int, string> IDocCamAnswer(DeviceRequest r, string credentials)
        {
            if (r.Path == "/public.fcgi")
            {
                return StandInDevice.Json(r.Query.Contains("key_status") ? KeyStatus : IDocCamInfo);
            }
            if (r.Path == "/private.fcgi")
            {
                return r.Credentials == credentials ? StandInDevice.Json("{\"Status\":0}") : StandInDevice.Json("{}", 401);
            }
            return null;
        }

        private static Dictionary<ICCamera.FormatKey, object> FormatOf(ICCamera camera)
        {
            Dictionary<ICCamera.FormatKey, object> format;
            camera.getFormat(out format);
            return format;
        }

        [Theory]
        // each at an address of its own: the manager attaches one camera an address, and cameras stay attached here
        [InlineData("iDocCam_5A1B", "127.0.0.3", 0, typeof(ICCameraWirelessIDocCam))]
        [InlineData("VZ-X_0001", "127.0.0.4", 80, typeof(ICCameraWirelessVZX))]
        public void CameraAnnouncedByMDnsIsAttachedAsItsModel(string instance, string address, int devicePort, Type model)
        {
            using (StandInDevice device = new StandInDevice(devicePort, address))
            using (Posts attached = new Posts("DeviceAttached"))
            {
                device.Answer = r => IDocCamAnswer(r, "admin:admin");
                ICCameraWireless camera;
                using (new LoopbackAdvertiser(instance, (ushort)device.Port, new[] { IPAddress.Parse(address) }, "model=" + instance))
                {
                    Assert.True(Loopback.Until(() => attached.UserInfos.OfType<ICCameraWireless>().Any(c => c.Model == instance)));
                    camera = attached.UserInfos.OfType<ICCameraWireless>().Single(c => c.Model == instance);
                    Assert.IsType(model, camera);
                    Assert.Equal(address, camera.deviceIPAddress);
                    Assert.Contains(camera, ICCameraManager.sharedManager.cameras);
                    Assert.True(ICCameraManager.IsDormetroWirelessCamera(camera));
                    Assert.NotNull(device.WaitFor("/public.fcgi", "\"info\""));
                }
                // Detaching on withdrawal goes through Dispatcher.Invoke(Action), which mono does not have.
            }
        }

        [Fact]
        public void SharingCamAnnouncedByMDnsLeavesTheCertificateCheckAsItIs()
        {
            using (StandInDevice device = new StandInDevice(0, "127.0.0.5"))
            using (new LoopbackAdvertiser("Visualizer_T", (ushort)device.Port, new[] { IPAddress.Parse("127.0.0.5") }, "model=Visualizer_T"))
            {
                // checkSharingCamAlive asks the announced host for its info
                Assert.NotNull(device.WaitFor("/public.fcgi", "\"info\""));
                Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
            }
        }

        [Theory]
        [InlineData("secret", true)]
        [InlineData("wrong", false)]
        public void IDocCamLogInIsCheckedWhenItsStreamIsOpened(string password, bool accepted)
        {
            using (StandInDevice device = new StandInDevice())
            using (Posts loginRequests = new Posts("WIFILOGIN_MANAGER"))
            {
                device.Answer = r => IDocCamAnswer(r, "teacher:secret");
                ICCameraWirelessIDocCam camera = new ICCameraWirelessIDocCam("iDocCam_5A1B", IPAddress.Loopback, ICCamera.WirelessDeviceMode.None,
                    ICCameraWireless.APIFormatType.ipevoipcam, 1, null, (ushort)device.Port);
                camera.NetDeviceAccount = "teacher";
                camera.NetDevicePassword = password;
                Assert.True(Loopback.Until(() => FormatOf(camera).Count > 0));

                ICCameraStreamProxy.StreamObserver observer = (c, p, s, w, h) => { };
                ICCameraStreamProxy.sharedProxy.addStreamObserver(camera, observer, true);
                try
                {
                    Assert.Equal("teacher:" + password, device.WaitFor("/private.fcgi", "{\"codec\":2}").Credentials);
                    Assert.Equal(accepted, camera.isLoginStatus);
                    Assert.Equal(accepted, ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(camera));
                    Assert.Equal(!accepted, loginRequests.UserInfos.Any(u => ((Hashtable)u)["Camera"] == camera));
                }
                finally
                {
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, observer);
                }
            }
        }

        private static SharingCam NewSharingCam(StandInDevice device, string credentials)
        {
            device.MjpegFrame = TestPicture.Jpeg();
            device.Answer = r => r.Path == "/public.fcgi"
                ? StandInDevice.Json("{\"Status\":0,\"camera_count\":1,\"mjpeg_port\":" + device.Port + ",\"mjpeg_resolution_list\":[\"64x48\"]}")
                : r.Path == "/private.fcgi" ? (r.Credentials == credentials ? StandInDevice.Json("{\"Status\":0}") : StandInDevice.Json("{}", 401)) : null;
            // as ICCameraManager.RespCallback makes it for an announced VISUALIZER_ instance
            SharingCam camera = new SharingCam("Visualizer_T", IPAddress.Loopback, ICCamera.WirelessDeviceMode.None, ICCameraWireless.APIFormatType.None, 0,
                null, (ushort)device.Port);
            Assert.True(camera.connectIsSuccess);
            return camera;
        }

        [Theory]
        [InlineData("admin", true)]
        [InlineData("guest", false)]
        public void SharingCamLogInIsItsSetFormat(string password, bool accepted)
        {
            using (StandInDevice device = new StandInDevice())
            using (Posts loginRequests = new Posts("WIFILOGIN_MANAGER"))
            {
                SharingCam camera = NewSharingCam(device, "admin:admin");
                camera.NetDevicePassword = password;

                // SplitWindowControl: setFormat(null) must succeed before the stream is opened
                ICCamera.CommandReturnValue result = camera.setFormat(null);

                Assert.Equal(accepted ? ICCamera.CommandReturnValue.Successed : ICCamera.CommandReturnValue.Failed, result);
                Assert.Equal("admin:" + password, device.WaitFor("/private.fcgi", "{\"codec\":0}").Credentials);
                Assert.Equal(!accepted, loginRequests.UserInfos.Any(u => ((Hashtable)u)["Camera"] == camera));

                // the focus button
                camera.startFocus();
                Assert.NotNull(device.WaitFor("/private.fcgi", "\"do_focus\":1"));
            }
        }

        [Fact]
        public void MjpegStreamReachesTheObserverAsBgraFrames()
        {
            using (StandInDevice device = new StandInDevice())
            {
                SharingCam camera = NewSharingCam(device, "admin:admin");
                byte[] frame = null;
                int width = 0, height = 0;
                ManualResetEvent received = new ManualResetEvent(false);
                ICCameraStreamProxy.StreamObserver observer = (c, pBitmap, size, w, h) =>
                {
                    if (frame == null && c == camera)
                    {
                        byte[] copy = new byte[size];
                        Marshal.Copy(pBitmap, copy, 0, size);
                        width = w;
                        height = h;
                        frame = copy;
                        received.Set();
                    }
                };

                ICCameraStreamProxy.sharedProxy.addStreamObserver(camera, observer, true);
                try
                {
                    Assert.True(received.WaitOne(15000));
                }
                finally
                {
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, observer);
                }

                Assert.Equal(64, width);
                Assert.Equal(48, height);
                Assert.Equal(4 * 64 * 48, frame.Length);
                for (int i = 0; i < 4; i++)
                {
                    // centre of each quadrant, bottom row first as DirectShow gives frames; BGRA byte order
                    int at = ((47 - ((i / 2) * 24 + 12)) * 64 + (i % 2) * 32 + 16) * 4;
                    Color expected = TestPicture.Quadrants[i];
                    Assert.InRange(frame[at], expected.B - 40, expected.B + 40);
                    Assert.InRange(frame[at + 1], expected.G - 40, expected.G + 40);
                    Assert.InRange(frame[at + 2], expected.R - 40, expected.R + 40);
                    Assert.Equal(255, frame[at + 3]);
                }
                Assert.Contains(device.Requests, r => r.Path == "/" && r.Query == "action=stream");
            }
        }

        [Fact]
        public void IpCameraFocusStatusBecomesFocusBeginAndEnd()
        {
            // the WLAN watch's model: an IP camera answering set_hid.cgi on port 80 of its address
            using (StandInDevice device = new StandInDevice(80))
            using (Posts begin = new Posts("DeviceFocusBegin"))
            using (Posts end = new Posts("DeviceFocusEnd"))
            {
                int focusStatus = 1;
                device.Answer = r => StandInDevice.Json(r.Path == "/set_hid.cgi" && r.Query == "command=10"
                    ? "{\"Status\":1,\"Exposure\":8,\"Focus Mode\":0,\"Focus Status\":" + focusStatus + "}"
                    : "{\"Status\":1}");
                ICCameraWireless camera = new ICCameraWireless("IPCAM_01", IPAddress.Loopback, ICCamera.WirelessDeviceMode.IPCamera,
                    ICCameraWireless.APIFormatType.apicgi, 1);

                // as ICCameraManager's 300 ms timer polls a camera in a stream
                Assert.True(Loopback.Until(() => { camera.UpdateSelfInfoFast(); return begin.UserInfos.Length > 0; }));
                focusStatus = 0;
                Assert.True(Loopback.Until(() => { camera.UpdateSelfInfoFast(); return end.UserInfos.Length > 0; }));
                Assert.Single(begin.UserInfos);
            }
        }

        [Fact]
        public void IpCameraListsItsResolutionsWidestFirstAndSendsTheExposureItsWay()
        {
            using (StandInDevice device = new StandInDevice(80))
            {
                device.Answer = r => StandInDevice.Json(r.Path == "/api.cgi" && r.Query.Contains("camlist")
                    ? "{\"login\":0,\"CAM\":[{\"resolution\":\"1920x1080\",\"fps\":\"30.0\"},{\"resolution\":\"640x480\",\"fps\":\"30.0\"},"
                        + "{\"resolution\":\"1280x720\",\"fps\":\"30.0\"}]}"
                    : "{\"Status\":1}");
                ICCameraWireless camera = new ICCameraWireless("IPCAM_01", IPAddress.Loopback, ICCamera.WirelessDeviceMode.IPCamera,
                    ICCameraWireless.APIFormatType.apicgi, 1);

                string[] widestFirst = { "1920x1080", "1280x720", "640x480" };
                Assert.Equal(widestFirst, camera.supportedFormats().Select(f => f[ICCamera.FormatKey.Resolution].ToString()));
                FormatOf(camera);
                Assert.Equal(widestFirst, camera.supportedFormats().Select(f => f[ICCamera.FormatKey.Resolution].ToString()));

                // the exposure page's -7..7 is the device's 1..15; the exposure lock follows it
                camera.setExposure(-3);
                Assert.NotNull(device.WaitFor("/set_hid.cgi", "command=3&value=5"));
                Assert.NotNull(device.WaitFor("/set_hid.cgi", "command=2&value=0"));
            }
        }

        [Fact]
        public void IDocCamControlsSendTheirRequestsAndApplyTheAnswers()
        {
            using (StandInDevice device = new StandInDevice())
            {
                device.Answer = r => IDocCamAnswer(r, "admin:admin");
                ICCameraWirelessIDocCam camera = new ICCameraWirelessIDocCam("iDocCam_5A1B", IPAddress.Loopback, ICCamera.WirelessDeviceMode.None,
                    ICCameraWireless.APIFormatType.ipevoipcam, 1, null, (ushort)device.Port);

                // DeviceSettingPage / MainWindow.ToolButtons read what the device's info answer said
                string firmware;
                camera.getFirmwareVersion(out firmware);
                Assert.Equal("25", firmware);
                Assert.Equal("3.4.0", camera.getSW_Version());
                Assert.Equal(2, camera.camCount);
                Assert.Equal("Side", camera.getCameraType(2));
                Assert.True(camera.hasCapability(ICCamera.Capability.LightIntensity));
                Assert.False(camera.hasCapability(ICCamera.Capability.ManualFocus));
                short min, max;
                camera.getLedRange(out min, ICCamera.PropertyValueType.Minimum);
                camera.getLedRange(out max, ICCamera.PropertyValueType.Maximum);
                Assert.Equal(new short[] { 1, 8 }, new[] { min, max });

                camera.setLedLevel(5);
                Assert.NotNull(device.WaitFor("/private.fcgi", "{\"led\":5}"));

                // resolution: the list from the info answer, the current one from key_status, a new one by codec index
                List<Dictionary<ICCamera.FormatKey, object>> formats = camera.supportedFormats(false);
                Assert.Equal(new[] { "1920x1080", "1280x720" }, formats.Select(f => f[ICCamera.FormatKey.Resolution].ToString()));
                Assert.True(Loopback.Until(() => FormatOf(camera).Count > 0));
                Assert.Equal("1280x720", FormatOf(camera)[ICCamera.FormatKey.Resolution]);
                Assert.Equal(ICCamera.CommandReturnValue.Successed, camera.setFormat(formats[0]));
                Assert.NotNull(device.WaitFor("/private.fcgi", "{\"codec\":1}"));

                // the second lens: asked for with the resolution in use; its own capabilities apply
                camera.useCamNum(2);
                Assert.NotNull(device.WaitFor("/private.fcgi", "{\"cam_position\":2,\"expect_resolution\":\"1920x1080\"}"));
                Assert.False(camera.hasCapability(ICCamera.Capability.LightIntensity));
            }
        }

        [Fact]
        public void VzxControlsSendTheirRequestsAndApplyTheAnswers()
        {
            // the VZ-X speaks to port 80 of its address
            using (StandInDevice device = new StandInDevice(80))
            {
                device.Answer = r => r.Path == "/public.fcgi"
                    ? StandInDevice.Json(r.Query.Contains("key_status")
                        ? "{\"Status\":0,\"key_status\":\"0;0;0;88;1920x1080;0;8000;0;1\"}"
                        : "{\"Status\":0,\"fw_version\":\"1042\",\"h264_resolution_list\":[\"1920x1080\",\"1280x720\"]}")
                    : r.Path == "/private.fcgi" && r.Credentials == "admin:admin" ? StandInDevice.Json("{\"Status\":0}") : null;
                ICCameraWirelessVZX camera = new ICCameraWirelessVZX("VZ-X_0001", IPAddress.Loopback, ICCamera.WirelessDeviceMode.VZX,
                    ICCameraWireless.APIFormatType.ipevoipcam, 1);

                string firmware;
                camera.getFirmwareVersion(out firmware);
                Assert.Equal("1042", firmware);
                List<Dictionary<ICCamera.FormatKey, object>> formats = camera.supportedFormats();
                Assert.Equal(new[] { "1920x1080", "1280x720" }, formats.Select(f => f[ICCamera.FormatKey.Resolution].ToString()));

                // the resolution in use is the one key_status reports, until one is set
                Assert.True(Loopback.Until(() => FormatOf(camera).Count > 0));
                Assert.Equal("1920x1080", FormatOf(camera)[ICCamera.FormatKey.Resolution]);
                Assert.Equal(ICCamera.CommandReturnValue.Successed, camera.setFormat(formats[1]));
                Assert.NotNull(device.WaitFor("/private.fcgi", "{\"codec\":2}"));
                Assert.Equal("1280x720", FormatOf(camera)[ICCamera.FormatKey.Resolution]);

                // an answer after a gap of over 15 s times the device from then on, so the next failed poll does not detach it
                FieldInfo lastAnswer = typeof(ICCameraWirelessVZX).GetField("lastTimeStampNoException", BindingFlags.NonPublic | BindingFlags.Instance);
                lastAnswer.SetValue(camera, DateTime.Now.AddSeconds(-20).Ticks);
                Assert.True(Loopback.Until(() => { camera.UpdateSelfInfoSlow(); return DateTime.Now.Ticks - (long)lastAnswer.GetValue(camera) < 100000000; }));
            }
        }

        [Fact]
        public void WebRtcIDocCamTakesItsInfoAndSendsItsLensOverTheDataChannel()
        {
            // MainWindow.PairingAndAdjust makes the paired camera; the capture session joins its peer connection
            ICCameraWirelessIDocCamWebRTC camera = new ICCameraWirelessIDocCamWebRTC("5A1B", null, ICCamera.WirelessDeviceMode.None,
                ICCameraWireless.APIFormatType.None, 1, null);
            PeerConnection device = new PeerConnection();
            camera.peerConnection = new PeerConnection();
            camera.peerConnection.Connect(device);
            DataChannel deviceChannel = device.AddDataChannelAsync("test", true, true).Result;
            List<string> sent = new List<string>();
            deviceChannel.MessageReceived += m => sent.Add(Encoding.UTF8.GetString(m));
            camera.prepareDataChannelReceiving();

            deviceChannel.SendMessage(Encoding.UTF8.GetBytes("{\"response\":{\"Status\":0,\"info\":" + IDocCamInfo + "}}"));

            Assert.Equal(2, camera.camCount);
            Assert.Equal("3.4.0", camera.getSW_Version());
            Assert.Equal("Side", camera.getCameraType(2));
            short max;
            camera.getLedRange(out max, ICCamera.PropertyValueType.Maximum);
            Assert.Equal(8, max);
            Dictionary<ICCamera.FormatKey, object> format = camera.supportedFormats()[0];
            camera.setFormat(format);
            Assert.Contains("{\"cam_position\":1,\"expect_resolution\":\"1920x1080\"}", sent);
            // the password check: a command that reaches the paired device over the data channel is logged in
            Assert.True(camera.tryVerifyAccountPassword());
            camera.useCamNum(2);
            Assert.Contains(sent, m => m.StartsWith("{\"cam_position\":2,"));
            device.Close();
        }
    }
}
