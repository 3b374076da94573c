using System;
using System.Linq;
using HidSharp;

namespace com.dormetro.windows.USBLibrary
{
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs args);

    public class DataReceivedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataReceivedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// The HID interface of a camera (the hardware buttons and the HID commands), found by its vendor and product id.
    /// </summary>
    public class USBHidPort
    {
        private static DeviceList _devices;
        private USBSpecifiedDevice _specifiedDevice;

        /// <summary>
        /// The HID devices to look in: the machine's own unless set.
        /// </summary>
        public static DeviceList Devices
        {
            // Falls back to DeviceList.Local on every read while unset, so setting null restores
            // the machine's own list.
            get { return _devices ?? DeviceList.Local; }
            set { _devices = value; }
        }

        public USBHidPort()
        {
        }

        public int VendorId { get; set; }

        public int ProductId { get; set; }

        /// <summary>
        /// The device path of the camera's video interface this HID interface belongs to.
        /// </summary>
        public string VideoDevPath { get; set; }

        public USBSpecifiedDevice SpecifiedDevice
        {
            get { return _specifiedDevice; }
        }

        public event EventHandler OnSpecifiedDeviceArrived;

        public event DataReceivedEventHandler OnDataReceived;

        /// <summary>
        /// Looks for the HID device with VendorId and ProductId: opens it when it has arrived, lets it go when it has gone.
        /// </summary>
        public void CheckDevicePresent()
        {
            HidDevice hidDevice = null;
            try
            {
                // A failing lookup counts as no device, which lets go of a device that is already
                // open.
                hidDevice = Devices.GetHidDevices(VendorId, ProductId).FirstOrDefault();
            }
            catch (Exception)
            {
            }

            // Only one device is held: while one is open, further matching devices are ignored.
            if (hidDevice != null && _specifiedDevice == null)
            {
                _specifiedDevice = USBSpecifiedDevice.Open(hidDevice);
                // Open gives null when the device cannot be opened; the next check tries again.
                if (_specifiedDevice != null)
                {
                    _specifiedDevice.DataReceived += SpecifiedDevice_DataReceived;
                    _specifiedDevice.Removed += SpecifiedDevice_Removed;
                    OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (hidDevice == null && _specifiedDevice != null)
            {
                // Goes through the removal handler, so a device gone from the list is released the
                // same way as one whose reads fail.
                SpecifiedDevice_Removed(_specifiedDevice, EventArgs.Empty);
            }
        }

        private void SpecifiedDevice_DataReceived(object sender, DataReceivedEventArgs args)
        {
            OnDataReceived?.Invoke(sender, args);
        }

        private void SpecifiedDevice_Removed(object sender, EventArgs e)
        {
            USBSpecifiedDevice device = sender as USBSpecifiedDevice;
            // Only the device still held is released, so a later Removed for it, or for an older
            // device, does nothing.
            if (device != null && device == _specifiedDevice)
            {
                _specifiedDevice = null;
                device.DataReceived -= SpecifiedDevice_DataReceived;
                device.Removed -= SpecifiedDevice_Removed;
                device.Dispose();
            }
        }
    }
}
