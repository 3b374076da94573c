using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ICCamerasManager = com.dormetro.windows.CameraKit.ICCameraManager;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// PipSelectionControl.xaml 的互動邏輯: MainWindow's picture-in-picture: the second camera's picture (pipImage)
    /// and the list of cameras to choose it from, kept like DeviceSettingPage keeps its list.
    /// </summary>
    public partial class PipSelectionControl : UserControl
    {
        public PipSelectionControl()
        {
            InitializeComponent();
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice);
        }

        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            // Runs on the control's dispatcher at Background priority, because cameraList may only
            // be touched on its UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                ICCamera cam = userInfo as ICCamera;
                // A notification whose userInfo is not an ICCamera changes nothing.
                if (cam == null) return;
                if (notificationName == "DeviceAttached")
                {
                    // On attach the list is rebuilt from the manager, not just given cam. The
                    // previous choice is kept if it is still listed; otherwise the first camera is
                    // selected.
                    List<ICCamera> cams = ICCamerasManager.sharedManager.cameras;
                    ICCamera selected = cameraList.SelectedItem as ICCamera;
                    cameraList.Items.Clear();
                    foreach (ICCamera c in cams) cameraList.Items.Add(c);
                    cameraList.SelectedItem = selected;
                    if (cameraList.SelectedIndex < 0) cameraList.SelectedIndex = 0;
                }
                else if (cameraList.Items.Contains(cam))
                {
                    cameraList.Items.Remove(cam);
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public WriteableBitmap getCurrImage()
        {
            return pipImage.Source as WriteableBitmap;
        }

        public void setCurrImage(WriteableBitmap image)
        {
            pipImage.Source = image;
        }

        public ComboBox getCameraList()
        {
            return cameraList;
        }
    }
}
