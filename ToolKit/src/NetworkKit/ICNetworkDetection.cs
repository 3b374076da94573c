/*
 * Tracks whether the machine has a wired or wireless adapter that is up. AddNetworkObserver
 * subscribes to address-change events and records whether any Ethernet adapter's description
 * contains "PCI". Each event then re-checks adapter status, stores the result in IsNetworkConnect,
 * and calls PostNetworkDisconnectedDelegateFunction when no counted adapter is up. All state is
 * static and shared by every caller, and RemoveNetworkObserver undoes the subscription and clears
 * the PCI flag.
 */
namespace com.dormetro.windows.NetworkKit
{
    using System;
    using System.Net.NetworkInformation;
    using System.Text.RegularExpressions;

    /// <summary>
    /// ICNetworkDetection.cs
    /// </summary>
    public class ICNetworkDetection
    {
        #region variable
        //判斷是否為PCI網卡，且需要判斷斷線的情況
        private static bool _isSupportedPCINetwork = false;

        //只抓PCI網卡
        private static Regex regex = new Regex("PCI", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

        #region delegate
        /// <summary>
        /// 通訊端斷線委派
        /// </summary>
        public delegate void PostNetworkDisconnectedDelegate();
        #endregion

        #region property
        /// <summary>
        /// Gets a value indicating whether this is network connect.
        /// </summary>
        /// <value>
        ///   <c>true</c> if network connect; otherwise, <c>false</c>.
        /// </value>
        public static bool IsNetworkConnect { get; private set; } = true;

        /// <summary>
        /// 通訊端斷線執行函式
        /// </summary>
        public static PostNetworkDisconnectedDelegate PostNetworkDisconnectedDelegateFunction = null;
        #endregion

        #region public method
        /// <summary>
        /// 增加網路異動的事件處理程序
        /// </summary>
        public static void AddNetworkObserver()
        {
            // Each call adds another subscription, so two calls make every event run the handler
            // twice; RemoveNetworkObserver removes one subscription, matched by method rather than
            // by delegate instance.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

            //判斷是否為我們所支援的網卡名稱
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Stops at the first wired adapter whose description contains "PCI" in any letter
                // case; if none matches, the flag keeps its previous value.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    if (regex.IsMatch(nic.Description))
                    {
                        _isSupportedPCINetwork = true;
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// 檢查目前網路狀況
        /// </summary>
        /// <param name="isSupportedPCINetwork">判斷是否為PCI網卡，且需要判斷斷線的情況</param>
        /// <returns>true:連線正常 false:網路不正常</returns>
        public static bool IsInternetValid(bool isSupportedPCINetwork = false)
        {
            bool res = false;
            NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
            string msg = string.Empty;
            // The result becomes true as soon as any counted adapter reports Up. Counted adapters
            // are wired ones (only PCI-described ones when isSupportedPCINetwork is true) and
            // every Wireless80211 adapter. Down and other statuses leave res false unless a later
            // adapter is Up, and an empty adapter list gives false.
            foreach (NetworkInterface item in nic)
            {
                msg += string.Format("\n{0}Network type: {1}, name: {2}, status {3}, Description: {4};",
                    isSupportedPCINetwork ? "PCI" : string.Empty,
                    item.NetworkInterfaceType,
                    item.Name,
                    item.OperationalStatus,
                    item.Description);

                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    if (isSupportedPCINetwork)
                    {
                        //確認PCI網卡是否真的有開啟, 能不能上網
                        if (regex.IsMatch(item.Description))
                        {
                            if (item.OperationalStatus == OperationalStatus.Up)
                            {
                                res = true;
                                break;
                            }
                            else if (item.OperationalStatus == OperationalStatus.Down)
                            {
                                res = false;
                            }
                        }
                    }
                    else
                    {
                        //有線網路
                        if (item.OperationalStatus == OperationalStatus.Up)
                        {
                            res = true;
                            break;
                        }
                        else if (item.OperationalStatus == OperationalStatus.Down)
                        {
                            res = false;
                        }
                    }
                }

                // Wireless adapters count in both modes, so with the PCI flag set, a Wi-Fi adapter
                // that is Up still reports connected.
                if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    //無線網卡
                    if (item.OperationalStatus == OperationalStatus.Up)
                    {
                        res = true;
                        break;
                    }
                    else if (item.OperationalStatus == OperationalStatus.Down)
                    {
                        res = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// 解除監視器網路狀態的事件處理程序
        /// </summary>
        public static void RemoveNetworkObserver()
        {
            // IsNetworkConnect is not reset and keeps the last value the handler stored.
            _isSupportedPCINetwork = false;

            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }
        #endregion

        #region private method
        /// <summary>
        /// 網路變更事件
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Runs on whichever thread raises NetworkAddressChanged, so the callback also runs
            // there; it fires on every address change that finds no adapter up, not only on a
            // change from connected.
            IsNetworkConnect = IsInternetValid(_isSupportedPCINetwork);

            if (!IsNetworkConnect)
            {
                PostNetworkDisconnectedDelegateFunction?.Invoke();
            }
        }
        #endregion
    }
}
