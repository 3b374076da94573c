/*
 * A camera variant that keeps all HID and UVC behavior of ICIPEVOCameraWithHID and overrides only
 * its fixed model and short-model strings.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraP2VR : ICIPEVOCameraWithHID
    {
        public ICCameraP2VR(object device) : base(device)
        {
        }

        public override string Model
        {
            get
            {
                return "DORMETRO Point 2 View";
            }
        }

        public override string ShortModel
        {
            get
            {
                return "P2V";
            }
        }
    }
}
