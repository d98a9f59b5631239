/*
 * Code-behind for a resource dictionary of combo box styles.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Themes
{
    /// <summary>
    /// Interaction logic for ComboBoxStyles.xaml
    /// </summary>
    public partial class ComboBoxStyles : ResourceDictionary
    {
        public ComboBoxStyles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the request handled stops a combo box item from scrolling its container to bring
        /// itself into view.
        /// </summary>
        private void ComboBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
