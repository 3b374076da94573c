namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// DORMETRO V4K PRO 120. The Visualizer tells it apart by type; no PID of it is known, so ICCameraManager never creates one.
    /// </summary>
    public class ICCameraV4KPro120 : ICCameraV4K_PRO
    {
        /// <summary>
        /// Adds nothing to its base, so all behaviour is inherited.
        /// </summary>
        public ICCameraV4KPro120(object device) : base(device)
        {
        }
    }
}
