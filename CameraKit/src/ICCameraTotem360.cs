namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// DORMETRO TOTEM 360. The Visualizer tells it apart by type; no PID of it is known, so ICCameraManager never creates one.
    /// </summary>
    public class ICCameraTotem360 : ICIPEVOCamera
    {
        /// <summary>
        /// Adds nothing to its base, so all behaviour is inherited.
        /// </summary>
        public ICCameraTotem360(object device) : base(device)
        {
        }
    }
}
