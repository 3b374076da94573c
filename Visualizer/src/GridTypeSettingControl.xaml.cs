/*
 * Lets the user pick a grid type from the radio buttons in listPanel, each identified by its Tag,
 * and reports the choice through changeGridType. Each instance gets its own GUID-based group name,
 * so a selection only affects that control's buttons. RadioButton_Checked records the Tag and
 * raises the callback on every check, while reApplyFilter resends the current choice on demand.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// GridTypeSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class GridTypeSettingControl : UserControl
    {
        public delegate void deleChangeGridType(string gridType);
        public deleChangeGridType changeGridType;

        /// <summary>
        /// Starts as "none" and then follows the Tag of the last checked button.
        /// </summary>
        private object currentGridType = "none";
        public GridTypeSettingControl()
        {
            InitializeComponent();
            string groupName = Guid.NewGuid().ToString();
            foreach (object obj in this.listPanel.Children)
            {
                if (obj is RadioButton) 
                {
                    (obj as RadioButton).GroupName = "grp_" + groupName;
                }
            }
        }

       

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.currentGridType = (sender as RadioButton).Tag;
            if (this.changeGridType != null)
            {
                string gridType = (sender as RadioButton).Tag.ToString();
                changeGridType(gridType);
            }
        }

        /// <summary>
        /// Resends the checked button's Tag and refreshes currentGridType. A child that is not a
        /// RadioButton throws, and the exception is caught, ending the loop silently.
        /// </summary>
        public void reApplyFilter()
        {
            try
            {
                for (int i = 0; i < this.listPanel.Children.Count; i++)
                {
                    if ((this.listPanel.Children[i] as RadioButton).IsChecked == true)
                    {
                        this.currentGridType = (this.listPanel.Children[i] as RadioButton).Tag;

                        string gridType = (this.listPanel.Children[i] as RadioButton).Tag.ToString();
                        if (this.changeGridType != null)
                        {
                            changeGridType(gridType);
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
