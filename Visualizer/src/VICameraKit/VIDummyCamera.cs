/*
 * A placeholder UVC camera that reports fixed model names and turns off zoom and two HDR
 * capabilities after the base constructor runs.
 */
using com.dormetro.windows.CameraKit;

namespace com.dormetro.windows.Visualizer.VICameraKit
{
    public class VIDummyCamera : ICUVCCamera
    {
        public VIDummyCamera(object device) : base(device)
        {
            SupportCapability[Capability.kZoom] = false;
            SupportCapability[Capability.kEnableSBSHDR] = false;
            SupportCapability[Capability.kEnableDocCamHDR] = false;
        }

        public override string Model => "DummyCamera";

        public override string ShortModel => "DummyCamera";

        /// <summary>
        /// Reads always return "N/A", while writes still reach the base property.
        /// </summary>
        public override string CameraInstanceName { get => "N/A"; set => base.CameraInstanceName = value; }
    }
}
