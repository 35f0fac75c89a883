/*
 * Backs the edit and search commands of a device file list: opening a file's location in Explorer,
 * select and deselect all, copy, paste, view properties, reload and live search. Each command is
 * built lazily as a RelayCommand, and most execute methods return at once when Plugin.IsDispose is
 * set. Copy fills PluginHost.ClipboardManager with either a device file list or MTP text, plus the
 * copied rows and the storage infos. Paste reads the same manager back and turns what it accepts
 * into playlist inserts or a path array for AddToList. Typing into SearchText starts a
 * BackgroundWorker that waits in 150 ms steps, then applies a RowFilter to MusicTable's default
 * view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using System.Windows.Input;
using Evvinor.MVVM;
using Evvinor.Interface.Framework;

using Evvinor.Interface.Device;
using Evvinor.Locale.Resources;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.ComponentModel;

using System.Diagnostics;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Common.Util;
using Evvinor.Interface.MainUI;


using System.Collections.Generic;
using System.Collections.ObjectModel;
using GongSolutions.Wpf.DragDrop;

using Evvinor.Interface.Util;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;



namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        #region viewInWindowsExplorer_and_ContextMenu
        /// <summary>
        /// Reads FilePath from the selected row and asks Explorer to show it. In MTP mode the path
        /// is first turned into a shell path by GetPathForMTP; otherwise the plain path goes in
        /// with /select so Explorer highlights the file. Deleted and detached rows are skipped,
        /// because reading a column of a deleted row throws.
        /// </summary>
        public void ViewInWindowsExplorerCommand_Execute(object sender)
        {
            if (Plugin.IsDispose)
                return;
            if (SelectedItem != null)
            {
                DataRowView drv = SelectedItem as DataRowView;
                if (drv.Row.RowState == DataRowState.Deleted || drv.Row.RowState == DataRowState.Detached)
                    return;
                string file = drv.Row["FilePath"].ToString();
                if (!String.IsNullOrEmpty(file))
                {
                    string args;

                    // On OS major version 6, Explorer gets /select with the file's full shell
                    // path. On other versions only the shell path of the file's parent folder is
                    // passed to Plugin.DeviceHelper.OpenBrowser. Any exception is swallowed, so a
                    // failed device lookup leaves the UI as it was.
                    if (ConMode == ConnectionMode.MTP)
                    {
                        try
                        {
                            if (Util.OSMajorVersion == 6)
                            {
                                args = @" /select, ""{0}""";
                                args = String.Format(args, GetPathForMTP(drv.Row["VolumeInfo"].ToString(), file));
                                Process.Start("explorer.exe", args);
                            }
                            else
                            {
                                string path = GetPathForMTP(drv.Row["VolumeInfo"].ToString(), System.IO.Path.GetDirectoryName(file));
                                Plugin.DeviceHelper.OpenBrowser(path);
                            }
                        }
                        catch (Exception)
                        {
                            //do nothing
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(file))
                        {
                            args = " /select, \"{0}\"";
                            args = String.Format(args, file);
                            Process.Start("explorer.exe", args);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a shell namespace path: the fixed prefix, a device segment, the storage's
        /// "StorageName" DB property, then path. VolumeInfo "Internal" selects DevInfo_Internal,
        /// and any other value selects DevInfo_External. On major version 6 the device segment is
        /// GetHardwareID(HardwareID). Otherwise it is GetPathName(), or the parent's ModelName when
        /// that is empty. Example: device segment D, storage S and path "\Music\a.mp3" give
        /// prefix\D\S\Music\a.mp3.
        /// </summary>
        private string GetPathForMTP(string VolumeInfo, string path)
        {
            string hardID = "";

            if (Util.OSMajorVersion == 6) // windows 7 : 6.1, windows 8 : 6.2 
            {
                if (VolumeInfo == "Internal")
                    hardID = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\" + GetHardwareID(DevInfo_Internal.HardwareID) + "\\" + DevInfo_Internal.GetDeviceDBProperty("StorageName");
                else
                    hardID = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\" + GetHardwareID(DevInfo_External.HardwareID) + "\\" + DevInfo_External.GetDeviceDBProperty("StorageName");
            }
            else//XP
            {
                string _parentPath;
                if (VolumeInfo == "Internal")
                {
                    _parentPath = DevInfo_Internal.GetPathName();
                    if (string.IsNullOrEmpty(_parentPath))
                        _parentPath = DevInfo_Internal.Parent.ModelName;

                    hardID = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\" + _parentPath + "\\" + DevInfo_Internal.GetDeviceDBProperty("StorageName");
                }
                else
                {
                    _parentPath = DevInfo_External.GetPathName();
                    if (string.IsNullOrEmpty(_parentPath))
                        _parentPath = DevInfo_External.Parent.ModelName;

                    hardID = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\" + _parentPath + "\\" + DevInfo_External.GetDeviceDBProperty("StorageName");
                }
            }
            // No separator is added before path, so the path's own leading backslash, if it has
            // one, is what divides it from the storage name.
            hardID = hardID + path;
            return hardID;
        }


        #endregion



        #region SelectAll
        public ICommand SelecteAllCommand
        {
            get
            {
                if (_selecteAllCommand == null)
                {
                    // The command is created on first read and cached, so every binding shares one
                    // instance and one CanExecute predicate.
                    _selecteAllCommand = new RelayCommand(new Action<object>(SelecteAllCommand_Execute), new Predicate<object>(SelecteAllCommand_CanExecute));
                }

                return _selecteAllCommand;
            }
        }

        public void SelecteAllCommand_Execute(object sender)
        {
            if (Plugin.IsDispose || _mdListView == null)
                return;
            _mdListView.SelectAll();
        }

        /// <summary>
        /// Disabled when MusicTable has no rows or when every list view item is already selected.
        /// Example: with 5 items in the list view and 5 selected, this returns false; with 4
        /// selected, it returns true.
        /// </summary>
        public bool SelecteAllCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose || _mdListView == null) return false;
            
            else if (MusicTable.Rows.Count == 0 || (SelectedItems != null && _mdListView.Items.Count == SelectedItems.Count)) 
                return false;
            else
                return true;
        }
        #endregion



        #region DeSelectAll
        public ICommand DeSelectAllCommand
        {
            get
            {
                if (_deSelectAllCommand == null)
                {
                    _deSelectAllCommand = new RelayCommand(new Action<object>(DeSelectAllCommand_Execute), new Predicate<object>(DeSelectAllCommand_CanExecute));
                }

                return _deSelectAllCommand;
            }
        }

        public void DeSelectAllCommand_Execute(object sender)
        {
            if (Plugin.IsDispose || _mdListView == null)
                return;
            _mdListView.UnselectAll();
        }

        /// <summary>
        /// Enabled only while at least one item is selected; a null SelectedItems counts as no
        /// selection.
        /// </summary>
        public bool DeSelectAllCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose || _mdListView == null) return false;
            if (SelectedItems != null && SelectedItems.Count > 0)
                return true;

            return false;
        }
        #endregion

        #region Copy
        public ICommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand = new RelayCommand(new Action<object>(CopyCommand_Execute), new Predicate<object>(CopyCommand_CanExecute));
                }

                return _copyCommand;
            }
        }

        /// <summary>
        /// Copy has two clipboard shapes. In Both_EVVINOR_Mode and PC_Sync, the ClipboardManager
        /// stores the rows as a device file list. In every other mode, plain text is written: the
        /// header "Evvinor20_MTP\r\n", then one "HardwareID:PUOID;" per item. For example, two items
        /// give "Evvinor20_MTP\r\nH1:7;H2:9;", where H1 and H2 are the storages' hardware IDs.
        /// </summary>
        public void CopyCommand_Execute(object sender)
        {
            if (Plugin.IsDispose)
                return;
            // With nothing selected, the method returns before Clipboard.Clear, so the clipboard
            // keeps its earlier content.
            if (SelectedItems.Count == 0)
                return;

            // The clipboard is cleared before either shape is written, so formats left by an
            // earlier copy don't stay beside the new one.
            Clipboard.Clear();

            if (ConMode == ConnectionMode.Both_EVVINOR_Mode || ConMode == ConnectionMode.PC_Sync)
            {
                PluginHost.ClipboardManager.SetDeviceFileListClipboard(SelectedItems, DevInfo_Internal, DevInfo_External, DevInfo_Ringtone);
                PluginHost.ClipboardManager.DevInfo_Internal = DevInfo_Internal;
                PluginHost.ClipboardManager.DevInfo_Internal_2 = DevInfo_Internal_2;
                PluginHost.ClipboardManager.DevInfo_Internal_3 = DevInfo_Internal_3;
                PluginHost.ClipboardManager.DevInfo_External = DevInfo_External;
            }
            else
            {
                string filePaths = "Evvinor20_MTP\r\n";
                string line = string.Empty;
                DataRowView drv;

                // Positions "in", "in_2" and "in_3" pick the matching internal storage's
                // HardwareID. Any other position, such as "out_add1", falls to the external
                // storage.
                foreach (var obj in SelectedItems)
                {
                    drv = (DataRowView)obj;
                    if (drv["Position"].ToString() == "in")
                        line = string.Format("{0}:{1};", DevInfo_Internal.HardwareID, drv["PUOID"]);
                    else if (drv["Position"].ToString() == "in_2")
                        line = string.Format("{0}:{1};", DevInfo_Internal_2.HardwareID, drv["PUOID"]);
                    else if (drv["Position"].ToString() == "in_3")
                        line = string.Format("{0}:{1};", DevInfo_Internal_3.HardwareID, drv["PUOID"]);
                    else
                        line = string.Format("{0}:{1};", DevInfo_External.HardwareID, drv["PUOID"]);
                    filePaths += line;
                }

                try
                {
                    // If the clipboard can't be written, the method returns here. The manager's
                    // storage infos and SelectedItems then still describe the earlier copy.
                    Clipboard.SetText(filePaths, TextDataFormat.Text);
                }
                catch
                {
                    return;
                }

                PluginHost.ClipboardManager.DevInfo_Internal = DevInfo_Internal;
                PluginHost.ClipboardManager.DevInfo_Internal_2 = DevInfo_Internal_2;
                PluginHost.ClipboardManager.DevInfo_Internal_3 = DevInfo_Internal_3;
                PluginHost.ClipboardManager.DevInfo_External = DevInfo_External;
                // The list is created on first use and emptied on each copy, so it only holds rows
                // from this copy.
                if (PluginHost.ClipboardManager.SelectedItems == null)
                    PluginHost.ClipboardManager.SelectedItems = new List<DataRowView>();

                PluginHost.ClipboardManager.SelectedItems.Clear();
                
                DataRow pRow;
                int index = -1;
                foreach (var obj in SelectedItems)
                {
                    drv = (DataRowView)obj;

                    // Rows shown from the playlist items table are mapped back to ItemsTable
                    // through its primary key (FilePath, Position). Rows with no match there are
                    // left out of the clipboard list. Rows from any other table are stored as they
                    // are.
                    if (drv.DataView.Table.Equals(_PlayListItemsTable))
                    {
                        pRow = ItemsTable.Rows.Find(new object[] { drv.Row["FilePath"].ToString(), drv.Row["Position"].ToString() });
                        if (pRow != null)
                        {
                            // The row's view comes from a plain view of ItemsTable, because the
                            // default view's sort and search filter do not follow Rows' order.
                            index = ItemsTable.Rows.IndexOf(pRow);
                            if (index > -1)
                                PluginHost.ClipboardManager.SelectedItems.Add(new DataView(ItemsTable).Cast<DataRowView>().First(v => v.Row == pRow));
                        }
                    }
                    else
                    {
                        PluginHost.ClipboardManager.SelectedItems.Add(drv);
                    }
                }
            }
        }

        public bool CopyCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose || _mdListView == null)
                return false;
            // Apart from the disposed and no list view checks, enabling rests wholly on
            // CanExecuteDisable_Command.
            return CanExecuteDisable_Command();
        }
        #endregion

        #region Paste
        public ICommand PasteCommand
        {
            get
            {
                if (_pasteCommand == null)
                {
                    _pasteCommand = new RelayCommand(new Action<object>(PasteCommand_Execute), new Predicate<object>(PasteCommand_CanExecute));
                }

                return _pasteCommand;
            }
        }

        /// <summary>
        /// Pastes from one of three sources, tried in this order: a device MTP copy held by
        /// ClipboardManager, a device file list object, then a plain file drop list. All but the
        /// playlist route end in AddToList with the gathered paths. Exceptions are caught and only
        /// their message is logged.
        /// </summary>
        public void PasteCommand_Execute(object sender)
        {
            try
            {
                if (Plugin.IsDispose)
                    return;

                List<string> fileList = new List<string>();
                IPluginPlaylist playlist = null;
                if (PluginHost.ClipboardManager.IsDeviceMTPCopy)
                {
                    // The flag tells the add path that the files come from a device copy. It is
                    // reset below when nothing is collected.
                    IsDeviceToDevicePaste = true;
                    DataRowView drv = null;
                    IPlaylistFramework pf = PluginHost.PluginTree.CurrentPlugin as IPlaylistFramework;
                    // When the current plugin is a playlist framework with a selected playlist,
                    // that playlist's item manager is cleared first. The copied rows then become
                    // playlist inserts instead of file paths.
                    if (pf != null)
                    {
                        playlist = pf.SelectedPlaylist;
                        if (playlist != null)
                        {
                            if (this.PlaylistItemMgr != null)
                                ClearPlaylistItemMgr(this.FindPlaylistItemMgr(playlist.Name), 0, true);
                        }
                    }
                    // Walks the copied rows from last to first.
                    for (int i = PluginHost.ClipboardManager.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        drv = PluginHost.ClipboardManager.SelectedItems[i] as DataRowView;
                        if (playlist != null)
                        {
                            PlayListItemManager mgr = this.FindPlaylistItemMgr(playlist.Name);
                            // The copied row is looked up again by key in ItemsTable, so rows no
                            // longer present are ignored.
                            DataRow row = ItemsTable.Rows.Find(new object[] { drv.Row["FilePath"], drv.Row["Position"] });
                            if (row != null)
                            {
                                // Rows from the other memory than the one on view are skipped:
                                // internal "in" rows while External_Add1 is shown, and "out_add1"
                                // rows while Internal is shown. In any other view type every row
                                // found is inserted.
                                if ((UseViewEMemoryType == EMemoryType.External_Add1 && row["Position"].ToString() == "in") ||
                                   (UseViewEMemoryType == EMemoryType.Internal && row["Position"].ToString() == "out_add1"))
                                {
                                }
                                else
                                    InsertPlayListItem(row, row["Position"].ToString(), playlist.Name);
                            }
                        }
                        else
                        {
                            // Without a playlist, only the paths of rows still attached and not
                            // deleted are collected.
                            if (drv.Row.RowState != DataRowState.Detached && drv.Row.RowState != DataRowState.Deleted)
                                fileList.Add(drv.Row["FilePath"].ToString());
                        }
                    }
                }
                else
                {
                    IsDeviceToDevicePaste = false;
                    if (PluginHost.ClipboardManager.HasDeviceFileObject())
                    {
                        DeviceMultimediaDataObject dataobject = PluginHost.ClipboardManager.GetDeviceFileLIstClipboard();
                        if (dataobject != null)
                        {
                            IDeviceConnectionInfo devinfo;
                            foreach (MediaFilePath media in dataobject.fileList)
                            {
                                if (File.Exists(media.FilePath))
                                {
                                    devinfo = null;
                                    // The "in" test must exclude "in_", because "in_2" and "in_3"
                                    // also contain "in". Example: "in_2" fails this test (it
                                    // contains "in_") and matches the next one.
                                    if (media.MemoryType.Contains("in") && !media.MemoryType.Contains("in_"))
                                    {
                                        devinfo = PluginHost.ClipboardManager.DevInfo_Internal;
                                    }
                                    else if (media.MemoryType.Contains("in_2"))
                                    {
                                        devinfo = PluginHost.ClipboardManager.DevInfo_Internal_2;
                                    }
                                    else if (media.MemoryType.Contains("in_3"))
                                    {
                                        devinfo = PluginHost.ClipboardManager.DevInfo_Internal_3;
                                    }
                                    else if (media.MemoryType.Contains("out_add1"))
                                    {
                                        devinfo = PluginHost.ClipboardManager.DevInfo_External;
                                    }

                                    // Current Device 와 다르면 동기화를 수행한다
                                    if (!DevInfo_Current.Equals(devinfo))
                                    {
                                        fileList.Add(media.FilePath);
                                    }
                                }
                            }
                        }
                    }
                    else if (PluginHost.ClipboardManager.HasFileDropObject())
                    {
                        // Only file drop entries that still exist on disk are kept.
                        foreach (string file in PluginHost.ClipboardManager.GetFileNameList())
                        {
                            if (new FileInfo(file).Exists)
                                fileList.Add(file);
                        }
                    }
                    else
                    {
                        // With no recognised clipboard content, the method returns before
                        // AddToList, and IsDeviceToDevicePaste stays false from above.
                        return;
                    }
                }
                // An empty list also resets IsDeviceToDevicePaste, so a later add isn't treated as
                // a device to device paste.
                if (fileList.Count > 0)
                    AddToList(fileList.ToArray());
                else
                    IsDeviceToDevicePaste = false;

            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }

        public bool PasteCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose)
                return false;
            // Enabled for a pending device MTP copy or for either clipboard format. It does not
            // check whether the files still exist; Execute does that.
            if (PluginHost.ClipboardManager.IsDeviceMTPCopy)
            {
                return true;
            }
            else
            {
                if (PluginHost.ClipboardManager.HasDeviceFileObject() || PluginHost.ClipboardManager.HasFileDropObject())
                    return true;
            }
            return false;
        }
        #endregion

        #region ViewPropertis
        public ICommand ViewPropertiesCommand
        {
            get
            {
                if (_viewPropertiesCommand == null)
                {
                    _viewPropertiesCommand = new RelayCommand(new Action<object>(ViewPropertiesCommand_Execute), new Predicate<object>(ViewPropertiesCommand_CanExecute));
                }

                return _viewPropertiesCommand;
            }
        }

        /// <summary>
        /// Returns false as soon as a live selected row's storage is in Detection, NOT_CONNECT or
        /// AccessoryNSAProtocol mode. Null, deleted and detached rows are passed over, as are rows
        /// with no connection info. Example: with three rows selected and one on a NOT_CONNECT
        /// storage, the result is false.
        /// </summary>
        public bool ViewPropertiesCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose || SelectedItems == null)
                return false;
            foreach (DataRowView dataRowView in this.SelectedItems)
            {
                if (dataRowView == null || dataRowView.Row == null)
                {
                    continue;
                }
                if (dataRowView.Row.RowState == DataRowState.Deleted || dataRowView.Row.RowState == DataRowState.Detached)
                    continue;

                IDeviceConnectionInfo conInfo = GetConnectionInfo(dataRowView.Row["Position"].ToString());
                if (conInfo != null)
                {
                    ConnectionMode mode = conInfo.ConnectionMode;
                    switch (mode)
                    {
                        case ConnectionMode.Detection:
                        case ConnectionMode.NOT_CONNECT:
                        case ConnectionMode.AccessoryNSAProtocol:
                            return false;
                    }
                }
            }
            // Reached only when no blocking storage was found; it is then true if anything is
            // selected.
            return this.SelectedItems.Count > 0;

        }

        /// <summary>
        /// Empty here; derived view models supply the actual properties view.
        /// </summary>
        public virtual void ViewPropertiesCommand_Execute(object sender)
        {
        }
        #endregion

        #region ViewProperties_Dummy Property
        /// <summary>
        /// Searches FileName only. SearchData sets the filter on MusicTable's default view and
        /// returns MusicTable itself, so ItemsTable is assigned MusicTable.
        /// </summary>
        public virtual void SearchRealTime(string strSearchText)
        {
            ItemsTable = SearchData("FileName", strSearchText, false);
        }
        #endregion

        #region ReLoadButtonCommand
        public ICommand ReLoadClickCommand
        {
            get
            {
                if (_reLoadClickCommand == null)
                    _reLoadClickCommand = new RelayCommand(new Action<object>(ReLoadClickCommand_Exec), (canexcute) => true);

                return _reLoadClickCommand;
            }
        }

        public void ReLoadClickCommand_Exec(object sender)
        {
            // Only shows the reload view; hiding it is left to other code.
            ReLoadViewVisibility = Visibility.Visible;
        }

        #endregion

        #region ListViewViewVisibility
        #region ListViewVisibility
        public Visibility ListViewVisibility
        {
            get { return _ListViewVisibility; }
            set
            {
                if (_ListViewVisibility != value)
                {
                    _ListViewVisibility = value;
                    this.OnPropertyChanged("ListViewVisibility");
                }
            }
        }
        #endregion ListViewVisibility

        #region EmptyViewVisibility
        public Visibility EmptyViewVisibility
        {
            get { return _EmptyViewVisibility; }
            set
            {
                // Keeps the list view the opposite of the empty view. Visible here collapses the
                // list; Hidden or Collapsed shows it. ListViewVisibility is set before this field,
                // so its change notice is raised first.
                if (_EmptyViewVisibility != value)
                {
                    if (value == Visibility.Visible)
                        ListViewVisibility = Visibility.Collapsed;
                    else
                        ListViewVisibility = Visibility.Visible;

                    _EmptyViewVisibility = value;
                    this.OnPropertyChanged("EmptyViewVisibility");
                }
            }
        }
        #endregion EmptyViewVisibility

        #region ReLoadViewVisibility
        public virtual Visibility ReLoadViewVisibility
        {
            get { return _reLoadViewVisibility; }
            set
            {
                if (_reLoadViewVisibility != value)
                {
                    _reLoadViewVisibility = value;
                    this.OnPropertyChanged("ReLoadViewVisibility");
                }
            }
        }
        #endregion ReLoadViewVisibility
        #endregion ListViewViewVisibility

        #region MultimediaSync_FileSyncCompleted
        /// <summary>
        /// Runs after a multimedia sync. For music with music sync checked, it reloads the
        /// playlists. For ebooks with ebook sync checked and no job yet, it starts a metadata job
        /// and writes each synced file's metadata into its matching rows. _isItemsAdded is cleared
        /// first, whatever branch runs.
        /// </summary>
        private void MultimediaSync_FileSyncCompleted(bool flag, List<string> ebookFilePath)
        {
            try
            {
                _isItemsAdded = false;

                if (MyContentsType == EContentsType.Music
                    && Plugin.DeviceHost.MultimediaSync.MusicSyncIsCheck)
                {
                    ListPlayList();
                }
                else if (MyContentsType == EContentsType.EBook
                    && this.EBookJob == null
                    && Plugin.DeviceHost.MultimediaSync.EbookSynIsCheck)
                {
                    this.EBookJob = new SyncJob();
                    EBookJob.BeginFunc = new BeginFuncDelegate(GetEbookMetadata);
                    EBookJob.JobTitle = string.Empty;
                    EBookJob.provider = null;
                    EBookJob.Parameter = EBookDataService;
                    EBookJob.DeviceName = this.Plugin.DeviceHost.DeviceHelper.DeviceName;
                    // EBookJob is already assigned at this point, so while it stays set, later
                    // completions skip this branch even when returning here.
                    if (null == EBookJob.Parameter)
                        return;
                    EBookJob.Begin();
                    // A null path list returns after the job has started, so no rows are updated.
                    if (null == ebookFilePath)
                        return;
                    string[] arrFilePath = ebookFilePath.ToArray();

                    EBookMetadata metadata = null;

                    foreach (string str in arrFilePath)
                    {
                        metadata = GetEbookMetadata(str);
                        AddEBookDownloadFolderMetaList(metadata);
                        FileInfo file = new FileInfo(str);
                        // The name is matched as written, with no wildcard added, and with
                        // quotes, brackets and wildcards escaped. O'Brien.epub becomes
                        // FileName Like 'O''Brien.epub'.
                        string searchfield = string.Format("FileName Like '{0}'", EscapeLikeValue(file.Name));
                        // Every row with that exact file name is updated, so files of the same
                        // name on different storages all get the same metadata.
                        DataRow[] rows = ItemsTable.Select(searchfield);
                        foreach (DataRow item in rows)
                        {
                            if (item == null)
                                return;

                            if (metadata != null)
                            {
                                item["Title"] = metadata.Title;
                                item["Author"] = metadata.Author;
                                item["Category"] = metadata.Category;
                                item["Copyright"] = metadata.Copyright;
                                item["Publisher"] = metadata.Publisher;
                                // PublishedDate is stored as text with a four digit year, month
                                // and day joined by hyphens. ReadDate is reset to the resource's
                                // not-read message.
                                item["PublishedDate"] = metadata.Date.ToString("yyyy-MM-dd");
                                item["ISBN"] = metadata.ISBN;
                                item["ReadDate"] = Res.MSG_Ebook_NoRead;

                                // An existing Cover is only replaced when the metadata has a
                                // cover.
                                if (metadata.BookCover != null)
                                    item["Cover"] = metadata.BookCover;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }
        #endregion

        public string MusicAddFileContent
        {
            get
            {
                // These add-button labels are written by the ConnectedMemory setter. They raise
                // PropertyChanged on every set, even when the value is unchanged.
                return _MusicAddFileContent;
            }
            set
            {
                _MusicAddFileContent = value;
                OnPropertyChanged("MusicAddFileContent");
            }
        }

        public string PhotoAddFileContent
        {
            get
            {
                return _PhotoAddFileContent;
            }
            set
            {
                _PhotoAddFileContent = value;
                OnPropertyChanged("PhotoAddFileContent");
            }
        }

        public string VideoAddFileContent
        {
            get
            {
                return _VideoAddFileContent;
            }
            set
            {
                _VideoAddFileContent = value;
                OnPropertyChanged("VideoAddFileContent");
            }
        }

        public string EBookAddFileContent
        {
            get
            {
                return _EBookAddFileContent;
            }
            set
            {
                _EBookAddFileContent = value;
                OnPropertyChanged("EBookAddFileContent");
            }
        }

        public string RingToneAddFileContent
        {
            get
            {
                return _RingToneAddFileContent;
            }
            set
            {
                _RingToneAddFileContent = value;
                OnPropertyChanged("RingToneAddFileContent");
            }
        }
        //2012.12.18 "+"버튼 누르는 횟수변경을위한 ContextMenu들 PluginSet
        //2012.12.19 Resource. UI를 위한 작업.
        #region 내장메모리 Example
        public ObservableCollection<MenuItem> ConnectedMemory
        {
            // The first read creates an empty collection and returns it. After that, the
            // collection is returned only while Memorymenu has two or more items. With exactly one
            // item, _bDragAndDropContextOpened is cleared and null is returned. With no menu or no
            // items, null is returned as well.
            get
            {
                if (_ConnectedMemory == null)
                {
                    _ConnectedMemory = new ObservableCollection<MenuItem>();
                    return _ConnectedMemory;
                }
                else
                {
                    if(Memorymenu != null && Memorymenu.Items!=null)
                    {
                        if (Memorymenu.Items.Count == 1)
                        {
                            this._bDragAndDropContextOpened = false;
                            return null;
                        }
                        else if (Memorymenu.Items.Count >= 2)
                        {
                            return _ConnectedMemory;
                        }
                    }
                    return null;
                }
                
            }
            set
            {
                // The collection held before is emptied before being replaced; any other holder of
                // that same object sees it emptied.
                if (_ConnectedMemory != null)
                {
                    _ConnectedMemory.Clear();
                    _ConnectedMemory = null;
                }

                if (_ConnectedMemory == null)
                    _ConnectedMemory = new ObservableCollection<MenuItem>();

                _ConnectedMemory = value;

                // With more than one memory entry and the Whole view, each add-button label gets a
                // trailing " ▼" to mark that it opens a memory menu. Otherwise plain labels are
                // used and the new collection is emptied, so a single memory shows no menu.
                if(_ConnectedMemory.Count > 1 && UseViewEMemoryType == EMemoryType.Whole)
                {
                    MusicAddFileContent = (string.Format("{0} {1}", Res.MNU_AddMusic, "▼"));
                    PhotoAddFileContent = (string.Format("{0} {1}", Res.MNU_AddPhoto, "▼"));
                    VideoAddFileContent = (string.Format("{0} {1}", Res.MNU_AddVideo, "▼"));
                    EBookAddFileContent = (string.Format("{0} {1}", Res.MSG_Ebook_Add, "▼"));
                    RingToneAddFileContent = (string.Format("{0} {1}", Res.MNU_AddRingtone, "▼"));
                }
                else
                {
                    MusicAddFileContent = Res.MNU_AddMusic;
                    PhotoAddFileContent = Res.MNU_AddPhoto;
                    VideoAddFileContent = Res.MNU_AddVideo;
                    EBookAddFileContent = Res.MSG_Ebook_Add;
                    RingToneAddFileContent = Res.MNU_AddRingtone;

                    _ConnectedMemory.Clear();
                }
                
                OnPropertyChanged("ConnectedMemory");
            }
        }
        #endregion

        #region _MemorySelectCommand
        public ICommand MemorySelectCommand_File
        {
            get
            {
                if (_MemorySelectCommand_File == null)
                {
                    _MemorySelectCommand_File = new RelayCommand(new Action<object>(MemorySelectCommand_File_Execute), (canexecute) => true);
                }

                return _MemorySelectCommand_File;
            }
        }
        /// <summary>
        /// param is a memory position string. The target storage is set first, and then the
        /// add-files flow runs against it.
        /// </summary>
        public void MemorySelectCommand_File_Execute(object param)
        {
            if (Plugin.IsDispose)
                return;
            DevInfo_CurrentSetting(param);
            AddFilesCommand_Exec();
        }

        /// <summary>
        /// Maps "in", "in_2", "in_3" and "out_add1" to the matching storage and position. Null, a
        /// non-string or any other value changes nothing, so the add then goes to the storage
        /// chosen last.
        /// </summary>
        private void DevInfo_CurrentSetting(object param)
        {
            string str = param as string;
            if (str == null)
                return;
            if (str.Equals("in"))
            {
                _addMemoryPosiotion = "in";
                DevInfo_Current = DevInfo_Internal;
            }
            else if (str.Equals("in_2"))
            {
                _addMemoryPosiotion = "in_2";
                DevInfo_Current = DevInfo_Internal_2;
            }
            else if (str.Equals("in_3"))
            {
                _addMemoryPosiotion = "in_3";
                DevInfo_Current = DevInfo_Internal_3;
            }
            else if(str.Equals("out_add1"))
            {
                _addMemoryPosiotion = "out_add1";
                DevInfo_Current = DevInfo_External;
            }
        }
        #endregion

        #region PreviewMouseLeftButtonDownCommand
        public ICommand PreviewMouseLeftButtonDownCommand
        {
            get
            {
                if (_PreviewMouseLeftButtonDownCommand == null)
                {
                    _PreviewMouseLeftButtonDownCommand = new RelayCommand(new Action<object>(PreviewMouseLeftButtonDownCommand_Execute), new Predicate<object>(PreviewMouseLeftButtonDownCommand_CanExecute));
                }

                return _PreviewMouseLeftButtonDownCommand;
            }
        }
        public bool PreviewMouseLeftButtonDownCommand_CanExecute(object sender)
        {
            return true;
        }
        /// <summary>
        /// Passes the mouse down's original source element to the drag-drop helper's two checks;
        /// the second check also gets the current selection.
        /// </summary>
        public void PreviewMouseLeftButtonDownCommand_Execute(object sender)
        {
            if (Plugin.IsDispose)
                return;
            MouseButtonEventArgs e = sender as MouseButtonEventArgs;
            if (e != null && this.Plugin != null && Plugin.PluginHost != null)
            {
                Plugin.PluginHost.DragDropHelper.CheckIsOnDraggableControl(e.OriginalSource as FrameworkElement);
                Plugin.PluginHost.DragDropHelper.CheckPointIsInSelecteItems(e.OriginalSource as FrameworkElement, this.SelectedItems);
            }
        }
        #endregion
        // are there internal and external memory
        #region InternalExternalMemoryController
        public bool IsExistInternalMemory
        {
            get
            {
                return _isExistInternalMemory;
            }
            set
            {
                _isExistInternalMemory = value;
                OnPropertyChanged("IsExistInternalMemory");
            }
        }

        /// <summary>
        /// Like its neighbours, this setter raises PropertyChanged on every assignment, whether or
        /// not the value changed.
        /// </summary>
        public bool IsExistInternalMemory_2
        {
            get
            {
                return _isExistInternalMemory_2;
            }
            set
            {
                _isExistInternalMemory_2 = value;
                OnPropertyChanged("IsExistInternalMemory_2");
            }
        }

        public bool IsExistInternalMemory_3
        {
            get
            {
                return _isExistInternalMemory_3;
            }
            set
            {
                _isExistInternalMemory_3 = value;
                OnPropertyChanged("IsExistInternalMemory_3");
            }
        }

        public bool IsExistExternalMemory
        {
            get
            {
                return _isExistExternalMemory;
            }
            set
            {
                _isExistExternalMemory = value;
                OnPropertyChanged("IsExistExternalMemory");
            }
        }

        public bool IsShowMemorySelectTool
        {
            get
            {
                return _isShowMemorySelectTool;
            }
            set
            {
                _isShowMemorySelectTool = value;
                OnPropertyChanged("IsShowMemorySelectTool");
            }
        }

        public string ExternalMemoryDirveName
        {
            get
            {
                return _externalMemoryDirveName;
            }
            set
            {
                _externalMemoryDirveName = value;
                OnPropertyChanged("ExternalMemoryDirveName");
            }
        }

        public string InternalMemoryDirveName
        {
            get
            {
                return _internalMemoryDirveName;
            }
            set
            {
                _internalMemoryDirveName = value;
                OnPropertyChanged("InternalMemoryDirveName");
            }
        }
        public string InternalMemoryDirveName_2
        {
            get
            {
                return _internalMemoryDirveName_2;
            }
            set
            {
                _internalMemoryDirveName_2 = value;
                OnPropertyChanged("InternalMemoryDirveName_2");
            }
        }

        public string InternalMemoryDirveName_3
        {
            get
            {
                return _internalMemoryDirveName_3;
            }
            set
            {
                _internalMemoryDirveName_3 = value;
                OnPropertyChanged("InternalMemoryDirveName_3");
            }
        }
        #endregion

        #region search
        /// <summary>
        /// Created on the first RunBgwSearch, not in the constructor.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            bgwSearch = new BackgroundWorker();
            bgwSearch.DoWork += new DoWorkEventHandler(OnBgwSearchDoWork);
            bgwSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBgwSearchRunWorkerCompleted);
        }

        /// <summary>
        /// Gives the search a settle delay: each pass clears the flag and sleeps 150 ms, and a new
        /// SearchText during a pass sets the flag again. Example: letters typed at 0, 100 and 200
        /// ms. The first starts the worker, and the second sets the flag. At 150 ms the loop clears
        /// it and sleeps until 300, while the third sets it again at 200. A last pass ends at 450
        /// ms, and the search then runs once with the final text.
        /// </summary>
        private void OnBgwSearchDoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                // Reset the flag to allow the filter operation to exit with a pending request
                // this amounts to a simple type of thread migration. If more operations occur
                // the work the thread was doing can be abandoned for a new migration to perform
                // a new search operation.
                _filterPendingFlag = false;

                // Simulate a log running process
                System.Threading.Thread.Sleep(150);
            }
            // If the reset above didn't work, it means a new filter request is pending, do the
            // loop again and repeat the process.
            while (_filterPendingFlag);

        }

        protected virtual void RunBgwSearch()
        {
            if (bgwSearch == null)
            {
                InitializeBackgroundWorker();
            }
            // Do we need to wait for the current search operation to complete (if this is a thread migration we may choose to let it finish and ignore the rl ="","other thread"
            // or do we want to allow it to exit then run the new filter (we choose the latter.
            if (bgwSearch.IsBusy)
                _filterPendingFlag = true;
            else
                bgwSearch.RunWorkerAsync();
        }

        /// <summary>
        /// Completion runs the real search with the latest _searchText. On the UI thread a
        /// BackgroundWorker started there raises this event on that thread, which is where the
        /// RowFilter is set. UnloadPlayerRelocate runs after the filter is applied.
        /// </summary>
        private void OnBgwSearchRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Invoke the search again
            SearchRealTime(_searchText);

            // Reset our flag so we don't endlessly loop the search thread.
            _filterPendingFlag = false;

            UnloadPlayerRelocate();
        }


        public String SearchText
        {
            get { return _searchText; }

            set
            {
                // The text is stored before the worker is kicked, so the completion handler always
                // reads the newest value.
                _searchText = value;
                RunBgwSearch();
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Single-field form; wraps the field in an array for the overload below.
        /// </summary>
        public DataTable SearchData(string searchField, string searchText, bool bCancel)
        {
            string[] field = new string[] { searchField };
            return SearchData(field, searchText, bCancel);
        }
        /// <summary>
        /// Builds a DataView RowFilter of "field like '%text%'" terms joined by OR. The trailing "
        /// OR " (4 characters) is cut, and a memory-position clause from FieldToMemPosString is
        /// appended. Example: fields FileName and Title with text ab give "FileName like '%ab%' OR
        /// Title like '%ab%'" followed by the position clause. Blank text uses the position clause
        /// alone. Any exception, including a bad filter, is logged and leaves the previous filter
        /// in place.
        /// </summary>
        public DataTable SearchData(string[] searchField, string searchText, bool bCancel)
        {
            string str = string.Empty;
            try
            {
                // Only spaces are stripped for this test, so text made of tabs still counts as
                // search text.
                if (searchText.Length > 0 && searchText.Replace(" ", "") != string.Empty) //공백문자 있으면 체크하여 넘어간다.
                {
                    foreach (string field in searchField)
                    {
                        // Single quotes are doubled so that a name such as O'Brien stays inside
                        // the quoted literal, and brackets and wildcards are matched as text.
                        str += field + " like '%" + EscapeLikeValue(searchText) + "%' OR ";
                    }
                    str = str.Substring(0, str.Length - 4);
                    str += FieldToMemPosString(UseViewEMemoryType, true);
                }
                else
                {
                    str += FieldToMemPosString(UseViewEMemoryType, false);
                }


                // The filter goes on MusicTable's default view, so views bound to it update while
                // the table's rows stay untouched.
                MusicTable.DefaultView.RowFilter = str;
            }
            catch (Exception)
            {
                if (PluginHost != null)
                    PluginHost.EvvinorLogger.Log("##QRS can not Search List");
            }

            return MusicTable;
        }
        #endregion search
    }
    /// <summary>
    /// Carries a drag source's data: format, selected rows, items table, memory position and owning
    /// plugin. The transfer helper fields are marked NonSerialized, so serialization skips them.
    /// </summary>
    [Serializable]
    public class ExternalFileSource
    {
        [field: NonSerialized]
        public SyncJob _TransferListJob = null;
        [field: NonSerialized]
        public TransferListDataHelper _TransferManagerSender = null;
        [field: NonSerialized]
        public TransferListDataHelper _TransferManagerReceiver = null;
        [field: NonSerialized]
        public TransferListViewHelper _TransferManagerSenderView = null;
        [field: NonSerialized]
        public TransferListViewHelper _TransferManagerReceiverView = null;

        /// <summary>
        /// Replaced by the constructor's dataFormat argument.
        /// </summary>
        public GongSolutions.Wpf.DragDrop.DataFormat DataFormat = MultiDataObjectFormat.FileListDataFormat;
        public System.Collections.IList SelectedItems;
        public System.Data.DataTable ItemsTable;
        public string MemPosition = string.Empty;
        /// <summary>
        /// The constructor doesn't set this view; callers assign it themselves when needed.
        /// </summary>
        public DataView ItemsTable_DV;
        public object Plugin;

        /// <summary>
        /// MemPosition is taken from the first selected row's Position, so the selected items must
        /// be DataRowView rows. An empty selection gives "out".
        /// </summary>
        public ExternalFileSource(object plg, GongSolutions.Wpf.DragDrop.DataFormat dataFormat, System.Collections.IList selectedItems, System.Data.DataTable itemsTable)
        {
            this.Plugin = plg;
            this.DataFormat = dataFormat;
            this.SelectedItems = selectedItems;
            this.ItemsTable = itemsTable;
            if (this.SelectedItems.Count > 0)
            {
                MemPosition = (this.SelectedItems[0] as System.Data.DataRowView).Row["Position"].ToString();
            }
            else
            {
                MemPosition = "out";
            }
        }
    }
}
