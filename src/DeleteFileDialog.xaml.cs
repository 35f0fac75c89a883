/*
 * Code-behind for the delete confirmation dialog. Each button copies the checkbox state into the
 * DeleteFileDialogVM held in DataContext, then closes the popup. Callers read DialogResult and
 * IsDoNotAskLater after the popup has closed.
 */
using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// DeleteFileDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeleteFileDialog : UserControl
    {
        public DeleteFileDialog()
        {

            InitializeComponent();
            CheckBox.Content = Res.MNU_CheckboxText;

        }

        /// <summary>
        /// Set to true only by the Delete button, and only when DataContext is a
        /// DeleteFileDialogVM. Otherwise it stays false, which the caller treats as a cancel.
        /// </summary>
        public bool DialogResult { get; set; }

        public bool IsDoNotAskLater
        {
            get
            {
                DeleteFileDialogVM _viewmodel = DataContext as DeleteFileDialogVM;
                // Gives false when no DeleteFileDialogVM is attached, so a missing view model
                // reads as "ask again".
                return _viewmodel != null && _viewmodel.IsDoNotAskLater;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            DeleteFileDialogVM _viewmodel = DataContext as DeleteFileDialogVM;
            if (_viewmodel != null)
            {
                _viewmodel.IsDoNotAskLater = (bool)this.CheckBox.IsChecked;
            }
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            DeleteFileDialogVM _viewmodel = DataContext as DeleteFileDialogVM;
            if (_viewmodel != null)
            {
                // The checkbox is copied again here, so the choice is recorded even if no Click
                // event updated it.
                _viewmodel.IsDoNotAskLater = (bool)this.CheckBox.IsChecked;
                DialogResult = true;
            }
            EvvinorPopupFrame.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DeleteFileDialogVM _viewmodel = DataContext as DeleteFileDialogVM;
            if (_viewmodel != null)
            {
                // Cancel also records the checkbox, but it leaves DialogResult false.
                _viewmodel.IsDoNotAskLater = (bool)this.CheckBox.IsChecked;
            }
            EvvinorPopupFrame.Close();
        }

    }
}
