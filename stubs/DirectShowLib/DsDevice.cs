// Stand-in for DirectShowLib (DirectShow.NET): device enumeration (DsDevice.GetDevicesOfCat) and the GUIDs the
// callers compare. It also stands in for the capture devices themselves: they are read from the device file that the
// environment variable DIRECTSHOWLIB_DEVICES names, one device a line:
//   name | device path | formats | picture file [| control ranges [| firmware revision]]
//   formats:  "MJPG 1920x1080 30, YUY2 640x480 30"  (sub type, size, frames per second; the first is the current one)
//   picture:  a picture file (relative to the device file) whose pixels become the frames, scaled to the format
//   controls: "Brightness=-64:64:1:0, Focus=0:1023:1:68"  (min:max:step:default; see StandInDevice for the rest)
//   revision: "2009"  (optional, the control ranges before it may be empty; the device's bcdDevice as Windows shows it:
//             StandInDevice writes it into the registry as the device's Plug and Play record, USB\VID_v&PID_p&REV_2009&MI_m,
//             where DORMETRO's models read their firmware revision)
// Empty lines and lines starting with '#' are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public const string DeviceFileVariable = "DIRECTSHOWLIB_DEVICES";

        private readonly StandInDevice _device;

        internal DsDevice(StandInDevice device)
        {
            _device = device;
            Mon = new DeviceMoniker(device);
        }

        public IMoniker Mon { get; }

        public string Name => _device.Name;

        public string DevicePath => _device.DevicePath;

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            List<DsDevice> result = new List<DsDevice>();
            if (filterCategory == FilterCategory.VideoInputDevice)
            {
                foreach (StandInDevice device in StandInDevice.ReadDeviceFile(Environment.GetEnvironmentVariable(DeviceFileVariable)))
                {
                    result.Add(new DsDevice(device));
                }
            }
            return result.ToArray();
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("FB6C4281-0353-11D1-905F-0000C0CC16BA");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid MJPG = new Guid("47504A4D-0000-0010-8000-00AA00389B71");
        public static readonly Guid YUY2 = new Guid("32595559-0000-0010-8000-00AA00389B71");
        public static readonly Guid NV12 = new Guid("3231564E-0000-0010-8000-00AA00389B71");
        public static readonly Guid RGB24 = new Guid("E436EB7D-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid RGB32 = new Guid("E436EB7E-524F-11CE-9F53-0020AF0BA770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
    }

    public static class DsResults
    {
        public const int Ok = 0;
        public const int E_InvalidArg = unchecked((int)0x80070057);
        public const int E_PropIDUnsupported = unchecked((int)0x80070490);
        public const int E_NotConnected = unchecked((int)0x80040209);
        public const int E_InvalidMediaType = unchecked((int)0x80040200);
        public const int E_NoCapture = unchecked((int)0x80040217);
    }

    /// <summary>The moniker of a stand-in device: AddSourceFilterForMoniker binds it to the device's capture filter.</summary>
    internal class DeviceMoniker : IMoniker
    {
        internal readonly StandInDevice Device;

        internal DeviceMoniker(StandInDevice device)
        {
            Device = device;
        }

        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) { ppszDisplayName = Device.DevicePath; }
        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult) { ppvResult = new CaptureFilter(Device); }
        public void GetClassID(out Guid pClassID) { throw new NotSupportedException(); }
        public int IsDirty() { return 1; }
        public void Load(IStream pStm) { throw new NotSupportedException(); }
        public void Save(IStream pStm, bool fClearDirty) { throw new NotSupportedException(); }
        public void GetSizeMax(out long pcbSize) { throw new NotSupportedException(); }
        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) { throw new NotSupportedException(); }
        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) { ppmkReduced = this; }
        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) { throw new NotSupportedException(); }
        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) { ppenumMoniker = null; }
        public int IsEqual(IMoniker pmkOtherMoniker) { return pmkOtherMoniker is DeviceMoniker other && other.Device.DevicePath == Device.DevicePath ? 0 : 1; }
        public void Hash(out int pdwHash) { pdwHash = Device.DevicePath.GetHashCode(); }
        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) { return 1; }
        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out FILETIME pFileTime) { throw new NotSupportedException(); }
        public void Inverse(out IMoniker ppmk) { throw new NotSupportedException(); }
        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) { throw new NotSupportedException(); }
        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) { throw new NotSupportedException(); }
        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) { throw new NotSupportedException(); }
        public int IsSystemMoniker(out int pdwMksys) { pdwMksys = 0; return 1; }
    }
}
