// An example of how a media plugin uses DeviceCommonLib: a music screen on the stand-in host, with a
// phone that holds a few songs. The screen lists them into its grid; its buttons add files from the
// PC and delete the selected rows. It is a WPF program and runs on Windows only.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.UI.Controls;
using GongSolutions.Wpf.DragDrop;

namespace Evvinor.Plugin.DeviceCommonLib.Example
{
    /// <summary>
    /// The music screen's view model: the columns of its grid, in the order the base class fills a
    /// music row, and the state a subclass sets.
    /// </summary>
    public class MusicVM : DeviceCommBaseVM
    {
        public MusicVM(DevicePluginBase plugin)
            : base(plugin, EContentsType.Music)
        {
            Type = ManagerType.Music;
            _mdListView = new MultiDragListView();
            _mdListView.ItemsSource = ItemsTable.DefaultView;
            _PlayListItemsTable = ItemsTable.Clone();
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

    /// <summary>
    /// The music plugin: it has playlists and hands drags and drops to its view model.
    /// </summary>
    public class MusicPlugin : DevicePluginBase, IPlaylistFramework
    {
        public MusicPlugin()
        {
            PlaylistList = new ObservableCollection<IPluginPlaylist>();
        }

        public MusicVM ViewModel { get; set; }
        public IPluginPlaylist SelectedPlaylist { get; set; }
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

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();

            // The stand-in host, and a phone whose internal memory holds three songs.
            PhoneDevice phone = new PhoneDevice("Phone");
            DeviceConnection memory = phone.AddConnection(VolumeInfo.FixedVolume, "X:\\", ConnectionMode.MSC, 1L << 30);
            DeviceHelper device = new DeviceHelper(phone);
            device.SupportedApps.Add(DeviceServiceEnum.Music);
            device.AddFile(memory, "\\Music\\First.ogg", 3200000);
            device.AddFile(memory, "\\Music\\Second.wav", 4100000);
            device.AddFile(memory, "\\Music\\Third.ogg", 2700000);
            PluginHost host = new PluginHost();
            MusicPlugin plugin = new MusicPlugin { PluginName = "Music" };
            host.LoadPlugin(plugin, device);
            MusicVM viewModel = new MusicVM(plugin);
            plugin.ViewModel = viewModel;

            DataGrid grid = new DataGrid { ItemsSource = viewModel.ItemsTable.DefaultView, IsReadOnly = true };
            grid.SelectionChanged += (sender, e) => viewModel.SelectedItems = grid.SelectedItems;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(new Button { Content = "Add files", Command = viewModel.AddFilesCommand });
            buttons.Children.Add(new Button { Content = "Delete", Command = viewModel.DelFilesCommand });
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            panel.Children.Add(buttons);
            panel.Children.Add(grid);

            Window window = new Window { Title = "DeviceCommonLib example", Content = panel, Width = 800, Height = 400 };
            window.Loaded += (sender, e) =>
            {
                // The plugin's start: read the phone's memories, then list its files.
                viewModel.InitConnectionInfo();
                viewModel.DataLoading(false);
            };
            app.Run(window);
        }
    }
}
