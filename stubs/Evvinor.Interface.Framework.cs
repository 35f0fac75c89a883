// Stand-in for the host program (Evvinor.Interface.Framework): the plugin base that a media plugin
// derives from, the device host and the plugin host with the services it hands to a plugin. It is
// not the real host: each service is plain, holding what is set and doing the small work its
// callers need, so that the library's code runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.DeviceDataService;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.DRM;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Sync;
using GongSolutions.Wpf.DragDrop;

namespace Evvinor.Interface.Framework
{
    /// <summary>
    /// A service of the device; AudioPlaylist, Playlist and TESTSERVICE are all the music
    /// playlists.
    /// </summary>
    public enum DeviceServiceEnum
    {
        Video, Photo, Music, Ebook, Contacts, AudioPlaylist, Playlist = AudioPlaylist, TESTSERVICE = AudioPlaylist, EBookService, PHONEBOOK, PODCAST, Podcast
    }

    public enum CRM_Category { CRM_CATEGORY_EBOOK_LOCATION, DMUSIC, Music, Ebook }

    public enum DMusicAction { AddedPlaylist, DragandDropInMusic }

    public enum DEbookAction { EBOOK_PC, AddTo }

    public interface IPlugin
    {
        string PluginName { get; }
        void DragOver(DropInfo dropInfo);
    }

    public interface IDevicePlugin : IPlugin
    {
        void Drop(DropInfo dropInfo);
    }

    /// <summary>
    /// A plugin that has playlists; the host tells it of a playlist selected in its tree.
    /// </summary>
    public interface IPlaylistFramework
    {
        IPluginPlaylist SelectedPlaylist { get; set; }
        ObservableCollection<IPluginPlaylist> PlaylistList { get; }
        void OnPlaylistSelected(IPluginPlaylist playlist, bool isSelected);
    }

    /// <summary>
    /// A plugin of the host: it knows the host and the test action it runs.
    /// </summary>
    public abstract class PluginBase : IPlugin
    {
        public PluginHost PluginHost { get; set; }
        public string BatActionID { get; set; }
        public string PluginName { get; set; }

        public abstract void DragOver(DropInfo dropInfo);
    }

    /// <summary>
    /// A plugin for a connected device; the host sets its PluginHost, DeviceHost and DeviceHelper.
    /// </summary>
    public abstract class DevicePluginBase : PluginBase, IDevicePlugin
    {
        public bool IsDispose { get; set; }
        public DeviceHelper DeviceHelper { get; set; }
        public DeviceHost DeviceHost { get; set; }
        public string StatusBarMessage { get; set; }
        public bool IsGetMetaData { get; set; }

        public abstract void Drop(DropInfo dropInfo);

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public void InvokeAST(Action<DataRow, string, bool> action, DataRow row, string name, bool flag)
        {
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
            {
                action(row, name, flag);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action, row, name, flag);
            }
        }
    }

    public class BATParameter
    {
        public BATErrorCode ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public int ValidFileCount { get; set; }
        public long TotalValidFileSize { get; set; }
    }

    /// <summary>
    /// The result of a test action, sent back to the host.
    /// </summary>
    public class ActionResponse
    {
        public ActionResponse()
        {
            Parameter = new BATParameter();
        }

        public string ActionID { get; set; }
        public BATParameter Parameter { get; set; }
    }

    /// <summary>
    /// Stand-in device host: the device's plugins, its shared tables and its settings.
    /// </summary>
    public class DeviceHost
    {
        public DeviceHost(DeviceHelper deviceHelper)
        {
            DeviceHelper = deviceHelper;
            PluginName = deviceHelper.DeviceName;
            DevicePluginList = new List<IDevicePlugin>();
            ItemTable = new DataTable[] { new DataTable("DataTable1"), new DataTable("DataTable1"), new DataTable("DataTable1"), new DataTable("DataTable1") };
            MultimediaSync = new MultimediaSync();
        }

        public DeviceHelper DeviceHelper { get; set; }
        public string PluginName { get; set; }
        public List<IDevicePlugin> DevicePluginList { get; private set; }
        public DataTable[] ItemTable { get; set; }
        public MultimediaSync MultimediaSync { get; set; }
        public bool IsGetMetaData { get; set; }
        public bool IsListingFromRoot { get; set; }
        public bool IsModemListing { get; set; }
        public bool IsPrivacyLockCanceled { get; set; }

        /// <summary>
        /// The host reloads the device's plugins; the stand-in has none to reload.
        /// </summary>
        public void DevicePluginReload()
        {
        }

        /// <summary>
        /// The device folder of a media type; the stand-in host has no default folders set.
        /// </summary>
        public string GetDefaultFolder(IDeviceConnectionInfo conInfo, EMediaType mediaType, bool all)
        {
            return string.Empty;
        }

        /// <summary>
        /// The path with the drive of the device's connection it starts with removed.
        /// </summary>
        public string GetRelativePath(string path)
        {
            foreach (IDeviceConnectionInfo conInfo in DeviceHelper.Device.DeviceConnectionList)
            {
                if (!string.IsNullOrEmpty(conInfo.Drive) && path.StartsWith(conInfo.Drive, StringComparison.OrdinalIgnoreCase))
                {
                    return "\\" + path.Substring(conInfo.Drive.Length).TrimStart('\\');
                }
            }
            return path;
        }

        /// <summary>
        /// The host shows the device's loading animation; the stand-in host has none.
        /// </summary>
        public void ShowLoadingAnimationofDevicePlugin(bool show)
        {
        }

        /// <summary>
        /// The stand-in phone has no privacy lock: it always answers Ok.
        /// </summary>
        public LockResponseInfo CheckPrivacyLock(PrivacyLockType type)
        {
            return LockResponseInfo.Ok;
        }

        /// <summary>
        /// Whether the file is a podcast, which media lists leave out; the stand-in host has no
        /// podcasts.
        /// </summary>
        public bool CheckPodCastData(FileInfo_ fileInfo)
        {
            return false;
        }

        /// <summary>
        /// The host refreshes the metadata of the shared tables; the stand-in keeps none.
        /// </summary>
        public void RefreshMetadata()
        {
        }

        public string GetSupportMusicFromDevice()
        {
            return "*.mp3;*.m4a;*.aac;*.amr;*.ogg;*.wav";
        }

        public string GetSupportPhotoFromDevice()
        {
            return "*.jpg;*.jpeg;*.png;*.gif;*.bmp";
        }

        public string GetSupportVideoFromDevice()
        {
            return "*.mp4;*.3gp;*.avi;*.wmv";
        }

        public string GetAllVideoFormat()
        {
            return "*.mp4;*.3gp;*.avi;*.wmv;*.mkv;*.mov";
        }

        /// <summary>
        /// The host notes that the device's plugin has listed; the stand-in host notes nothing.
        /// </summary>
        public void SetListedStatusofDevicePlugin()
        {
        }
    }

    public class MultimediaSync
    {
        public bool MusicSyncIsCheck { get; set; }
        public bool EbookSynIsCheck { get; set; }

        public event FileSyncEventHandler FileSyncCompleted;

        /// <summary>
        /// Tells the listeners that a sync ended.
        /// </summary>
        public void RaiseFileSyncCompleted(bool flag, List<string> ebookFilePath)
        {
            if (FileSyncCompleted != null)
            {
                FileSyncCompleted(flag, ebookFilePath);
            }
        }
    }

    /// <summary>
    /// Stand-in plugin host: the services the host program hands to a plugin.
    /// </summary>
    public class PluginHost
    {
        public PluginHost()
        {
            MetadataManager = new MetadataManager();
            FileFormatManager = new FileFormatManager();
            MainMenu = new MainMenu();
            PluginTree = new PluginTree();
            CRMManager = new CRMManager();
            CommonDialog = new CommonDialog();
            ProgressManager = new ProgressManager();
            DragDropHelper = new DragDropHelper();
            ClipboardManager = new ClipboardManager();
            EvvinorLogger = new HostLogger();
            EnvironVar = new EnvironVar();
            MusicDB = new MediaDB();
            VideoDB = new MediaDB();
            PhotoDB = new MediaDB();
            EBookDB = new MediaDB();
            DeviceMediaFileManager = new DeviceMediaFileManager();
            EPubConverter = new EPubConverter();
            Player = new Player();
            DRMManager = new DRMService();
            DeviceCenter = new DeviceCenter();
        }

        public MetadataManager MetadataManager { get; set; }
        public FileFormatManager FileFormatManager { get; set; }
        public MainMenu MainMenu { get; set; }
        public PluginTree PluginTree { get; set; }
        public CRMManager CRMManager { get; set; }
        public CommonDialog CommonDialog { get; set; }
        public ProgressManager ProgressManager { get; set; }
        public IDragDropHelper DragDropHelper { get; set; }
        public ClipboardManager ClipboardManager { get; set; }
        public HostLogger EvvinorLogger { get; set; }
        public EnvironVar EnvironVar { get; set; }
        public MediaDB MusicDB { get; set; }
        public MediaDB VideoDB { get; set; }
        public MediaDB PhotoDB { get; set; }
        public MediaDB EBookDB { get; set; }
        public DeviceMediaFileManager DeviceMediaFileManager { get; set; }
        public EPubConverter EPubConverter { get; set; }
        public Player Player { get; set; }
        public DRMService DRMManager { get; set; }
        public DeviceCenter DeviceCenter { get; set; }

        /// <summary>
        /// Sets up a device plugin as the host does when a device connects: the plugin gets this
        /// host, the device's service (with its e-book data service where the device has one) and a
        /// device host for it, and the tree shows it.
        /// </summary>
        public void LoadPlugin(DevicePluginBase plugin, DeviceHelper deviceHelper)
        {
            DeviceCenter.Register(deviceHelper);
            if (deviceHelper.CheckSupportApp(DeviceServiceEnum.EBookService) && deviceHelper.GetDataService<IEBook>() == null)
            {
                deviceHelper.SetDataService<IEBook>(new EBookService(deviceHelper));
            }
            plugin.PluginHost = this;
            plugin.DeviceHelper = deviceHelper;
            plugin.DeviceHost = new DeviceHost(deviceHelper);
            plugin.DeviceHost.DevicePluginList.Add(plugin);
            PluginTree.AddPlugin(plugin);
        }

        /// <summary>
        /// The host's test runner takes a plugin's test result; the stand-in host runs no tests.
        /// </summary>
        public void SendBATResult(ActionResponse response)
        {
        }

        /// <summary>
        /// Whether the device takes that media type: music needs its Music service, photos Photo,
        /// videos Video and e-books Ebook.
        /// </summary>
        public bool CheckSupportedMediaType(DeviceHelper deviceHelper, EMediaType mediaType)
        {
            if ((mediaType & EMediaType.Audio) == EMediaType.Audio)
            {
                return deviceHelper.CheckSupportApp(DeviceServiceEnum.Music);
            }
            if ((mediaType & EMediaType.Image) == EMediaType.Image)
            {
                return deviceHelper.CheckSupportApp(DeviceServiceEnum.Photo);
            }
            if ((mediaType & EMediaType.Video) == EMediaType.Video)
            {
                return deviceHelper.CheckSupportApp(DeviceServiceEnum.Video);
            }
            if ((mediaType & EMediaType.Ebook) == EMediaType.Ebook)
            {
                return deviceHelper.CheckSupportApp(DeviceServiceEnum.Ebook);
            }
            return false;
        }
    }

    /// <summary>
    /// Keeps the metadata set for each file; a file with none gets its name and size.
    /// </summary>
    public class MetadataManager
    {
        private readonly Dictionary<string, MetadataBase> _metadata = new Dictionary<string, MetadataBase>(StringComparer.OrdinalIgnoreCase);

        private T Get<T>(string path) where T : MetadataBase, new()
        {
            MetadataBase stored;
            if (path != null && _metadata.TryGetValue(path, out stored) && stored is T)
            {
                return (T)stored;
            }
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            return new T { FileName = Path.GetFileName(path), FileSize = new FileInfo(path).Length };
        }

        public void SetMetadata(string path, AudioMetadata metadata)
        {
            _metadata[path] = metadata;
        }

        public void GetAudioMetadata(string path, out AudioMetadata metadata)
        {
            metadata = Get<AudioMetadata>(path);
        }

        public void GetImageMetadata(string path, out ImageMetadata metadata)
        {
            metadata = Get<ImageMetadata>(path);
        }

        public void GetVideoMetadata(string path, out VideoMetadata metadata)
        {
            metadata = Get<VideoMetadata>(path);
        }

        public void GetEBookMetadata(string path, out EBookMetadata metadata)
        {
            metadata = Get<EBookMetadata>(path);
        }

        /// <summary>
        /// The e-book's metadata; contentFile is its unpacked container file.
        /// </summary>
        public void GetEBookMetadata(string path, string contentFile, out EBookMetadata metadata)
        {
            metadata = Get<EBookMetadata>(path);
        }
    }

    /// <summary>
    /// Tells a file's media type from its extension.
    /// </summary>
    public class FileFormatManager
    {
        private static readonly Dictionary<string, EMediaType> Types = new Dictionary<string, EMediaType>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp3", EMediaType.MUSIC_MP3 }, { ".m4a", EMediaType.Audio }, { ".aac", EMediaType.MUSIC_AAC }, { ".amr", EMediaType.Audio },
            { ".ogg", EMediaType.MUSIC_OGG }, { ".wav", EMediaType.Audio }, { ".wma", EMediaType.Audio },
            { ".m3u", EMediaType.Audio_Playlist }, { ".zpl", EMediaType.Audio_Playlist_Zune }, { ".pla", EMediaType.Audio_Playlist_Dap },
            { ".jpg", EMediaType.Image }, { ".jpeg", EMediaType.Image }, { ".png", EMediaType.Image }, { ".gif", EMediaType.Image },
            { ".bmp", EMediaType.Image },
            { ".mp4", EMediaType.Video }, { ".3gp", EMediaType.Video }, { ".avi", EMediaType.Video }, { ".wmv", EMediaType.Video },
            { ".mkv", EMediaType.VIDEO_OTHER }, { ".mov", EMediaType.VIDEO_OTHER },
            { ".epub", EMediaType.ePub }, { ".pdf", EMediaType.EPUB }, { ".zip", EMediaType.EBOOK_ZIP },
            { ".apk", EMediaType.APK }, { ".obb", EMediaType.OBB }
        };

        public List<string> SupportedFormats
        {
            get { return Types.Keys.ToList(); }
        }

        /// <summary>
        /// The media type of the path's extension; None for an extension it does not know.
        /// </summary>
        public EMediaType RetrieveFileMediaType(string path)
        {
            EMediaType type;
            return Types.TryGetValue(Path.GetExtension(path ?? string.Empty), out type) ? type : EMediaType.None;
        }
    }

    /// <summary>
    /// The main window's menu: a top item for each category, and under it an item for each name,
    /// made when first asked for.
    /// </summary>
    public class MainMenu
    {
        private readonly Dictionary<string, MenuItem> _items = new Dictionary<string, MenuItem>();

        public MainMenu()
        {
            Menu = new Menu();
        }

        /// <summary>
        /// The menu that the main window shows.
        /// </summary>
        public Menu Menu { get; private set; }

        public MenuItem GetCategorySubMenu(string category, string name)
        {
            string key = category + "/" + name;
            MenuItem item;
            if (!_items.TryGetValue(key, out item))
            {
                item = new MenuItem { Header = name };
                _items.Add(key, item);
                GetSubMenu(category, null).Items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// The item of that name under the parent (under the menu itself where it is null).
        /// </summary>
        public MenuItem GetSubMenu(string name, MenuItem parent)
        {
            ItemCollection items = parent == null ? Menu.Items : parent.Items;
            MenuItem item = items.OfType<MenuItem>().FirstOrDefault(i => Equals(i.Header, name));
            if (item == null)
            {
                item = new MenuItem { Header = name };
                items.Add(item);
            }
            return item;
        }

        public void SetMenuCommand(string category, string name, ICommand command)
        {
            SetMenuCommand(GetCategorySubMenu(category, name), command);
        }

        public void SetMenuCommand(MenuItem item, ICommand command)
        {
            item.Command = command;
        }

        public void UnSetMenuCommand(string category, string name)
        {
            GetCategorySubMenu(category, name).Command = null;
        }

        public void ShowMenuCommand(string category, string name)
        {
            GetCategorySubMenu(category, name).Visibility = Visibility.Visible;
        }

        public void HideMenuCommand(string category, string name)
        {
            GetCategorySubMenu(category, name).Visibility = Visibility.Collapsed;
        }

        public void ChangeDisplayMenuName(string category, string name, string displayName)
        {
            GetCategorySubMenu(category, name).Header = displayName;
        }
    }

    /// <summary>
    /// The main window's tree of plugins and their playlists; a playlist's tree item has the
    /// playlist as its DataContext.
    /// </summary>
    public class PluginTree
    {
        private readonly Dictionary<IPluginPlaylist, PluginTreeItem> _playlists = new Dictionary<IPluginPlaylist, PluginTreeItem>();

        public IPlugin CurrentPlugin { get; set; }

        private static IPluginPlaylist FindPlaylist(IPlugin plugin, string name)
        {
            IPlaylistFramework playlists = plugin as IPlaylistFramework;
            return playlists == null ? null : playlists.PlaylistList.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Selects the plugin's playlist of that name, as a click in the tree does: the plugin's
        /// SelectedPlaylist becomes it and the plugin is told. A name that no playlist has selects
        /// the plugin itself, leaving its playlist.
        /// </summary>
        public void SelectPlaylist(IPlugin plugin, string name)
        {
            CurrentPlugin = plugin;
            IPlaylistFramework playlists = plugin as IPlaylistFramework;
            IPluginPlaylist playlist = FindPlaylist(plugin, name);
            if (playlists == null || playlists.SelectedPlaylist == playlist)
            {
                return;
            }
            IPluginPlaylist previous = playlists.SelectedPlaylist;
            playlists.SelectedPlaylist = playlist;
            playlists.OnPlaylistSelected(playlist ?? previous, playlist != null);
        }

        /// <summary>
        /// The tree item of the plugin's playlist of that name now; one item a playlist.
        /// </summary>
        public IPluginTreeItem GetPluginPlaylistVM(IPlugin plugin, string name)
        {
            IPluginPlaylist playlist = FindPlaylist(plugin, name);
            if (playlist == null)
            {
                return null;
            }
            PluginTreeItem item;
            if (!_playlists.TryGetValue(playlist, out item))
            {
                item = new PluginTreeItem { DataContext = playlist };
                _playlists.Add(playlist, item);
            }
            return item;
        }

        /// <summary>
        /// Shows a loaded plugin: it becomes the current one, and when its selected playlist leaves
        /// its playlists, the plugin itself is selected.
        /// </summary>
        public void AddPlugin(IPlugin plugin)
        {
            CurrentPlugin = plugin;
            IPlaylistFramework playlists = plugin as IPlaylistFramework;
            if (playlists != null)
            {
                playlists.PlaylistList.CollectionChanged += (sender, e) =>
                {
                    if (playlists.SelectedPlaylist != null && !playlists.PlaylistList.Contains(playlists.SelectedPlaylist))
                    {
                        SelectPlaylist(plugin, null);
                    }
                };
            }
        }

        /// <summary>
        /// The host's tree goes to the device's plugins; the stand-in tree shows one plugin.
        /// </summary>
        public void GotoPlugin(DeviceHost deviceHost)
        {
        }
    }

    /// <summary>
    /// An item of the tree; its view shows IsInEditMode.
    /// </summary>
    public class PluginTreeItem : IPluginTreeItem, INotifyPropertyChanged
    {
        private bool _isInEditMode;

        public event PropertyChangedEventHandler PropertyChanged;

        public object DataContext { get; set; }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsInEditMode"));
                }
            }
        }
    }

    /// <summary>
    /// The host counts the user's actions for the usage statistics; the stand-in host sends none.
    /// </summary>
    public class CRMManager
    {
        public void AddAction(CRM_Category category, DMusicAction action, bool value)
        {
        }

        public void AddAction(CRM_Category category, DEbookAction action, bool value)
        {
        }

        public void AddAction(CRM_Category category, DEbookAction action, string detail, bool value)
        {
        }
    }

    public class CommonDialog
    {
        public CommonDialog()
        {
            OpenFolderDlg = new OpenFolderDialog();
            OpenFileDlg = new OpenFileDlg();
        }

        public IOpenFolderDialog OpenFolderDlg { get; set; }
        public OpenFileDlg OpenFileDlg { get; set; }
    }

    /// <summary>
    /// Picks a folder with the system's folder browser.
    /// </summary>
    public class OpenFolderDialog : IOpenFolderDialog
    {
        public string SelectedPath { get; set; }
        public bool ShowNewButton { get; set; }

        public bool ShowDialog()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = SelectedPath ?? string.Empty;
                dialog.ShowNewFolderButton = ShowNewButton;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }

    /// <summary>
    /// Picks files with the system's open-file dialog.
    /// </summary>
    public class OpenFileDlg
    {
        public bool IsMultiSelect { get; set; }
        public string Filter { get; set; }
        public string[] FileNames { get; private set; }

        /// <summary>
        /// Sets the filter to the extensions of the given media types.
        /// </summary>
        public void SetFilter(params EMediaType[] mediaTypes)
        {
            FileFormatManager formats = new FileFormatManager();
            IEnumerable<string> patterns = formats.SupportedFormats
                .Where(ext => mediaTypes.Any(t => t != EMediaType.None && (formats.RetrieveFileMediaType(ext) & t) == t))
                .Select(ext => "*" + ext);
            Filter = string.Join(";", patterns);
        }

        public bool ShowDialog()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = IsMultiSelect;
            if (!string.IsNullOrEmpty(Filter))
            {
                dialog.Filter = Filter.Contains("|") ? Filter : Filter + "|" + Filter;
            }
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            FileNames = dialog.FileNames;
            return true;
        }
    }

    /// <summary>
    /// The host shows the running tasks in its progress list; the stand-in host shows none.
    /// </summary>
    public class ProgressManager
    {
        public void RegisterTask(ITaskProvider task)
        {
        }

        public void DeRegisterTask(ITaskProvider task)
        {
        }
    }

    /// <summary>
    /// The host's clipboard of device files, and the system clipboard's PC files.
    /// </summary>
    public class ClipboardManager
    {
        private DeviceMultimediaDataObject _deviceFiles;

        public IDeviceConnectionInfo DevInfo_Internal { get; set; }
        public IDeviceConnectionInfo DevInfo_Internal_2 { get; set; }
        public IDeviceConnectionInfo DevInfo_Internal_3 { get; set; }
        public IDeviceConnectionInfo DevInfo_External { get; set; }
        public List<DataRowView> SelectedItems { get; set; }

        /// <summary>
        /// Whether the manager holds the rows of a device copy and the system clipboard still holds
        /// the text that the copy wrote, whose first line is "Evvinor20_MTP".
        /// </summary>
        public bool IsDeviceMTPCopy
        {
            get
            {
                if (SelectedItems == null || SelectedItems.Count == 0)
                {
                    return false;
                }
                try
                {
                    return Clipboard.ContainsText() && Clipboard.GetText().StartsWith("Evvinor20_MTP\r\n", StringComparison.Ordinal);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Keeps the selected rows (with their FilePath and Position columns) as the device files on
        /// the clipboard; the connections are those of the internal, external and ringtone memory.
        /// </summary>
        public void SetDeviceFileListClipboard(IList selectedItems, IDeviceConnectionInfo internalInfo, IDeviceConnectionInfo externalInfo, IDeviceConnectionInfo ringtoneInfo)
        {
            _deviceFiles = new DeviceMultimediaDataObject();
            foreach (DataRowView row in selectedItems.OfType<DataRowView>())
            {
                _deviceFiles.fileList.Add(new MediaFilePath { FilePath = row["FilePath"].ToString(), MemoryType = row["Position"].ToString() });
            }
        }

        public bool HasDeviceFileObject()
        {
            return _deviceFiles != null && _deviceFiles.fileList.Count > 0;
        }

        public DeviceMultimediaDataObject GetDeviceFileLIstClipboard()
        {
            return _deviceFiles;
        }

        public bool HasFileDropObject()
        {
            return Clipboard.ContainsFileDropList();
        }

        public List<string> GetFileNameList()
        {
            return Clipboard.GetFileDropList().Cast<string>().ToList();
        }
    }

    /// <summary>
    /// The host's log; writes to the trace output.
    /// </summary>
    public class HostLogger
    {
        public void Log(string message)
        {
            THNRLogger.Log(message);
        }
    }

    /// <summary>
    /// The host's settings.
    /// </summary>
    public class EnvironVar
    {
        public EnvironVar()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            DefaultAudioFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            DefaultPhotoFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            DefaultVideoFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            DefaultEbookFolder = root;
            DefaultRingtoneFolder = root;
        }

        public bool DoNotAskLaterDRM { get; set; }
        public bool IsDemoMode { get; set; }
        public string DefaultAudioFolder { get; set; }
        public string DefaultPhotoFolder { get; set; }
        public string DefaultVideoFolder { get; set; }
        public string DefaultEbookFolder { get; set; }
        public string DefaultRingtoneFolder { get; set; }
    }

    /// <summary>
    /// One of the host's media libraries of PC files.
    /// </summary>
    public class MediaDB
    {
        public MediaDB()
        {
            Items = new List<string>();
        }

        public List<string> Items { get; private set; }

        public void AddItem(string path)
        {
            if (!Items.Contains(path))
            {
                Items.Add(path);
            }
        }
    }

    /// <summary>
    /// The host's table of device files saved on the PC, one row a device file.
    /// </summary>
    public class DeviceMediaFileManager
    {
        private readonly DataTable _table = new DataTable("DeviceMediaFile");

        public DeviceMediaFileManager()
        {
            _table.Columns.Add("DeviceSpecificID", typeof(string));
            _table.Columns.Add("DeviceFilePath", typeof(string));
            _table.Columns.Add("DeviceMemType", typeof(string));
            _table.Columns.Add("PCFilePath", typeof(string));
            _table.Columns.Add("PCFileSize", typeof(ulong));
            _table.Columns.Add("FileSize", typeof(ulong));
            _table.Columns.Add("Image", typeof(byte[]));
            _table.Columns.Add("MetaWidth", typeof(string));
            _table.Columns.Add("MetaHeight", typeof(string));
            _table.Columns.Add("MetaShootingDate", typeof(string));
            _table.Columns.Add("MetaDuration", typeof(string));
        }

        private IEnumerable<DataRow> Rows(string deviceId)
        {
            return _table.Rows.Cast<DataRow>().Where(r => (string)r["DeviceSpecificID"] == deviceId);
        }

        public void AddDeviceMediaFileItem(DeviceMediaFileInfo info)
        {
            DeleteDeviceMediaFileItem(info.DeviceSpecificID, info.DeviceFilePath, info.DeviceMemType);
            _table.Rows.Add(info.DeviceSpecificID, info.DeviceFilePath, info.DeviceMemType, info.PCFilePath, info.PCFileSize,
                info.fileSize, info.Image, info.metaWidth, info.metaHeight, info.metaShootingDate, info.metaDuration);
        }

        public void DeleteDeviceMediaFileItem(string deviceId, string deviceFilePath, string memType)
        {
            foreach (DataRow row in Rows(deviceId).Where(r => (string)r["DeviceFilePath"] == deviceFilePath && (string)r["DeviceMemType"] == memType).ToList())
            {
                _table.Rows.Remove(row);
            }
        }

        public DataRow GetDataRowFromDB(string deviceId, string deviceFilePath, string memType)
        {
            return Rows(deviceId).FirstOrDefault(r => (string)r["DeviceFilePath"] == deviceFilePath && (string)r["DeviceMemType"] == memType);
        }

        public DataTable GetSpecificIDTable(string deviceId)
        {
            DataTable result = _table.Clone();
            foreach (DataRow row in Rows(deviceId))
            {
                result.ImportRow(row);
            }
            return result;
        }
    }

    /// <summary>
    /// Stand-in for the host's e-book converter, which the host program does not hand over: it
    /// puts a copy of the file under the .epub name in the temporary folder and returns that path.
    /// </summary>
    public class EPubConverter
    {
        public string Convert(string path)
        {
            string target = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(path) + ".epub");
            File.Copy(path, target, true);
            return target;
        }
    }

    /// <summary>
    /// The host's media player; the stand-in host plays nothing, so there is nothing to close.
    /// </summary>
    public class Player
    {
        public void CloseHandle()
        {
        }
    }

    public class DRMService
    {
        private readonly DRMChecker _checker = new DRMChecker();

        public IDRMManager GetDRMManager()
        {
            return _checker;
        }
    }

    /// <summary>
    /// Tells the DRM type of a file: full DRM for the files registered as protected, 0 otherwise.
    /// </summary>
    public class DRMChecker : IDRMManager
    {
        public DRMChecker()
        {
            ProtectedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> ProtectedFiles { get; private set; }

        public int GetDRMType(string path)
        {
            return ProtectedFiles.Contains(path) ? (int)eDRMType.FULLDRM : 0;
        }
    }

    /// <summary>
    /// The host's register of connected devices and their device services.
    /// </summary>
    public class DeviceCenter
    {
        private readonly Dictionary<PhoneDevice, DeviceHelper> _helpers = new Dictionary<PhoneDevice, DeviceHelper>();

        /// <summary>
        /// The host raises these for a model that asks for direct events (useAddMTPEvent); the
        /// stand-in phone's model does not.
        /// </summary>
        public event EventHandler<FileServiceEventArgs> OnDirectCreated;
        public event EventHandler<FileServiceEventArgs> OnDirectDeleted;
        public event EventHandler<FileServiceEventArgs> OnDirectUpdated;

        public void Register(DeviceHelper helper)
        {
            _helpers[helper.Device] = helper;
        }

        public DeviceHelper GetDeviceHelper(PhoneDevice device)
        {
            DeviceHelper helper;
            return _helpers.TryGetValue(device, out helper) ? helper : null;
        }

        /// <summary>
        /// One menu item for each memory of the device, running the command with that memory.
        /// </summary>
        public ObservableCollection<MenuItem> GetDeviceConnectionMenuItems(PhoneDevice device, ICommand command)
        {
            ObservableCollection<MenuItem> items = new ObservableCollection<MenuItem>();
            foreach (IDeviceConnectionInfo conInfo in device.DeviceConnectionList)
            {
                items.Add(new MenuItem { Header = conInfo.DisplayVolumeName, Command = command, CommandParameter = conInfo });
            }
            return items;
        }
    }
}
