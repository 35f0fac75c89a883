// An example of how a media plugin and its host use DeviceCommonLib: one media screen (music, photo,
// video or e-book, chosen on the command line with the connection, mass storage or MTP) on the
// stand-in host, with a phone that holds files of each kind in its internal memory and on its SD
// card. The window shows the host's main menu and playlist tree, and the screen's own list, buttons,
// memory selector and search box. It is a WPF program and runs on Windows only.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.UI.Controls;
using Evvinor.UI.Dialogs;
using GongSolutions.Wpf.DragDrop;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace Evvinor.Plugin.DeviceCommonLib.Example
{
    /// <summary>
    /// The base of the example's screens: the view model's list, which shows ItemsTable, or the
    /// playlist's table while a playlist is selected, through a CollectionViewSource; its selection
    /// goes to the view model, and it is a drop target and a drag source of the view model.
    /// </summary>
    public abstract class ScreenVM : DeviceCommBaseVM
    {
        private readonly CollectionViewSource _source = new CollectionViewSource();

        protected ScreenVM(DevicePluginBase plugin, EContentsType contentsType)
            : base(plugin, contentsType)
        {
            _PlayListItemsTable = ItemsTable.Clone();
            _PlayListItemsTable.TableName = "PlaylistItems";
            _source.Source = ItemsTable;
            GridView columns = new GridView();
            foreach (DataColumn column in ItemsTable.Columns.Cast<DataColumn>().Where(c => c.DataType != typeof(byte[])))
            {
                columns.Columns.Add(new GridViewColumn { Header = column.ColumnName, DisplayMemberBinding = new Binding(column.ColumnName) });
            }
            _mdListView = new MultiDragListView { View = columns };
            _mdListView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = _source });
            _mdListView.SelectionChanged += (sender, e) =>
            {
                ItemSelectionChangedCommand.Execute(e);
                SelectedItem = _mdListView.SelectedItem;
            };
            DragDrop.SetIsDropTarget(_mdListView, true);
            DragDrop.SetDropHandler(_mdListView, this);
            DragDrop.SetIsDragSource(_mdListView, true);
            DragDrop.SetDragHandler(_mdListView, this);
        }

        public MultiDragListView List
        {
            get { return _mdListView; }
        }

        /// <summary>
        /// Shows the playlist's table while the plugin has a playlist selected, ItemsTable
        /// otherwise.
        /// </summary>
        public void ShowPlaylistItems(bool show)
        {
            _source.Source = show ? _PlayListItemsTable : ItemsTable;
        }

        /// <summary>
        /// The plugin's properties: the selected row's values.
        /// </summary>
        public override void ViewPropertiesCommand_Execute(object sender)
        {
            DataRow row = ((DataRowView)SelectedItems[0]).Row;
            EvvinorMessageBox.Show(string.Join("\n", row.Table.Columns.Cast<DataColumn>().Where(c => c.DataType != typeof(byte[])).Select(c => c.ColumnName + ": " + row[c])), "Properties");
        }
    }

    /// <summary>
    /// The music screen: the columns in the order the base class fills a music row.
    /// </summary>
    public class MusicVM : ScreenVM
    {
        public MusicVM(DevicePluginBase plugin)
            : base(plugin, EContentsType.Music)
        {
            Type = ManagerType.Music;
        }

        protected override string[] MakeDataColumns
        {
            get
            {
                return new[] { "IsListing", "LinkError", "PlayState", "FileName", "FileSize", "Title", "Artist", "Album", "Genre",
                    "PlayTime", "Position", "FilePath", "OriPlayTime", "VolumeInfo", "PUOID", "PCFilePath", "PCFileSize", "MusicThumbnail" };
            }
        }
    }

    public class PhotoVM : ScreenVM
    {
        public PhotoVM(DevicePluginBase plugin)
            : base(plugin, EContentsType.Photo)
        {
            Type = ManagerType.Photo;
        }

        protected override string[] MakeDataColumns
        {
            get
            {
                return new[] { "IsListing", "LinkError", "Image", "FileName", "CreatedTime", "ModifiedTime", "FileSize", "Width", "Height",
                    "Resolution", "Position", "FilePath", "VolumeInfo", "PUOID", "PCFilePath", "PCFileSize", "ShootingDate", "DatePictured" };
            }
        }
    }

    public class VideoVM : ScreenVM
    {
        public VideoVM(DevicePluginBase plugin)
            : base(plugin, EContentsType.Video)
        {
            Type = ManagerType.Video;
        }

        protected override string[] MakeDataColumns
        {
            get
            {
                return new[] { "IsListing", "LinkError", "PlayState", "FileName", "PlayLength", "CreatedTime", "ModifiedTime", "FileSize", "Width",
                    "Height", "FileWidth", "Position", "FilePath", "OriPlayTime", "VolumeInfo", "PUOID", "VideoThumbnail", "ShootingDate", "DatePictured" };
            }
        }
    }

    public class EBookVM : ScreenVM
    {
        public EBookVM(DevicePluginBase plugin)
            : base(plugin, EContentsType.EBook)
        {
        }

        protected override string[] MakeDataColumns
        {
            get
            {
                return new[] { "IsListing", "LinkError", "FilePath", "FileName", "FileSize", "OriFileSize", "Position", "VolumeInfo", "CreatedTime",
                    "ModifiedTime", "Title", "Author", "Category", "ReadDate", "Publisher", "PublishedDate", "ISBN", "Copyright", "DRM", "Cover", "CoverPath", "PUOID" };
            }
        }
    }

    /// <summary>
    /// The media plugin: it has playlists, and hands drags, drops and the tree's playlist selection
    /// to its view model, whose list shows the selected playlist.
    /// </summary>
    public class MediaPlugin : DevicePluginBase, IPlaylistFramework
    {
        private IPluginPlaylist _selectedPlaylist;

        public MediaPlugin()
        {
            PlaylistList = new ObservableCollection<IPluginPlaylist>();
        }

        public ScreenVM ViewModel { get; set; }

        public IPluginPlaylist SelectedPlaylist
        {
            get { return _selectedPlaylist; }
            set
            {
                _selectedPlaylist = value;
                ViewModel.ShowPlaylistItems(value != null);
            }
        }

        public ObservableCollection<IPluginPlaylist> PlaylistList { get; private set; }

        public void OnPlaylistSelected(IPluginPlaylist playlist, bool isSelected)
        {
            ViewModel.OnPlaylistSelected(playlist, isSelected);
        }

        public override void DragOver(DropInfo dropInfo)
        {
            ViewModel.DragOver(dropInfo);
        }

        public override void Drop(DropInfo dropInfo)
        {
            ViewModel.Drop(dropInfo);
        }
    }

    /// <summary>
    /// A playlist's row in the host's tree: a drop on it adds to the playlist, and a drag from it
    /// drags the playlist.
    /// </summary>
    public class PlaylistDragDrop : IDropTarget, IDragSource
    {
        private readonly ScreenVM _viewModel;
        private readonly IPluginPlaylist _playlist;

        public PlaylistDragDrop(ScreenVM viewModel, IPluginPlaylist playlist)
        {
            _viewModel = viewModel;
            _playlist = playlist;
        }

        public void DragOver(DropInfo dropInfo)
        {
            _viewModel.DragOver(dropInfo);
        }

        public void Drop(DropInfo dropInfo)
        {
            _viewModel.Drop(dropInfo, _playlist);
        }

        public void StartDrag(DragInfo dragInfo)
        {
            _viewModel.PlayListDrag(dragInfo, _playlist);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Arguments: the screen (music, photo, video or ebook; music by default), then the
        /// connection (msc or mtp; msc by default).
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string screen = args.Length > 0 ? args[0] : "music";
            ConnectionMode mode = args.Length > 1 && args[1] == "mtp" ? ConnectionMode.MTP : ConnectionMode.MSC;
            Application app = new Application();

            // The phone: an internal memory and an SD card, with files of each kind in both, a
            // playlist, one file that it refuses to delete, one song that the host knows as
            // DRM-protected, and one PC file that it refuses as DRM-protected.
            PhoneDevice phone = new PhoneDevice("Phone");
            DeviceConnection memory = phone.AddConnection(VolumeInfo.FixedVolume, "X:\\", mode, 1L << 30);
            DeviceConnection card = phone.AddConnection(VolumeInfo.Volume, "Y:\\", mode, 1L << 30);
            DeviceHelper device = new DeviceHelper(phone);
            device.SupportedApps.UnionWith(new[] { DeviceServiceEnum.Music, DeviceServiceEnum.Photo, DeviceServiceEnum.Video,
                DeviceServiceEnum.Ebook, DeviceServiceEnum.AudioPlaylist, DeviceServiceEnum.EBookService });
            FileInfo_ song = device.AddFile(memory, "\\Music\\First.mp3", 3200000);
            FileInfo_ protectedSong = device.AddFile(memory, "\\Music\\Second.ogg", 4100000);
            device.AddFile(card, "\\Music\\Third.wav", 2700000);
            device.LockedFiles.Add(device.AddFile(card, "\\Music\\Locked.ogg", 1500000));
            device.AddFile(memory, "\\DCIM\\Beach.jpg", 900000);
            device.AddFile(card, "\\DCIM\\Hill.png", 700000);
            device.AddFile(memory, "\\Movies\\Trip.mp4", 9000000);
            device.AddFile(card, "\\Movies\\Party.3gp", 5000000);
            device.AddFile(memory, "\\Ebook\\Novel.epub", 400000);
            device.AddFile(card, "\\Ebook\\Guide.epub", 300000);
            device.AddPlaylist("Favourites", song);
            string protectedFile = Path.Combine(Path.GetTempPath(), "Protected.ogg");
            File.WriteAllBytes(protectedFile, new byte[1024]);
            device.ProtectedFiles.Add(protectedFile);

            PluginHost host = new PluginHost();
            ((DRMChecker)host.DRMManager.GetDRMManager()).ProtectedFiles.Add(protectedSong.Path);
            MediaPlugin plugin = new MediaPlugin { PluginName = screen };
            host.LoadPlugin(plugin, device);
            ScreenVM viewModel = screen == "photo" ? new PhotoVM(plugin) : screen == "video" ? new VideoVM(plugin)
                : screen == "ebook" ? (ScreenVM)new EBookVM(plugin) : new MusicVM(plugin);
            plugin.ViewModel = viewModel;

            // The host's sync, which follows the plugin's listing; on it the screen lists its
            // playlists.
            Action syncFiles = () =>
            {
                plugin.DeviceHost.MultimediaSync.MusicSyncIsCheck = true;
                plugin.DeviceHost.MultimediaSync.EbookSynIsCheck = true;
                plugin.DeviceHost.MultimediaSync.RaiseFileSyncCompleted(true, null);
            };

            // The screen's buttons. Add files opens the memories where the whole view has two, and
            // adds straight away otherwise; the playlist one acts on the tree item of the selected
            // playlist.
            Menu buttons = new Menu();
            MenuItem addFiles = new MenuItem { Header = "Add files", Command = viewModel.AddFilesCommand };
            addFiles.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ConnectedMemory"));
            buttons.Items.Add(addFiles);
            foreach (Tuple<string, System.Windows.Input.ICommand> button in new[]
            {
                Tuple.Create("Add folder", viewModel.AddFolderCommand),
                Tuple.Create("Save to PC", viewModel.SaveFilesCommand), Tuple.Create("Select not saved", viewModel.SelectFileNotPCSaveCommand),
                Tuple.Create("Properties", viewModel.ViewPropertiesCommand), Tuple.Create("View in Explorer", viewModel.ViewInWindowsExplorerCommand)
            })
            {
                buttons.Items.Add(new MenuItem { Header = button.Item1, Command = button.Item2 });
            }
            MenuItem refresh = new MenuItem { Header = "Refresh" };
            refresh.Click += (sender, e) =>
            {
                viewModel.RefreshCommand.Execute(null);
                syncFiles();
            };
            buttons.Items.Add(refresh);
            // The SD card: out, and on the next click back in, a new memory on Y:\ with its files.
            // A screen that notices the change lists again, so the host syncs as after a refresh.
            MenuItem sdCard = new MenuItem { Header = "Take out SD card" };
            sdCard.Click += (sender, e) =>
            {
                if (phone.DeviceConnectionList.Contains(card))
                {
                    card.Remove();
                    sdCard.Header = "Put in SD card";
                }
                else
                {
                    card = phone.AddConnection(VolumeInfo.Volume, "Y:\\", mode, 1L << 30);
                    sdCard.Header = "Take out SD card";
                }
                syncFiles();
            };
            buttons.Items.Add(sdCard);
            MenuItem addToPlaylist = new MenuItem { Header = "Add to playlist", Command = viewModel.PlaylistMenuEnable };
            addToPlaylist.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PlaylistMenuItems"));
            MenuItem savePlaylist = new MenuItem { Header = "Save playlist to PC", Command = viewModel.SaveToPCPlayListCommand };
            savePlaylist.CommandParameter = savePlaylist;
            buttons.Items.Add(addToPlaylist);
            buttons.Items.Add(savePlaylist);
            ComboBox memories = new ComboBox { ItemsSource = new[] { EMemoryType.Whole, EMemoryType.Internal, EMemoryType.External_Add1 }, SelectedIndex = 0 };
            memories.SelectionChanged += (sender, e) => viewModel.ReflashData_MemType((EMemoryType)memories.SelectedItem);
            TextBox search = new TextBox { Width = 160 };
            search.SetBinding(TextBox.TextProperty, new Binding("SearchText") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            StackPanel tools = new StackPanel { Orientation = Orientation.Horizontal };
            tools.Children.Add(buttons);
            tools.Children.Add(memories);
            tools.Children.Add(search);

            // The host's playlist tree: the plugin, then its playlists, each named in an editable
            // text block on the tree item that the host hands for it.
            StackPanel tree = new StackPanel { Width = 180 };
            Action showPlaylists = () =>
            {
                tree.Children.Clear();
                TextBlock all = new TextBlock { Text = screen };
                all.MouseLeftButtonUp += (sender, e) => host.PluginTree.SelectPlaylist(plugin, null);
                tree.Children.Add(all);
                foreach (IPluginPlaylist playlist in plugin.PlaylistList)
                {
                    EditableTextBlock name = new EditableTextBlock
                    {
                        DataContext = host.PluginTree.GetPluginPlaylistVM(plugin, playlist.Name),
                        Command = viewModel.RenamePlaylistCommand,
                        ContextMenu = ((PluginPlaylist)playlist).ContextMenu,
                        Margin = new Thickness(12, 0, 0, 0)
                    };
                    name.SetBinding(EditableTextBlock.TextProperty, new Binding("DataContext.Name") { Mode = BindingMode.TwoWay });
                    name.SetBinding(EditableTextBlock.IsInEditModeProperty, new Binding("IsInEditMode") { Mode = BindingMode.TwoWay });
                    name.PreviewMouseLeftButtonDown += (sender, e) =>
                    {
                        host.PluginTree.SelectPlaylist(plugin, playlist.Name);
                        savePlaylist.DataContext = name.DataContext;
                    };
                    name.ContextMenuOpening += (sender, e) => name.ContextMenu.DataContext = name.DataContext;
                    PlaylistDragDrop dragDrop = new PlaylistDragDrop(viewModel, playlist);
                    DragDrop.SetIsDropTarget(name, true);
                    DragDrop.SetDropHandler(name, dragDrop);
                    DragDrop.SetIsDragSource(name, true);
                    DragDrop.SetDragHandler(name, dragDrop);
                    tree.Children.Add(name);
                }
            };
            plugin.PlaylistList.CollectionChanged += (sender, e) => showPlaylists();
            showPlaylists();

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(host.MainMenu.Menu, Dock.Top);
            DockPanel.SetDock(tools, Dock.Top);
            DockPanel.SetDock(tree, Dock.Left);
            panel.Children.Add(host.MainMenu.Menu);
            panel.Children.Add(tools);
            panel.Children.Add(tree);
            panel.Children.Add(viewModel.List);

            Window window = new Window { Title = "DeviceCommonLib example", Content = panel, DataContext = viewModel, Width = 1000, Height = 500 };
            window.Loaded += (sender, e) =>
            {
                // The plugin's start: read the phone's memories and choose the whole view, as the
                // memory selector does, then list its files; the host then syncs.
                viewModel.PluginLoaded = true;
                viewModel.InitConnectionInfo();
                viewModel.ReflashData_MemType(EMemoryType.Whole);
                viewModel.DataLoading(false);
                syncFiles();
            };
            app.Run(window);
        }
    }
}
