/*
 * Drives a tool menu whose buttons are enabled from an adjust-menu list or from camera
 * capabilities, and whose actions go to the host through public delegates. Most item clicks first
 * run menuBtn_Click, which calls the host's toggle delegate and flips menuCanvas visibility, then
 * ask the host to show the matching submenu. The freeze item skips the toggle. The light button
 * keeps its state as the string "on" or "off" in its Tag and reports changes through setLightIsOn.
 * The host must assign toShowSubMenu and setLightIsOn before clicks arrive, because they are
 * invoked without a null check.
 */
using com.dormetro.windows.CameraKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace com.dormetro.windows.Visualizer
{
    public partial class MenuTool_forSplit : UserControl
    {
        /// <summary>
        /// Icons come from the application's packed resources when the control is built, and
        /// setLightStatus switches between them.
        /// </summary>
        private BitmapImage img_led_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/menu/light.png"));
        private BitmapImage img_led_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/submenu/light_on.png"));
        /// <summary>
        /// The host assigns these hooks after construction, so this control can read window state
        /// and request actions without a reference to the host.
        /// </summary>
        public delegate MainCenterControl.WindowType MainWindowTypeDelegate();
        public MainWindowTypeDelegate MainWindowTypeDelegateFunction;

        public delegate bool DelegateToogleSubMenu();
        public DelegateToogleSubMenu toogleSubMenu;
        public delegate void DeleSetLightIsOn(bool isOn);
        public DeleSetLightIsOn setLightIsOn;
        public delegate void GetMenuWindowAvailableRangeDelegate(out double Height);
        public GetMenuWindowAvailableRangeDelegate GetMenuWindowAvailableRangeDelegateFunction;
        public delegate MainCenterControl.ActionMenu ActionMenuTypeDelegate();
        public ActionMenuTypeDelegate ActionMenuTypeDelegateFunction;
        public delegate void delegateToShowSubMenu(MainCenterControl.ActionMenu type);
        public delegateToShowSubMenu toShowSubMenu;
        public delegate void PostCaculationLocationDelegate();
        public PostCaculationLocationDelegate PostCaculationLocationDelegateFunction;

        public MenuTool_forSplit()
        {
            InitializeComponent();
        }

        public void InitializeMenu()
        {
            resolutionMenu.IsEnabled = false;
            exposureMenu.IsEnabled = false;
            wbMenu.IsEnabled = false;
            focusMenu.IsEnabled = false;
            filterMenu.IsEnabled = false;
        }

        /// <summary>
        /// Clears all five adjustable items first, then enables only those in menuList. An item
        /// missing from the list ends up disabled, and an empty list disables all five.
        /// </summary>
        public void enableMenuList(List<MainCenterControl.AdjustMenu> menuList)
        {
            resolutionMenu.IsEnabled = false;
            exposureMenu.IsEnabled = false;
            wbMenu.IsEnabled = false;
            focusMenu.IsEnabled = false;
            filterMenu.IsEnabled = false;
            if (menuList.Contains(MainCenterControl.AdjustMenu.Resolution))
            {
                resolutionMenu.IsEnabled = true;
            }

            if (menuList.Contains(MainCenterControl.AdjustMenu.Exposure))
            {
                exposureMenu.IsEnabled = true;
            }

            if (menuList.Contains(MainCenterControl.AdjustMenu.Whitebalance))
            {
                wbMenu.IsEnabled = true;
            }

            if (menuList.Contains(MainCenterControl.AdjustMenu.ManualFocus))
            {
                focusMenu.IsEnabled = true;
            }

            if (menuList.Contains(MainCenterControl.AdjustMenu.Filter))
            {
                filterMenu.IsEnabled = true;
            }
        }
        /// <summary>
        /// Height starts at 0, so the result is defined when no host callback is assigned;
        /// otherwise the callback's value replaces it.
        /// </summary>
        private void GetMenuWindowAvailableRange(out double height)
        {
            height = 0;//for some situation
            GetMenuWindowAvailableRangeDelegateFunction?.Invoke(out height);
        }

        public bool IsExposureEnable()
        {
            return exposureMenu.IsEnabled;
        }

        public bool IsWhiteBalanceEnable()
        {
            return wbMenu.IsEnabled;
        }

        public bool IsFilterEnable()
        {
            return filterMenu.IsEnabled;
        }

        /// <summary>
        /// Disables four items; focusMenu keeps whatever state it had.
        /// </summary>
        public void disableAllMenu()
        {
            resolutionMenu.IsEnabled = false;
            exposureMenu.IsEnabled = false;
            wbMenu.IsEnabled = false;
            filterMenu.IsEnabled = false;
        }


        /// <summary>
        /// Only turns items on, never off, so items enabled earlier stay enabled. Running
        /// InitializeMenu first leaves exactly the camera's capabilities enabled.
        /// </summary>
        public void enableSupportMenu(ICCamera cam)
        {
            if (cam.hasCapability(ICCamera.Capability.Size))
            {
                resolutionMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.Brightness))
            {
                exposureMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.Whitebalance))
            {
                wbMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.Focus))
            {
                focusMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.Filter))
            {
                filterMenu.IsEnabled = true;
            }
        }

        /// <summary>
        /// Falls back to None when the host has supplied no callback.
        /// </summary>
        private MainCenterControl.ActionMenu ActionMenuType
        {
            get {
                MainCenterControl.ActionMenu type = MainCenterControl.ActionMenu.None;
                if (ActionMenuTypeDelegateFunction != null)
                {
                    type = ActionMenuTypeDelegateFunction();
                }

                return type;
            }
        }
        private void PostCaculationLocation()
        {
            PostCaculationLocationDelegateFunction?.Invoke();
        }
        /// <summary>
        /// Subscribes an empty SizeChanged handler; each call adds another subscription.
        /// </summary>
        private void CaculationLocation()
        {
            SizeChanged += delegate (object sender, SizeChangedEventArgs e)
            {
            };

        }

        private void exposureMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.Exposure);
        }
        private void cameraMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.Device);
        }

        private void wbMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.Whitebalance);
        }

        private void zoomMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.Zoom);
        }

        private void filterMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.Filter);
        }
        private void mirrorMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.RotateMirror);
        }
        private void resolutionMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.Resolution);
        }

        /// <summary>
        /// The item handlers call this directly with null arguments. The toggle callback's return
        /// value is ignored. Any visibility other than Collapsed, including Hidden, leads to
        /// Collapsed.
        /// </summary>
        public void menuBtn_Click(object sender, RoutedEventArgs e)
        {
            if (toogleSubMenu != null)
            {
                toogleSubMenu();
            }

            if (menuCanvas.Visibility == Visibility.Collapsed)
            {
                menuCanvas.Visibility = Visibility.Visible;
            }
            else
            {
                menuCanvas.Visibility = Visibility.Collapsed;
            }
        }

        private void focusMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.ManualFocus);
        }

        public void setLightStatus(bool isOn)
        {
            if (isOn)
            {
                lightMenu.Tag = "on";
                lightMenuImg.Source = img_led_on;
            }
            else
            {
                lightMenu.Tag = "off";
                lightMenuImg.Source = img_led_off;
            }
        }

        /// <summary>
        /// Any Tag other than the string "off" counts as on, so the click switches to off. Tag must
        /// be non-null or ToString throws. The icon is updated before the host is told.
        /// </summary>
        private void lightMenu_Click(object sender, RoutedEventArgs e)
        {
            if (lightMenu.Tag.ToString() == "off")
            {
                setLightStatus(true);
                setLightIsOn(true);
            }
            else
            {
                setLightStatus(false);
                setLightIsOn(false);
            }
        }

        private void gridMenu_Click(object sender, RoutedEventArgs e)
        {
            menuBtn_Click(null, null);
            toShowSubMenu(MainCenterControl.ActionMenu.ShowGrid);
        }

        /// <summary>
        /// Unlike the other items, this leaves the menu canvas as it is.
        /// </summary>
        private void freezeMenu_Click(object sender, RoutedEventArgs e)
        {
            toShowSubMenu(MainCenterControl.ActionMenu.Freeze);
        }
    }
}
