using System;
using System.Runtime.InteropServices;

namespace com.dormetro.windows.WirelessKit
{
    /// <summary>
    /// The Native Wifi API (wlanapi.dll) calls and structures the WLAN client uses.
    /// </summary>
    public static class ICWirelessInterop
    {
        public const uint ClientVersion = 2;
        public const uint NotificationSourceAcm = 0x00000008;
        public const int OpcodeInterfaceState = 6;
        public const int OpcodeCurrentConnection = 7;
        /// <summary>
        /// Byte offsets of the profile name: after the 4-byte connection mode in the notification
        /// data, and after the 4-byte state and 4-byte mode in the connection attributes.
        /// </summary>
        public const int ProfileNameOffsetInConnectionNotification = 4;
        public const int ProfileNameOffsetInConnectionAttributes = 8;

        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        public enum WlanNotificationCodeAcm
        {
            ConnectionStart = 9,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            Disconnecting = 20,
            Disconnected = 21
        }

        /// <summary>
        /// Sequential layout matching WLAN_NOTIFICATION_DATA, which the API hands to the callback
        /// by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanNotificationData
        {
            public uint notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dataSize;
            public IntPtr dataPtr;
        }

        /// <summary>
        /// These hold only the profile name, read at an offset from native memory; they are not
        /// laid out like the native structs.
        /// </summary>
        public struct WlanConnectionNotificationData
        {
            public string profileName;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
        }

        /// <summary>
        /// The API calls this on a thread of its own, not on the thread that registered it.
        /// </summary>
        public delegate void WlanNotificationCallbackDelegate(ref WlanNotificationData notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        public static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        public static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        public static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, int opCode, IntPtr reserved, out int dataSize, out IntPtr data, out int opcodeValueType);

        /// <summary>
        /// The delegate must stay reachable for as long as it is registered.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(IntPtr clientHandle, uint notificationSource, bool ignoreDuplicate, WlanNotificationCallbackDelegate callback, IntPtr callbackContext, IntPtr reserved, out uint previousNotificationSource);

        /// <summary>
        /// Memory handed out by WlanEnumInterfaces and WlanQueryInterface must be freed with this.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr memory);
    }
}
