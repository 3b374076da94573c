using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Button that starts an action on the device (DeviceSettingPage).
    /// </summary>
    public class ICActionButton : Button
    {
    }
}
