using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer.MainWindowController
{
    /// <summary>
    /// Interaction logic for IDocCamListItem.xaml
    /// </summary>
    public partial class IDocCamListItem : UserControl
    {
        public delegate void deleUnpairIDocCam(string ID);
        /// <summary>
        /// Assigning with = replaces any handler set earlier.
        /// </summary>
        public deleUnpairIDocCam unpairIDocCam = null;

        private string m_name = "";
        private string m_id = "";

        public IDocCamListItem()
        {
            InitializeComponent();
        }

        ///<summary>
        /// Init the instance
        /// <param name="name" type="string">The name of iDocCam</param>
        /// <param name="ID" type="string">The unique ID of iDocCam</param>
        ///</summary>
        public void setName_ID(string name, string ID)
        {
            m_name = name;
            itemName.Content = m_name;
            m_id = ID;
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no handler assigned, clicking delete does nothing.
            if (unpairIDocCam != null)
            {
                // Passes the ID given to setName_ID; before that call, m_id still holds its
                // initial value.
                unpairIDocCam(m_id);
            }
        }
    }
}
