/*
 * Camera type whose model names identify it as the Ziggi; everything else is inherited from
 * ICIPEVOCameraWithHID.
 */
using com.dormetro.windows.ToolKit;
using DirectShowLib;

namespace com.dormetro.windows.CameraKit {
    public class ICCameraZiggi : ICIPEVOCameraWithHID {
        public ICCameraZiggi(object device) : base(device) { }

        public override string Model => "DORMETRO Ziggi";
        public override string ShortModel => "Ziggi";
    }
}
