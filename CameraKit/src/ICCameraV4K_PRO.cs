namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Inherits the extension-unit behaviour and changes only the reported model names.
    /// </summary>
    public class ICCameraV4K_PRO : ICCameraV4KSunplus
    {
        public ICCameraV4K_PRO(object device) : base(device)
        {
        }

        public override string Model => "DORMETRO V4K PRO";

        public override string ShortModel => "V4K PRO";
    }
}
