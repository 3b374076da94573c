/*
 * Shows a panel of switch-style check boxes for choosing which colour filters a camera should
 * apply. The camera comes from a delegate the caller supplies. setFilterItemList builds one box
 * per filter type, and RefreshCustomFilters later re-labels and re-checks those same boxes by
 * position from the camera's lists. That refresh runs either when PostControlAdvancedInterface is
 * called while the control is visible, or when a FilterListChanged notification names the same
 * camera. The update button turns the checked boxes back into filter types by matching their
 * labels and hands that list to the confirmUpdateFilterSwitch delegate, and ReleaseCustomFilter
 * stops the notification handling.
 */
namespace com.dormetro.windows.Visualizer {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using com.dormetro.windows.CameraKit;
    using com.dormetro.windows.ToolKit;
	using com.dormetro.windows.CustomControlKit;
	using Ookii.Dialogs.Wpf;

    public partial class DeviceCustomFilterSwitch : ICDialogUserControl {

        public delegate ICCamera ActionDeviceDelegate();
        /// <summary>
        /// Supplies the camera this control works on; it is asked anew every time ActionCamera is
        /// read.
        /// </summary>
        public ActionDeviceDelegate ActionDeviceDelegateFunction;
        /// <summary>
        /// Yields null when no delegate is assigned. Each read invokes the delegate again, so a
        /// method that reads ActionCamera several times asks for the camera several times.
        /// </summary>
        private ICCamera ActionCamera { get {
                ICCamera script_returnvalue = null;
                if (ActionDeviceDelegateFunction != null) {
                    script_returnvalue = ActionDeviceDelegateFunction.Invoke();
                }
                return script_returnvalue;
            } }
        public delegate void HiddenMenuDelegate(Boolean isLockTitle = false);
        public delegate void PostMessageDelegate(Boolean isShow, MainCenterControl.MessageType type, String message);

        public DeviceCustomFilterSwitch() {
			this.InitializeComponent();
		}
        // Set CustomFilter
        public void setFilterItemList(List<ICCamera.FilterType> filterTypes, List<ICCamera.FilterType> enabledFilters) {
            // Rebuilds the panel from scratch: existing boxes are removed, then one box is added
            // per entry of filterTypes in the same order. Box i therefore stands for
            // filterTypes[i], which is the ordering RefreshCustomFilters relies on, and duplicate
            // entries give duplicate boxes.
            CustomFiltersStackPanel.Children.Clear();
            for (int i = 0; i < filterTypes.Count; i++) {
                CheckBox customFilterItemCheckBox = new CheckBox() {
                    Style = this.FindResource("SwitchBoxColorCheckBoxStyle") as Style,
                    Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFFFF"),
                    Margin = new Thickness(0, 3, 0, 3)
                };
                // Each of these nine filter types gets its value in Tag and a localized label from
                // the application resources; a type outside them gets a box with no label and no
                // tag.
                if (filterTypes[i] == ICCamera.FilterType.BLACK_WHITE) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_BlackWhite"].ToString();
                }else if (filterTypes[i] == ICCamera.FilterType.INVERTED_BLACK_WHITE) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_InvertedBlackWhite"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.RED_ON_BLACK) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_RedOnBlack"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.YELLOW_ON_BLACK) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_YellowOnBlack"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.YELLOW_ON_BLUE) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_YellowOnBlue"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.WHITE_ON_BLUE) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_WhiteOnBlue"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.INVERTED_COLOR) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_InvertedColor"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.GRAYSCALE) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_Grayscale"].ToString();
                }
                else if (filterTypes[i] == ICCamera.FilterType.SEPIA) {
                    customFilterItemCheckBox.Tag = filterTypes[i];
                    customFilterItemCheckBox.Content = Application.Current.Resources["lang_Sepia"].ToString();
                }
                // A box starts checked only when its type appears in enabledFilters. For example,
                // filterTypes [GRAYSCALE, SEPIA] with enabledFilters [SEPIA] gives an unchecked
                // Grayscale box followed by a checked Sepia box.
                if (enabledFilters.Contains(filterTypes[i])) {
                    customFilterItemCheckBox.IsChecked = true;
                }
                else {
                    customFilterItemCheckBox.IsChecked = false;
                }
                CustomFiltersStackPanel.Children.Add(customFilterItemCheckBox);
            }
        }
        /// <summary>
        /// Notification handler whose work is queued on the control's dispatcher at Background
        /// priority, so the check boxes are only touched on the UI thread. It refreshes only for
        /// FilterListChanged carrying a Hashtable whose Camera entry is the camera the delegate
        /// currently returns; notifications about other cameras are ignored.
        /// </summary>
        void ReceiveDeviceValueChanged(string notificationName, Object sender, Object userInfo) {
            Hashtable data;
            if (userInfo != null) {
                data = userInfo as Hashtable;
                Dispatcher.InvokeAsync(
                    () => {
                        // The camera comparison runs inside the queued action, so it uses
                        // whichever camera is current when the action executes, not when the
                        // notification arrived.
                        if (data.ContainsKey("Camera") && ActionCamera == (data["Camera"] as ICCamera)) {
                            if (notificationName == "FilterListChanged") {
                                RefreshCustomFilters();
                            }
                        }
                    }, System.Windows.Threading.DispatcherPriority.Background
                );
            }
        }
        public void RefreshCustomFilters() {
            // Updates the existing boxes in place instead of rebuilding them. Nothing changes
            // unless a camera exists and reports the CUSTOM_FILTER capability.
            if (ActionCamera != null && ActionCamera.hasCapability(ICCamera.Capability.CUSTOM_FILTER)) { 
                // Nothing changes unless the camera offers exactly as many custom filters as there
                // are boxes, so a filter list of a different size needs a fresh setFilterItemList
                // call.
                if (CustomFiltersStackPanel.Children.Count == ActionCamera.supportedCustomFilters.Count) {
                    List<ICCamera.FilterType> customFilters = ActionCamera.supportedCustomFilters;
                    List<ICCamera.FilterType> deviceFilters = ActionCamera.supportedDeviceFilters;
                    // Matching is positional: box i is taken to stand for
                    // supportedCustomFilters[i], and Tag is left as it was. A box is checked when
                    // its type is in supportedDeviceFilters. For example, custom [GRAYSCALE,
                    // SEPIA] with device [GRAYSCALE] checks the first box and clears the second.
                    for (int i = 0; i < customFilters.Count; i++) {
                        if (customFilters[i] == ICCamera.FilterType.BLACK_WHITE) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_BlackWhite"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.BLACK_WHITE);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.INVERTED_BLACK_WHITE) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_InvertedBlackWhite"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.INVERTED_BLACK_WHITE);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.RED_ON_BLACK) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_RedOnBlack"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.RED_ON_BLACK);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.YELLOW_ON_BLACK) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_YellowOnBlack"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.YELLOW_ON_BLACK);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.YELLOW_ON_BLUE) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_YellowOnBlue"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.YELLOW_ON_BLUE);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.WHITE_ON_BLUE) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_WhiteOnBlue"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.WHITE_ON_BLUE);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.INVERTED_COLOR) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_InvertedColor"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.INVERTED_COLOR);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.GRAYSCALE) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_Grayscale"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.GRAYSCALE);
                        }
                        else if (customFilters[i] == ICCamera.FilterType.SEPIA) {
                            (CustomFiltersStackPanel.Children[i] as CheckBox).Content = Application.Current.Resources["lang_Sepia"].ToString();
                            (CustomFiltersStackPanel.Children[i] as CheckBox).IsChecked = deviceFilters.Contains(ICCamera.FilterType.SEPIA);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects the checked boxes, in panel order, into a list of filter types and passes it to
        /// confirmUpdateFilterSwitch. Unchecked boxes contribute nothing, so an empty list is
        /// passed when none are checked.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e) {
            List < ICCamera.FilterType> toEnableFilterList = new List<ICCamera.FilterType>();
            for (int i = 0; i < CustomFiltersStackPanel.Children.Count; i++) {
                var item = CustomFiltersStackPanel.Children[i] as CheckBox;
                // IsChecked is read through Value, which expects every box to hold true or false;
                // both setFilterItemList and RefreshCustomFilters always assign one of those.
                if (item.IsChecked.Value) {
                    // The filter type is recovered by comparing the box label with the current
                    // localized resource strings rather than by reading Tag. A checked box whose
                    // label matches none of these strings adds no entry.
                    if (item.Content.ToString() == Application.Current.Resources["lang_BlackWhite"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.BLACK_WHITE);
                    }else if (item.Content.ToString() == Application.Current.Resources["lang_InvertedBlackWhite"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.INVERTED_BLACK_WHITE);
                    }else if (item.Content.ToString() == Application.Current.Resources["lang_RedOnBlack"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.RED_ON_BLACK);
                    }
                    else if (item.Content.ToString() == Application.Current.Resources["lang_YellowOnBlack"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.YELLOW_ON_BLACK);
                    }
                    else if (item.Content.ToString() == Application.Current.Resources["lang_YellowOnBlue"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.YELLOW_ON_BLUE);
                    }
                    else if (item.Content.ToString() == Application.Current.Resources["lang_WhiteOnBlue"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.WHITE_ON_BLUE);
                    }
                    else if (item.Content.ToString() == Application.Current.Resources["lang_InvertedColor"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.INVERTED_COLOR);
                    }
                    else if (item.Content.ToString() == Application.Current.Resources["lang_Grayscale"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.GRAYSCALE);
                    }
                    else if (item.Content.ToString() == Application.Current.Resources["lang_Sepia"].ToString()) {
                        toEnableFilterList.Add(ICCamera.FilterType.SEPIA);
                    }
                }
            }
            confirmUpdateFilterSwitch(toEnableFilterList);
        }

        /// <summary>
        /// Called with this control as the argument when PostControlAdvancedInterface runs while
        /// the control is visible.
        /// </summary>
        public PostControlAdvancedInterfaceDelegate PostControlAdvancedInterfaceDelegateFunction;
        public delegate void PostControlAdvancedInterfaceDelegate(object sender);

        public delegate void delegateConfirmUpdateFilterSwitch(List<ICCamera.FilterType> toEnableFilterList);
        /// <summary>
        /// Receives the filter types chosen with the update button; this control does not apply
        /// them to the camera itself.
        /// </summary>
        public delegateConfirmUpdateFilterSwitch confirmUpdateFilterSwitch;

        public void PostControlAdvancedInterface() {
            // Does nothing unless the control is visible and the delegate is set. The refresh runs
            // after the delegate returns, so the boxes show the camera's state as of that moment.
            if (this.Visibility == Visibility.Visible) {
                if (PostControlAdvancedInterfaceDelegateFunction != null) {
                    PostControlAdvancedInterfaceDelegateFunction.Invoke(this);
                    // Refresh Filters
                    RefreshCustomFilters();
                }
            }
        }

        public void ReleaseCustomFilter() {
            // Detaches ReceiveDeviceValueChanged from FilterListChanged notifications on the
            // default center, so later filter-list changes no longer refresh this control.
            NSNotificationCenter.defaultCenter.removeNotificationObserver("FilterListChanged", ReceiveDeviceValueChanged);
        }
    }
}
