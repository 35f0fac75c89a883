using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for ConvertFileDialog.xaml: asks whether to convert e-books to EPUB.
    /// </summary>
    public partial class ConvertFileDialog : UserControl
    {
        public ConvertFileDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once OK closed the dialog; the caller reads it after the popup closes.
        /// </summary>
        public bool DialogResult { get; set; }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            EvvinorPopupFrame.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            EvvinorPopupFrame.Close();
        }
    }
}
