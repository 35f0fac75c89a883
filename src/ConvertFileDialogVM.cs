using Evvinor.MVVM;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Backs the dialog that asks whether to convert e-books to EPUB: its message.
    /// </summary>
    public class ConvertFileDialogVM : ViewModelBase
    {
        public ConvertFileDialogVM(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
