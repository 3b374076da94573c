/*
 * Camera model that keeps all behaviour of its base class and only replaces the two model name
 * strings.
 */
namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4K : ICCameraZiggiHDPlus
    {
        public ICCameraV4K(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4K USB Camera";

        public override string ShortModel => "V4K USB Camera";
    }
}
