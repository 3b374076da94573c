using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace com.dormetro.windows.WirelessKit
{
    /// <summary>
    /// The machine's WLAN interfaces through the Native Wifi API; none where the API is not there.
    /// </summary>
    public class ICWlanClient
    {
        public delegate void WlanConnectionNotificationEventHandler(ICWirelessInterop.WlanNotificationData notifyData, ICWirelessInterop.WlanConnectionNotificationData connNotifyData);

        /// <summary>
        /// One object per interface GUID, kept by the client, so handlers on
        /// WlanConnectionNotification still get notifications after Interfaces is read again.
        /// </summary>
        public class WlanInterface
        {
            private readonly ICWlanClient _client;
            private readonly Guid _interfaceGuid;

            internal WlanInterface(ICWlanClient client, Guid interfaceGuid)
            {
                _client = client;
                _interfaceGuid = interfaceGuid;
            }

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            public ICWirelessInterop.WlanInterfaceState InterfaceState
            {
                get
                {
                    IntPtr data = Query(ICWirelessInterop.OpcodeInterfaceState);
                    // A failed query reads as NotReady as well.
                    if (data == IntPtr.Zero)
                    {
                        return ICWirelessInterop.WlanInterfaceState.NotReady;
                    }
                    // The data starts with the state as a 32-bit value.
                    ICWirelessInterop.WlanInterfaceState state = (ICWirelessInterop.WlanInterfaceState)Marshal.ReadInt32(data);
                    ICWirelessInterop.WlanFreeMemory(data);
                    return state;
                }
            }

            public ICWirelessInterop.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    // The profile name stays empty when there is no connection or the query fails.
                    ICWirelessInterop.WlanConnectionAttributes attributes = new ICWirelessInterop.WlanConnectionAttributes { profileName = string.Empty };
                    IntPtr data = Query(ICWirelessInterop.OpcodeCurrentConnection);
                    if (data != IntPtr.Zero)
                    {
                        // Read before the memory is freed.
                        attributes.profileName = Marshal.PtrToStringUni(data + ICWirelessInterop.ProfileNameOffsetInConnectionAttributes);
                        ICWirelessInterop.WlanFreeMemory(data);
                    }
                    return attributes;
                }
            }

            public NetworkInterface NetworkInterface
            {
                get
                {
                    // NetworkInterface.Id holds the GUID in braces, as format "B" gives it;
                    // compared ignoring case. null when no adapter matches.
                    return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => string.Equals(x.Id, _interfaceGuid.ToString("B"), StringComparison.OrdinalIgnoreCase));
                }
            }

            private IntPtr Query(int opCode)
            {
                // A readonly field cannot be passed by ref, hence the copy.
                Guid interfaceGuid = _interfaceGuid;
                // A nonzero result is an error code; on success the caller frees the returned
                // data.
                if (ICWirelessInterop.WlanQueryInterface(_client._clientHandle, ref interfaceGuid, opCode, IntPtr.Zero, out _, out IntPtr data, out _) != 0)
                {
                    return IntPtr.Zero;
                }
                return data;
            }

            internal void OnWlanConnectionNotification(ICWirelessInterop.WlanNotificationData notifyData, ICWirelessInterop.WlanConnectionNotificationData connNotifyData)
            {
                WlanConnectionNotification?.Invoke(notifyData, connNotifyData);
            }
        }

        private readonly IntPtr _clientHandle = IntPtr.Zero;
        private readonly Dictionary<Guid, WlanInterface> _interfaces = new Dictionary<Guid, WlanInterface>();
        /// <summary>
        /// Held in a field so the delegate is not collected while the API can still call it.
        /// </summary>
        private readonly ICWirelessInterop.WlanNotificationCallbackDelegate _notificationCallback;

        public ICWlanClient()
        {
            try
            {
                // On failure, or when wlanapi.dll cannot be loaded, _clientHandle stays zero and
                // Interfaces is always empty.
                if (ICWirelessInterop.WlanOpenHandle(ICWirelessInterop.ClientVersion, IntPtr.Zero, out uint negotiatedVersion, out _clientHandle) == 0)
                {
                    _notificationCallback = OnNotification;
                    // Its result is ignored: without it there are no notifications, but interfaces
                    // can still be listed.
                    ICWirelessInterop.WlanRegisterNotification(_clientHandle, ICWirelessInterop.NotificationSourceAcm, false, _notificationCallback, IntPtr.Zero, IntPtr.Zero, out uint previousSource);
                }
            }
            catch (Exception)
            {
                _clientHandle = IntPtr.Zero;
            }
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                // An empty array when there is no handle or enumeration fails.
                if (_clientHandle == IntPtr.Zero || ICWirelessInterop.WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out IntPtr list) != 0)
                {
                    return new WlanInterface[0];
                }
                // WLAN_INTERFACE_INFO_LIST: two counts, then items of { GUID, WCHAR[256] description, state }.
                int count = Marshal.ReadInt32(list);
                List<WlanInterface> result = new List<WlanInterface>();
                // Locked because OnNotification reads the dictionary on the API's thread.
                lock (_interfaces)
                {
                    for (int i = 0; i < count; i++)
                    {
                        byte[] guidBytes = new byte[16];
                        // Items start after the two 4-byte counts and are 532 bytes each (16 GUID
                        // + 512 description + 4 state). Example: item 2 starts at 8 + 2 * 532 =
                        // 1072.
                        Marshal.Copy(list + 8 + i * 532, guidBytes, 0, 16);
                        Guid interfaceGuid = new Guid(guidBytes);
                        // An interface seen before keeps its object; entries are added, never
                        // removed.
                        if (!_interfaces.TryGetValue(interfaceGuid, out WlanInterface wlanInterface))
                        {
                            wlanInterface = new WlanInterface(this, interfaceGuid);
                            _interfaces[interfaceGuid] = wlanInterface;
                        }
                        result.Add(wlanInterface);
                    }
                }
                ICWirelessInterop.WlanFreeMemory(list);
                return result.ToArray();
            }
        }

        private void OnNotification(ref ICWirelessInterop.WlanNotificationData notifyData, IntPtr context)
        {
            // Only ACM notifications that carry data are looked at.
            if (notifyData.notificationSource != ICWirelessInterop.NotificationSourceAcm || notifyData.dataPtr == IntPtr.Zero)
            {
                return;
            }
            switch ((ICWirelessInterop.WlanNotificationCodeAcm)notifyData.notificationCode)
            {
                case ICWirelessInterop.WlanNotificationCodeAcm.ConnectionStart:
                case ICWirelessInterop.WlanNotificationCodeAcm.ConnectionComplete:
                case ICWirelessInterop.WlanNotificationCodeAcm.ConnectionAttemptFail:
                case ICWirelessInterop.WlanNotificationCodeAcm.Disconnecting:
                case ICWirelessInterop.WlanNotificationCodeAcm.Disconnected:
                    // Only these codes carry connection notification data; other codes are
                    // ignored, so their data is never read at the profile name offset.
                    ICWirelessInterop.WlanConnectionNotificationData connNotifyData = new ICWirelessInterop.WlanConnectionNotificationData
                    {
                        profileName = Marshal.PtrToStringUni(notifyData.dataPtr + ICWirelessInterop.ProfileNameOffsetInConnectionNotification)
                    };
                    WlanInterface wlanInterface;
                    lock (_interfaces)
                    {
                        // Notifications for an interface not yet listed through Interfaces are
                        // dropped.
                        _interfaces.TryGetValue(notifyData.interfaceGuid, out wlanInterface);
                    }
                    // Raised outside the lock, on the API's thread.
                    wlanInterface?.OnWlanConnectionNotification(notifyData, connNotifyData);
                    break;
            }
        }
    }
}
