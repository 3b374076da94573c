/*
 * Toolbar of camera adjustment menu items that reports clicks to a host through the menuToolAction
 * delegate as action name strings, and lets the host choose which items are enabled. The enabled
 * set is driven in one of two ways. enableMenuList takes an explicit list of AdjustMenu values and
 * first disables everything. enableSupportMenu reads an ICCamera's capabilities and only switches
 * items on. toolBtn_Click works out which item was clicked by comparing the sender by reference.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomControlKit;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// MenuTool.xaml 的互動邏輯
    /// </summary>
    public partial class MenuTool : UserControl
    {
        /// <summary>
        /// Receives the action name of the clicked item, for example "Zoom" or "Freeze".
        /// </summary>
        public delegate void delegateMenuToolAction(string action);
        /// <summary>
        /// Must be assigned by the host before any item is clicked, because toolBtn_Click invokes
        /// it without a null check.
        /// </summary>
        public delegateMenuToolAction menuToolAction;

        public MenuTool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the whole enabled set: all eight adjust items are disabled first, then only
        /// those whose AdjustMenu value appears in menuList are enabled. An empty list therefore
        /// leaves every one disabled, and duplicate entries have no extra effect; a list of Zoom
        /// and Light enables just zoomMenu and lightMenu.
        /// </summary>
        public void enableMenuList(List<MainCenterControl.AdjustMenu> menuList)
        {
            zoomMenu.IsEnabled = false;
            mirrorMenu.IsEnabled = false;
            resolutionMenu.IsEnabled = false;
            exposureMenu.IsEnabled = false;
            wbMenu.IsEnabled = false;
            focusMenu.IsEnabled = false;
            filterMenu.IsEnabled = false;
            lightMenu.IsEnabled = false;

            if (menuList.Contains(MainCenterControl.AdjustMenu.Zoom))
            {
                zoomMenu.IsEnabled = true;
            }

            if (menuList.Contains(MainCenterControl.AdjustMenu.RotateMirror))
            {
                mirrorMenu.IsEnabled = true;
            }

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

            if (menuList.Contains(MainCenterControl.AdjustMenu.Light))
            {
                lightMenu.IsEnabled = true;
            }
        }

        public void disableAllMenu()
        {
            zoomMenu.IsEnabled = false;
            mirrorMenu.IsEnabled = false;
            resolutionMenu.IsEnabled = false;
            exposureMenu.IsEnabled = false;
            wbMenu.IsEnabled = false;
            focusMenu.IsEnabled = false;
            filterMenu.IsEnabled = false;
        }

        /// <summary>
        /// Only switches items on and never off, so items enabled earlier stay enabled. The
        /// rotate/mirror item needs both MIRROR and ROTATE, and the filter item follows the
        /// BRIGHTNESS capability.
        /// </summary>
        public void enableSupportMenu(ICCamera cam)
        {
            if ( cam.hasCapability(ICCamera.Capability.ZOOM) )
            {
                zoomMenu.IsEnabled = true;
            }

            if ( cam.hasCapability(ICCamera.Capability.MIRROR) &&
                 cam.hasCapability(ICCamera.Capability.ROTATE) )
            {
                mirrorMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.RESOLUTION))
            {
                resolutionMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.EXPOSURE))
            {
                exposureMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.WHITE_BALANCE))
            {
                wbMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.FOCUS))
            {
                focusMenu.IsEnabled = true;
            }

            if (cam.hasCapability(ICCamera.Capability.BRIGHTNESS))
            {
                filterMenu.IsEnabled = true;
            }
        }

        /// <summary>
        /// Passes a fixed action name per control, and most names equal the AdjustMenu member names
        /// used in enableMenuList. A sender that matches none of the controls raises no action.
        /// </summary>
        private void toolBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == DeviceButton)
            {
                menuToolAction("Device");
            }
            else if (sender == zoomMenu)
            {
                menuToolAction("Zoom");
            }
            else if (sender == mirrorMenu)
            {
                menuToolAction("RotateMirror");
            }
            else if (sender == resolutionMenu)
            {
                menuToolAction("Resolution");
            }
            else if (sender == exposureMenu)
            {
                menuToolAction("Exposure");
            }
            else if (sender == wbMenu)
            {
                menuToolAction("Whitebalance");
            }
            else if (sender == focusMenu)
            {
                menuToolAction("ManualFocus");
            }
            else if (sender == filterMenu)
            {
                menuToolAction("Filter");
            }
            else if (sender == gridMenu)
            {
                menuToolAction("Grid");
            }
            else if (sender == freezeMenu)
            {
                menuToolAction("Freeze");
            }

            // Tested outside the else-if chain, but sender is a single control, so each click
            // still raises at most one action.
            if (sender == lightMenu)
            {
                menuToolAction("Light");
            }
        }
    }
}
