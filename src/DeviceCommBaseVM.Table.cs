/*
 * Backs a device media list view model. It builds the columns of ItemsTable, keyed on file path
 * plus memory position, and subscribes to device events so that rows and the device cache follow
 * files created, updated or deleted on the device. Files added to the list are sent to the device,
 * either from the PC or from another device's selection or clipboard. Media metadata moves between
 * table rows and a per-device database keyed on device ID, normalized path and memory position.
 * SetColumnSet has to run before rows are added or looked up, because it creates the key that
 * Rows.Find relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Data;
using System.IO;
using System.ComponentModel;

using GongSolutions.Wpf.DragDrop;
using Evvinor.MVVM;

using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Util;

using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject,IShowLoadingAnimation, IViewProperties,IViewInWindowsExplorer
    {
        /// <summary>
        /// Call once per instance. A second call would subscribe every handler again and would
        /// throw when re-adding a column name that already exists.
        /// </summary>
        private void SetColumnSet()
		{
            // A disposed plugin gets no handlers and no columns, so the table stays empty.
            if (this.Plugin.IsDispose) return;
            this.Plugin.DeviceHelper.FileEvent += DeviceHelper_FileEvent;
            this.Plugin.DeviceHelper.Device.AddableConnectionEvent += AddableConnection_Event;

            // The direct create, update and delete handlers are attached only when UseAddMTPEvent
            // is true; without them, changes made on the device reach the table only through
            // FileEvent or a refresh.
            if (UseAddMTPEvent)
            {
                this.Plugin.PluginHost.DeviceCenter.OnDirectCreated += DeviceCenter_OnDirectCreated;
                this.Plugin.PluginHost.DeviceCenter.OnDirectDeleted += DeviceCenter_OnDirectDeleted;
                this.Plugin.PluginHost.DeviceCenter.OnDirectUpdated += DeviceCenter_OnDirectUpdated;
            }

            // Each name becomes one column. Sizes, play state and dimensions are Int64, flags are
            // Boolean, covers and thumbnails are byte arrays, and any other name becomes a string
            // column through Columns.Add(string).
            foreach (string col in MakeDataColumns)
			{
				if (col == "FileSize")
				{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = System.Type.GetType("System.Int64");
					dataColumn.ColumnName = col;
					ItemsTable.Columns.Add(dataColumn);
				}
				else if (col == "PlayState")
				{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = System.Type.GetType("System.Int64");
					dataColumn.ColumnName = col;
					// New rows start as Unknown until a player state is written, so the column
					// never holds DBNull.
					dataColumn.DefaultValue = (int)EPlayState.Unknown;
					ItemsTable.Columns.Add(dataColumn);
				}
				else if (col == "LinkError")
				{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = System.Type.GetType("System.Boolean");
					dataColumn.ColumnName = col;
					ItemsTable.Columns.Add(dataColumn);
				}				
				else if (col == "IsListing")
				{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = System.Type.GetType("System.Boolean");
					dataColumn.ColumnName = col;
					ItemsTable.Columns.Add(dataColumn);
				}
                else if (col == "Cover")
                {
                    DataColumn dataColumn = new DataColumn();
                    dataColumn.DataType = System.Type.GetType("System.Byte[]");
                    dataColumn.ColumnName = col;
                    ItemsTable.Columns.Add(dataColumn);
                }
				else if (col == "Image" || col == "MusicThumbnail" || col == "VideoThumbnail")
				{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = System.Type.GetType("System.Byte[]");
					dataColumn.ColumnName = col;
					ItemsTable.Columns.Add(dataColumn);
				}
				else if (col == "Width" || col == "Height")
				{
					DataColumn dataColumn = new DataColumn();
					dataColumn.DataType = System.Type.GetType("System.Int64");
					dataColumn.ColumnName = col;
					ItemsTable.Columns.Add(dataColumn);
				}
                else
                {
                    ItemsTable.Columns.Add(col);
                }
			}
            // The composite key makes each (FilePath, Position) pair unique, so the same path may
            // appear once per memory. Adding a second row with an existing pair throws a
            // ConstraintException. Rows.Find calls must pass the values in this order: path first,
            // then position.
            ItemsTable.PrimaryKey = new DataColumn[] { ItemsTable.Columns["FilePath"], ItemsTable.Columns["Position"] };
		}
        
        /// <summary>
        /// Handles deletion events for files on this plugin's device and ignores events raised for
        /// any other device's helper.
        /// </summary>
        void DeviceCenter_OnDirectDeleted(object sender, FileServiceEventArgs e)
        {
            if (this.Plugin.IsDispose) return;
            if (this.Plugin.PluginHost.DeviceCenter.GetDeviceHelper(e.FileInfo.ConInfo.Parent) == this.Plugin.DeviceHelper)
            {
                // Single quotes are doubled because DataTable filter expressions use quotes as
                // string delimiters; a PUOID such as a'b becomes a''b.
                string addquery = string.Format("PUOID='{0}' AND Position='{1}'", Convert.ToString((object)e.FileInfo.PUOID).Replace("'", "''"), GetMemoryTypeByConn(e.FileInfo.ConInfo));
                DataRow[] foundRow = ItemsTable.Select(addquery);
                // The cache entry is dropped only when a matching row exists. Its media type comes
                // from the path of the first matching row, not from the event, because the file no
                // longer exists to be inspected.
                if (foundRow != null && foundRow.Length > 0)
                {
                    this.Plugin.DeviceHelper.DeleteCacheFile(e.FileInfo, this.Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(foundRow[0]["FilePath"].ToString()), CompareDuplicateCache.PUOID);
                    FileEvent(e);
                }
            }
        }

        /// <summary>
        /// Shared by the created and updated handlers. Only events whose EventMode is Insert change
        /// anything, so update events that carry another mode have no effect here.
        /// </summary>
        void DirectInsertUpdate(FileServiceEventArgs e)
        {
            if (this.Plugin.IsDispose) return;
            if (this.Plugin.PluginHost.DeviceCenter.GetDeviceHelper(e.FileInfo.ConInfo.Parent) == this.Plugin.DeviceHelper)
            {
                bool isType = false;
                // The media type is a flag set, so each test masks one flag. A file flagged as
                // Video is taken only when this view's MyContentsType is Video.
                EMediaType type = this.Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(e.FileInfo.Path);
                if ((type & EMediaType.Music) == EMediaType.Music && MyContentsType == EContentsType.Music)
                {
                    isType = true;
                }
                else if ((type & EMediaType.Image) == EMediaType.Image && MyContentsType == EContentsType.Image)
                {
                    isType = true;
                }
                else if ((type & EMediaType.Video) == EMediaType.Video && MyContentsType == EContentsType.Video)
                {
                    isType = true;
                }
                if (isType)
                {
                    if (e.EventMode == EventMode.Insert)
                    {
                        // The cache check keeps a repeated insert event from adding a second
                        // entry. The file event is raised first, the cache entry is added next,
                        // and metadata loading runs last, once both exist.
                        if (!this.Plugin.DeviceHelper.CheckExistCache(e.FileInfo))
                        {
                            FileEvent(e);
                            this.Plugin.DeviceHelper.AddCacheFile(e.FileInfo);
                            GetMetaData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a connection becomes addable: the list is reloaded and the UI is flagged for
        /// update before the external memory is inspected.
        /// </summary>
        void AddableConnection_Event(object sender, EventArgs e)
        {
            RefreshList();
            UIUpdate = true;
            if (DevInfo_External != null)
            {
                long total = 0, free = 0;
                this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref total, ref free);
                // A free size of zero is taken to mean the external memory is unusable, so its
                // name is not shown and its open-state event is not hooked. Each event that
                // reports free space attaches the handler again.
                if (free != 0)
                {
                    ExternalMemoryDirveName = DevInfo_External.DisplayVolumeName;
                    DevInfo_External.OpenStateEvent += DevInfo_External_OpenStateEvent;
                }
            }
        }

        void DeviceCenter_OnDirectUpdated(object sender, FileServiceEventArgs e)
        {
            DirectInsertUpdate(e);
        }

        void DeviceCenter_OnDirectCreated(object sender, FileServiceEventArgs e)
        {
            DirectInsertUpdate(e);
        }

        /// <summary>
        /// The commands this guards are enabled only when at least one item is selected; a null
        /// selection list counts as empty.
        /// </summary>
        bool CanExecuteDisable_Command()
        {
            return !(SelectedItems == null || SelectedItems.Count < 1);
        }

        /// <summary>
        /// Maps a memory type to the string stored in the Position column. Types without a mapping,
        /// Whole for example, give an empty string.
        /// </summary>
        string GetStringMemoryType(EMemoryType type)
        {
            string memType = string.Empty;
            if (type == EMemoryType.Internal)
                memType = "in";
            else if (type == EMemoryType.Internal_Add2)
                memType = "in_2";
            else if (type == EMemoryType.Internal_Add3)
                memType = "in_3";
            else if (type == EMemoryType.External_Add1)
                memType = "out_add1";
            return memType;
        }

        /// <summary>
        /// Reverses GetStringMemoryType, ignoring letter case. Null, empty or unknown text yields
        /// Whole, so the round trip Whole to "" to Whole holds, and "IN_2" maps to Internal_Add2.
        /// </summary>
        protected EMemoryType GetMemoryType(string memType)
        {
            EMemoryType retType = EMemoryType.Whole;
            if (!string.IsNullOrEmpty(memType))
            {
                if (memType.ToLower().Equals("in"))
                {
                    retType = EMemoryType.Internal;
                }
                else if (memType.ToLower().Equals("in_2"))
                {
                    retType = EMemoryType.Internal_Add2;
                }
                else if (memType.ToLower().Equals("in_3"))
                {
                    retType = EMemoryType.Internal_Add3;
                }
                else if (memType.ToLower().Equals("in"))
                {
                    retType = EMemoryType.Internal;
                }
                else if (memType.ToLower().Equals("out_add1"))
                {
                    retType = EMemoryType.External_Add1;
                }
            }

            return retType;
        }

        /// <summary>
        /// Removes the row for a path and memory pair, if one exists. The arguments are swapped
        /// when building the key because the table's primary key lists FilePath before Position;
        /// nothing happens when no row matches.
        /// </summary>
        private void OverlappedRow(string MemType, string strFilePos)
        {
            DataRow foundRow = ItemsTable.Rows.Find(new object[] { strFilePos, MemType });
            if (foundRow != null)
            {
                ItemsTable.Rows.Remove(foundRow);
            }
        }
          
        /// <summary>
        /// Records at most one ebook add action per format, however many files are given. For
        /// example, a.txt, b.TXT and c.epub produce one TXT action and one EPUB action, because
        /// extensions are compared in upper case.
        /// </summary>
        void SendCRMLog(string[] strFilePos)
        {
            if (this.Plugin.IsDispose) return;
            bool isEpub = false, isTxt = false;
            for (int i = 0; i < strFilePos.Length; i++)
            {
                string filePath = strFilePos[i];
                FileInfo f = new FileInfo(filePath);
                if (f.Extension.ToUpper() == ".TXT")
                {
                    isTxt = true;
                }
                else if (f.Extension.ToUpper() == ".EPUB")
                {
                    isEpub = true;
                }
            }

            if (isTxt)
            {
                string category = "TXT";
                this.Plugin.PluginHost.CRMManager.AddAction(CRM_Category.Ebook, DEbookAction.AddTo, category, true);
            }

            if (isEpub)
            {
                string category = "EPUB";
                this.Plugin.PluginHost.CRMManager.AddAction(CRM_Category.Ebook, DEbookAction.AddTo, category, true);
            }
        }

        /// <summary>
        /// Entry point for files dropped or pasted onto the list. It either copies another device's
        /// selected rows to the current memory or sends PC paths to the device. Any exception is
        /// logged and not rethrown.
        /// </summary>
        public void AddToList(string[] strFilePos)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                // The loading animation is shown only for connection modes other than local
                // contents and wireless.
                if (ConMode != ConnectionMode.LocalContents && ConMode != ConnectionMode.WirelessConnection)
                {
                    ShowLoadingAnimation = true;
                }

                // The metadata thread is stopped before any transfer starts, so it does not keep
                // walking the table while the transfer runs.
                StopMetaDataThread();
                int totalCount = 0;

                if (MyContentsType == EContentsType.EBook)
                {
                    SendCRMLog(strFilePos);
                }

                // For device-to-device work the incoming paths are not used; the source rows come
                // from the drag source's view model or from the clipboard manager.
                if (IsDeviceToDeviceDrop || IsDeviceToDevicePaste)
                {
                    IList list = null;
                    IDeviceConnectionInfo conInfo_Phone_0 = null;
                    IDeviceConnectionInfo conInfo_Phone_1 = null;
                    IDeviceConnectionInfo conInfo_Phone_2 = null;
                    IDeviceConnectionInfo conInfo_External = null;

                    if (IsDeviceToDeviceDrop)
                    {
                        list = SourceConnectionInfo.CreateInstInfo.SelectedItems;
                        conInfo_Phone_0 = SourceConnectionInfo.CreateInstInfo.DevInfo_Internal;
                        conInfo_Phone_1 = SourceConnectionInfo.CreateInstInfo.DevInfo_Internal_2;
                        conInfo_Phone_2 = SourceConnectionInfo.CreateInstInfo.DevInfo_Internal_3;
                        conInfo_External = SourceConnectionInfo.CreateInstInfo.DevInfo_External;
                    }
                    else
                    {
                        list = this.Plugin.PluginHost.ClipboardManager.SelectedItems;
                        conInfo_Phone_0 = this.Plugin.PluginHost.ClipboardManager.DevInfo_Internal;
                        conInfo_Phone_1 = this.Plugin.PluginHost.ClipboardManager.DevInfo_Internal_2;
                        conInfo_Phone_2 = this.Plugin.PluginHost.ClipboardManager.DevInfo_Internal_3;
                        conInfo_External = this.Plugin.PluginHost.ClipboardManager.DevInfo_External;
                    }

                    List<string> files_Phone_0 = new List<string>();
                    List<string> files_Phone_1 = new List<string>();
                    List<string> files_Phone_2 = new List<string>();
                    List<string> files_External = new List<string>();

                    DataRowView item = null;

                    totalCount = list.Count;
                    // Rows are grouped by their Position value, using the strings
                    // GetStringMemoryType produces. Any value other than in, in_2 or in_3,
                    // out_add1 included, goes to the external group. Iterating backwards adds each
                    // group's paths in reverse selection order.
                    for (int i = (list.Count - 1); i >= 0; i--)
                    {
                        item = list[i] as DataRowView;

                        if (item.Row["Position"].ToString() == "in")
                            files_Phone_0.Add(item.Row["FilePath"].ToString());
                        else if (item.Row["Position"].ToString() == "in_2")
                            files_Phone_1.Add(item.Row["FilePath"].ToString());
                        else if (item.Row["Position"].ToString() == "in_3")
                            files_Phone_2.Add(item.Row["FilePath"].ToString());
                        else
                            files_External.Add(item.Row["FilePath"].ToString());
                    }

                    if (files_Phone_0.Count > 0)
                    {
                        // Each group is passed through CheckSktFeaturePhoneMusicTransfer, and the
                        // array it returns replaces the group. A group left empty starts no
                        // transfer and counts as empty in the final check.
                        string[] Phone_0_Files = CheckSktFeaturePhoneMusicTransfer(files_Phone_0.ToArray());
                        files_Phone_0.Clear();
                        files_Phone_0 = Phone_0_Files.ToList<string>();

                        if (files_Phone_0.Count > 0)
                        {
                            // A group whose source connection equals the current connection is not
                            // transferred, since source and destination would be the same memory;
                            // the animation is hidden instead.
                            if (!conInfo_Phone_0.Equals(DevInfo_Current))
                            {
                                if (ConMode != ConnectionMode.LocalContents && ConMode != ConnectionMode.WirelessConnection)
                                {
                                    ShowLoadingAnimation = true;
                                }
                                // The files go to the root of the current memory, and progress is
                                // reported through callback. The three blocks that follow repeat
                                // this for the other memory groups.
                                this.Plugin.DeviceHelper.TransferDeviceToDevice(conInfo_Phone_0, files_Phone_0.ToArray(), DevInfo_Current, "\\", new ExecCallback(callback), true);
                            }
                            else
                            {
                                ShowLoadingAnimation = false;
                            }
                        }
                    }

                    if (files_Phone_1.Count > 0)
                    {
                        string[] Phone_1_Files = CheckSktFeaturePhoneMusicTransfer(files_Phone_1.ToArray());
                        files_Phone_1.Clear();
                        files_Phone_1 = Phone_1_Files.ToList<string>();

                        if (files_Phone_1.Count > 0)
                        {
                            if (!conInfo_Phone_1.Equals(DevInfo_Current))
                            {
                                if (ConMode != ConnectionMode.LocalContents && ConMode != ConnectionMode.WirelessConnection)
                                {
                                    ShowLoadingAnimation = true;
                                }
                                this.Plugin.DeviceHelper.TransferDeviceToDevice(conInfo_Phone_1, files_Phone_1.ToArray(), DevInfo_Current, "\\", new ExecCallback(callback), true);
                            }
                            else
                            {
                                ShowLoadingAnimation = false;
                            }
                        }
                    }

                    if (files_Phone_2.Count > 0)
                    {
                        string[] Phone_2_Files = CheckSktFeaturePhoneMusicTransfer(files_Phone_2.ToArray());
                        files_Phone_2.Clear();
                        files_Phone_2 = Phone_2_Files.ToList<string>();

                        if (files_Phone_2.Count > 0)
                        {
                            if (!conInfo_Phone_2.Equals(DevInfo_Current))
                            {
                                if (ConMode != ConnectionMode.LocalContents && ConMode != ConnectionMode.WirelessConnection)
                                {
                                    ShowLoadingAnimation = true;
                                }
                                this.Plugin.DeviceHelper.TransferDeviceToDevice(conInfo_Phone_2, files_Phone_2.ToArray(), DevInfo_Current, "\\", new ExecCallback(callback), true);
                            }
                            else
                            {
                                ShowLoadingAnimation = false;
                            }
                        }
                    }

                    if (files_External.Count > 0)
                    {
                        string[] External_Files = CheckSktFeaturePhoneMusicTransfer(files_External.ToArray());
                        files_External.Clear();
                        files_External = External_Files.ToList<string>();

                        if (files_External.Count > 0)
                        {
                            if (!conInfo_External.Equals(DevInfo_Current))
                            {
                                if (ConMode != ConnectionMode.LocalContents && ConMode != ConnectionMode.WirelessConnection)
                                {
                                    ShowLoadingAnimation = true;
                                }
                                this.Plugin.DeviceHelper.TransferDeviceToDevice(conInfo_External, files_External.ToArray(), DevInfo_Current, "\\", new ExecCallback(callback), true);
                            }
                            else
                            {
                                ShowLoadingAnimation = false;
                            }
                        }
                    }

                    // Both mode flags are cleared before the empty check, so the next drop or
                    // paste is treated as coming from the PC unless the flags are set again.
                    if (IsDeviceToDevicePaste) IsDeviceToDevicePaste = false;
                    if (IsDeviceToDeviceDrop) IsDeviceToDeviceDrop = false;

                    // If no group had files left, no transfer started and nothing will hide the
                    // animation later, so it is hidden here.
                    if (files_Phone_0.Count == 0 && files_Phone_1.Count == 0 && files_Phone_2.Count == 0 && files_External.Count == 0)
                    {
                        ShowLoadingAnimation = false;
                        return;
                    }
                }
                else
                {
                    // For PC sources the filtered array replaces the caller's array. An empty
                    // result hides the animation and returns without a transfer.
                    strFilePos = CheckSktFeaturePhoneMusicTransfer(strFilePos);
                    totalCount = strFilePos.Length;
                    if (strFilePos.Length > 0)
                    {
                        // When a playlist is selected its name is passed along with the transfer;
                        // otherwise the shorter overload is used.
                        if (SelectedPlaylist != null)
                            this.Plugin.DeviceHelper.TransferToDevice(DevInfo_Current, strFilePos, new ExecCallback(Callback_Progress),true, SelectedPlaylist != null ? SelectedPlaylist.Name : String.Empty);
                        else
                            this.Plugin.DeviceHelper.TransferToDevice(DevInfo_Current, strFilePos, new ExecCallback(Callback_Progress),true);
                    }
                    else
                    {
                        ShowLoadingAnimation = false;
                        return;
                    }
                }
            }
            catch (Exception exc_core)
            {
                THNRLogger.Log(exc_core.Message);
            }
        }

        public virtual int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Change notification is raised only when the index actually changes.
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        public virtual object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            // OpenProperties is updated on every assignment, before the equality check, so setting
            // the same item again still refreshes it. A null selection makes it Visible and any
            // item makes it Collapsed. Equality here is reference equality.
            set
            {
                if (value == null)
                    OpenProperties = Visibility.Visible;
                else
                    OpenProperties = Visibility.Collapsed;

                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public virtual IList SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            // This compares list references. Changing the contents of the current list raises no
            // notification; only assigning a different list does.
            set
            {
                if (_selectedItems != value)
                {
                    _selectedItems = value;
                    OnPropertyChanged("SelectedItems");
                }
            }
        }

        /// <summary>
        /// Returns null when the cell is DBNull or not a string, because of the as cast.
        /// </summary>
        protected string GetFilePath(DataRowView item)
        {
            return item.Row["FilePath"] as string;
        }

        protected string GetFilePath(DataRow item)
        {
            return item["FilePath"] as string;
        }

        /// <summary>
        /// Identifies the device in media database keys. When any link in the plugin chain is
        /// missing, a fixed identifier is returned, so all such lookups share one key.
        /// </summary>
        protected string DeviceID
        {
            get
            {
                if (this.Plugin != null && this.Plugin.DeviceHost != null && this.Plugin.DeviceHost.DeviceHelper != null && this.Plugin.DeviceHost.DeviceHelper.Device != null)
                {
                    return this.Plugin.DeviceHost.DeviceHelper.Device.IMEI.ToString();
                }
                else return "QUAVILORMOBILETEST";
            }
        }

        /// <summary>
        /// PC <--> Device connection mode 인 경우 데이터 베이스 사용 (DB는 디바이스 안에 있으므로 연결 개념이 없음)
        /// </summary>
        protected bool IsUseThumbnailDB
        {
            // Only these three connection modes read or write the thumbnail database; every other
            // mode returns false.
            get
            {
                if (this.ConMode == ConnectionMode.WirelessConnection || this.ConMode == ConnectionMode.USBConnection || this.ConMode== ConnectionMode.LocalContents)
                {
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Resolved lazily and cached. An empty result is not cached, so GetThumbnailFolder runs
        /// again on the next read.
        /// </summary>
        protected string LocalThumbnailFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_localThumbnailFolder))
                {
                    _localThumbnailFolder = GetThumbnailFolder();
                }
                return _localThumbnailFolder;
            }
        }

        /// <summary>
        /// Normalizes a device path before it is used as a database key. Only wireless connections
        /// change it: leading characters that occur in the connection's drive string, minus its
        /// trailing backslash, are removed. With a drive string "E:\", the path "E:\Music\a.mp3"
        /// becomes "\Music\a.mp3". Other modes, or a memory type with no connection, keep the path
        /// unchanged.
        /// </summary>
        private string GetPrefixDeviceFilePath(string deviceFilePath, string deviceMemType)
        {
            string strFilePath = deviceFilePath;
            if (this.ConMode == ConnectionMode.WirelessConnection)
            {
                IDeviceConnectionInfo currConInfo = GetConnectionInfo(deviceMemType);
                if (currConInfo != null)
                {
                    strFilePath = deviceFilePath.TrimStart(currConInfo.Drive.ToString().TrimEnd(new char[] { '\\' }).ToCharArray());
                }
            }
            return strFilePath;
        }           

        /// <summary>
        /// Deletes the database entry for a row, using the same DeviceID, normalized path and
        /// position key used when it was stored, so the keys match. It does nothing when the host,
        /// the manager or the row is missing.
        /// </summary>
        protected void DelDeviceMediaDBItem(DataRow dataRow)
        {
            if (this.Plugin.PluginHost != null && this.Plugin.PluginHost.DeviceMediaFileManager != null && dataRow!=null)
            {
                string devicePath = GetPrefixDeviceFilePath(dataRow["FilePath"].ToString(), dataRow["Position"].ToString());
                this.Plugin.PluginHost.DeviceMediaFileManager.DeleteDeviceMediaFileItem(DeviceID, devicePath, dataRow["Position"].ToString());
            }
        }

        /// <summary>
        /// Copies parsed metadata into the matching columns of a table row, choosing the columns by
        /// the metadata's runtime type. Null inputs and other types leave the row unchanged.
        /// </summary>
        protected void SetMetaData(ref DataRow dataRow, MetadataBase metaData)
        {
            if (dataRow != null && metaData != null)
            {
                // Fields of deleted rows cannot be read, and detached rows are no longer in the
                // table, so both are skipped.
                if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached)
                    return;

                try
                {
                    if (metaData is AudioMetadata)
                    {
                        AudioMetadata metaDataForAudio = metaData as AudioMetadata;

                        // A missing audio title falls back to the FileName column. When that cell
                        // is an empty string, the name part of FilePath is used instead, so
                        // /a/b.mp3 gives b.mp3.
                        if (string.IsNullOrEmpty(metaDataForAudio.Title))
                        {
                            if (!dataRow["FileName"].Equals(string.Empty))
                            {
                                dataRow["Title"] = dataRow["FileName"];
                            }
                            else
                            {
                                dataRow["Title"] = System.IO.Path.GetFileName(dataRow["FilePath"].ToString());
                            }
                        }
                        else
                        {
                            dataRow["Title"] = metaDataForAudio.Title;
                        }
                        dataRow["Artist"] = metaDataForAudio.Artist;
                        dataRow["Album"] = metaDataForAudio.Album;
                        dataRow["Genre"] = metaDataForAudio.Genre;
                        // PlayTime holds the formatted length for display and OriPlayTime the raw
                        // duration text, which keeps the original value available for sorting or
                        // later use.
                        dataRow["PlayTime"] = Util.GetPlayLength(metaDataForAudio.Duration);
                        dataRow["OriPlayTime"] = (metaDataForAudio.Duration).ToString();
                        // Album art is written only when present, so any earlier thumbnail in the
                        // row stays.
                        if (metaDataForAudio.AlbumArt != null)
                        {
                            dataRow["MusicThumbnail"] = metaDataForAudio.AlbumArt;
                        }
                    }
                    else if (metaData is ImageMetadata)
                    {
                        ImageMetadata metaDataForImage = metaData as ImageMetadata;

                        dataRow["Image"] = metaDataForImage.Image;
                        // Dimensions are written only when both are positive; 1920 and 1080
                        // produce the Resolution text "1920 X 1080".
                        if (metaDataForImage.Width > 0 && metaDataForImage.Height > 0)
                        {
                            dataRow["Width"] = metaDataForImage.Width;
                            dataRow["Height"] = metaDataForImage.Height;
                            dataRow["Resolution"] = string.Format("{0} X {1}", metaDataForImage.Width, metaDataForImage.Height);
                        }
                        dataRow["ShootingDate"] = metaDataForImage.DatePictured;

                        if (!string.IsNullOrEmpty(metaDataForImage.DatePictured))
                        {
                            dataRow["DatePictured"] = metaDataForImage.DatePictured;
                        }
                    }
                    else if (metaData is VideoMetadata)
                    {
                        VideoMetadata metaDataForVideo = metaData as VideoMetadata;

                        dataRow["PlayLength"] = Util.GetPlayLength(metaDataForVideo.Duration);
                        dataRow["OriPlayTime"] = (metaDataForVideo.Duration).ToString();
                        // Video writes the same size text as images, but into the FileWidth
                        // column.
                        if (metaDataForVideo.Width > 0 && metaDataForVideo.Height > 0)
                        {
                            dataRow["Width"] = metaDataForVideo.Width;
                            dataRow["Height"] = metaDataForVideo.Height;
                            dataRow["FileWidth"] = string.Format("{0} X {1}", metaDataForVideo.Width, metaDataForVideo.Height);
                        }
                        if (metaDataForVideo.Thumbnail != null)
                        {
                            dataRow["VideoThumbnail"] = metaDataForVideo.Thumbnail;
                        }

                        // A default DateTime means the date taken is unknown, so the existing
                        // shooting dates are kept.
                        if (!metaDataForVideo.DateTaken.Equals(default(DateTime)))
                        {
                            dataRow["ShootingDate"] = metaDataForVideo.DateTaken.ToString();
                            dataRow["DatePictured"] = metaDataForVideo.DateTaken.ToString();
                        }
                    }
                    else if (metaData is EBookMetadata)
                    {
                        EBookMetadata metaDataForEbook = metaData as EBookMetadata;

                        dataRow["OriFileSize"] = Util.GetFileSize(metaData.FileSize);
                        dataRow["Title"] = metaDataForEbook.Title;
                        dataRow["Author"] = metaDataForEbook.Author;
                        dataRow["Category"] = metaDataForEbook.Category;
                        // Every ebook row starts with the localized not-read text in ReadDate,
                        // whatever it held before.
                        dataRow["ReadDate"] = Res.MSG_Ebook_NoRead;
                        dataRow["Publisher"] = metaDataForEbook.Publisher;
                        dataRow["PublishedDate"] = metaDataForEbook.PublishedDate;
                        dataRow["Copyright"] = metaDataForEbook.Copyright;
                        dataRow["ISBN"] = metaDataForEbook.ISBN;
                        dataRow["DRM"] = metaDataForEbook.DRMProperty.ToString();
                        dataRow["Cover"] = metaDataForEbook.BookCover;
                    }
                    else
                    {
                        //nonmedia
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Stores a row's thumbnail and size information in the device media database, keyed like
        /// DelDeviceMediaDBItem. Ebooks and other non-media types write nothing.
        /// </summary>
        protected void SetMetaDataToDB(DataRow dataRow, MetadataBase metaData)
        {
            if (metaData != null)
            {
                try
                {
                    DeviceMediaFileInfo mediaInfo = new DeviceMediaFileInfo();
                    mediaInfo.DeviceSpecificID = DeviceID;
                    // FileSize must hold an unsigned integer as text. A DBNull or negative value
                    // throws at the parse, and the exception is caught before anything is added.
                    mediaInfo.fileSize = ulong.Parse(dataRow["FileSize"].ToString());
                    mediaInfo.DeviceMemType = dataRow["Position"].ToString();
                    mediaInfo.DeviceFilePath = GetPrefixDeviceFilePath(dataRow["FilePath"].ToString(), mediaInfo.DeviceMemType);

                    if (metaData is AudioMetadata)
                    {
                        AudioMetadata metaDataForAudio = metaData as AudioMetadata;
                        mediaInfo.Image = metaDataForAudio.AlbumArt;
                    }
                    else if (metaData is ImageMetadata)
                    {
                        ImageMetadata metaDataForImage = metaData as ImageMetadata;
                        mediaInfo.Image = metaDataForImage.Image;
                        mediaInfo.metaWidth = metaDataForImage.Width.ToString();
                        mediaInfo.metaHeight = metaDataForImage.Height.ToString();
                        mediaInfo.metaShootingDate = metaDataForImage.DatePictured;

                        String pcFilePath = dataRow["PCFilePath"].ToString();
                        String PCFileSize = dataRow["PCFileSize"].ToString();
                        // The PC source path and size are stored only when both are present, which
                        // allows a later match against the PC copy.
                        if (!string.IsNullOrEmpty(pcFilePath) && !string.IsNullOrEmpty(PCFileSize))
                        {
                            mediaInfo.PCFilePath = pcFilePath;
                            mediaInfo.PCFileSize = ulong.Parse(PCFileSize);
                        }
                    }
                    else if (metaData is VideoMetadata)
                    {
                        VideoMetadata metaDataForVideo = metaData as VideoMetadata;
                        mediaInfo.Image = metaDataForVideo.Thumbnail;
                        mediaInfo.metaWidth = metaDataForVideo.Width.ToString();
                        mediaInfo.metaHeight = metaDataForVideo.Height.ToString();
                        mediaInfo.metaDuration = metaDataForVideo.Duration.ToString();

                        if (!metaDataForVideo.DateTaken.Equals(default(DateTime)))
                        {
                            mediaInfo.metaShootingDate = metaDataForVideo.DateTaken.ToString();
                        }
                    }
                    else
                    {
                        return; // non media type
                    }
                    // Runs only for audio, image and video, since the final else branch returns
                    // before this point.
                    this.Plugin.PluginHost.DeviceMediaFileManager.AddDeviceMediaFileItem(mediaInfo);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Looks up the stored record for a device path after applying the same path normalization
        /// used when it was written. Returns null when the manager is unavailable.
        /// </summary>
        protected DataRow GetDataRowFromDB(string deviceFilePath, string deviceMemType)
        {
            if (this.Plugin.PluginHost != null && this.Plugin.PluginHost.DeviceMediaFileManager != null)
            {
                string strFilePath = GetPrefixDeviceFilePath(deviceFilePath, deviceMemType);
                return this.Plugin.PluginHost.DeviceMediaFileManager.GetDataRowFromDB(DeviceID, strFilePath, deviceMemType);
            }
            else return null;
        }

        /// <summary>
        /// Fills a row from a database table it was given and marks it as listed. Returns true only
        /// when a matching entry exists and its file size equals the row's file size.
        /// </summary>
        private bool GetMetaDataFromDB(DataTable dataTable, ref DataRow dataRow)
        {
            bool rt = false;
            try
            {
	            if (dataTable != null && dataTable.Rows.Count > 0 && dataRow != null)
	            {   
	                string strFilePath = GetPrefixDeviceFilePath(dataRow["FilePath"].ToString(), dataRow["Position"].ToString());

	                // Quotes are doubled for the filter expression below.
	                strFilePath = strFilePath.Replace("'", "''");
	
	                DataRow findRow = null;
	                // A key lookup is tried only when the table defines a primary key, with values
	                // ordered device ID, path, position. Otherwise, or when the key lookup misses,
	                // a filter on path and memory type is used instead.
	                if (dataTable.PrimaryKey.Length > 0)
	                {
	                    findRow = dataTable.Rows.Find(new object[] { DeviceID, strFilePath, dataRow["Position"].ToString() });
	                }
	
	                if (findRow == null)
	                {
	                    string strQuery = string.Format("DeviceFilePath = '{0}'and DeviceMemType = '{1}'", strFilePath, dataRow["Position"].ToString());
	                    DataRow[] foundRows = dataTable.Select(strQuery);
	
	                    if (foundRows.Length > 0)
	                    {
	                        findRow = foundRows[0];
	                    }
	                }
	
	                if (findRow != null)
	                {
	                    ulong dataRowFileSize = ulong.Parse(dataRow["FileSize"].ToString());
	                    ulong findRowFileSize = ulong.Parse(findRow["FileSize"].ToString());
	
	                    // A size mismatch marks the stored entry as stale: for example, a row of
	                    // 2048 bytes against a stored 1024 removes the entry and returns false, so
	                    // the metadata is read again from the file.
	                    if (dataRowFileSize == findRowFileSize)
	                    {
	                        if (SetDataRowFromDBRow(ref dataRow, findRow))
	                        {
	                            // IsListing is set only when SetDataRowFromDBRow reports success.
	                            // The caller can then tell that the row was served from the
	                            // database.
	                            dataRow["IsListing"] = true;
	                            rt = true;
	                        }
	                    }
	                    else
	                    {
	                        //delete from db
	                        DelDeviceMediaDBItem(dataRow);
	                        
	                        return false;
	                    }
	                }
		            }
            }
            catch (Exception ex)
            {
                // Failures, such as a FileSize cell that cannot be parsed, are logged and the
                // method returns false.
                string errmsg = String.Format("[dev] GetMetaDataFromDB occur error -> {0}", ex.Message);
                THNRLogger.Log(errmsg);
            }
            return rt;
        }
    }
}
