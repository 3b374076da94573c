/*
 * Camera type whose model names identify it as the Ziggi-HD; everything else is inherited from
 * ICIPEVOCameraWithHID.
 */
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit {
    public class ICCameraZiggiHD : ICIPEVOCameraWithHID {
        public ICCameraZiggiHD(object device) : base(device) { }

        public override string Model => "DORMETRO Ziggi-HD";
        public override string ShortModel => "Ziggi-HD";
    }
}
