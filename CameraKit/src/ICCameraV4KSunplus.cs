namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// V4K on a Sunplus chip: the same extension unit (GUID, node, commands) as the Vivotek V4K.
    /// </summary>
    public class ICCameraV4KSunplus : ICCameraV4K_Vivotek
    {
        public ICCameraV4KSunplus(object device) : base(device)
        {
        }

        /// <summary>
        /// Only the reported model name changes. All control traffic is inherited.
        /// </summary>
        public override string Model => "DORMETRO V4K";
    }
}
