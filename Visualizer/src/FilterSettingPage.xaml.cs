/*
 * Keeps a panel of radio buttons, one per video filter identified by its Tag, and reports the
 * selected filter's Tag string through the changeFilter delegate. RadioButton_Checked records the
 * Tag in currentFilter and notifies the listener. refreshFilterVisible hides filters missing from
 * an enabled list and moves a hidden selection to the first child. NextFilter cycles the selection
 * to the next visible button, and reApplyFilter re-sends the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// FilterSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class FilterSettingPage : BaseSettingWindow
    {
#region delegator
        public deleChangeFilter changeFilter;
        public delegate void deleChangeFilter(String filterType);

#endregion
        /// <summary>
        /// Holds the Tag of the last reported filter; it is "normal" until a button is checked, and
        /// getFilter returns it.
        /// </summary>
        object currentFilter = "normal";
        public FilterSettingPage()
        {
            InitializeComponent();
            // A fresh GUID in the group name makes the buttons mutually exclusive only within this
            // page instance, so another instance of the page cannot uncheck them.
            string uniqueGroupString = Guid.NewGuid().ToString();
            foreach(Object obj in filterListPanel.Children)
            {
                if(obj is RadioButton)
                {
                    (obj as RadioButton).GroupName = "videoFilterGrp_" + uniqueGroupString;
                }
            }
        }

        public void resetFilterVisible()
        {
            for (int i = 0; i < filterListPanel.Children.Count;  i++)
            {
                if((filterListPanel.Children[i] as Object) is RadioButton)
                {
                    ((filterListPanel.Children[i] as Object) as RadioButton).Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public void refreshFilterVisible(List<string> enabledFilter)
        {
            // Every button is made visible first, so filters hidden by an earlier call come back
            // if they are now enabled.
            this.resetFilterVisible();
            for (int index = 0; index < filterListPanel.Children.Count; index++) 
            {
                if ((filterListPanel.Children[index] as Object) is RadioButton)
                {
                    // The button tagged "normal" stays visible whatever enabledFilter holds, so at
                    // least one filter remains selectable even with an empty list.
                    if (((filterListPanel.Children[index] as Object) as RadioButton).Tag.ToString() == "normal")
                    {
                        ((filterListPanel.Children[index] as Object) as RadioButton).Visibility = System.Windows.Visibility.Visible;
                        continue;
                    }
                    if (!enabledFilter.Contains(((filterListPanel.Children[index] as Object) as RadioButton).Tag.ToString())) 
                    {
                        ((filterListPanel.Children[index] as Object) as RadioButton).Visibility = System.Windows.Visibility.Collapsed;
                        // A checked button that becomes hidden loses its selection to child 0, so
                        // a hidden filter never stays selected.
                        if (((filterListPanel.Children[index] as Object) as RadioButton).IsChecked == true)
                        {
                            ((filterListPanel.Children[index] as Object) as RadioButton).IsChecked = false;
                            ((filterListPanel.Children[0] as Object) as RadioButton).IsChecked = true;
                        }
                    }
                }
            }

        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Only the Tag is stored; callers receive its string form through changeFilter.
            currentFilter = (sender as RadioButton).Tag;
            string a = (sender as RadioButton).Tag.ToString();
            if (changeFilter != null)
            {
                changeFilter(a);
            }
        }

        public object getFilter()
        {
            return currentFilter;
        }

        public void NextFilter()
        {
            try {
                for (int i = 0; i < filterListPanel.Children.Count; i++)
                {
                    if ((filterListPanel.Children[i] as Object as RadioButton).IsChecked == true)
                    {
                        int next = 1;
                        // Walks forward with wraparound past collapsed buttons; with 5 children
                        // and index 3 checked, next=1 gives 4, and if 4 is collapsed, next=2 wraps
                        // to 0.
                        while ((filterListPanel.Children[(i + next) % filterListPanel.Children.Count] as Object as RadioButton).Visibility == Visibility.Collapsed)
                        {
                            next++;
                        }
                        // Landing back on the checked index means no other visible button exists,
                        // so the selection is left unchanged.
                        if (i == (i + next) % filterListPanel.Children.Count)
                        {
                            return;
                        }
                        (filterListPanel.Children[(i + next) % filterListPanel.Children.Count] as Object as RadioButton).IsChecked = true;
                        (filterListPanel.Children[i] as Object as RadioButton).IsChecked = false;

                        break;
                    }

                }

            } catch(Exception ex)
            {
            }

        }

        public void resetFilterToNormal()
        {
            // Calls the handler directly with normalFilter, so currentFilter and the listener get
            // its Tag without the button's IsChecked being changed.
            RadioButton_Checked(normalFilter, null);
        }
        public void reApplyFilter()
        {
            try
            {
                // Finds the checked button and reports its Tag again, updating currentFilter,
                // without changing which button is selected.
                for (int i = 0; i < filterListPanel.Children.Count; i++)
                {
                    if ((filterListPanel.Children[i] as Object as RadioButton).IsChecked == true)
                    {
                        currentFilter = (filterListPanel.Children[i] as Object as RadioButton).Tag;
                        string a = (filterListPanel.Children[i] as Object as RadioButton).Tag.ToString();
                        if (changeFilter != null)
                        {
                            changeFilter(a);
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
