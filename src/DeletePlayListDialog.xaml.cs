using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for DeletePlayListDialog.xaml: confirms the delete of a playlist.
    /// </summary>
    public partial class DeletePlayListDialog : UserControl
    {
        public DeletePlayListDialog()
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
            DeletePlayListDialogVM _viewmodel = DataContext as DeletePlayListDialogVM;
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
