// Stand-in for MediaFoundation.Net's interfaces IMFAttributes, IMFMediaType, IMFActivate, IMFMediaBuffer, IMFSample,
// IMFByteStream (the members Visualizer calls) and plain managed objects that implement them.
namespace MediaFoundation
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using MediaFoundation.Misc;

    public interface IMFAttributes
    {
        HResult SetGUID(Guid guidKey, Guid guidValue);
        HResult SetUINT32(Guid guidKey, int unValue);
        HResult SetUINT64(Guid guidKey, long unValue);
        HResult GetAllocatedString(Guid guidKey, out string ppwszValue, out int pcchLength);
    }

    public interface IMFMediaType : IMFAttributes
    {
    }

    public interface IMFActivate : IMFAttributes
    {
    }

    public interface IMFByteStream
    {
    }

    public interface IMFMediaBuffer
    {
        HResult Lock(out IntPtr ppbBuffer, out int pcbMaxLength, out int pcbCurrentLength);
        HResult Unlock();
        HResult SetCurrentLength(int cbCurrentLength);
    }

    public interface IMFSample : IMFAttributes
    {
        HResult SetSampleTime(long hnsSampleTime);
        HResult SetSampleDuration(long hnsSampleDuration);
        HResult AddBuffer(IMFMediaBuffer pBuffer);
    }

    /// <summary>
    /// An attribute store (IMFAttributes).
    /// </summary>
    internal class MFAttributesObject : IMFAttributes, IDisposable
    {
        protected readonly Dictionary<Guid, object> values = new Dictionary<Guid, object>();

        private HResult get<T>(Guid key, out T value)
        {
            object o;
            if (values.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return HResult.S_OK;
            }
            value = default(T);
            return HResult.MF_E_ATTRIBUTENOTFOUND;
        }

        internal HResult GetGUID(Guid guidKey, out Guid pguidValue)
        {
            return get(guidKey, out pguidValue);
        }

        public HResult SetGUID(Guid guidKey, Guid guidValue)
        {
            values[guidKey] = guidValue;
            return HResult.S_OK;
        }

        public HResult SetUINT32(Guid guidKey, int unValue)
        {
            values[guidKey] = unValue;
            return HResult.S_OK;
        }

        internal HResult GetUINT64(Guid guidKey, out long punValue)
        {
            return get(guidKey, out punValue);
        }

        public HResult SetUINT64(Guid guidKey, long unValue)
        {
            values[guidKey] = unValue;
            return HResult.S_OK;
        }

        public HResult GetAllocatedString(Guid guidKey, out string ppwszValue, out int pcchLength)
        {
            HResult hr = get(guidKey, out ppwszValue);
            pcchLength = ppwszValue == null ? 0 : ppwszValue.Length;
            return hr;
        }

        internal HResult SetString(Guid guidKey, string wszValue)
        {
            values[guidKey] = wszValue;
            return HResult.S_OK;
        }

        public virtual void Dispose()
        {
        }
    }

    internal class MFMediaTypeObject : MFAttributesObject, IMFMediaType
    {
    }

    internal class MFActivateObject : MFAttributesObject, IMFActivate
    {
    }

    /// <summary>
    /// A memory buffer in unmanaged memory, freed when its last holder releases it (as COM reference counting does).
    /// </summary>
    internal class MFMemoryBuffer : IMFMediaBuffer, IDisposable
    {
        private IntPtr data;
        private readonly int maxLength;
        private int currentLength;
        private int refCount = 1;

        public MFMemoryBuffer(int cbMaxLength)
        {
            maxLength = cbMaxLength;
            data = Marshal.AllocHGlobal(Math.Max(cbMaxLength, 1));
        }

        internal int MaxLength
        {
            get { return maxLength; }
        }

        internal void AddRef()
        {
            refCount++;
        }

        public HResult Lock(out IntPtr ppbBuffer, out int pcbMaxLength, out int pcbCurrentLength)
        {
            ppbBuffer = data;
            pcbMaxLength = maxLength;
            pcbCurrentLength = currentLength;
            return data == IntPtr.Zero ? HResult.E_POINTER : HResult.S_OK;
        }

        public HResult Unlock()
        {
            return HResult.S_OK;
        }

        internal int CurrentLength
        {
            get { return currentLength; }
        }

        public HResult SetCurrentLength(int cbCurrentLength)
        {
            if (cbCurrentLength < 0 || cbCurrentLength > maxLength)
            {
                return HResult.E_INVALIDARG;
            }
            currentLength = cbCurrentLength;
            return HResult.S_OK;
        }

        public void Dispose()
        {
            if (--refCount == 0 && data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(data);
                data = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// A media sample: a time, a duration and its buffers.
    /// </summary>
    internal class MFSampleObject : MFAttributesObject, IMFSample
    {
        private long time;
        private long duration;
        private readonly List<IMFMediaBuffer> buffers = new List<IMFMediaBuffer>();

        internal long Time
        {
            get { return time; }
        }

        internal long Duration
        {
            get { return duration; }
        }

        internal List<IMFMediaBuffer> Buffers
        {
            get { return buffers; }
        }

        public HResult SetSampleTime(long hnsSampleTime)
        {
            time = hnsSampleTime;
            return HResult.S_OK;
        }

        public HResult SetSampleDuration(long hnsSampleDuration)
        {
            duration = hnsSampleDuration;
            return HResult.S_OK;
        }

        public HResult AddBuffer(IMFMediaBuffer pBuffer)
        {
            if (pBuffer == null)
            {
                return HResult.E_POINTER;
            }
            if (pBuffer is MFMemoryBuffer)
            {
                ((MFMemoryBuffer)pBuffer).AddRef();
            }
            buffers.Add(pBuffer);
            return HResult.S_OK;
        }

        public override void Dispose()
        {
            foreach (IMFMediaBuffer buffer in buffers)
            {
                COMBase.SafeRelease(buffer);
            }
            buffers.Clear();
        }
    }
}
