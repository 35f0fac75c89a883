namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// The data side of a transfer list; ExternalFileSource holds one for sending and one for
    /// receiving.
    /// </summary>
    public class TransferListDataHelper
    {
    }
}
