// Stand-in for MediaFoundation.Net's MFExtern (the mfplat/mfreadwrite/mf entry points Visualizer calls).
// There is no Media Foundation on these machines: the sink writer is MediaFoundation.ReadWrite's stand-in
// (Motion-JPEG in AVI), and audio capture devices are the ALSA capture devices the system lists.
namespace MediaFoundation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using MediaFoundation.Misc;
    using MediaFoundation.ReadWrite;

    public static class MFExtern
    {
        private static int startupCount;

        internal static bool IsStarted
        {
            get { return Volatile.Read(ref startupCount) > 0; }
        }

        public static HResult MFStartup(int Version, MFStartup dwFlags)
        {
            Interlocked.Increment(ref startupCount);
            return HResult.S_OK;
        }

        public static HResult MFShutdown()
        {
            Interlocked.Decrement(ref startupCount);
            return HResult.S_OK;
        }

        public static HResult MFCreateAttributes(out IMFAttributes ppMFAttributes, int cInitialSize)
        {
            ppMFAttributes = new MFAttributesObject();
            return HResult.S_OK;
        }

        public static HResult MFCreateMediaType(out IMFMediaType ppMFType)
        {
            ppMFType = new MFMediaTypeObject();
            return HResult.S_OK;
        }

        public static HResult MFCreateMemoryBuffer(int cbMaxLength, out IMFMediaBuffer ppBuffer)
        {
            if (cbMaxLength < 0)
            {
                ppBuffer = null;
                return HResult.E_INVALIDARG;
            }
            ppBuffer = new MFMemoryBuffer(cbMaxLength);
            return HResult.S_OK;
        }

        public static HResult MFCreateSample(out IMFSample ppIMFSample)
        {
            ppIMFSample = new MFSampleObject();
            return HResult.S_OK;
        }

        public static HResult MFSetAttributeSize(IMFAttributes pAttributes, Guid guidKey, int unWidth, int unHeight)
        {
            return pAttributes.SetUINT64(guidKey, ((long)unWidth << 32) | (uint)unHeight);
        }

        public static HResult MFSetAttributeRatio(IMFAttributes pAttributes, Guid guidKey, int unNumerator, int unDenominator)
        {
            return pAttributes.SetUINT64(guidKey, ((long)unNumerator << 32) | (uint)unDenominator);
        }

        /// <summary>
        /// Copies dwLines rows of dwWidthInBytes bytes between two images with their own strides.
        /// </summary>
        public static HResult MFCopyImage(IntPtr pDest, int lDestStride, IntPtr pSrc, int lSrcStride, int dwWidthInBytes, int dwLines)
        {
            if (pDest == IntPtr.Zero || pSrc == IntPtr.Zero)
            {
                return HResult.E_POINTER;
            }
            byte[] row = new byte[dwWidthInBytes];
            for (int y = 0; y < dwLines; y++)
            {
                Marshal.Copy(new IntPtr(pSrc.ToInt64() + (long)y * lSrcStride), row, 0, dwWidthInBytes);
                Marshal.Copy(row, 0, new IntPtr(pDest.ToInt64() + (long)y * lDestStride), dwWidthInBytes);
            }
            return HResult.S_OK;
        }

        public static HResult MFCreateSinkWriterFromURL(string pwszOutputURL, IMFByteStream pByteStream, IMFAttributes pAttributes, out IMFSinkWriter ppSinkWriter)
        {
            ppSinkWriter = null;
            if (!IsStarted)
            {
                return HResult.MF_E_PLATFORM_NOT_INITIALIZED;
            }
            if (string.IsNullOrEmpty(pwszOutputURL) || pByteStream != null)
            {
                return HResult.E_INVALIDARG;
            }
            ppSinkWriter = new AviMjpegSinkWriter(pwszOutputURL);
            return HResult.S_OK;
        }

        /// <summary>
        /// Lists the capture devices of the source type asked for. Audio capture: the ALSA capture devices of
        /// /proc/asound/pcm (none on a machine without sound hardware). Video capture devices are not listed here.
        /// </summary>
        public static HResult MFEnumDeviceSources(IMFAttributes pAttributes, out IMFActivate[] pppSourceActivate, out int pcSourceActivate)
        {
            pppSourceActivate = new IMFActivate[0];
            pcSourceActivate = 0;
            Guid sourceType;
            MFAttributesObject attributes = pAttributes as MFAttributesObject;
            if (attributes == null || attributes.GetGUID(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, out sourceType) != HResult.S_OK)
            {
                return HResult.E_INVALIDARG;
            }
            if (sourceType != MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_AUDCAP_GUID)
            {
                return HResult.S_OK;
            }

            List<IMFActivate> devices = new List<IMFActivate>();
            try
            {
                if (File.Exists("/proc/asound/pcm"))
                {
                    // e.g. "00-00: ALC892 Analog : ALC892 Analog : playback 1 : capture 1"
                    Regex line = new Regex(@"^(\d+)-(\d+):\s*([^:]*?)\s*:.*\bcapture\b");
                    foreach (string text in File.ReadAllLines("/proc/asound/pcm"))
                    {
                        Match m = line.Match(text);
                        if (!m.Success)
                        {
                            continue;
                        }
                        MFActivateObject device = new MFActivateObject();
                        device.SetGUID(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, sourceType);
                        device.SetString(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME, m.Groups[3].Value);
                        device.SetString(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_AUDCAP_ENDPOINT_ID,
                            string.Format("hw:{0},{1}", int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)));
                        devices.Add(device);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            pppSourceActivate = devices.ToArray();
            pcSourceActivate = devices.Count;
            return HResult.S_OK;
        }
    }
}
