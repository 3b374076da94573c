using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// QuickMenu.xaml 的互動邏輯: focus / zoom / rotate / keystone buttons and the mirror toggles of RotateMirrorSettingPage
    /// </summary>
    public partial class QuickMenu : UserControl
    {
        public delegate bool deleBtnClick(string btnName);
        public deleBtnClick btnClick;

        public QuickMenu()
        {
            InitializeComponent();
        }

        private void focus_Click(object sender, RoutedEventArgs e)
        {
            // btnClick is called without a null check, so the owner must set it before any button
            // can be clicked.
            btnClick("focus");
        }

        public void zoom_Click(object sender, RoutedEventArgs e)
        {
            btnClick("zoom");
        }

        public void rotate_Click(object sender, RoutedEventArgs e)
        {
            btnClick("rotate");
        }

        public void keystone_Click(object sender, RoutedEventArgs e)
        {
            btnClick("keystone");
        }

        private void VerticalButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the vertical flag flips ("off" becomes true) and the horizontal one is kept.
            // The Tag strings are the only stored mirror state.
            setMirror(horizontalImg.Tag.ToString() == "on", verticalImg.Tag.ToString() == "off");
            btnClick("mirror_v");
        }

        private void HorizontalButton_Click(object sender, RoutedEventArgs e)
        {
            setMirror(horizontalImg.Tag.ToString() == "off", verticalImg.Tag.ToString() == "on");
            btnClick("mirror_h");
        }

        private void setMirror(bool isHorizontal, bool isVertical)
        {
            // Tag and IsAction are always set together, so the two never disagree.
            horizontalImg.Tag = isHorizontal ? "on" : "off";
            horizontalImg.IsAction = isHorizontal;
            verticalImg.Tag = isVertical ? "on" : "off";
            verticalImg.IsAction = isVertical;
        }

        /// <summary>
        /// 0 none, 1 vertical, 2 horizontal, 3 both (MainCenterControl.MirrorType)
        /// </summary>
        public int getMirrorType()
        {
            if (horizontalImg.Tag.ToString() == "off" && verticalImg.Tag.ToString() == "off")
            {
                return 0;
            }
            else if (horizontalImg.Tag.ToString() == "off" && verticalImg.Tag.ToString() == "on")
            {
                return 1;
            }
            else if (horizontalImg.Tag.ToString() == "on" && verticalImg.Tag.ToString() == "off")
            {
                return 2;
            }
            else if (horizontalImg.Tag.ToString() == "on" && verticalImg.Tag.ToString() == "on")
            {
                return 3;
            }
            // Reached only when a Tag is neither "on" nor "off".
            return 0;
        }

        public void resetFlip()
        {
            setMirror(false, false);
            // Both flags may change here, yet "mirror_h" is what gets reported, as in
            // applySetting.
            btnClick("mirror_h");
        }

        /// <summary>
        /// 套用裝置上次設定的鏡像 (mirror_type as getMirrorType gives it)
        /// </summary>
        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            try
            {
                // A missing key or a non-number is swallowed, leaving the mirror and the callback
                // untouched. Example: 3 turns both on; values outside 0-3 turn both off.
                int mirrorType = int.Parse(cameraConfig["mirror_type"]);
                setMirror(mirrorType == 2 || mirrorType == 3, mirrorType == 1 || mirrorType == 3);
                btnClick("mirror_h");
            }
            catch (Exception)
            {
            }
        }
    }
}
