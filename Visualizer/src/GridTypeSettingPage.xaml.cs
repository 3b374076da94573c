/*
 * Code-behind for a settings panel whose radio buttons, the children of listPanel, each carry a
 * Tag naming a grid mode. Checking a button records its Tag as the current filter and passes the
 * Tag text to the changeGridType delegate when one is set. applySetting picks a button from a
 * numeric camera setting, refreshFilterVisible hides buttons whose tags are not enabled, NextItem
 * moves the check to the next visible button with wraparound, and reApplyFilter resends the
 * checked button's tag. Child 0 is the fallback selection when a checked button gets hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace com.dormetro.windows.Visualizer
{
	public partial class GridTypeSettingPage : BaseSettingWindow
	{
        
        /// <summary>
        /// Listener for grid changes; null means nobody is told, and each call site checks for null
        /// first.
        /// </summary>
        public deleChangeGridType changeGridType;
        public delegate void deleChangeGridType(string gridType);

        /// <summary>
        /// The Tag object of the last checked button, or the text "none" before any button has been
        /// checked.
        /// </summary>
        object currentFilter = "none";

        public GridTypeSettingPage()
		{
			this.InitializeComponent();

            // A fresh GUID suffix gives this instance's buttons a group name no other instance
            // shares, so checks in one page never uncheck buttons in another.
            string groupName = Guid.NewGuid().ToString();

            foreach (var control in this.listPanel.Children)
            {
                if(control is RadioButton)
                {
                    (control as RadioButton).GroupName = "gridTypeGrp_" + groupName;
                }

            }
        }

        public void resetFilterVisible()
        {
            for (int i = 0; i < this.listPanel.Children.Count; i++)
            {
                if (this.listPanel.Children[i] is RadioButton)
                {
                    (this.listPanel.Children[i] as RadioButton).Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Requires a non-null list and a non-null Tag on every radio button. The "normal" tag
        /// stays visible whatever the list holds; any other tag not in the list is collapsed, and
        /// if that button was checked, child 0 becomes checked instead.
        /// </summary>
        public void refreshFilterVisible(List<string> enabledFilter)
        {

            resetFilterVisible();

            for (int i = 0; i < this.listPanel.Children.Count; i++)
            {
                if (this.listPanel.Children[i] is RadioButton)
                {
                    if((this.listPanel.Children[i] as RadioButton).Tag.ToString() == "normal")
                    {

                        (this.listPanel.Children[i] as RadioButton).Visibility = Visibility.Visible;

                    }
                    else if (!enabledFilter.Contains((this.listPanel.Children[i] as RadioButton).Tag.ToString()))
                    {
                        (this.listPanel.Children[i] as RadioButton).Visibility = Visibility.Collapsed;
                        if ((this.listPanel.Children[i] as RadioButton).IsChecked == true) { 
                            (this.listPanel.Children[i] as RadioButton).IsChecked = false;
                            (this.listPanel.Children[0] as RadioButton).IsChecked = true;
                        }
                    }
                }
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
            // Recorded before the null check so getFilter stays current even when no listener is
            // set.
            currentFilter = (sender as RadioButton).Tag;
            if (changeGridType != null)
            {
                string tag = (sender as RadioButton).Tag.ToString();
                changeGridType(tag);
            }
		}

		public void applySetting(Dictionary<string, string> cameraConfig)
		{
			try
			{
				// A missing key, non-numeric text or an index outside 0 to 6 leaves the selection
				// unchanged, because exceptions are swallowed and no branch matches; 0 to 6 select
				// the seven named items in the order tested below.
				int index = Int32.Parse(cameraConfig["gridMode_value"]);

				if (index == 0)
				{
					this.firstListItem.IsChecked = true;
				}
				else if (index == 1) {
					this.horizontalGridItem.IsChecked = true;
				}
				else if (index == 2) {
					this.verticalGridItem.IsChecked = true;
				}
				else if (index == 3) {
					this._3_3GridItem.IsChecked = true;
				}
				else if (index == 4) {
					this._4_4GridItem.IsChecked = true;
				}
				else if (index == 5) {
					this._8_8GridItem.IsChecked = true;
				}
				else if (index == 6) {
					this._16_16GridItem.IsChecked = true;
				}
			}
			catch (Exception ex)
			{ }
		}

        public object getFilter() {
            return currentFilter;
        }

        /// <summary>
        /// Assumes every child of listPanel is a RadioButton; any exception ends the method
        /// silently. Example with four children, child 3 checked and child 0 collapsed: delta 1
        /// reaches child 0, which is collapsed, and delta 2 reaches child 1, which becomes checked.
        /// </summary>
        public void NextItem()
        {
            try
            {

                for (int i = 0; i < this.listPanel.Children.Count; i++)
                {
                    if((this.listPanel.Children[i] as RadioButton).IsChecked == true)
                    {

                        int delta = 1;

                        while ((this.listPanel.Children[(i + delta) % this.listPanel.Children.Count] as RadioButton).Visibility == Visibility.Collapsed)
                        {
                            delta += 1;
                        }

                        // When every other button is collapsed, delta grows to the child count and
                        // the index wraps back to i, so the selection stays as it is.
                        if(i == ((i + delta) % this.listPanel.Children.Count))
                        {
                            return;
                        }

                        (this.listPanel.Children[(i + delta) % this.listPanel.Children.Count] as RadioButton).IsChecked = true;
                        (this.listPanel.Children[i] as RadioButton).IsChecked = false;

                        break;

                    }
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Calls the handler directly: currentFilter and the listener move to the first item's tag,
        /// but which button shows as checked does not change.
        /// </summary>
        public void resetFilterToNormal() {
            RadioButton_Checked(this.firstListItem, null);
        }

        /// <summary>
        /// Resends the checked button's tag, for example after a new changeGridType delegate has
        /// been attached, without changing the selection.
        /// </summary>
        public void reApplyFilter()
        {
            try
            {
                for (int i = 0; i < this.listPanel.Children.Count; i++)
                {

                    if ((this.listPanel.Children[i] as RadioButton).IsChecked == true)
                    {
    
                        currentFilter = (this.listPanel.Children[i] as RadioButton).Tag;
                        
                        string tag = (this.listPanel.Children[i] as RadioButton).Tag.ToString();
                        
                        if (changeGridType != null)
                        {
                            changeGridType(tag);
                        }

                        break;
                    }
                }
            }
            catch (Exception ex) { }
        }
	}
}
