namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// The view side of a transfer list; ExternalFileSource holds one for sending and one for
    /// receiving.
    /// </summary>
    public class TransferListViewHelper
    {
    }
}
