namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// The camera's current values, kept up to date by MainWindow and shown on the camera status panel and the share stream
    /// </summary>
    public class CameraStatus
    {
        /// <summary>
        /// Plain fields with no change notification; readers get whatever was last written.
        /// </summary>
        public uint WB_Val;
        public int isWB_Lock;
        public uint focusDistance;
        public int isAutoFocus;
        public uint EV_Val;
        public int isEV_Lock;
        public int focusingStatus;
        public int isAFC;
        public string resolution;
    }
}
