using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace com.dormetro.windows.CameraKit.inner
{
    /// <summary>
    /// The screens of this machine as sources.
    /// </summary>
    public static class DesktopCapture
    {
        public static List<DesktopAsCamera> getDesktopAsCameraList()
        {
            List<DesktopAsCamera> desktopCameras = new List<DesktopAsCamera>();
            // If reading the screens fails, the list holds what was added so far, possibly
            // nothing.
            try
            {
                Screen[] screens = Screen.AllScreens;
                for (int i = 0; i < screens.Length; i++)
                {
                    // Numbered from 1 in the order of Screen.AllScreens, giving "Desktop #1",
                    // "Desktop #2".
                    desktopCameras.Add(new DesktopAsCamera(screens[i], i + 1));
                }
            }
            catch (Exception)
            {
            }
            return desktopCameras;
        }
    }

    /// <summary>
    /// One screen as a camera: its format is the screen's size.
    /// </summary>
    public class DesktopAsCamera : ICCamera
    {
        private readonly Dictionary<FormatKey, object> _videoFormat;

        public DesktopAsCamera(Screen screen, int index)
        {
            Screen = screen;
            // The screen's device name serves as the UUID.
            UUID = screen.DeviceName;
            CameraInstanceName = string.Format("{0} #{1}", ShortModel, index);
            // Taken once from Screen.Bounds at construction; a later change of the screen's size
            // does not show. Example: 1920 by 1080 gives Resolution "1920x1080".
            _videoFormat = new Dictionary<FormatKey, object>
            {
                { FormatKey.Width, screen.Bounds.Width },
                { FormatKey.Height, screen.Bounds.Height },
                { FormatKey.Resolution, string.Format("{0}x{1}", screen.Bounds.Width, screen.Bounds.Height) }
            };
        }

        public Screen Screen { get; }

        public override string Model => "Desktop";

        public override string ShortModel => "Desktop";

        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            // This one format, whatever isSupportFullFormats says.
            return new List<Dictionary<FormatKey, object>> { _videoFormat };
        }

        public override CommandReturnValue getFormat(out Dictionary<FormatKey, object> format)
        {
            // The same dictionary instance every time, so a change a caller makes to it shows in
            // later calls.
            format = _videoFormat;
            return CommandReturnValue.Successed;
        }
    }
}
