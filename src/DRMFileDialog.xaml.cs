using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for DRMFileDialog.xaml: asks whether to go on with a DRM-protected file.
    /// </summary>
    public partial class DRMFileDialog : UserControl
    {
        public DRMFileDialog()
        {
            InitializeComponent();
            CheckBox.Content = Res.MNU_CheckboxText;
        }

        /// <summary>
        /// True once OK closed the dialog; the caller reads it after the popup closes.
        /// </summary>
        public bool DialogResult { get; set; }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DRMFileDialogVM _viewmodel = DataContext as DRMFileDialogVM;
            if (_viewmodel != null)
            {
                _viewmodel.Confirm();
            }
            DialogResult = true;
            EvvinorPopupFrame.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            EvvinorPopupFrame.Close();
        }
    }
}
