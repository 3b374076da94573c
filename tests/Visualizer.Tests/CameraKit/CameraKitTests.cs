using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using Xunit;
using static com.dormetro.windows.CameraKit.ICCamera;

namespace Visualizer.Tests.CameraKit
{
    /// <summary>
    /// Shares one StandInCameras fixture, and so one scan, with every class in the "CameraKit"
    /// collection. xUnit runs a collection's tests one after another, so the shared managers and
    /// proxies are never driven concurrently.
    /// </summary>
    [Collection("CameraKit")]
    public class CameraKitTests
    {
        private readonly StandInCameras _standIn;

        public CameraKitTests(StandInCameras standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void ScanAttachesEachStandInDeviceAsTheModelItsIdsSelect()
        {
            // Attached holds what "DeviceAttached" delivered during the scan. Single also checks
            // that each device was announced exactly once.
            ICCamera webcam = _standIn.Attached.Single(x => x.DevicePath == StandInCameras.WebcamPath);
            ICCamera doCam = _standIn.Attached.Single(x => x.DevicePath == StandInCameras.DoCamPath);
            ICCamera ziggi = _standIn.Attached.Single(x => x.DevicePath == StandInCameras.ZiggiPath);

            Assert.Equal(typeof(ICUVCCamera), webcam.GetType());
            Assert.Equal("USB Camera #1", webcam.CameraInstanceName);
            Assert.IsType<ICCameraDoCam>(doCam);
            Assert.Equal("Do-cam #1", doCam.CameraInstanceName);
            Assert.Equal("d000", doCam.PID);
            Assert.IsType<ICCameraZiggi>(ziggi);
            Assert.Equal("Ziggi #1", ziggi.CameraInstanceName);

            List<ICCamera> cameras = ICCameraManager.sharedManager.cameras;
            // The vendor's models must come before the generic webcam in the manager's list.
            Assert.True(cameras.IndexOf(doCam) < cameras.IndexOf(webcam) && cameras.IndexOf(ziggi) < cameras.IndexOf(webcam));

            // VZ-R and VZ-X read their firmware revision from the device's Plug and Play record (the revision of its line)
            // and take their audio from it: VZ-R from revision 2009 on, VZ-X from 2011 on.
            ICCamera vzr = _standIn.Camera(StandInCameras.VZRPath);
            Assert.IsType<ICCameraVZR>(vzr);
            vzr.getFirmwareVersion(out string revision);
            Assert.Equal("2009", revision);
            Assert.True(vzr.hasCapability(Capability.Audio));
            Assert.IsType<ICCameraVZX>(_standIn.Camera(StandInCameras.VZXPath));
            Assert.False(_standIn.Camera(StandInCameras.VZXPath).hasCapability(Capability.Audio));
        }

        [Fact]
        public void StreamObserverGetsThePictureAtTheChosenFormatUntilRemoved()
        {
            ICCamera camera = _standIn.Camera(StandInCameras.WebcamPath);
            List<Dictionary<FormatKey, object>> formats = camera.supportedFormats(false);
            // The same order as the webcam's line in devices.txt.
            Assert.Equal(new[] { "1280x720", "640x480", "320x240" }, formats.Select(x => x[FormatKey.Resolution].ToString()));
            // This is 640x480, the YUY2 format.
            camera.setFormat(formats[1]);

            BlockingCollection<Tuple<int, int, byte[]>> frames = new BlockingCollection<Tuple<int, int, byte[]>>();
            // The pixels are copied inside the callback because the test reads them later, on its
            // own thread.
            ICCameraStreamProxy.StreamObserver observer = (cam, pBitmap, size, width, height) =>
            {
                byte[] pixels = new byte[size];
                Marshal.Copy(pBitmap, pixels, 0, size);
                frames.Add(Tuple.Create(width, height, pixels));
            };
            ICCameraStreamProxy.sharedProxy.addStreamObserver(camera, observer, true);
            try
            {
                // NextFrame skips frames of any other width, such as those still queued from the
                // previous format.
                AssertPicture(NextFrame(frames, 640), 640, 480);

                // A new format while streaming: the session starts again at it.
                camera.setFormat(formats[0]);
                AssertPicture(NextFrame(frames, 1280), 1280, 720);
            }
            finally
            {
                ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, observer);
            }
            // The first wait lets frames already in flight land, and they are drained. Any frame
            // that arrives during the second wait means the observer is still being called.
            Thread.Sleep(200);
            while (frames.TryTake(out _)) { }
            Thread.Sleep(300);
            Assert.Empty(frames);
            Assert.False(ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(camera));
        }

        private static Tuple<int, int, byte[]> NextFrame(BlockingCollection<Tuple<int, int, byte[]>> frames, int width)
        {
            // After the deadline the next frame is returned whatever its width, so AssertPicture
            // reports the mismatch instead of the loop running on. If no frame comes within 10 s,
            // it throws.
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (frames.TryTake(out Tuple<int, int, byte[]> frame, 10000))
            {
                if (frame.Item1 == width || DateTime.Now > deadline) return frame;
            }
            throw new TimeoutException("no frame " + width + " wide");
        }

        private static void AssertPicture(Tuple<int, int, byte[]> frame, int width, int height)
        {
            Assert.Equal(width, frame.Item1);
            Assert.Equal(height, frame.Item2);
            // Four bytes per pixel, so 640x480 gives 1,228,800 bytes.
            Assert.Equal(4 * width * height, frame.Item3.Length);
            for (int i = 0; i < 4; i++)
            {
                // Samples the centre of each quarter. For 640x480, quarter 0 is x=160, y=120,
                // stored in row 359 of the buffer, so p = 4 * (359 * 640 + 160) = 919680.
                int x = width / 4 + (i % 2) * width / 2, y = height / 4 + (i / 2) * height / 2, p = 4 * ((height - 1 - y) * width + x); // bottom-up rows
                System.Drawing.Color c = StandInCameras.Quarters[i];
                // BGRA byte order with an opaque alpha.
                Assert.Equal(new byte[] { c.B, c.G, c.R, 255 }, frame.Item3.Skip(p).Take(4).ToArray());
            }
        }

        [Fact]
        public void ControlsReachTheDeviceAndReadBackWithinItsRanges()
        {
            ICCamera camera = _standIn.Camera(StandInCameras.WebcamPath);
            Assert.Equal(CommandReturnValue.Successed, camera.setBrightness(10));
            // The values are current, minimum, maximum, step and default, in the order of the
            // types. The webcam's line in devices.txt gives no control ranges.
            Assert.Equal(new short[] { 10, -64, 64, 1, 0 }, new[] { PropertyValueType.Current, PropertyValueType.Minimum, PropertyValueType.Maximum, PropertyValueType.Delta, PropertyValueType.Default }
                .Select(t => { camera.getBrightness(out short v, t); return v; }));
            // Outside the device's range: the device refuses it, the code does not look, the value stays.
            camera.setBrightness(100);
            camera.getBrightness(out short brightness, PropertyValueType.Current);
            Assert.Equal(10, brightness);

            // A manual value turns auto white balance off, and setAutoWhiteBalance(true) turns it
            // back on.
            camera.setWhiteBalance(5010);
            camera.getWhiteBalance(out short whiteBalance, PropertyValueType.Current);
            camera.getAutoWhiteBalance(out bool isAutoWhiteBalance);
            Assert.Equal(5010, whiteBalance);
            Assert.False(isAutoWhiteBalance);
            camera.setAutoWhiteBalance(true);
            camera.getAutoWhiteBalance(out isAutoWhiteBalance);
            Assert.True(isAutoWhiteBalance);

            camera.setFrequency(PowerlineFrequency._50Hz);
            camera.getFrequency(out PowerlineFrequency frequency, PropertyValueType.Current);
            Assert.Equal(PowerlineFrequency._50Hz, frequency);

            // getFocus goes through Dispatcher.Invoke(Action), which mono lacks: the device is read through DirectShow.
            camera.setFocus(300);
            camera.setFocus(2000);
            // The read-back of 300 shows that 2000 was refused. Only the UVC model exposes its
            // DsDevice, hence the cast.
            Assert.Equal(Tuple.Create(300, CameraControlFlags.Manual), DeviceFocus(((ICUVCCamera)camera).Device));

            // Exposure of a HID model goes to its HID interface; outside 1..15 the code sends its middle value 6.
            ICCamera ziggi = _standIn.Camera(StandInCameras.ZiggiPath);
            ziggi.setExposure(9);
            ziggi.getExposure(out short exposure, PropertyValueType.Current);
            Assert.Equal(9, exposure);
            ziggi.setExposure(20);
            ziggi.getExposure(out exposure, PropertyValueType.Current);
            Assert.Equal(6, exposure);
            ziggi.getAutoExposure(out bool isAutoExposure);
            Assert.True(isAutoExposure);
            // This comes from "Brightness=0:255:1:128" in the Ziggi's line of devices.txt.
            ziggi.getBrightness(out short maxBrightness, PropertyValueType.Maximum);
            Assert.Equal(255, maxBrightness);

            // Exposure of an extension-unit model goes to UVC_XU, which finds no extension unit here: nothing changes.
            ICCamera doCam = _standIn.Camera(StandInCameras.DoCamPath);
            Assert.Equal(CommandReturnValue.Successed, doCam.setExposure(5));
            doCam.getExposure(out exposure, PropertyValueType.UserSet);
            Assert.Equal(8, exposure);
        }

        private static Tuple<int, CameraControlFlags> DeviceFocus(DsDevice device)
        {
            // Builds a separate graph on the device's moniker and reads Focus through
            // IAMCameraControl, bypassing the camera model.
            IFilterGraph2 graph = new FilterGraph() as IFilterGraph2;
            graph.AddSourceFilterForMoniker(device.Mon, null, device.Name, out IBaseFilter filter);
            ((IAMCameraControl)filter).Get(CameraControlProperty.Focus, out int value, out CameraControlFlags flags);
            return Tuple.Create(value, flags);
        }

        [Fact]
        public void HidButtonReportBecomesTheModelsNotification()
        {
            ICCamera ziggi = _standIn.Camera(StandInCameras.ZiggiPath);
            BlockingCollection<Tuple<string, Hashtable>> posted = new BlockingCollection<Tuple<string, Hashtable>>();
            // Filtered by sender because the notification center is shared by every camera and
            // test.
            NSNotificationHandler handler = (name, sender, userInfo) => { if (sender == ziggi) posted.Add(Tuple.Create(name, (Hashtable)userInfo)); };
            string[] names = { "DeviceSnapshot", "DeviceFocusBegin", "ExposureChanged" };
            foreach (string name in names) NSNotificationCenter.defaultCenter.addNotificationObserver(name, handler);
            try
            {
                // Byte 1 picks the event (1 snapshot, 2 focus begin, 6 exposure with its value in
                // byte 2). The notifications must arrive in the order the reports are queued.
                _standIn.ZiggiHid.Input.Add(new byte[] { 1, 1, 0, 0, 0 });
                _standIn.ZiggiHid.Input.Add(new byte[] { 1, 2, 1, 0, 0 });
                _standIn.ZiggiHid.Input.Add(new byte[] { 1, 6, 7, 0, 0 });
                foreach (string name in names)
                {
                    Assert.True(posted.TryTake(out Tuple<string, Hashtable> notification, 3000), name);
                    Assert.Equal(name, notification.Item1);
                    Assert.Same(ziggi, notification.Item2["Camera"]);
                    if (name == "ExposureChanged") Assert.Equal(7, notification.Item2["ExposureValue"]);
                }
            }
            finally
            {
                foreach (string name in names) NSNotificationCenter.defaultCenter.removeNotificationObserver(name, handler);
            }
        }

        [Fact]
        public void DefaultFormatIsTheLargestWhenTheModelsPreferredOneIsMissing()
        {
            // As Visualizer's VICameraProxy calls it.
            MethodInfo getDefaultFormat = typeof(ICCameraProxy).GetMethod("GetDefaultFormat", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (Tuple<string, int[]> expected in new[] { Tuple.Create(StandInCameras.WebcamPath, new[] { 1280, 720 }), Tuple.Create(StandInCameras.DoCamPath, new[] { 1920, 1080 }) })
            {
                ICCamera camera = _standIn.Camera(expected.Item1);
                // args[2] is the out parameter, and Invoke writes it back into the array.
                object[] args = { camera, camera.supportedFormats(false), null };
                getDefaultFormat.Invoke(ICCameraProxy.SharedProxy, args);
                Assert.Equal(expected.Item2, (int[])args[2]);
            }
        }

        [Fact]
        public void PrepareToDetachLetsTheCameraGo()
        {
            // Models built by ScanUVCCamera whose constructors observe "DeviceDetached" (V4K Vivotek as Do-Cam's base).
            foreach (Func<ICCamera> model in new Func<ICCamera>[] { () => new ICCameraDoCam(Device(StandInCameras.DoCamPath)),
                () => new ICCameraZiggiHDPlus(Device(StandInCameras.DoCamPath)), () => new ICCameraV4K_Quatadex(Device(StandInCameras.DoCamPath)),
                () => new ICCameraVZR(Device(StandInCameras.VZRPath)) })
            {
                // Made in a frame of its own on a thread of its own: no stale stack word of this one keeps it (mono scans stacks conservatively).
                WeakReference camera = null;
                Thread thread = new Thread(() => camera = DetachedCamera(model));
                thread.Start();
                thread.Join();
                // At most five collect rounds (250 ms of sleep in all), so that finalizers can
                // drop the last references.
                for (int i = 0; i < 5 && camera.IsAlive; i++)
                {
                    Thread.Sleep(50);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                // On failure the message names the model that is still alive.
                Assert.False(camera.IsAlive, camera.Target?.GetType().Name);
            }
        }

        /// <summary>
        /// NoInlining keeps the strong local inside DetachedCamera's frame, which is gone once it
        /// returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference DetachedCamera(Func<ICCamera> model)
        {
            ICCamera camera = model();
            camera.PrepareToDetach();
            return new WeakReference(camera);
        }

        private static DsDevice Device(string devicePath)
        {
            // First throws if devices.txt lists no such path.
            return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).First(x => x.DevicePath == devicePath);
        }
    }
}
