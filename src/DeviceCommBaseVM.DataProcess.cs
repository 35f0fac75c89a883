using GongSolutions.Wpf.DragDrop;
using Evvinor.Interface.Device;
using Evvinor.Common.Util;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.MainUI;
using Evvinor.MVVM;
using Evvinor.Interface.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Collections;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Xml.Linq;
using Evvinor.Interface.Framework;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        /// <summary>
        /// Copies cached database values for one file into a local row. It returns false in two
        /// cases: a photo that uses the thumbnail database but has no positive width and height, or
        /// any exception while copying. For example, MetaWidth "1920" and MetaHeight "1080" give
        /// Width 1920, Height 1080 and the text "1920 X 1080".
        /// </summary>
        protected bool SetDataRowFromDBRow(ref DataRow localRow, DataRow dbRow)
        {
            // Starts true; only the missing-dimension photo case and the catch block clear it.
            bool isOKforbreak = true;
            try
            {
                long dbWidth = 0, dbHeight = 0;
                string checkwidth = dbRow["MetaWidth"].ToString();
                string checkheight = dbRow["MetaHeight"].ToString();

                // Both values must be non-empty to be parsed. If either is empty, both stay 0, and
                // the later "> 0" checks treat the size as unknown. Non-numeric text makes
                // long.Parse throw, which ends in the catch and returns false.
                if (!string.IsNullOrEmpty(checkwidth) && !string.IsNullOrEmpty(checkheight))
                {
                    dbWidth = long.Parse(checkwidth);
                    dbHeight = long.Parse(checkheight);
                }
                if (MyContentsType == EContentsType.CONTENTS_PHOTO)
                {
                    // Dimensions and the cached image are copied only in thumbnail-database mode,
                    // while the PC path and size below are copied for every photo.
                    if (IsUseThumbnailDB)
                    {
                        if (dbWidth > 0 && dbHeight > 0)
                        {
                            localRow["Width"] = dbWidth;
                            localRow["Height"] = dbHeight;
                            localRow["Resolution"] = string.Format("{0} X {1}", dbWidth, dbHeight);
                            localRow["Image"] = dbRow["Image"];
                        }
                        else
                        {
                            // Marks the cached photo entry as incomplete; the PC path and size are
                            // still copied after this.
                            isOKforbreak = false;
                        }
                    }
                    localRow["PCFilePath"] = dbRow["PCFilePath"];
                    localRow["PCFileSize"] = dbRow["PCFileSize"];
                    
                }
                else if (MyContentsType == EContentsType.CONTENTS_VIDEO)
                {
                    // For videos, the cached image always goes to VideoThumbnail, even when the
                    // dimensions are unknown.
                    localRow["VideoThumbnail"] = dbRow["Image"];
                    string checkDurationplayLength = dbRow["MetaDuration"].ToString();
                    if (!string.IsNullOrEmpty(checkDurationplayLength))
                    {
                        // The duration is parsed as a number and shown through Util.GetPlayLength,
                        // while OriPlayTime keeps the raw text.
                        long duration = long.Parse(checkDurationplayLength);
                        localRow["PlayLength"] = Util.GetPlayLength(duration);
                        localRow["OriPlayTime"] = checkDurationplayLength;
                    }
                    if (dbWidth > 0 && dbHeight > 0)
                    {
                        localRow["Width"] = dbWidth;
                        localRow["Height"] = dbHeight;
                        // Videos store the "W X H" text in FileWidth, not Resolution as photos do.
                        localRow["FileWidth"] = string.Format("{0} X {1}", dbWidth, dbHeight);
                    }
                }

                // The shooting date applies to every content type and is written to both date
                // columns.
                string checkShootingDate = dbRow["MetaShootingDate"].ToString();
                if (!string.IsNullOrEmpty(checkShootingDate))
                {
                    localRow["ShootingDate"] = checkShootingDate;
                    localRow["DatePictured"] = checkShootingDate;
                }
            }
            catch (Exception ex)
            {
                // Columns assigned before the exception stay on localRow; only the return value
                // signals the failure.
                string exLog = string.Format("[jdoe] SetDataRowFromDBRow occur error -> {0}", ex.Message);
                THNRLogger.Log(exLog);
                isOKforbreak = false;
            }
            return isOKforbreak;
        }

        /// <summary>
        /// Maps a connection object, by reference equality with the known connection fields, to the
        /// memory-type string used as the second key column. Ringtone shares the Internal code. Any
        /// other connection, null included, maps to External_Add1. MakePartialDataRowFromCallback
        /// uses the same mapping, so lookups here match the keys written during listing.
        /// </summary>
        private string GetMemoryTypeByConn(IDeviceConnectionInfo ConInfo)
        {
            string strMemoryTypeForDB = string.Empty;
            EMemoryType eMemoryType = EMemoryType.Whole;
            if(ConInfo == DevInfo_Internal || ConInfo == DevInfo_Ringtone)
            {
                eMemoryType = EMemoryType.Internal;
            }
            else if(ConInfo == DevInfo_Internal_2)
            {
                eMemoryType = EMemoryType.Internal_Add2;
            }
            else if(ConInfo == DevInfo_Internal_3)
            {
                eMemoryType = EMemoryType.Internal_Add3;
            }
            else
            {
                eMemoryType = EMemoryType.External_Add1;
            }
            strMemoryTypeForDB = GetStringMemoryType(eMemoryType);
            return strMemoryTypeForDB;
        }

        /// <summary>
        /// Returns an empty string when the plugin, its helper or the device is missing. Once the
        /// plugin is disposed it returns the shared thumbnail base folder under application data.
        /// Otherwise it returns that base folder followed by DeviceID.
        /// </summary>
        private string GetThumbnailFolder()
        {
            string FolderName = string.Empty;
            if (this.Plugin != null && this.Plugin.DeviceHelper != null && this.Plugin.DeviceHelper.Device != null)
            {
                if(this.Plugin.IsDispose)
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Samsung\Evvinor\ThumbNail\" ;
                }
                FolderName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Samsung\Evvinor\ThumbNail\" + DeviceID;
            }
            return FolderName;
        }

        /*   Common code for all content type */
        private bool TransferToPCForThumbnail_CallBack(CallbackInfo info)
        {
            // On disposal the waiting worker is released and the file is counted, so
            // GetMetaDataThreadFunc can reach its own disposal check and leave.
            if (Plugin.IsDispose)
            {
                if (_waitMTPTransfer != null)
                {
                    _waitMTPTransfer.Set();
                }
                _GetMetaDataFile++;
                return false;
            }
            // A failed transfer is counted and releases the worker just as disposal does, so the
            // loop moves on to the next row.
            if (info.Error != CallError.PhoneSuccess)
            {
                _waitMTPTransfer.Set();
                _GetMetaDataFile++;
                return false;
            }
            if (info.Status == CallStatus.TransferEnd)
            {
                if (info.Error == CallError.PhoneSuccess)
                {
                    // Save immediately
                    string strMemoryType = GetMemoryTypeByConn(info.ConInfo);

                    // The file was downloaded under the thumbnail folder plus the device
                    // directory, so removing the folder prefix restores the device path used as
                    // the key. For example, folder "C:\Thumb" and downloaded "C:\Thumb\DCIM\a.jpg"
                    // give "\DCIM\a.jpg".
                    string thumbnailfolder = LocalThumbnailFolder;
                    string filePath = info.FileInfo.Path.Replace(thumbnailfolder, "");
                    // Rows.Find needs ItemsTable's primary key to be exactly (path, memory code)
                    // in this order; a different key layout makes Find throw.
                    DataRow row = ItemsTable.Rows.Find(new[] { filePath, strMemoryType });
                    // A row removed during the transfer still releases the worker, but it is not
                    // counted in _GetMetaDataFile.
                    if (row == null)
                    {
                        _waitMTPTransfer.Set();
                        return false;
                    }
                    row["IsListing"] = true;
                    switch (MyContentsType)
                    {
                        case EContentsType.CONTENTS_AUDIO:
                            {
                                AudioMetadata mtp = GetMusicMetadata(info.FileInfo.Path);
                                if (mtp != null)
                                {
                                    SetMetaData(ref row, mtp);
                                    SetMetaDataToDB(row, mtp);
                                    // When a playlist view is showing, it is rebound using the
                                    // row's PUOID.
                                    if (SelectedPlaylist != null && _isShowPlayListTable)
                                    {
                                        BindingTable(row["PUOID"].ToString(), true);
                                    }
                                }
                            }
                            break;

                        case EContentsType.CONTENTS_PHOTO:
                            {
                                ImageMetadata Mtp = GetPhotoMetadata(info.FileInfo.Path);
                                if (Mtp != null)
                                {
                                    SetMetaData(ref row, Mtp);
                                    SetMetaDataToDB(row, Mtp);
                                }
                            }
                            break;

                        case EContentsType.CONTENTS_VIDEO:
                            {
                                VideoMetadata Mtp = GetVideoMetadata(info.FileInfo.Path);
                                if (Mtp != null)
                                {
                                    SetMetaData(ref row, Mtp);
                                    SetMetaDataToDB(row, Mtp);
                                }
                            }
                            break;

                        // E-books read no metadata here, but they are still counted and still
                        // release the worker below.
                        case EContentsType.CONTENTS_EBOOK:

                            break;
                    }
                    // The counter and SetContentsInfo run before Set, so the totals are already up
                    // to date when the worker picks the next row.
                    ++_GetMetaDataFile;
                    SetContentsInfo();
                    _waitMTPTransfer.Set();
                }
            }
            else if (info.Status == CallStatus.TransferBegin)
            {
            }
            else if (info.Status == CallStatus.TransferCancel)
            {
                // A cancelled transfer releases the worker without counting the file or touching
                // any row.
                _waitMTPTransfer.Set();
            }
            // Every status that gets past the disposal and error checks returns true, including a
            // TransferBegin that does nothing.
            return true;
        }
        /// <summary>
        /// Aborts the metadata worker if one is running and clears the loading flags. Abort raises
        /// ThreadAbortException in that thread, so its finally block also runs and clears the same
        /// flags and the thread field.
        /// </summary>
        public void StopMetaDataThread()
        {
            if (_getMetaDataThread != null)
            {
                _getMetaDataThread.Abort();
                _getMetaDataThread = null;
            }
            PhotoThumbnailLoading = false;
            if (MyContentsType == EContentsType.CONTENTS_PHOTO)
            {
                if (Plugin.IsGetMetaData)
                {
                    Plugin.IsGetMetaData = false;
                }
            }
        }
        /// <summary>
        /// Runs on a background thread. obj must be an IList&lt;DataRow&gt;; anything else leaves
        /// rows null, so the foreach throws and the catch logs it. Work that touches the UI or the
        /// device is sent to the application dispatcher.
        /// </summary>
        private void GetMetaDataThreadFunc(object obj)
        {
            try
            {
                IList<DataRow> rows = obj as IList<DataRow>;
                string thumbnailfolder = LocalThumbnailFolder;
                // The photo flag stays set for the whole loop; the finally block clears it again
                // on every exit path.
                if (MyContentsType == EContentsType.CONTENTS_PHOTO)
                {
                    Plugin.IsGetMetaData = true;
                }
                foreach (DataRow row in rows)
                {
                    // Checked for each row; returning here still runs the finally block, but it
                    // skips hiding the status bar and setting UIUpdate.
                    if (Plugin.IsDispose) return;
                    // Rows deleted or detached after the list was built are skipped, because
                    // reading their columns would throw.
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached) continue;
                    IDeviceConnectionInfo ConInfo = null;
                    // Wallpaper rows always use the ringtone connection; all other types resolve
                    // their connection from the Position column.
                    if (MyContentsType == EContentsType.CONTENTS_WALLPAPER)
                        ConInfo = DevInfo_Ringtone;
                    else
                        ConInfo = GetConnectionInfo(row["Position"].ToString());
                    // A row with no matching connection is skipped.
                    if (ConInfo == null)
                        continue;
                    if (ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_USB_MSC || ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_WIFI)
                    {
                        // Invoke is synchronous, so the worker waits until the UI thread, at
                        // SystemIdle priority, has run AddtoTable for this row.
                        Application.Current.Dispatcher.Invoke(new DataThreadProcDelegate(AddtoTable), System.Windows.Threading.DispatcherPriority.SystemIdle, row["FilePath"], ConInfo, row, CallStatus.CallStatusNull);
                    }
                    else if (ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_MTP)
                    {
                        CallbackDelegate GetThumbNail = new CallbackDelegate(TransferToPCForThumbnail_CallBack);
                        string strFilePath = row["FilePath"].ToString();
                        // The local target directory mirrors the device directory under the
                        // thumbnail folder. TransferToPCForThumbnail_CallBack relies on this
                        // layout to strip the folder prefix back off.
                        string tempFilePath = thumbnailfolder + Path.GetDirectoryName(strFilePath);
                        // It is built from the plain path before the PUOID form replaces
                        // strFilePath, so the local directory never contains the "[PUOID]" prefix.
                        if (!string.IsNullOrEmpty(row["PUOID"].ToString()))
                        {
                            strFilePath = "[PUOID]" + row["PUOID"] + row["FilePath"];
                        }
                        if (!Plugin.IsDispose)
                        {
                            // Photos are handled one at a time: the request is queued on the
                            // dispatcher at ApplicationIdle, and the worker then blocks on
                            // _waitMTPTransfer until the transfer callback sets it.
                            if (MyContentsType == EContentsType.CONTENTS_PHOTO)
                            {
                                ShowThumbnailStatusBar = true;
                                PhotoThumbnailLoading = true;
                                if (!Directory.Exists(tempFilePath))
                                {
                                    Directory.CreateDirectory(tempFilePath);
                                }
                                // An empty FileSize is read as 0. The value is narrowed to int for
                                // the device call, so sizes above int.MaxValue do not keep their
                                // value.
                                ulong fileSize = ulong.Parse(row["FileSize"].ToString() == "" ? "0" : row["FileSize"].ToString());
                                Action needMTPThumbnailProc = null;
                                needMTPThumbnailProc = new Action(delegate
                                    {
                                        Plugin.DeviceHelper.Device.GetThumbnailFile(strFilePath, (int)fileSize, tempFilePath, GetThumbNail, EFileType.Photo);    
                                    });
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, needMTPThumbnailProc);
                                _waitMTPTransfer.WaitOne();
                            }
                            else
                            {
                                // Other content types queue their transfers without waiting, so
                                // several transfers can be pending at once and finish in any
                                // order.
                                Action mtpThumbnailProc = null;
                                mtpThumbnailProc = new Action(delegate
                                    {
                                        Plugin.DeviceHelper.TransferFileToPCAuto(strFilePath, tempFilePath, MyContentsType, GetThumbNail);
                                    });
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, mtpThumbnailProc);
                            }
                        }
                    }
                    else
                    {
                        // Connections that are neither MSC, Wi-Fi nor MTP get no metadata here.
                        // Photos that already have a cached PC copy are only registered with the
                        // host's device media file manager.
                        if (MyContentsType == EContentsType.CONTENTS_PHOTO)
                        {
                            string PCFilePath = row["PCFilePath"].ToString();
                            string PCFileSize = row["PCFileSize"].ToString();

                            // Registration needs both a cached PC path and size. An empty
                            // FileSize is read as 0.
                            if (!string.IsNullOrEmpty(PCFilePath) && !string.IsNullOrEmpty(PCFileSize))
                            {
                                 DeviceMediaFileInfo fileInfo = new DeviceMediaFileInfo {
									   DeviceSpecificID = DeviceID,
										fileSize = ulong.Parse(row["FileSize"].ToString() == "" ? "0" : row["FileSize"].ToString()),
										DeviceMemType = row["Position"].ToString(),
										DeviceFilePath = GetPrefixDeviceFilePath(row["FilePath"].ToString(), row["Position"].ToString()),
										PCFilePath = PCFilePath,
										PCFileSize = ulong.Parse(PCFileSize)
									};
                                Plugin.PluginHost.DeviceMediaFileManager.AddDeviceMediaFileItem(fileInfo);
                            }
                        }
                    }
                }
                if (NeedMTPPhotoMetadata)
                {
                    NeedMTPPhotoMetadata = false;
                }
                // Reached only when the loop finishes without returning or throwing; it hides the
                // status bar and asks the view to refresh.
                ShowThumbnailStatusBar = false;
                UIUpdate = true;
            }
            catch (Exception ex)
            {
                // Exceptions are only written to debug output; the finally block below still
                // resets the flags.
                THNRLogger.OutputDebugString(string.Format("[jdoe] There is a problem at GetMetaDataThreadFunc <{0}>", ex.Message));            
            }
            finally
            {
                THNRLogger.OutputDebugString("[jdoe] GetMetadataThreadFunc finally");
                PhotoThumbnailLoading = false;
                if (MyContentsType == EContentsType.CONTENTS_PHOTO)
                {
                    Plugin.IsGetMetaData = false;
                }
                // Clearing the field lets a later caller start a new metadata thread.
                if(_getMetaDataThread != null)
                {
                    _getMetaDataThread = null;
                }
            }
        }

        /// <summary>
        /// Listing metadata callback. The row is looked up under the memory code of the
        /// callback's connection, as the listing stored it.
        /// </summary>
        private bool MetaData_Callback(CallbackInfo info)
        {
            // Returns false when the metadata is not of the expected type, the source path is
            // empty, or no matching row exists. It returns true otherwise, even when an exception
            // was caught, and the finally block raises the ItemsTable notification on every path.
            try
            {
                IMetaDataInfo_ Minfo = info.MetaDataInfo as IMetaDataInfo_;
                if (Minfo == null) return false;
                if (string.IsNullOrEmpty(Minfo.SourcePath))
                {
                    return false;
                }

                string strMemoryType = GetMemoryTypeByConn(Minfo.ConInfo);

                DataRow row = ItemsTable.Rows.Find(new[] { Minfo.SourcePath , strMemoryType });

                if (row == null) return false;
                switch (MyContentsType)
                {
                    case EContentsType.CONTENTS_AUDIO:
                        row["IsListing"] = true;
                        // An empty track title falls back to the FileName column, then to the file
                        // name of the source path. For example, "\Music\song.wma" with an empty
                        // FileName gives the title "song.wma".
                        if (Minfo.TrackTitle.Equals(string.Empty))
                        {
                            if (!row["FileName"].Equals(string.Empty))
                                row["Title"] = row["FileName"];
                            else
                                row["Title"] = Path.GetFileName(Minfo.SourcePath);
                        }
                        else
                        {
                            row["Title"] = Minfo.TrackTitle;
                        }
                        row["Artist"] = Minfo.Artist;
                        row["Album"] = Minfo.AlbumTitle;
                        row["Genre"] = Minfo.AlbumGenre;
                        // PlayTime holds the text formatted by Util.GetPlayLength, while
                        // OriPlayTime keeps the raw duration as a string.
                        row["PlayTime"] = Util.GetPlayLength(Minfo.Duration);
                        row["OriPlayTime"] = Minfo.Duration.ToString();

                        if (SelectedPlaylist != null && _isShowPlayListTable)
                        {
                            // The playlist view is rebound with the row's PUOID when it is
                            // showing.
                            BindingTable(row["PUOID"].ToString(), true);
                        }
                        break;

                    case EContentsType.CONTENTS_PHOTO:
                        row["IsListing"] = true;
                        break;

                    case EContentsType.CONTENTS_VIDEO:
                        row["IsListing"] = true;
                        break;

                    // E-books take their size from the metadata, not the listing, and store it in
                    // both size columns.
                    case EContentsType.CONTENTS_EBOOK:
                        row["IsListing"] = true;
                        row["FileSize"] = Minfo.FileSize;
                        row["OriFileSize"] = Minfo.FileSize;
                        break;
                }

                // Counted only when a row was found, for each content type, including types the
                // switch does not handle.
                ++_GetMetaDataFile;
                SetContentsInfo();
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
            finally
            {
                OnPropertyChanged("ItemsTable");
            }
            return true;
        }
        /// <summary>
        /// Sends a playlist insert request to the device for the given path. Errors are logged, not
        /// thrown.
        /// </summary>
        private void InsertPlayListItem(string FilePath, string MemoryType, string PlayListName)
        {
            try
            {
                if (Plugin.IsDispose) return;
                // Wi-Fi devices and MSC connections read a profile value first; the path is
                // rewritten only when that value is "2.1".
                if (DeviceType == DeviceType.EVVINOR_CONN_WIFI || ConMode == ConnectionMode.CONNECTION_MODE_USB_MSC)
                {
                    string SimpleMode =
                        Plugin.DeviceHelper.Device.GetPropertyValueFromProfile("Contents", 131105);
                    if (SimpleMode != null && SimpleMode == "2.1")
                    {
                        string strMTPData = string.Empty;
                        // For example, "X:\Music\a.mp3" with MemoryType "in" becomes
                        // "internal:\Music\a.mp3"; any other MemoryType gives the "external"
                        // prefix. A path without ':' makes Substring(-1) throw, and the catch only
                        // logs it, so nothing is inserted.
                        int iPos = FilePath.IndexOf(":");
                        if (MemoryType == "in")
                        {
                            strMTPData = "internal" + FilePath.Substring(iPos);
                        }
                        else
                        {
                            strMTPData = "external" + FilePath.Substring(iPos);
                        }
                        Plugin.DeviceHelper.InsertPlaylistItem(EContentsType.CONTENTS_PLAYLIST, PlayListName, strMTPData,
                                              PlayListItemCallBack);
                    }
                    else
                    {
                        Plugin.DeviceHelper.InsertPlaylistItem(EContentsType.CONTENTS_PLAYLIST, PlayListName, FilePath,
                                         PlayListItemCallBack);
                    }
                }
                else
                {
                    // MTP passes the path as given; other connection modes send no request at all.
                    if (ConMode == ConnectionMode.CONNECTION_MODE_MTP)
                    {
                        Plugin.DeviceHelper.InsertPlaylistItem(EContentsType.CONTENTS_PLAYLIST, PlayListName, FilePath,
                                             PlayListItemCallBack);
                    }
                }
                // The playlist manager is flagged for update right after the request, before
                // PlayListItemCallBack reports any result.
                PlayListItemManager itemmgr = FindPlaylistItemMgr(PlayListName);
                if (itemmgr != null) itemmgr.IsNeedUpdate = true;
            }

            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }

        /// <summary>
        /// The MTP path uses the "[PUOID]" form; Wi-Fi and MSC use the plain path, as the string
        /// overload expects.
        /// </summary>
        private void InsertPlayListItem(DataRow row, string MemoryType, string PlayListName)
        {
            // Stays empty when the connection is neither MTP, Wi-Fi nor MSC; the string overload
            // then sends nothing and only flags the playlist manager.
            string FilePath = string.Empty;
            if(ConMode == ConnectionMode.CONNECTION_MODE_MTP)
            {
                FilePath = "[PUOID]" + row["PUOID"] + row["FilePath"];
            }
            else if (DeviceType == DeviceType.EVVINOR_CONN_WIFI || ConMode == ConnectionMode.CONNECTION_MODE_USB_MSC)
            {
                FilePath = row["FilePath"].ToString();
            }
            InsertPlayListItem(FilePath, MemoryType, PlayListName);
        }

        /// <summary>
        /// Builds the same path forms as the DataRow overload, but takes the PUOID and path from
        /// the file info.
        /// </summary>
        private void InsertPlayListItem(FileInfo_ fileInfo, string MemoryType, string PlayListName)
        {
            string FilePath = string.Empty;
            if (ConMode == ConnectionMode.CONNECTION_MODE_MTP)
            {
                FilePath = "[PUOID]" + fileInfo.PUOID + fileInfo.Path;
            }
            else if (DeviceType == DeviceType.EVVINOR_CONN_WIFI || ConMode == ConnectionMode.CONNECTION_MODE_USB_MSC)
            {
                FilePath = fileInfo.Path;
            }
            InsertPlayListItem(FilePath, MemoryType, PlayListName);
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher from GetMetaDataThreadFunc. Only MSC and
        /// Wi-Fi connections with a non-null row are processed; MTP and IP-over-USB do nothing.
        /// Metadata is read straight from strFilePos, and the ItemsTable notification is raised on
        /// every path.
        /// </summary>
        private void AddtoTable(string strFilePos, IDeviceConnectionInfo _connMode, DataRow dtRow, CallStatus status)
        {
            string memTypeString = string.Empty;
            try
            {
                if (_connMode.ConnectionMode == ConnectionMode.CONNECTION_MODE_MTP || _connMode.ConnectionMode == ConnectionMode.CONNECTION_MODE_IP_OVER_USB)
                {
                }
                else
                {
                    if ((_connMode.ConnectionMode == ConnectionMode.CONNECTION_MODE_USB_MSC) || (_connMode.ConnectionMode == ConnectionMode.CONNECTION_MODE_WIFI))
                    {
                        if (dtRow != null)
                        {
                            dtRow["IsListing"] = true;
                            switch (MyContentsType)
                            {
                                case EContentsType.CONTENTS_AUDIO:
                                    {
                                        AudioMetadata Mtp = GetMusicMetadata(strFilePos);
                                        if(Mtp == null)
                                        {
                                            // Audio without readable metadata still gets a title
                                            // from its file name.
                                            dtRow["Title"] = System.IO.Path.GetFileName(strFilePos);
                                        }
                                        else
                                        {
                                            SetMetaData(ref dtRow, Mtp);
                                        }
                                        if (SelectedPlaylist != null && _isShowPlayListTable)
                                        {
                                            // Here the playlist view is rebound with the file
                                            // path, whereas the MTP callbacks pass the PUOID.
                                            BindingTable(strFilePos, false);
                                        }
                                    }
                                    break;

                                case EContentsType.CONTENTS_PHOTO:
                                    {
                                        ImageMetadata Mtp = GetPhotoMetadata(strFilePos);
                                        if (Mtp != null)
                                        {
                                            SetMetaData(ref dtRow, Mtp);
                                            SetMetaDataToDB(dtRow, Mtp);
                                        }
                                    }
                                    break;

                                case EContentsType.CONTENTS_VIDEO:
                                    {
                                        VideoMetadata Mtp = GetVideoMetadata(strFilePos);
                                        if (Mtp != null)
                                        {
                                            SetMetaData(ref dtRow, Mtp);
                                            SetMetaDataToDB(dtRow, Mtp);
                                        }
                                    }
                                    break;

                                case EContentsType.CONTENTS_EBOOK:
                                    {
                                        EBookMetadata Mtp = GetEbookMetadata(strFilePos);
                                        if (Mtp != null)
                                        {
                                            SetMetaData(ref dtRow, Mtp);
                                        }
                                    }
                                    break;

                                // Wallpaper values are written by column position, so they depend
                                // on the table's column order. Column 5 takes the extension
                                // without its dot (".mp3" becomes "mp3"), column 6 the formatted
                                // length and column 9 the raw duration.
                                case EContentsType.CONTENTS_WALLPAPER:
                                    {
                                        AudioMetadata musicInfo = GetMusicMetadata(strFilePos);
                                        if (musicInfo != null)
                                        {
                                            if (!string.IsNullOrEmpty(musicInfo.Extention))
                                            {
                                                dtRow[5] = musicInfo.Extention.Substring(1);
                                            }
                                            dtRow[6] = Util.GetPlayLength(musicInfo.Duration);
                                            dtRow[9] = musicInfo.Duration;
                                        }
                                    }
                                    break;
                            }
                            // Every processed row is counted, whether or not metadata was found.
                            ++_GetMetaDataFile;
                            SetContentsInfo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
            finally
            {
                OnPropertyChanged("ItemsTable");
            }
        }
        /// <summary>
        /// Removes the row keyed by (path, memory code). For every type except audio, it first
        /// removes the matching entry from the device media database. A missing row is a no-op, and
        /// exceptions are logged.
        /// </summary>
        protected virtual void DelToTable(string _curMemType, string strFilePos, IDeviceConnectionInfo _connMode)
        {

            try
            {
                DataRow dtRow = ItemsTable.Rows.Find(new[] { strFilePos, _curMemType });

                if (dtRow != null)
                {
                    if (MyContentsType != EContentsType.CONTENTS_AUDIO)
                    {
                        DelDeviceMediaDBItem(dtRow);
                    }
                    ItemsTable.Rows.Remove(dtRow);
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Finds rows by PUOID and Position with a DataTable filter expression. Only the first
        /// match is removed, and for every type except audio its device media database entry is
        /// removed first.
        /// </summary>
        protected virtual void DelToTable(string _curMemType, string strPUOID)
        {

            try
            {
                string query = string.Empty;
                query = string.Format("PUOID = '{0}' AND Position = '{1}'", strPUOID, _curMemType);
                DataRow[] matches = ItemsTable.Select(query);
                if (matches.Length > 0)
                {
                    if(MyContentsType != EContentsType.CONTENTS_AUDIO)
                    {
                        DelDeviceMediaDBItem(matches[0]);
                    }        
                    ItemsTable.Rows.Remove(matches[0]);
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 최초 Listing 시 콜백에서 전달되는 정보 중 DataRow에 추가하기 위한 부분만 골라낸다.
        /// </summary>
        private bool MakePartialDataRowFromCallback
            (CallbackInfo callbackinfo,
                ref EMediaType eType, ref string MemType, ref string strName, ref string strFilePath)
        {
            // Returns false when the plugin is disposed or the file has no connection, leaving the
            // ref values untouched.
            if(Plugin.IsDispose || callbackinfo.FileInfo.ConInfo == null)
            {
                return false;
            }
            strFilePath = callbackinfo.FileInfo.Path;

            // The type is looked up only when the caller passes ALL; otherwise the caller's type
            // is kept as given.
            if (eType == EMediaType.ALL)
            {
                eType = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(strFilePath);
                if (eType == EMediaType.ALL)
                {
                    // For example, "Song.DCF" lowers to ".dcf" and is accepted as audio. Any other
                    // extension that the format manager does not know rejects the file.
                    String extName = new FileInfo(strFilePath).Extension.ToLower();

                    if (!String.IsNullOrEmpty(extName) && (extName.Equals(".dcf") || extName.Equals(".sap")))
                        eType = EMediaType.AUDIO;
                    else
                        return false; // 파일 타입이 확인되지 않는 파일은 제외
                }
            }

            // Same connection-to-memory mapping as GetMemoryTypeByConn, so listing keys and later
            // lookups agree.
            EMemoryType eMemoryType = EMemoryType.Whole;
            if (callbackinfo.FileInfo.ConInfo == DevInfo_Internal || callbackinfo.FileInfo.ConInfo == DevInfo_Ringtone)
            {
                eMemoryType = EMemoryType.Internal;
            }
            else if(callbackinfo.FileInfo.ConInfo == DevInfo_Internal_2)
            {
                eMemoryType = EMemoryType.Internal_Add2;
            }
            else if(callbackinfo.FileInfo.ConInfo == DevInfo_Internal_3)
            {
                eMemoryType = EMemoryType.Internal_Add3;
            }
            else
            {
                eMemoryType = EMemoryType.External_Add1;
            }
            MemType = GetStringMemoryType(eMemoryType);
            strName = Path.GetFileName(strFilePath);
            return true;
        }

        /// <summary>
        /// Handles one listing callback. The null check on _itemsTable happens before the lock, and
        /// lock(this) serializes calls with each other and with any other code that locks this
        /// object. Early returns inside the lock still run the finally block and raise the
        /// notification.
        /// </summary>
        public void DataProcessThread(object objParam)
        {
            if (_itemsTable == null) return;
            lock (this)
            {
                try
                {
                    if (Plugin.IsDispose) return;
                    CallbackInfo callbackinfo = objParam as CallbackInfo;
                    EMediaType mediaType = EMediaType.ALL;
                    string MemType = string.Empty, strName = string.Empty, strFilePath = string.Empty;
                    if (!MakePartialDataRowFromCallback(callbackinfo, ref mediaType, ref MemType, ref strName, ref strFilePath))
                        return;


                    DataRow row = null;
                    bool needUpdateThumbnailInfo = false;
                    // ListUpdate and ListingEnd both insert; ListingDel deletes; any other status
                    // changes nothing.
                    switch (callbackinfo.Status)
                    {
                        case CallStatus.ListUpdate:
                        case CallStatus.ListingEnd:
                            // Runs for every listed file, before its type is checked against the
                            // content type.
                            OverlappedRow(MemType, strFilePath);

                            if (callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_USB_MSC || callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_WIFI)
                            {
                                switch (MyContentsType)
                                {
                                    case EContentsType.CONTENTS_AUDIO:
                                        // The flag test accepts any type with the AUDIO bits. MP3,
                                        // M4A, AAC and AMR are then turned away here, as are
                                        // non-audio types.
                                        if ((mediaType & EMediaType.AUDIO) == EMediaType.AUDIO)
                                        {
                                            if ((mediaType == EMediaType.MP3) ||
                                                (mediaType == EMediaType.M4A) ||
                                                (mediaType == EMediaType.AAC) ||
                                                (mediaType == EMediaType.AMR))
                                            {
                                                return;
                                            }
                                            else
                                            {
                                                InsertDataRowMSC(ItemsTable, EMediaType.AUDIO, callbackinfo, strName, ref strFilePath, MemType, ref row);
                                            }
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;
                                    case EContentsType.CONTENTS_PHOTO:
                                        if ((mediaType & EMediaType.IMAGE) == EMediaType.IMAGE)
                                        {
                                            InsertDataRowMSC(ItemsTable, EMediaType.IMAGE, callbackinfo, strName, ref strFilePath, MemType, ref row);
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;

                                    case EContentsType.CONTENTS_VIDEO:
                                        if ((mediaType & EMediaType.VIDEO) == EMediaType.VIDEO || (mediaType & EMediaType.REC) == EMediaType.REC)
                                        {
                                            InsertDataRowMSC(ItemsTable, EMediaType.VIDEO, callbackinfo, strName, ref strFilePath, MemType, ref row);
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;
                                    case EContentsType.CONTENTS_EBOOK:
                                        // Only e-books on MSC or Wi-Fi collapse doubled
                                        // backslashes, for example "Docs\\a.txt" becomes
                                        // "Docs\a.txt". The MSC insert also receives the path by
                                        // ref.
                                        strFilePath = strFilePath.Replace(@"\\", @"\");
                                        // EBOOK_ZIP is turned away even though it carries the
                                        // DOCUMENT bits.
                                        if ((mediaType & EMediaType.DOCUMENT) == EMediaType.DOCUMENT && mediaType != EMediaType.EBOOK_ZIP)
                                        {
                                            InsertDataRowMSC(ItemsTable, EMediaType.DOCUMENT, callbackinfo, strName, ref strFilePath, MemType, ref row);
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // Modes other than MSC and Wi-Fi use InsertDataRowOthers with the
                                // same type filters. For MTP, needUpdateThumbnailInfo is forced to
                                // true after the call, whatever the insert left in it.
                                switch (MyContentsType)
                                {
                                    case EContentsType.CONTENTS_AUDIO:
                                        if ((mediaType & EMediaType.AUDIO) == EMediaType.AUDIO)
                                        {
                                            if ((mediaType == EMediaType.MP3) ||
                                            (mediaType == EMediaType.M4A) ||
                                            (mediaType == EMediaType.AAC) ||
                                            (mediaType == EMediaType.AMR))
                                            {
                                                return;
                                            }
                                            else
                                            {
                                                InsertDataRowOthers(ItemsTable, EMediaType.AUDIO, callbackinfo, strName, strFilePath, MemType, ref row, ref needUpdateThumbnailInfo);
                                                if (callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_MTP)
                                                    needUpdateThumbnailInfo = true;
                                            }
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;
                                    case EContentsType.CONTENTS_PHOTO:
                                        if ((mediaType & EMediaType.IMAGE) == EMediaType.IMAGE)
                                        {
                                            InsertDataRowOthers(ItemsTable, EMediaType.IMAGE, callbackinfo, strName, strFilePath, MemType, ref row, ref needUpdateThumbnailInfo);
                                            if (callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_MTP)
                                                needUpdateThumbnailInfo = true;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;
                                    case EContentsType.CONTENTS_VIDEO:
                                        if ((mediaType & EMediaType.VIDEO) == EMediaType.VIDEO || (mediaType & EMediaType.REC) == EMediaType.REC)
                                        {
                                            InsertDataRowOthers(ItemsTable, EMediaType.VIDEO, callbackinfo, strName, strFilePath, MemType, ref row, ref needUpdateThumbnailInfo);
                                            if (callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_MTP)
                                                needUpdateThumbnailInfo = true;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;

                                    case EContentsType.CONTENTS_EBOOK:
                                        if ((mediaType & EMediaType.DOCUMENT) == EMediaType.DOCUMENT && mediaType != EMediaType.EBOOK_ZIP)
                                        {
                                            InsertDataRowOthers(ItemsTable, EMediaType.DOCUMENT, callbackinfo, strName, strFilePath, MemType, ref row, ref needUpdateThumbnailInfo);
                                            if (callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_MTP)
                                                needUpdateThumbnailInfo = true;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                        break;
                                }
                            }
                            break;
                        case CallStatus.ListingDel:
                            // The delete uses the memory code and path from
                            // MakePartialDataRowFromCallback, so it matches the key written when
                            // the file was inserted.
                            DelToTable(MemType, strFilePath, callbackinfo.FileInfo.ConInfo as IDeviceConnectionInfo);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions only go to the console; the table keeps any changes made before
                    // the failure.
                    Console.WriteLine("(+)@@@@@@@@Evvinor 2.0 Datathread@@@@@@@@@");
                    Console.WriteLine(ex.ToString());
                    Console.WriteLine("(-)@@@@@@@@Evvinor 2.0 Datathread@@@@@@@@@");
                }
                finally
                {
                    OnPropertyChanged("ItemsTable");
                }
            }
        }

        /// <summary>
        /// Inserts one root-listing entry into the caller's DataTable instead of ItemsTable. It
        /// takes no lock, does no status switch and applies no content-type filter. The passed
        /// media type is resolved only when it is ALL, and the ItemsTable notification is still
        /// raised on every path.
        /// </summary>
        public void DataProcessThreadForRootListing(object objParam1, object objParam2, EMediaType mediaType)
        {
            if (_itemsTable == null)
            {
                return;
            }
            try
            {
                if (Plugin.IsDispose) return;
                DataTable resultDataTable = objParam1 as DataTable;
                CallbackInfo callbackinfo = objParam2 as CallbackInfo;
                string MemType = string.Empty, strName = string.Empty, strFilePath = string.Empty;
                if (!MakePartialDataRowFromCallback(callbackinfo, ref mediaType, ref MemType, ref strName, ref strFilePath))
                    return;
                DataRow row = null;
                bool needUpdateThumbnailInfo = false;
                if (callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_USB_MSC || callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.CONNECTION_MODE_WIFI)
                {
                    // MSC and Wi-Fi use the MSC insert; every other mode falls through to
                    // InsertDataRowOthers, with the same media type in both cases.
                    InsertDataRowMSC(resultDataTable, mediaType, callbackinfo, strName, ref strFilePath, MemType, ref row);
                }
                else
                {
                    InsertDataRowOthers(resultDataTable, mediaType, callbackinfo, strName, strFilePath, MemType, ref row, ref needUpdateThumbnailInfo);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                OnPropertyChanged("ItemsTable");
            }
        }
    }
}
