// Stand-in for the capture device behind DirectShow: its name, path, formats, control ranges and values, and the
// picture its frames are made of. Read from the device file (DsDevice.cs says the format). Control values live per
// device path, so every filter opened on the same device sees the same values, as on a real camera. A device whose
// line gives a firmware revision also gets Windows' Plug and Play record of it in the registry (WritePlugAndPlayRecord).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DirectShowLib
{
    internal class StandInFormat
    {
        public Guid SubType;
        public int Width;
        public int Height;
        public int Fps;
    }

    internal class ControlRange
    {
        public int Min, Max, Step, Default, Value, Flags;

        public ControlRange(int min, int max, int step, int def, int flags)
        {
            Min = min; Max = max; Step = step; Default = def; Value = def; Flags = flags;
        }
    }

    internal class StandInDevice
    {
        // Ranges of a common UVC camera, used for the controls the device line does not give (min:max:step:default).
        private static readonly string DefaultControls =
            "Brightness=-64:64:1:0, Contrast=0:95:1:32, Hue=-2000:2000:1:0, Saturation=0:100:1:64, Sharpness=0:7:1:2, " +
            "Gamma=100:300:1:100, ColorEnable=0:1:1:1, WhiteBalance=2800:6500:10:4600, BacklightCompensation=0:2:1:1, " +
            "Gain=0:100:1:0, PowerlineFrequency=0:2:1:2, Zoom=100:500:1:100, Exposure=-11:-2:1:-6, Focus=0:1023:1:68";

        private static readonly Dictionary<string, Dictionary<string, ControlRange>> _controlsByPath = new Dictionary<string, Dictionary<string, ControlRange>>();
        private static readonly Dictionary<string, byte[]> _pictures = new Dictionary<string, byte[]>();

        public string Name;
        public string DevicePath;
        public string PictureFile;
        public string Revision;
        public readonly List<StandInFormat> Formats = new List<StandInFormat>();
        public Dictionary<string, ControlRange> Controls;

        public static List<StandInDevice> ReadDeviceFile(string deviceFile)
        {
            List<StandInDevice> devices = new List<StandInDevice>();
            if (string.IsNullOrEmpty(deviceFile) || !File.Exists(deviceFile))
            {
                return devices;
            }
            foreach (string line in File.ReadAllLines(deviceFile))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                string[] fields = line.Split('|');
                StandInDevice device = new StandInDevice
                {
                    Name = fields[0].Trim(),
                    DevicePath = fields[1].Trim(),
                    PictureFile = fields.Length > 3 ? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(deviceFile)), fields[3].Trim()) : null,
                    Revision = fields.Length > 5 ? fields[5].Trim() : ""
                };
                foreach (string item in fields[2].Split(','))
                {
                    string[] parts = item.Trim().Split(' ', 'x');
                    device.Formats.Add(new StandInFormat
                    {
                        SubType = (Guid)typeof(MediaSubType).GetField(parts[0]).GetValue(null),
                        Width = int.Parse(parts[1]),
                        Height = int.Parse(parts[2]),
                        Fps = parts.Length > 3 ? int.Parse(parts[3]) : 30
                    });
                }
                lock (_controlsByPath)
                {
                    if (!_controlsByPath.TryGetValue(device.DevicePath, out device.Controls))
                    {
                        device.Controls = ParseControls(DefaultControls + (fields.Length > 4 ? "," + fields[4] : ""));
                        _controlsByPath[device.DevicePath] = device.Controls;
                    }
                }
                device.WritePlugAndPlayRecord();
                devices.Add(device);
            }
            return devices;
        }

        // Windows' Plug and Play record of a USB device, where DORMETRO's models read their firmware revision:
        // HKLM\SYSTEM\CurrentControlSet\Enum\USB\<vid&pid&mi>\<instance> (the device path's 2nd and 3rd '#' fields), value
        // HardwareID = { USB\VID_v&PID_p&REV_r&MI_m, USB\VID_v&PID_p&MI_m }. Only for a line that gives a revision. Mono keeps
        // HKLM in files (/etc/mono/registry, or where MONO_REGISTRY_PATH says): writing there needs root.
        private void WritePlugAndPlayRecord()
        {
            string[] pathFields = DevicePath.Split('#');
            if (Revision.Length == 0 || pathFields.Length < 3)
            {
                return;
            }
            List<string> ids = pathFields[1].ToUpperInvariant().Split('&').ToList();
            string withoutRevision = @"USB\" + string.Join("&", ids);
            ids.Insert(Math.Min(2, ids.Count), "REV_" + Revision);
            string[] hardwareId = { @"USB\" + string.Join("&", ids), withoutRevision };
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(string.Format(@"SYSTEM\CurrentControlSet\Enum\USB\{0}\{1}", pathFields[1], pathFields[2])))
            {
                if (!hardwareId.SequenceEqual(key.GetValue("HardwareID") as string[] ?? new string[0]))
                {
                    key.SetValue("HardwareID", hardwareId, RegistryValueKind.MultiString);
                }
            }
        }

        private static Dictionary<string, ControlRange> ParseControls(string text)
        {
            Dictionary<string, ControlRange> controls = new Dictionary<string, ControlRange>();
            foreach (string item in text.Split(','))
            {
                if (item.Trim().Length == 0) continue;
                string[] nameRange = item.Split('=');
                string[] r = nameRange[1].Split(':');
                int flags = (int)VideoProcAmpFlags.Manual;
                controls[nameRange[0].Trim()] = new ControlRange(int.Parse(r[0], CultureInfo.InvariantCulture), int.Parse(r[1], CultureInfo.InvariantCulture),
                    int.Parse(r[2], CultureInfo.InvariantCulture), int.Parse(r[3], CultureInfo.InvariantCulture), flags);
            }
            return controls;
        }

        /// <summary>Get of a control: the value and flags the device holds.</summary>
        public int Get(string control, out int value, out int flags)
        {
            value = 0;
            flags = 0;
            lock (Controls)
            {
                if (!Controls.TryGetValue(control, out ControlRange range)) return DsResults.E_PropIDUnsupported;
                value = range.Value;
                flags = range.Flags;
            }
            return DsResults.Ok;
        }

        /// <summary>Set of a control: a value outside the range (or off the step) is refused and the old one kept.</summary>
        public int Set(string control, int value, int flags)
        {
            lock (Controls)
            {
                if (!Controls.TryGetValue(control, out ControlRange range)) return DsResults.E_PropIDUnsupported;
                if (value < range.Min || value > range.Max || (value - range.Min) % Math.Max(range.Step, 1) != 0)
                {
                    return DsResults.E_InvalidArg;
                }
                range.Value = value;
                range.Flags = flags;
            }
            return DsResults.Ok;
        }

        public int GetRange(string control, out int min, out int max, out int step, out int def, out int flags)
        {
            min = max = step = def = flags = 0;
            if (!Controls.TryGetValue(control, out ControlRange range)) return DsResults.E_PropIDUnsupported;
            min = range.Min; max = range.Max; step = range.Step; def = range.Default;
            flags = (int)(VideoProcAmpFlags.Auto | VideoProcAmpFlags.Manual);
            return DsResults.Ok;
        }

        /// <summary>One RGB32 frame of the picture at the given size, bottom-up as DirectShow delivers it.</summary>
        public byte[] RenderFrame(int width, int height)
        {
            string key = PictureFile + "|" + width + "x" + height;
            lock (_pictures)
            {
                if (_pictures.TryGetValue(key, out byte[] cached)) return cached;
                byte[] frame = new byte[width * height * 4];
                using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        if (PictureFile != null && File.Exists(PictureFile))
                        {
                            using (Image picture = Image.FromFile(PictureFile))
                            {
                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                                graphics.DrawImage(picture, new Rectangle(0, 0, width, height));
                            }
                        }
                        else
                        {
                            graphics.Clear(Color.Black);
                        }
                    }
                    BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, frame, (height - 1 - y) * width * 4, width * 4);
                    }
                    bitmap.UnlockBits(data);
                }
                _pictures[key] = frame;
                return frame;
            }
        }
    }
}
