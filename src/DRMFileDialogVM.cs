using Evvinor.Interface.Framework;
using Evvinor.MVVM;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Backs the DRM file dialog: the message and the "do not ask later" choice, which a confirm
    /// keeps in the host's settings so that later DRM transfers skip the dialog.
    /// </summary>
    public class DRMFileDialogVM : ViewModelBase
    {
        private readonly PluginHost _pluginHost;

        public DRMFileDialogVM(PluginHost pluginHost, string message, bool isDoNotAskLater)
        {
            _pluginHost = pluginHost;
            Message = message;
            _isDoNotAskLater = isDoNotAskLater;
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
            _pluginHost.EnvironVar.DoNotAskLaterDRM = IsDoNotAskLater;
        }
    }
}
