namespace MF_VideoRecording
{
    /// <summary>
    /// A microphone as Media Foundation lists it: shown name and endpoint id.
    /// </summary>
    public class AudioDevice
    {
        /// <summary>
        /// The shown name can change after construction; the id cannot.
        /// </summary>
        public AudioDevice(string name, string id)
        {
            AudioName = name;
            AudioDeviceID = id;
        }

        public string AudioName { get; set; }

        public string AudioDeviceID { get; private set; }
    }
}
