using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.USBLibrary;
using com.dormetro.windows.Visualizer.VICameraKit;
using HidSharp;
using Xunit;

namespace Visualizer.Tests.CameraKit
{
    /// <summary>
    /// Five stand-in cameras (a plain UVC webcam, a DORMETRO Do-Cam, a DORMETRO Ziggi with its HID interface, and a VZ-R and
    /// a VZ-X, which read their firmware revision from the registry), attached once by
    /// ICCameraManager's scan, started the way Visualizer starts it (VICameraProxy -> ICCameraProxy.StartMonitor).
    /// </summary>
    public class StandInCameras : IDisposable
    {
        /// <summary>
        /// The vid/pid pair in each path is what the scan picks the model by.
        /// </summary>
        public const string WebcamPath = @"\\?\usb#vid_046d&pid_0825&mi_00#7&1a2b3c&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
        public const string DoCamPath = @"\\?\usb#vid_1778&pid_d000&mi_00#7&2b3c4d&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
        public const string ZiggiPath = @"\\?\usb#vid_1778&pid_0205&mi_00#7&3c4d5e&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
        public const string VZRPath = @"\\?\usb#vid_1778&pid_d020&mi_00#7&4d5e6f&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
        public const string VZXPath = @"\\?\usb#vid_1778&pid_d120&mi_00#7&5e6f70&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";

        // The picture's four quarters (top left, top right, bottom left, bottom right).
        public static readonly Color[] Quarters = { Color.FromArgb(200, 30, 40), Color.FromArgb(20, 180, 60), Color.FromArgb(10, 40, 220), Color.FromArgb(240, 230, 20) };

        public readonly List<ICCamera> Attached = new List<ICCamera>();
        /// <summary>
        /// Same ids as ZiggiPath.
        /// </summary>
        public readonly FakeHidDevice ZiggiHid = new FakeHidDevice(0x1778, 0x0205);
        /// <summary>
        /// Restored by Dispose.
        /// </summary>
        private readonly string registryPath = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
        private readonly string registry;

        public StandInCameras()
        {
            MonoWindowsBase.Patch();
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CameraKitTests");
            Directory.CreateDirectory(dir);
            // mono keeps HKLM (the Plug and Play records of the device file) where MONO_REGISTRY_PATH says at its first use
            registry = Path.Combine(dir, "registry");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            // An 8x6 picture with 4x3 quarters. The index is (lower half ? 2 : 0) + (right half ?
            // 1 : 0), the order AssertPicture samples in.
            using (Bitmap picture = new Bitmap(8, 6))
            {
                for (int y = 0; y < 6; y++)
                    for (int x = 0; x < 8; x++)
                        picture.SetPixel(x, y, Quarters[(y < 3 ? 0 : 2) + (x < 4 ? 0 : 1)]);
                picture.Save(Path.Combine(dir, "picture.png"));
            }
            // Columns are separated by " | ". The empty control-range column of VZ-R and VZ-X
            // keeps the revision in the sixth column. VZ-X's 2010 is below the 2011 its audio
            // needs.
            File.WriteAllLines(Path.Combine(dir, "devices.txt"), new[]
            {
                "# name | device path | formats | picture | control ranges | firmware revision",
                "USB Camera | " + WebcamPath + " | MJPG 1280x720 30, YUY2 640x480 30, MJPG 320x240 30 | picture.png",
                "DORMETRO Do-Cam | " + DoCamPath + " | MJPG 1920x1080 30, MJPG 1280x720 30, MJPG 320x240 30 | picture.png",
                "DORMETRO Ziggi | " + ZiggiPath + " | MJPG 1600x1200 15, MJPG 640x480 30 | picture.png | Brightness=0:255:1:128",
                "DORMETRO VZ-R | " + VZRPath + " | MJPG 1920x1080 30, MJPG 1280x720 30 | picture.png | | 2009",
                "DORMETRO VZ-X | " + VZXPath + " | MJPG 1920x1080 30, MJPG 1280x720 30 | picture.png | | 2010",
            });
            // Set after the file is written and before the scan reads it.
            Environment.SetEnvironmentVariable(DirectShowLib.DsDevice.DeviceFileVariable, Path.Combine(dir, "devices.txt"));

            FilteredDeviceList hidDevices = new FilteredDeviceList();
            hidDevices.Add(ZiggiHid);
            // Set before StartMonitor so that the scan finds the Ziggi's HID interface.
            USBHidPort.Devices = hidDevices;

            NSNotificationHandler onAttached = (name, sender, userInfo) => { lock (Attached) Attached.Add((ICCamera)userInfo); };
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", onAttached);
            // As Visualizer's VICameraProxy: StartMonitor(isSupportLog, isSupportPolling, isSupportedUPNP); no polling timer here;
            // mDNS browsing on the loopback interface only (the wireless tests announce their stand-in devices there).
            Wireless.Loopback.KeepMulticastOnLoopback();
            VICameraProxy.SharedProxy.StartMonitor(false, false, true);
            // Attached records only the cameras announced while StartMonitor ran; later attaches
            // are not recorded.
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceAttached", onAttached);
        }

        public void Dispose()
        {
            // Deletes only the registry folder; the picture and devices.txt stay.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            if (Directory.Exists(registry)) Directory.Delete(registry, true);
        }

        public ICCamera Camera(string devicePath)
        {
            // First throws for a device that is not attached.
            return ICCameraManager.sharedManager.cameras.First(x => x.DevicePath == devicePath);
        }
    }

    [CollectionDefinition("CameraKit")]
    public class CameraKitCollection : ICollectionFixture<StandInCameras>
    {
    }

    /// <summary>
    /// A HID device as a camera's HID interface answers: 5-byte reports; output {2,6,v} sets the exposure,
    /// {2,0,6} asks for it and is answered by the input report {1,v,0,0,0}.
    /// </summary>
    public class FakeHidDevice : HidDevice
    {
        private readonly int _vendorId;
        private readonly int _productId;
        public readonly BlockingCollection<byte[]> Input = new BlockingCollection<byte[]>();
        public readonly ConcurrentQueue<byte[]> Output = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// What an exposure query answers before any exposure has been set.
        /// </summary>
        public byte Exposure = 8;

        public FakeHidDevice(int vendorId, int productId)
        {
            _vendorId = vendorId;
            _productId = productId;
        }

        public override string DevicePath => "/dev/hidraw-standin-" + _productId.ToString("x4");
        public override int VendorID => _vendorId;
        public override int ProductID => _productId;
        public override int ReleaseNumberBcd => 0x0100;
        public override int GetMaxInputReportLength() => 5;
        public override int GetMaxOutputReportLength() => 5;
        public override int GetMaxFeatureReportLength() => 0;
        public override string GetFileSystemName() => DevicePath;
        public override string GetFriendlyName() => "Camera HID";

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new FakeHidStream(this);
        }

        internal void Receive(byte[] report)
        {
            Output.Enqueue(report);
            // A set followed by a query answers the new value. Any other report is only recorded
            // in Output.
            if (report[0] == 2 && report[1] == 6) Exposure = report[2];
            if (report[0] == 2 && report[1] == 0 && report[2] == 6) Input.Add(new byte[] { 1, Exposure, 0, 0, 0 });
        }

        private class FakeHidStream : HidStream
        {
            private readonly FakeHidDevice _device;

            public FakeHidStream(FakeHidDevice device) : base(device)
            {
                _device = device;
                // Read throws TimeoutException when no input report arrives within 3 s.
                ReadTimeout = 3000;
            }

            public override int ReadTimeout { get; set; }
            public override int WriteTimeout { get; set; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!_device.Input.TryTake(out byte[] report, ReadTimeout)) throw new TimeoutException();
                // A report longer than count is cut to count.
                Array.Copy(report, 0, buffer, offset, Math.Min(report.Length, count));
                return Math.Min(report.Length, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _device.Receive(buffer.Skip(offset).Take(count).ToArray());
            }

            /// <summary>
            /// GetMaxFeatureReportLength is 0, so feature reports are refused.
            /// </summary>
            public override void GetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override void SetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
