namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// DORMETRO V4Ks (second version). The Visualizer tells it apart by type; no PID of it is known, so ICCameraManager never creates one.
    /// </summary>
    public class ICCameraV4Ks2 : ICCameraV4KSunplus
    {
        /// <summary>
        /// Passes the device straight to ICCameraV4KSunplus; nothing is overridden here.
        /// </summary>
        public ICCameraV4Ks2(object device) : base(device)
        {
        }
    }
}
