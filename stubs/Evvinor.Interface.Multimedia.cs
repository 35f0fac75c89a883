// Stand-in for the host program's interfaces Evvinor.Interface.Multimedia (with .DRM, .Metadata and
// .Podcast): media types, playlists, metadata and the media data objects. Plain: properties hold
// what is set.
using System.Collections.Generic;
using System.Windows.Controls;
using Evvinor.Interface.Device;

namespace Evvinor.Interface.Multimedia
{
    /// <summary>
    /// A file's media type, as flags: one bit for each kind (audio, image, video, e-book), and a
    /// format such as MUSIC_MP3 is its kind's bit plus one of its own. Spellings of one kind share
    /// one value (AUDIO, Audio, Music, MUSIC and the audio mask are the audio bit).
    /// </summary>
    [System.Flags]
    public enum EMediaType
    {
        None = 0,
        Audio = 0x1,
        AUDIO = Audio,
        Music = Audio,
        MUSIC = Audio,
        Audio_CommonMask = Audio,
        Image = 0x2,
        IMAGE = Image,
        Photo = Image,
        PHOTO = Image,
        Photo_CommonMask = Image,
        Video = 0x4,
        VIDEO = Video,
        Movie = Video,
        Video_CommonMask = Video,
        Ebook = 0x8,
        EBOOK = Ebook,
        DOCUMENT = Ebook,
        ePub = Ebook,
        EBook_CommonMask = Ebook,
        REC = 0x10,
        VIDEO_OTHER = 0x20,
        APK = 0x40,
        OBB = 0x80,
        ALL = Audio | Image | Video | Ebook | REC | VIDEO_OTHER,
        MP3 = Audio | 0x100,
        M4A = Audio | 0x200,
        AAC = Audio | 0x400,
        AMR = Audio | 0x800,
        MUSIC_MP3 = Audio | 0x400000,
        MUSIC_AAC = Audio | 0x800000,
        MUSIC_OGG = Audio | 0x1000,
        MUSIC_QCHD = Audio | 0x2000,
        Audio_Playlist = Audio | 0x4000,
        Audio_Playlist_Zune = Audio | 0x8000,
        Audio_Playlist_Dap = Audio | 0x10000,
        Audio_eAXF = Audio | 0x20000,
        EBOOK_ZIP = Ebook | 0x40000,
        Evvinor_Ebook = Ebook | 0x80000,
        EBook_Playlist = Ebook | 0x100000,
        /// <summary>
        /// An e-book in another format, which can be converted to EPUB.
        /// </summary>
        EPUB = Ebook | 0x200000
    }

    /// <summary>
    /// The kind of content a screen shows; spellings of one kind share one value (Camera is the
    /// music screen's).
    /// </summary>
    public enum EContentsType
    {
        Music,
        MUSIC = Music,
        CONTENTS_MUSIC = Music,
        CONTENTS_AUDIO = Music,
        MEDIA_AUDIO = Music,
        Image,
        IMAGE = Image,
        Photo = Image,
        PHOTO = Image,
        Picture = Image,
        CONTENTS_PHOTO = Image,
        MEDIA_PHOTO = Image,
        Video,
        VIDEO = Video,
        CONTENTS_VIDEO = Video,
        MEDIA_VIDEO = Video,
        Ebook,
        EBOOK = Ebook,
        EBook = Ebook,
        CONTENTS_EBOOK = Ebook,
        Ringtone,
        RINGTONE = Ringtone,
        Firmware,
        Apps,
        Sounds,
        RingtonePreviewBuiltinSound,
        CONTENTS_WALLPAPER,
        CONTENTS_PLAYLIST,
        PLAYLIST_AUDIO,
        PLD,
        Camera = Music
    }

    /// <summary>
    /// A playlist's type: the list of all songs, or one the user made (every other spelling).
    /// </summary>
    public enum EPlaylistType
    {
        AllSongs,
        Static,
        Manual = Static,
        NORMAL = Static,
        Playlist = Static,
        Music = Static
    }

    public enum PlayStates { Unknown }

    public enum EPlayState { PLAY, RESUME, Unknown }

    public enum DragFromType { Device }

    public interface IPluginPlaylist
    {
        string Name { get; set; }
        string FullPath { get; set; }
        EPlaylistType PlaylistType { get; }
    }

    /// <summary>
    /// A playlist of the host's tree; its view shows its Name.
    /// </summary>
    public class PluginPlaylist : IPluginPlaylist, System.ComponentModel.INotifyPropertyChanged
    {
        private string _name;

        public PluginPlaylist(string name, EPlaylistType playlistType)
        {
            Name = name;
            PlaylistType = playlistType;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string FullPath { get; set; }
        public EPlaylistType PlaylistType { get; set; }
        public ContextMenu ContextMenu { get; set; }
    }

    /// <summary>
    /// A playlist being dragged: its title, content type and playlist type.
    /// </summary>
    public class PlaylistProperty
    {
        public PlaylistProperty(string title, EContentsType contentsType, EPlaylistType playlistType)
        {
            Title = title;
            ContentsType = contentsType;
            PlaylistType = playlistType;
        }

        public string Title { get; set; }
        public EContentsType ContentsType { get; set; }
        public EPlaylistType PlaylistType { get; set; }
    }

    /// <summary>
    /// A device file saved to the PC, as the host's table keeps it.
    /// </summary>
    public class DeviceMediaFileInfo
    {
        public string PCFilePath { get; set; }
        public ulong PCFileSize { get; set; }
        public string DeviceSpecificID { get; set; }
        public ulong fileSize { get; set; }
        public string DeviceFilePath { get; set; }
        public string DeviceMemType { get; set; }
        public byte[] Image { get; set; }
        public string metaWidth { get; set; }
        public string metaHeight { get; set; }
        public string metaShootingDate { get; set; }
        public string metaDuration { get; set; }
    }

    /// <summary>
    /// Device files on the clipboard.
    /// </summary>
    public class DeviceMultimediaDataObject
    {
        public DeviceMultimediaDataObject()
        {
            fileList = new List<MediaFilePath>();
        }

        public List<MediaFilePath> fileList { get; set; }
    }

    public class MediaFilePath
    {
        public string FilePath { get; set; }
        public string MemoryType { get; set; }
    }

    public static class Playlist
    {
        /// <summary>
        /// The formats that a playlist can hold: those the file format manager knows.
        /// </summary>
        public static PlaylistFormatManager FindFormatManager(Framework.FileFormatManager fileFormatManager)
        {
            return new PlaylistFormatManager { SupportedFormats = fileFormatManager.SupportedFormats };
        }
    }

    public class PlaylistFormatManager
    {
        public List<string> SupportedFormats { get; set; }
    }
}

namespace Evvinor.Interface.Multimedia.DRM
{
    public enum eDRMType
    {
        FULLDRM = 1
    }

    public interface IDRMManager
    {
        int GetDRMType(string path);
    }
}

namespace Evvinor.Interface.Multimedia.Metadata
{
    public class MetadataBase
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
    }

    public class AudioMetadata : MetadataBase
    {
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public long Duration { get; set; }
        public byte[] AlbumArt { get; set; }
        public string Extention { get; set; }
    }

    public class ImageMetadata : MetadataBase
    {
        public byte[] Image { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string DatePictured { get; set; }
    }

    public class VideoMetadata : MetadataBase
    {
        public long Duration { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] Thumbnail { get; set; }
        public System.DateTime DateTaken { get; set; }
    }

    public class EBookMetadata : MetadataBase
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Category { get; set; }
        public string Copyright { get; set; }
        public string Publisher { get; set; }
        public System.DateTime Date { get; set; }
        public string ISBN { get; set; }
        public byte[] BookCover { get; set; }
        public string PublishedDate { get; set; }
        public EBookDRM DRMProperty { get; set; }
    }

    /// <summary>
    /// Whether an e-book is DRM-protected.
    /// </summary>
    public enum EBookDRM
    {
        MP_DRM_NONE,
        MP_DRM_PROTECTED
    }

    /// <summary>
    /// The metadata of a device file, as a metadata callback reports it.
    /// </summary>
    public interface IMetaDataInfo_
    {
        string SourcePath { get; }
        IDeviceConnectionInfo ConInfo { get; }
        string TrackTitle { get; }
        string Artist { get; }
        string AlbumTitle { get; }
        string AlbumGenre { get; }
        long Duration { get; }
        long FileSize { get; }
    }
}

namespace Evvinor.Interface.Multimedia.Podcast
{
    /// <summary>
    /// Podcast episodes being dragged.
    /// </summary>
    public class PodcastDataObject
    {
        public static string DataObjectKey
        {
            get { return typeof(PodcastDataObject).FullName; }
        }
    }

    /// <summary>
    /// A podcast channel being dragged.
    /// </summary>
    public class SendPodcastChannel
    {
    }
}
