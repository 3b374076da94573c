namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// The camera's current values, kept up to date by MainWindow and shown on the camera status panel and the share stream
    /// </summary>
    public class CameraStatus
    {
        public uint WB_Val { get; set; }
        public int isWB_Lock { get; set; }
        public uint focusDistance { get; set; }
        public int isAutoFocus { get; set; }
        public uint EV_Val { get; set; }
        public int isEV_Lock { get; set; }
        public int focusingStatus { get; set; }
        public int isAFC { get; set; }
        public string resolution { get; set; }
    }
}
