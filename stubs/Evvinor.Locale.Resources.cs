// Stand-in for the framework library Evvinor.Locale.Resources, the localized strings. No texts are
// written here: each string property returns its own key name.
using System.Runtime.CompilerServices;

namespace Evvinor.Locale.Resources
{
    /// <summary>
    /// The localized strings of the program; each returns its key name.
    /// </summary>
    public static class Res
    {
        internal static string Key([CallerMemberName] string name = null)
        {
            return name;
        }

        public static string MNU_AddMusic { get { return Key(); } }
        public static string MNU_AddPhoto { get { return Key(); } }
        public static string MNU_AddRingtone { get { return Key(); } }
        public static string MNU_AddVideo { get { return Key(); } }
        public static string MNU_AlbumName { get { return Key(); } }
        public static string MNU_Audio { get { return Key(); } }
        public static string MNU_CannotTransport { get { return Key(); } }
        public static string MNU_CheckboxText { get { return Key(); } }
        public static string MNU_Copy { get { return Key(); } }
        public static string MNU_Delete { get { return Key(); } }
        public static string MNU_DeselectAll { get { return Key(); } }
        public static string MNU_DeviceCreateMusicPlayList { get { return Key(); } }
        public static string MNU_EBOOK { get { return Key(); } }
        public static string MNU_Edit { get { return Key(); } }
        public static string MNU_File { get { return Key(); } }
        public static string MNU_ListView { get { return Key(); } }
        public static string MNU_Music { get { return Key(); } }
        public static string MNU_NewMusicPlaylist { get { return Key(); } }
        public static string MNU_NewPhotoAlbum { get { return Key(); } }
        public static string MNU_NewSmartMusicPlaylist { get { return Key(); } }
        public static string MNU_NewVideoPlaylist { get { return Key(); } }
        public static string MNU_Notice { get { return Key(); } }
        public static string MNU_Notify { get { return Key(); } }
        public static string MNU_Paste { get { return Key(); } }
        public static string MNU_Rename { get { return Key(); } }
        public static string MNU_Phonebook { get { return Key(); } }
        public static string MNU_Photo { get { return Key(); } }
        public static string MNU_Photoview { get { return Key(); } }
        public static string MNU_PlayBack { get { return Key(); } }
        public static string MNU_PlaylistName { get { return Key(); } }
        public static string MNU_PodcastMainTitle { get { return Key(); } }
        public static string MNU_Ringtones { get { return Key(); } }
        public static string MNU_SelectAll { get { return Key(); } }
        public static string MNU_SortDecrease { get { return Key(); } }
        public static string MNU_SortIncrease { get { return Key(); } }
        public static string MNU_SuccessTransport { get { return Key(); } }
        public static string MNU_ThumbnailSort { get { return Key(); } }
        public static string MNU_ThumbnailView { get { return Key(); } }
        public static string MNU_Video { get { return Key(); } }
        public static string MNU_View { get { return Key(); } }
        public static string MSG_AllPhotoSavedAtPC { get { return Key(); } }
        public static string MSG_AlreadyInUse { get { return Key(); } }
        public static string MSG_CancelPodcast { get { return Key(); } }
        public static string MSG_DeleteFail { get { return Key(); } }
        public static string MSG_DevFileDeleteCancel { get { return Key(); } }
        public static string MSG_DevFileDeleteComplete { get { return Key(); } }
        public static string MSG_DevFileDeleting { get { return Key(); } }
        public static string MSG_DevPLItemAddCancel { get { return Key(); } }
        public static string MSG_DevPLItemAddComplete { get { return Key(); } }
        public static string MSG_DevPLItemAdding { get { return Key(); } }
        public static string MSG_DevPLItemDeleteComplete { get { return Key(); } }
        public static string MSG_DevPLItemDeleting { get { return Key(); } }
        public static string MSG_DeviceDRMFileTransfer { get { return Key(); } }
        public static string MSG_DeviceListDelete { get { return Key(); } }
        public static string MSG_DeviceListDelete2 { get { return Key(); } }
        public static string MSG_Ebook_Add { get { return Key(); } }
        public static string MSG_Ebook_ConvertPopup { get { return Key(); } }
        public static string MSG_Ebook_NoRead { get { return Key(); } }
        public static string MSG_PC_TransferDelete { get { return Key(); } }
        public static string MSG_PC_TransferDelete2 { get { return Key(); } }
        public static string MSG_PlayListDelete { get { return Key(); } }
        public static string MSG_SaveShortage { get { return Key(); } }
        public static string MSG_SaveShortage2 { get { return Key(); } }
        public static string MSG_SaveShortage3 { get { return Key(); } }
        public static string MSG_SelectedItemsNotFound { get { return Key(); } }
        public static string MSG_TransferDRMFile { get { return Key(); } }
        public static string MSG_VideoStopDelete { get { return Key(); } }
        public static string btn_deletefile { get { return Key(); } }
    }

    /// <summary>
    /// The second resource class of the program; each string returns its key name.
    /// </summary>
    public static class RESID
    {
        public static string MNU_Music_AllMusics { get { return Res.Key(); } }
        public static string MNU_Video_AllVideo { get { return Res.Key(); } }
    }
}
