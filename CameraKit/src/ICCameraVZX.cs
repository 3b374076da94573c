/*
 * Adds firmware-gated audio and a snapshot check to the VZ-R camera. Each fast update queries a
 * UVC extension unit and posts DeviceSnapshot when the reply flags it.
 */
using System;
using System.Collections;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit
{
	public	class	ICCameraVZX: ICCameraVZR
	{
		private	readonly	byte[]	_devicePathByte;
		private	IntPtr		_deviceHandle = System.IntPtr.Zero;
		private	Hashtable   _postDeviceSnapshotData = new Hashtable();
		private    byte[]    _pollingCommand = new byte[16];

		public override string Model { get { return "DORMETRO VZ-X USB Camera"; } }
        public override string ShortModel { get { return "VZ-X"; } }

        public	ICCameraVZX(System.Object	device)	: base(device)
		{
			_devicePathByte = System.Text.Encoding.Default.GetBytes(Device.DevicePath);

            string	fwVersion;
            getFirmwareVersion(out fwVersion);
            // A non-integer version string throws here; a version of 2011 or later enables audio.
            SupportCapability[Capability.Audio] = (System.Convert.ToInt32(fwVersion) >= 2011);
        }

		public	override	void	UpdateSelfInfoFast()
		{
            base.UpdateSelfInfoFast();

            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            try
            {
                // The buffer carries the request and receives the reply; a return of 0 means
                // success, and the handle is kept by ref across polls.
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, 1, 8, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    // Bit 3 of reply byte 2 triggers the notification; for example, 0x08 gives 1.
                    if (((_pollingCommand[2] >> 3) & 1) == 1)
                    {
                        // Filled once, so every notification reuses one table holding this camera.
                        if (_postDeviceSnapshotData.Count == 0)
                        {
                            _postDeviceSnapshotData.Add("Camera", this);
                        }
                        NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, _postDeviceSnapshotData);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
