/*
 * Describes one camera model on the HID-capable base class. It supplies the model names, turns
 * manual focus off for one USB product id, and converts powerline frequency settings to and from
 * raw values of video property 13. Setting the frequency also posts a notification with the camera
 * and a mode number.
 */
using DirectShowLib;
using System.Collections;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit {
	public class ICCameraVZ1 : ICIPEVOCameraWithHID {

		public ICCameraVZ1(object device) : base(device) {

			if (this.USB != null) {
				// Only this product id loses manual focus; other ids keep what the base
				// constructor set.
				if (this.USB.ProductId == 0x207) {
					this.SupportCapability[ICCamera.Capability.ManualFocus] = false;
				}
			}
		}
      
		public override string Model { 
            get {
                return "DORMETRO VZ-1 HD";
            }
        }

		public override string ShortModel {
			get {
				return "VZ-1 HD";
			}
		}

		public override ICCamera.CommandReturnValue setFrequency(ICCamera.PowerlineFrequency value) {
			int Prop = 13;
			int mValue = 0;
			int PowerLineFreqMode = 0;
			switch (value) {
				case ICCamera.PowerlineFrequency._50Hz:
					mValue = 1;
					PowerLineFreqMode = 0;
					break;
				case ICCamera.PowerlineFrequency._60Hz:
					mValue = 2;
					PowerLineFreqMode = 1;
					break;
				// Any other value, None included, writes raw 3, while the reported mode stays 0,
				// the same as for 50 Hz.
				default:
					mValue = 3;
					break;
			}
			SetVideoPropertyValue((VideoProcAmpProperty)Prop, mValue);
			Hashtable reportDic = new Hashtable() {
				{ "Camera", this},
				{ "PowerlineFrequencyMode" , PowerLineFreqMode }
			};
			NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, reportDic);
			// The property write's result is not checked before success is returned.
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type) {
			int Prop = 13;
			value = ICCamera.PowerlineFrequency.None;
			short mValue;
			GetVideoPropertyValue((VideoProcAmpProperty)Prop, out mValue, type);
			// Raw 0 and 3 both read back as None, and an unlisted value keeps the earlier None.
			// For example, setting _60Hz writes 2, which reads back as _60Hz.
			switch (mValue) {
				case 0:
					value = ICCamera.PowerlineFrequency.None;
					break;
				case 1:
					value = ICCamera.PowerlineFrequency._50Hz;
					break;
				case 2:
					value = ICCamera.PowerlineFrequency._60Hz;
					break;
				case 3:
					value = ICCamera.PowerlineFrequency.None;
					break;
			}
			return ICCamera.CommandReturnValue.Successed;
		}
	}
}
