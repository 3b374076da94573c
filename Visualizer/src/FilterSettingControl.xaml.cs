/*
 * Lets the user pick a video filter from the radio buttons in filterListPanel, each identified by
 * its Tag string, and reports the choice through the changeFilter delegate. RadioButton_Checked
 * records the current Tag and raises the callback. Checks made in code by refreshFilterVisible and
 * NextFilter go through that same handler, so the listener is notified of them too.
 * refreshFilterVisible hides filters that are not in an allowed list, and NextFilter cycles
 * through the buttons that are still visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// FilterSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class FilterSettingControl : UserControl
    {

        public delegate void deleChangeFilter(string filterType);
        public delegate void dele_backBtnClick();

        public deleChangeFilter changeFilter;
        public dele_backBtnClick backBtnClick;


        /// <summary>
        /// Holds the Tag object of the last button passed to RadioButton_Checked. It starts as
        /// "normal" before any button is checked, and getFilter returns it as it is.
        /// </summary>
        private object currentFilter ="normal";
        public FilterSettingControl()
        {
            InitializeComponent();
            // A fresh GUID per instance gives each control's buttons their own group, so checking
            // a filter in one instance does not uncheck buttons in another.
            string groupName = Guid.NewGuid().ToString();
            foreach (object obj in this.filterListPanel.Children)
            {
                if (obj is RadioButton)
                {
                    (obj as RadioButton).GroupName = "videoFilterGrp_" + groupName;
                }
            }
        }

        /// <summary>
        /// Makes every RadioButton in the panel visible again and leaves other child elements as
        /// they are.
        /// </summary>
        public void resetFilterVisible()
        {
            for (int i = 0; i < this.filterListPanel.Children.Count; i++)
            {
                if ((this.filterListPanel.Children[i] is RadioButton))
                {
                        (this.filterListPanel.Children[i] as RadioButton).Visibility =Visibility.Visible;

                }

            }

        }

        /// <summary>
        /// Shows only the buttons whose Tag is in enabledFilter, plus the button tagged "normal",
        /// which is never hidden. With an empty list, every other button is collapsed. If the
        /// checked button gets hidden, the panel's first child is checked instead, which raises
        /// RadioButton_Checked and so changeFilter.
        /// </summary>
        public void refreshFilterVisible(List<string> enabledFilter)
        {
            // Starting from all visible lets filters hidden by an earlier call come back once they
            // are enabled again.
            resetFilterVisible();
            for (int i = 0; i < this.filterListPanel.Children.Count; i++)
            {
                if ((this.filterListPanel.Children[i] is RadioButton))
                {
                    if ((this.filterListPanel.Children[i] as RadioButton).Tag.ToString() == "normal")
                    {
                        (this.filterListPanel.Children[i] as RadioButton).Visibility = Visibility.Visible;
                        continue;
                    }


                    if (!enabledFilter.Contains((this.filterListPanel.Children[i] as RadioButton).Tag.ToString()))
                    {
                        (this.filterListPanel.Children[i] as RadioButton).Visibility = Visibility.Collapsed;
                        if ((this.filterListPanel.Children[i] as RadioButton).IsChecked == true)
                        {
                            (this.filterListPanel.Children[i] as RadioButton).IsChecked = false;
                            (this.filterListPanel.Children[0] as RadioButton).IsChecked = true;
                        }
                    }



                }

            }

        }




        /// <summary>
        /// Shared Checked handler for all filter buttons. resetFilterToNormal also calls it
        /// directly, with a null event argument.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
             this.currentFilter =  (sender as RadioButton).Tag;
             string filterName = (sender as RadioButton).Tag.ToString();
            if (this.changeFilter != null)
            {
                this.changeFilter(filterName);
            }
        }




        public object getFilter()
        {
            return this.currentFilter;
        }

        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.backBtnClick != null)
            {
                this.backBtnClick();
            }

        }

        /// <summary>
        /// Moves the selection to the next visible button after the checked one, wrapping from the
        /// last child to the first. Example with four children, child 3 checked and child 0
        /// collapsed: j=1 gives index 0, which is collapsed, so j=2 gives index 1, which gets
        /// checked.
        /// </summary>
        public void NextFilter() {

            // Any exception, for instance from a child that is not a RadioButton, is caught and
            // ignored, leaving the selection as far as it got.
            try
            {
                
                for (int i = 0; i < this.filterListPanel.Children.Count; i++)
                {
                    if ((this.filterListPanel.Children[i] as RadioButton).IsChecked == true)
                    {
                        int j = 1;
                        for (; (this.filterListPanel.Children[(i + j) % this.filterListPanel.Children.Count] as RadioButton).Visibility == Visibility.Collapsed;)
                        {
                            j++;
                        }

                        // The search came back to the checked button itself, so it is the only
                        // visible one and nothing changes.
                        if (i == ((i+j) %this.filterListPanel.Children.Count))
                        {
                            return;
                        }
                            
                        (this.filterListPanel.Children[(i + j) % this.filterListPanel.Children.Count] as RadioButton).IsChecked = true;


                        (this.filterListPanel.Children[i] as RadioButton).IsChecked = false;

                        break;
                    }
                }

            }
            catch (Exception ex) {

            }
        }

        



        /// <summary>
        /// Runs the handler with normalFilter as sender, so currentFilter takes its Tag and
        /// changeFilter fires, but no button's IsChecked changes.
        /// </summary>
        public void resetFilterToNormal()
        {
            this.RadioButton_Checked(this.normalFilter, null);
        }



        
        /// <summary>
        /// Sends the checked button's Tag to changeFilter again and refreshes currentFilter, so the
        /// listener can reapply the filter without the selection changing. If no button is checked,
        /// nothing is sent.
        /// </summary>
        public void reApplyFilter() {
            try
            {
                for (int i = 0; i < this.filterListPanel.Children.Count; i++)
                {
                    if ((this.filterListPanel.Children[i] as RadioButton).IsChecked == true)
                    {
                        this.currentFilter = (this.filterListPanel.Children[i] as RadioButton).Tag;

                        string filterType = (this.filterListPanel.Children[i] as RadioButton).Tag.ToString();
                        if (this.changeFilter != null)
                        {
                            changeFilter(filterType);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

            }



        }
    }
}
