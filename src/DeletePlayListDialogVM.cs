using Evvinor.MVVM;
using Evvinor.Plugin.DeviceCommonLib.Properties;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Backs the playlist delete confirmation: the message and the "do not ask later" choice, which
    /// a confirm saves to the settings that DeletePlaylistCommand_Execute reads.
    /// </summary>
    public class DeletePlayListDialogVM : ViewModelBase
    {
        public DeletePlayListDialogVM(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }

        private bool _isDoNotAskLater;
        public bool IsDoNotAskLater
        {
            get { return _isDoNotAskLater; }
            set { _isDoNotAskLater = value; RaisePropertyChanged("IsDoNotAskLater"); }
        }

        public void Confirm()
        {
            Settings.Default.DoNotAskLaterPlayList = IsDoNotAskLater;
            Settings.Default.Save();
        }
    }
}
