namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// DORMETRO P2V Ultra. The Visualizer tells it apart by type; no PID of it is known, so ICCameraManager never creates one.
    /// </summary>
    public class ICCameraP2VUltra : ICIPEVOCamera
    {
        /// <summary>
        /// Adds nothing of its own; all behaviour comes from ICIPEVOCamera.
        /// </summary>
        public ICCameraP2VUltra(object device) : base(device)
        {
        }
    }
}
