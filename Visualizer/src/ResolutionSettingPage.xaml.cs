/*
 * Runs a settings window where the user picks a camera resolution and a display aspect ratio, and
 * reports each choice through two delegates the owner assigns. The caller first passes the
 * camera's supported formats to setResolutionListContent, which sorts them and builds one radio
 * button per distinct resolution string. Then setDefaultResolution, setResolutionIndex,
 * setResolution or applySetting checks one of those buttons. Checking a resolution button calls
 * changeResolution unless setResolution has cleared isRealAction. Ratio buttons in RatioStackPanel
 * report their Tag through changeDisplayRatio.
 */
using com.dormetro.windows.CameraKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.Visualizer;

namespace com.dormetro.windows.Visualizer
{
    public partial class ResolutionSettingPage : BaseSettingWindow
    {
        /// <summary>
        /// Neither delegate is null-checked before it is invoked, so the owner must assign both
        /// before any button can be checked.
        /// </summary>
        public delegateChangeResolution changeResolution;
        public delegateChangeDisplayRatio changeDisplayRatio;
        public delegate void delegateChangeDisplayRatio(object targetDisplayRatio);
        public delegate void delegateChangeResolution(object targetResolution);

        /// <summary>
        /// Tag of the last resolution reported or silently set. Both sides of the != test in
        /// RadioButton_Checked are typed object, so that test compares references.
        /// </summary>
        private Object currentResolution = null;
        /// <summary>
        /// Cleared only inside setResolution, so a programmatic check there updates state without
        /// calling changeResolution.
        /// </summary>
        private bool isRealAction = true;

        
        public ResolutionSettingPage()
        {
            InitializeComponent();
            
            // ========== RadioButton group name ==========
            
            String groupName_identify = Guid.NewGuid().ToString();

            // A fresh GUID suffix per instance gives each page its own ratio group, so two open
            // pages do not uncheck each other's buttons.
            for (int i = 0; i < RatioStackPanel.Children.Count; i++)
            {
                // Every child must be a RadioButton; any other child becomes null here and the
                // next line throws.
                RadioButton ratioRadioButton = RatioStackPanel.Children[i] as RadioButton;
                ratioRadioButton.GroupName = "ratioGrp_" + groupName_identify;
            }

        }

        private void RatioRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            String targetDisplayRatio = (sender as RadioButton).Tag.ToString();
            changeDisplayRatio(targetDisplayRatio);
        }

        public void setResolutionListContent(List<Dictionary<ICCamera.FormatKey, Object>> supportFormats)
        {
            
            // Sorts the caller's list in place, largest pixel area first because y is compared to
            // x, with ties broken by ascending PixelFormat. For example, 1920x1080 (2,073,600
            // pixels) comes before 1280x720 (921,600).
            supportFormats.Sort((Dictionary<ICCamera.FormatKey, Object> x, Dictionary<ICCamera.FormatKey, Object> y) =>
            {
                int compareResult = (Convert.ToInt32(y[ICCamera.FormatKey.Width]) * Convert.ToInt32(y[ICCamera.FormatKey.Height])).CompareTo(Convert.ToInt32(x[ICCamera.FormatKey.Width]) * Convert.ToInt32(x[ICCamera.FormatKey.Height]));
                if (compareResult == 0)
                {
                    return Convert.ToInt32(x[ICCamera.FormatKey.PixelFormat]).CompareTo(Convert.ToInt32(y[ICCamera.FormatKey.PixelFormat]));
                }
                return compareResult;
            });
            
            
            // Formats without a ResolutionStr are dropped, and Distinct collapses formats that
            // differ only in pixel format into one entry per resolution string.
            List<Object> supportedResolution = supportFormats.Where(dict => dict.ContainsKey(ICCamera.FormatKey.ResolutionStr)).Select(dict => dict[ICCamera.FormatKey.ResolutionStr]).Distinct().ToList<object>();
            

            // ========== add supported resolution list to resolution setting panel ==========

            resolutionStackPanel.Children.Clear();
            
            // A new GUID on every rebuild puts the new buttons in a group of their own.
            String groupName_identify = Guid.NewGuid().ToString();
            
            for (int i = 0; i < supportedResolution.Count; i++)
            {
                RadioButton btn = new RadioButton();
                btn.GroupName = "resolutionGrp_" + groupName_identify;
                btn.Content = supportedResolution[i].ToString();
                // FindResource throws if the application does not define this style.
                btn.Style = (Style)Application.Current.FindResource("myCheck_RadioButton");
                btn.Checked += RadioButton_Checked;
                // Tag carries the same text as Content, and Tag is the value passed on to
                // changeResolution.
                btn.Tag = supportedResolution[i].ToString();

                resolutionStackPanel.Children.Add(btn);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

            // Does nothing while setResolution is running, or when the checked Tag is the same
            // object as currentResolution.
            if (isRealAction && currentResolution != (sender as RadioButton).Tag)
            {
                currentResolution = (sender as RadioButton).Tag;

                changeResolution((sender as RadioButton).Tag.ToString());
                
                // Sends "autoRatio" after the resolution change, but only while the freeform ratio
                // is checked.
                if (FreeformRadioButton.IsChecked == true)
                    changeDisplayRatio("autoRatio");
            }
        }

        public void setResolutionIndex(int index)
        {
            // An index past the end falls back to the first button. For example, index 5 with
            // three buttons checks button 0.
            if(index>= resolutionStackPanel.Children.Count)
            {
                index = 0;
            }
            (resolutionStackPanel.Children[index] as RadioButton).IsChecked = true;
        }

        /// <summary>
        /// Tries an exact Content match first. Next it checks the buttons in list order for
        /// "x1080", "x720" or "640x480", and the first button matching any of them wins. Failing
        /// all that, it checks the last, smallest button. For example, with no default and
        /// 3840x2160, 1280x720, 640x480, it checks 1280x720. Any exception, such as on an empty
        /// panel, is swallowed.
        /// </summary>
        public void setDefaultResolution(String defaultResolution="")
        {
            
            try
            {
               
                if (defaultResolution.Length > 0)
                {
                    for (int i = 0; i < resolutionStackPanel.Children.Count; i++)
                    {
                        if (((resolutionStackPanel.Children[i] as RadioButton).Content as String).Equals(defaultResolution))
                        {
                            (resolutionStackPanel.Children[i] as RadioButton).IsChecked = true;
                            return;
                        }
                    }
                }

                for (int i = 0; i < resolutionStackPanel.Children.Count; i++)
                {
                    //find 1080
                    if (((resolutionStackPanel.Children[i] as RadioButton).Content as String).Contains("x1080"))
                    {
                        (resolutionStackPanel.Children[i] as RadioButton).IsChecked = true;
                        return;
                    }

                    //find 720
                    if (((resolutionStackPanel.Children[i] as RadioButton).Content as String).Contains("x720"))
                    {
                        (resolutionStackPanel.Children[i] as RadioButton).IsChecked = true;
                        return;
                    }

                    //find 0640x0480
                    if (((resolutionStackPanel.Children[i] as RadioButton).Content as String).Contains("640x480"))
                    {
                        (resolutionStackPanel.Children[i] as RadioButton).IsChecked = true;
                        return;
                    }
                }

                (resolutionStackPanel.Children[resolutionStackPanel.Children.Count - 1] as RadioButton).IsChecked = true;
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Matches by substring, so "720" selects the first button containing it, for example
        /// "1280x720". It stores that button's Tag without firing any callback.
        /// </summary>
        public void setResolution(String resolutionStr)
        {
            isRealAction = false;
            try
            {
                for (int i = 0; i < resolutionStackPanel.Children.Count; i++)
                {
                    if (((resolutionStackPanel.Children[i] as RadioButton).Content as String).IndexOf(resolutionStr) >= 0)
                    {
                        (resolutionStackPanel.Children[i] as RadioButton).IsChecked = true;
                        currentResolution = (resolutionStackPanel.Children[i] as RadioButton).Tag;
                        break;
                    }
                }
            }
            catch (Exception ex)
            { }
            // Restored after the try/catch, so a swallowed exception still re-enables user-driven
            // callbacks.
            isRealAction = true;
        }

        /// <summary>
        /// Sends the checked button's Tag again whatever currentResolution holds. Does nothing when
        /// no button is checked.
        /// </summary>
        public void redo_again_checked()
        {
            foreach (RadioButton rb in resolutionStackPanel.Children)
            {
                if (rb.IsChecked == true)
                {
                    changeResolution(rb.Tag.ToString());
                    return;
                }
            }
        }

        public Object getResolution()
        {
            return currentResolution;
        }

        
        /// <summary>
        /// Routing Click through the Checked handler makes a click on an already-checked ratio
        /// button report its Tag again, since Checked does not fire for a button that is already
        /// checked.
        /// </summary>
        private void AutoRatioRadioButton_Click(object sender, RoutedEventArgs e)
        {
            RatioRadioButton_Checked(sender, null);
        }

        public void setDefaultRatio()
        {
            FreeformRadioButton.IsChecked = true;
            // Reports "freeRatio" explicitly, so the owner is told even if the button was already
            // checked.
            changeDisplayRatio("freeRatio");
        }

        /// <summary>
        /// An unrecognised key leaves the current ratio selection unchanged.
        /// </summary>
        public void setRatio(String ratioType)
        {
            if (ratioType == "freeRatio")
            {
                FreeformRadioButton.IsChecked = true;
            }
            else if (ratioType == "squareRatio")
            {
                SquareRadioButton.IsChecked = true;
            }
            else if (ratioType == "3_2_Ratio")
            {
                ThreeToTwoRadioButton.IsChecked = true;
            }
            else if (ratioType == "4_3_Ratio")
            {
                FourToThreeRadioButton.IsChecked = true;
            }
            else if (ratioType == "16_9_Ratio")
            {
                SixteenToNineRadioButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Returns an empty string when no ratio button is checked. The keys it returns are the
        /// same ones setRatio accepts.
        /// </summary>
        public String getRatio()
        {
            if (FreeformRadioButton.IsChecked == true)
            {
                return "freeRatio";
            }
            else if (SquareRadioButton.IsChecked == true)
            {
                return "squareRatio";
            }
            else if (ThreeToTwoRadioButton.IsChecked == true)
            {
                return "3_2_Ratio";
            }
            else if (FourToThreeRadioButton.IsChecked == true)
            {
                return "4_3_Ratio";
            }
            else if (SixteenToNineRadioButton.IsChecked == true)
            {
                return "16_9_Ratio";
            }
            return "";
        }
        
        /// <summary>
        /// Unlike setResolution, this keeps isRealAction true, so checking a button here calls
        /// changeResolution. The match is by substring.
        /// </summary>
        public void applySetting(Dictionary<String, String> cameraConfig)
        {
            try
            {
                Boolean isFind = false;
                for (int i = 0; i < resolutionStackPanel.Children.Count; i++)
                {
                    // A missing "resolution" key throws KeyNotFoundException, and the catch below
                    // swallows it.
                    if (((resolutionStackPanel.Children[i] as RadioButton).Content as String).IndexOf(cameraConfig["resolution"]) >= 0)
                    {
                        (resolutionStackPanel.Children[i] as RadioButton).IsChecked = true;
                        isFind = true;
                        break;
                    }
                }

                // With no match it falls back to the first button, which is the largest resolution
                // after sorting.
                if (!isFind)
                {
                    (resolutionStackPanel.Children[0] as RadioButton).IsChecked = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Disables the whole ratio panel, so the user cannot change the ratio while the resolution
        /// list stays usable.
        /// </summary>
        public void setRatioPanelEnable(Boolean isEnable)
        {
            RatioStackPanel.IsEnabled = isEnable;
        }
    }
}
