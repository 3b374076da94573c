// Stand-in for MediaFoundation.Net's MediaFoundation.Misc: HResult, COMBase (the members Visualizer uses).
namespace MediaFoundation.Misc
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The HRESULT values the stand-in returns.
    /// </summary>
    public enum HResult
    {
        S_OK = 0,
        E_INVALIDARG = unchecked((int)0x80070057),
        E_POINTER = unchecked((int)0x80004003),
        E_NOTIMPL = unchecked((int)0x80004001),
        MF_E_INVALIDMEDIATYPE = unchecked((int)0xC00D36B4),
        MF_E_INVALIDSTREAMNUMBER = unchecked((int)0xC00D36B3),
        MF_E_INVALIDREQUEST = unchecked((int)0xC00D36B2),
        MF_E_ATTRIBUTENOTFOUND = unchecked((int)0xC00D36E6),
        MF_E_PLATFORM_NOT_INITIALIZED = unchecked((int)0xC00D36B0),
        MF_E_TOPO_CODEC_NOT_FOUND = unchecked((int)0xC00D5212)
    }

    /// <summary>
    /// COM helpers of mfnet.
    /// </summary>
    public static class COMBase
    {
        public static bool Succeeded(HResult hr)
        {
            return hr >= 0;
        }

        public static bool Failed(HResult hr)
        {
            return hr < 0;
        }

        /// <summary>
        /// Releases a COM object; the stand-in's objects are released by Dispose.
        /// </summary>
        public static void SafeRelease(object o)
        {
            if (o == null)
            {
                return;
            }
            if (Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
            }
            else if (o is IDisposable)
            {
                ((IDisposable)o).Dispose();
            }
        }
    }
}
