/*
 * Handles events and callbacks from the device file service and keeps the view model's item tables
 * in step with the device. DeviceHelper_FileEvent passes each event to FileEvent, which branches
 * on EventMode. New objects are filtered and handed to DataProcessThread, or applied as eBook
 * metadata to existing rows. Deletions remove rows through DelToTable. Change and update events
 * queue GetMetaData on the WPF dispatcher. The delete callbacks share _deleteSuccessCnt and
 * listForRetryDelete: each success removes its entry, and any entries left at the last completion
 * are sent to RetryDeleteFailFiles. Callback_ListProgress filters listed files the same way as new
 * objects and counts finished listings down in _listCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvinor.MVVM;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Device;
using System.Data;
using System.IO;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;


using System.Windows;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.UI.Controls;
using Evvinor.UI.Dialogs;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using System.Windows.Data;
using System.Timers;

using GongSolutions.Wpf.DragDrop;

using System.Windows.Controls.Primitives;


using Evvinor.Interface.Multimedia.Metadata;


using System.Collections.Concurrent;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        #region EventHandler

        /// <summary>
        /// Runs FileEvent on the thread that raised the event and waits for it to finish, so a slow
        /// branch such as eBook metadata extraction holds up the event source.
        /// </summary>
        private void DeviceHelper_FileEvent(object sender, FileServiceEventArgs e)
        {
            FileEvent(e);
        }

        #endregion

        /// <summary>
        /// FileEvent 동기적 실행 -> 메모리 사용량 증가 비동기적으로 사용 권장
        /// </summary>
        /// <param name="e">FileServiceEventArgs</param>
        private void FileEvent(FileServiceEventArgs e)
        {
            // Once the plugin is disposed, every later event is dropped, so no table or dispatcher
            // work runs against a torn-down plugin.
            if (Plugin.IsDispose)
                return;

            // This branch is tested before the null guard below because it never reads e.FileInfo,
            // so a change event with no file info still triggers a refresh.
            if (e.EventMode == EventMode.OnFileChanged)
            {
                // The refresh runs only after listing has finished and at least one OnNewObject
                // has been accepted. BeginInvoke queues GetMetaData on the UI thread and returns
                // at once.
                if (IsListed && IsItemsAdded)
                {
                    Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(GetMetaData), null);
                }
            }
            else
            {
                // Every branch below reads e.FileInfo.ConInfo, so events without a file or
                // connection are ignored.
                if (e.FileInfo == null || e.FileInfo.ConInfo == null)
                    return;

                if (e.EventMode == EventMode.OnNewObject)
                {
                    // 이 코드가 IsListed(listing 하기전)에 위치하면 추가사진에 메타데이터값이 제대로 결정되지 않아 pod 캐스트 사진이 리스팅 됨
                    if (e.FileInfo.ConInfo != null && !e.FileInfo.ConInfo.CanBeBrowsed)
                    {
                        // can't see dir or file, e.g. some USB PTP devices
                        return;
                    }

                    // Files the device host classes as podcast data are never added to the lists.
                    if (Plugin.DeviceHost.CheckPodCastData(e.FileInfo))
                        return;

                    // The media type is looked up from the path alone. EMediaType.None means the
                    // format manager does not recognise the file.
                    EMediaType mediaType = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(e.FileInfo.Path);
                    if (mediaType == EMediaType.None)
                    {
                        // This is System.IO.FileInfo, used only to get the extension from the
                        // device path; it is not the event's FileInfo. For example,
                        // "\Music\song.DCF" gives ".dcf" after ToLower and is treated as audio,
                        // while any other unrecognised extension ends the event.
                        String extension = new FileInfo(e.FileInfo.Path).Extension.ToLower();
                        if (!string.IsNullOrEmpty(extension) && (extension.Equals(".dcf") || extension.Equals(".sap")))
                            mediaType = EMediaType.Audio_CommonMask;
                        else
                            return;
                    }

                    // Voice recordings on the matched OBEX devices are audio by type but are kept
                    // out of every list.
                    if (mediaType.HasFlag(EMediaType.Audio_CommonMask))
                    {
                        if (IsVoiceRecordFile(e.FileInfo.ConInfo, e.FileInfo.Path))
                        {
                            return;
                        }
                    }

                    // The plugin host decides whether this device helper accepts the media type.
                    // Types it rejects are dropped before any content-type routing.
                    if (!Plugin.PluginHost.CheckSupportedMediaType(Plugin.DeviceHelper, mediaType))
                    {
                        return;
                    }

                    // In root listing, a file reaches this view model's table only if its media
                    // group matches MyContentsType. Folders never become rows.
                    if (Plugin.DeviceHost.IsListingFromRoot)
                    {
                        // Root Listing일 경우 Folder 제외
                        if (e.FileInfo.IsDirectory)
                            return;

                        switch (MyContentsType)
                        {
                            case EContentsType.Music:
                                if (mediaType.HasFlag(EMediaType.Audio_CommonMask))
                                {
                                    // Playlists of any kind and eAXF files match the audio mask
                                    // but are not shown as music items.
                                    if (mediaType == EMediaType.Audio_Playlist || mediaType == EMediaType.Audio_Playlist_Zune || mediaType == EMediaType.Audio_Playlist_Dap || mediaType == EMediaType.Audio_eAXF)
                                        return;

                                    if (IsVoiceRecordFile(e.FileInfo.ConInfo, e.FileInfo.Path))
                                    {
                                        return;
                                    }

                                    // The object is wrapped as a successful, in-progress callback
                                    // with zero counters, the same shape as a listed item, so
                                    // DataProcessThread adds it just as it would during listing.
                                    CallbackInfo info = new CallbackInfo(CallError.Success, CallStatus.Progressing, "", 0, 0, e.FileInfo);
                                    DataProcessThread(info);
                                }
                                break;

                            case EContentsType.Picture:

                                if (mediaType.HasFlag(EMediaType.Photo_CommonMask))
                                {
                                    CallbackInfo info = new CallbackInfo(CallError.Success, CallStatus.Progressing, "", 0, 0, e.FileInfo);
                                    DataProcessThread(info);
                                }
                                break;

                            case EContentsType.Video:

                                if (mediaType.HasFlag(EMediaType.Video_CommonMask))
                                {
                                    CallbackInfo info = new CallbackInfo(CallError.Success, CallStatus.Progressing, "", 0, 0, e.FileInfo);
                                    DataProcessThread(info);
                                }
                                break;

                            case EContentsType.EBook:

                                // EBook_Playlist matches the eBook mask but is kept out, the same
                                // rule ConvertMediaTypeToContentsType applies.
                                if (mediaType.HasFlag(EMediaType.EBook_CommonMask) && mediaType != EMediaType.EBook_Playlist)
                                {
                                    // For UI Update Speed.
                                    CallbackInfo info = new CallbackInfo(CallError.Success, CallStatus.Progressing, "", 0, 0, e.FileInfo);
                                    DataProcessThread(info);

                                    // Without pending PC source paths, the row is added but no
                                    // metadata is applied, and IsItemsAdded is still set because
                                    // break only leaves the switch.
                                    if (_eBookSelectedFiles == null)
                                        break;

                                    // Only the DevInfo_Internal connection maps to Internal. Every
                                    // other connection, including the second and third internal
                                    // ones, is looked up as External_Add1.
                                    EMemoryType type = EMemoryType.Internal;

                                    if (e.FileInfo.ConInfo == DevInfo_Internal)
                                    {
                                        type = EMemoryType.Internal;
                                    }
                                    else
                                    {
                                        type = EMemoryType.External_Add1;
                                    }

                                    string MemoryType = GetStringMemoryType(type);

                                    // Rows are found by the pair (device path, memory type
                                    // string), so the table's primary key must be those two
                                    // columns in that order. If no row matches, the method returns
                                    // before IsItemsAdded is set.
                                    DataRow item = ItemsTable.Rows.Find(new object[] { e.FileInfo.Path, MemoryType });
                                    if (item == null)
                                        return;

                                    EBookMetadata metadata = null;
                                    // Selected PC files are matched to the device file by name
                                    // without extension, and only the first match is used. For a
                                    // ".txt" source, metadata is read from the temp folder under
                                    // the device file's name rather than from the source path.
                                    foreach (string eBookSelectedFile in _eBookSelectedFiles)
                                    {
                                        String fileFullPath = eBookSelectedFile;
                                        if (Path.GetFileNameWithoutExtension(fileFullPath) == Path.GetFileNameWithoutExtension(e.FileInfo.Path))
                                        {
                                            if (Path.GetExtension(fileFullPath).ToLower() == ".txt")
                                            {
                                                // Path.GetTempPath returns a path that ends in a
                                                // separator, so plain concatenation yields a file
                                                // path inside the temp folder.
                                                metadata = (EBookMetadata)GetEbookMetadata(Path.GetTempPath() + Path.GetFileName(e.FileInfo.Path));
                                            }
                                            else
                                            {
                                                metadata = (EBookMetadata) GetEbookMetadata(fileFullPath);
                                            }
                                            // The metadata, which may be null, is also recorded in
                                            // the download-folder metadata list before the loop
                                            // stops at the first match.
                                            AddEBookDownloadFolderMetaList(metadata);
                                            break;
                                        }
                                    }

                                    if (metadata != null)
                                    {
                                        item["Title"] = metadata.Title;
                                        item["Author"] = metadata.Author;
                                        item["Category"] = metadata.Category;
                                        item["Copyright"] = metadata.Copyright;
                                        item["Publisher"] = metadata.Publisher;
                                        // The published date is stored as text in year-month-day
                                        // form, and ReadDate is reset to the "not read" message
                                        // for a newly added book.
                                        item["PublishedDate"] = metadata.Date.ToString("yyyy-MM-dd");
                                        item["ISBN"] = metadata.ISBN;
                                        item["ReadDate"] = Res.MSG_Ebook_NoRead;
                                        // The Cover column keeps its existing value when the
                                        // parsed book has no cover.
                                        if (metadata.BookCover != null)
                                            item["Cover"] = metadata.BookCover;
                                    }

                                    // On a device-to-device paste, the fields are copied from the
                                    // first row whose file name matches without its extension.
                                    if (IsDeviceToDevicePaste)
                                    {
                                        String fileName = Path.GetFileNameWithoutExtension(e.FileInfo.Path);
                                        DataRow itemMov = null;
                                        foreach (DataRow row in ItemsTable.Rows)
                                        {
                                            // The scan runs over every row of ItemsTable in table
                                            // order, comparing the FileName column with its
                                            // extension removed.
                                            String rowFileName = row["FileName"].ToString();

                                            rowFileName = Path.GetFileNameWithoutExtension(rowFileName);

                                            if (rowFileName.Equals(fileName))
                                            {
                                                itemMov = row;
                                                break;
                                            }
                                        }

                                        // This break leaves the switch, not only the if, so a
                                        // missing match skips the copy but still reaches
                                        // IsItemsAdded.
                                        if (null == itemMov)
                                            break;
                                        // Text fields are copied as strings, so a DBNull source
                                        // becomes an empty string. Cover is copied as is, and only
                                        // when it is not DBNull.
                                        item["Title"] = itemMov["Title"].ToString();
                                        item["Author"] = itemMov["Author"].ToString();
                                        item["Category"] = itemMov["Category"].ToString();
                                        item["Copyright"] = itemMov["Copyright"].ToString();
                                        item["Publisher"] = itemMov["Publisher"].ToString();
                                        item["PublishedDate"] = itemMov["PublishedDate"].ToString();
                                        item["ISBN"] = itemMov["ISBN"].ToString();
                                        item["ReadDate"] = itemMov["ReadDate"].ToString();
                                        if (itemMov["Cover"] != DBNull.Value)
                                            item["Cover"] = itemMov["Cover"];
                                    }
                                    
                                }
                                break;
                        }
                    }
                    else
                    {

                        // Outside root listing, an eBook view model does not call
                        // DataProcessThread here. It only fills metadata into a row that must
                        // already exist, and does nothing while _eBookSelectedFiles is null.
                        if (MyContentsType == EContentsType.EBook)
                        {
                            if (_eBookSelectedFiles != null)
                            {
                                EMemoryType type = EMemoryType.Internal;

                                if (e.FileInfo.ConInfo == DevInfo_Internal)
                                {
                                    type = EMemoryType.Internal;
                                }
                                else
                                {
                                    type = EMemoryType.External_Add1;
                                }

                                string MemoryType = GetStringMemoryType(type);

                                DataRow item = ItemsTable.Rows.Find(new object[] { e.FileInfo.Path, MemoryType });
                                if (item == null)
                                    return;

                                EBookMetadata metadata = null;
                                foreach (string eBookSelectedFile in _eBookSelectedFiles)
                                {
                                    String fileFullPath = eBookSelectedFile;
                                    if (Path.GetFileNameWithoutExtension(fileFullPath) == Path.GetFileNameWithoutExtension(e.FileInfo.Path))
                                    {
                                        if (Path.GetExtension(fileFullPath).ToLower() == ".txt")
                                        {
                                            metadata = (EBookMetadata)GetEbookMetadata(Path.GetTempPath() + Path.GetFileName(e.FileInfo.Path));
                                        }
                                        else
                                        {
                                            metadata = (EBookMetadata)GetEbookMetadata(fileFullPath);
                                        }
                                        AddEBookDownloadFolderMetaList(metadata);
                                        break;
                                    }
                                }

                                if (metadata != null)
                                {
                                    item["Title"] = metadata.Title;
                                    item["Author"] = metadata.Author;
                                    item["Category"] = metadata.Category;
                                    item["Copyright"] = metadata.Copyright;
                                    item["Publisher"] = metadata.Publisher;
                                    item["PublishedDate"] = metadata.Date.ToString("yyyy-MM-dd");
                                    item["ISBN"] = metadata.ISBN;
                                    item["ReadDate"] = Res.MSG_Ebook_NoRead;
                                    if (metadata.BookCover != null)
                                        item["Cover"] = metadata.BookCover;
                                }

                                // Clearing the pending paths means only the first new object after
                                // DeviceCommBaseVM_setEBookSourcePathEvent gets metadata in this
                                // branch. The root-listing branch above does not clear them.
                                _eBookSelectedFiles = null;
                            }
                        }
                        else
                        {
                            // Other content types send every object that passed the filters to
                            // DataProcessThread, whatever its media group.
                            CallbackInfo info = new CallbackInfo(CallError.Success, CallStatus.Progressing, "", 0, 0, e.FileInfo);
                            DataProcessThread(info);
                        }
                    }

                    // Set for every new object that got past the filters and the eBook row lookup.
                    // It is what lets later OnFileChanged and OnUpdated events refresh metadata.
                    IsItemsAdded = true;
                }
                else if (e.EventMode == EventMode.OnDelObject)
                {
                    // The memory type string is chosen by comparing connection references. An
                    // event whose connection matches none of the five is ignored.
                    if (e.FileInfo.ConInfo == DevInfo_Internal)
                    {
                        // A path of a single backslash means the object has no usable path, so the
                        // row is removed by its PUOID. Otherwise the row is removed by path and
                        // connection.
                        if (e.FileInfo.Path == "\\")    DelToTable(GetStringMemoryType(EMemoryType.Internal), e.FileInfo.PUOID);
                        else                            DelToTable(GetStringMemoryType(EMemoryType.Internal), e.FileInfo.Path, e.FileInfo.ConInfo);
                    }
                    else if (e.FileInfo.ConInfo == DevInfo_Internal_2)
                    {
                        if (e.FileInfo.Path == "\\")    DelToTable(GetStringMemoryType(EMemoryType.Internal_Add2),e.FileInfo.PUOID);
                        else                            DelToTable(GetStringMemoryType(EMemoryType.Internal_Add2), e.FileInfo.Path, e.FileInfo.ConInfo);
                    }
                    else if (e.FileInfo.ConInfo == DevInfo_Internal_3)
                    {
                        if (e.FileInfo.Path == "\\")    DelToTable(GetStringMemoryType(EMemoryType.Internal_Add3), e.FileInfo.PUOID);
                        else                            DelToTable(GetStringMemoryType(EMemoryType.Internal_Add3), e.FileInfo.Path, e.FileInfo.ConInfo);
                    }
                    else if (e.FileInfo.ConInfo == DevInfo_External)
                    {
                        if (e.FileInfo.Path == "\\")    DelToTable(GetStringMemoryType(EMemoryType.External_Add1), e.FileInfo.PUOID);
                        else                            DelToTable(GetStringMemoryType(EMemoryType.External_Add1), e.FileInfo.Path, e.FileInfo.ConInfo);
                    }
                    else if (e.FileInfo.ConInfo == DevInfo_Ringtone)
                    {
                        // The ringtone connection uses the literal memory type "in" rather than
                        // GetStringMemoryType.
                        if (e.FileInfo.Path == "\\")    DelToTable("in", e.FileInfo.PUOID);
                        else                            DelToTable("in", e.FileInfo.Path, e.FileInfo.ConInfo);
                    }

                    // For music, UnloadPlayerRelocate runs after every delete event, whether or
                    // not a row was removed.
                    if (MyContentsType == EContentsType.Music)
                    {
                        UnloadPlayerRelocate();
                    }
                    
                }
                else if (e.EventMode == EventMode.OnUpdated)
                {
                    if (IsListed && IsItemsAdded)
                    {
                        // For MTP photos, this flag is raised before the refresh is queued, so
                        // GetMetaData also reloads photo metadata.
                        if (IsMTPPhoto)
                        {
                            NeedMTPPhotoMetadata = true;
                        }

                        Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(GetMetaData), null);
                    }
                }
                else if (e.EventMode == EventMode.OnPlaylistTargetDeleted)
                {
                    // A playlist whose target file was deleted is only flagged for update here. If
                    // no playlist manager exists for the path, nothing happens.
                    PlayListItemManager item = FindPlaylistItemMgr(e.FileInfo.Path);
                    if (item != null)
                        item.IsNeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// Stores the PC source paths for the next eBook transfer, replacing any earlier array.
        /// FileEvent reads them when the matching OnNewObject events arrive.
        /// </summary>
        protected void DeviceCommBaseVM_setEBookSourcePathEvent(string[] sourcePath)
        {
            _eBookSelectedFiles = sourcePath;
        }

        #region PrivateProperties & Methods
        /// <summary>
        /// Returns the table the list view is actually showing. The view's ItemsSource binding is
        /// followed to its CollectionViewSource. A DataTable named "DataTable1" gives _itemsTable,
        /// and any other DataTable gives _PlayListItemsTable. With no view, binding or source, a
        /// non-DataTable source, or an exception, the result is _itemsTable.
        /// </summary>
        protected DataTable MusicTable
        {
            get
            {
                if (_mdListView != null)
                {
                    BindingExpression itemsSourceBinding = _mdListView.GetBindingExpression(ItemsControl.ItemsSourceProperty);

                    if (itemsSourceBinding != null)
                    {
                        Binding binding = itemsSourceBinding.ParentBinding;
                        if (binding != null)
                        {

                            CollectionViewSource collectionViewSource = binding.Source as CollectionViewSource;

                            if (collectionViewSource != null)
                            {
                                try
                                {
                                    DataTable temp = collectionViewSource.Source as DataTable;

                                    if (temp != null)
                                    {
                                        if (temp.TableName == "DataTable1")
                                            return _itemsTable;
                                        else
                                            return _PlayListItemsTable;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }

                return _itemsTable;
            }
        }

        #endregion

        #region Call backs

        /// <summary>
        /// Runs once per status report during a delete. It returns false only when the plugin is
        /// disposed, the info is null, or a succeeded item has no connection, and true otherwise.
        /// </summary>
        private bool Callback_DeleteProgress(CallbackInfo info)
        {
            if (Plugin.IsDispose || info == null)
                return false;

            if (info.Status == CallStatus.Succeeded)
            {
                // info.FileInfo is read without a null check in the Succeeded branch, so a
                // succeeded report must carry file info.
                if (info.FileInfo.ConInfo == null)
                    return false;

                if (info.Error == CallError.Success)
                {
                    _deleteSuccessCnt++;

                    // Entries are matched by path text and by reference to the same connection
                    // object. The break right after Remove ends the loop before the enumerator
                    // moves on, so changing the list during foreach is not seen by it.
                    foreach (object[] data in listForRetryDelete)
                    {
                        if (data[0].ToString() == info.FileInfo.Path.ToString() && data[1] == info.FileInfo.ConInfo)
                        {
                            listForRetryDelete.Remove(data);
                            break;
                        }
                    }

                    // A deleted item goes through the same DataProcessThread path as listed items,
                    // which updates the table rows for it.
                    DataProcessThread(info);
                }
            }
            else if (info.Status == CallStatus.Complete)
            {
                if (info.Provider != null)
                {
                    // Each completion advances the shared progress counter. For example, the third
                    // of ten completions shows "  3/10".
                    info.Provider.Current += 1;
                    info.Provider.UnitFormat = "  " + info.Provider.Current.ToString() + "/" + info.Provider.Max.ToString();
                    
                    // A file that no longer exists on the device is counted as deleted, and its
                    // row is removed here because no Succeeded report follows for it.
                    if (info.Error == CallError.SomeItemsNotExist)
                    {
                        if (info.FileInfo != null && info.FileInfo.ConInfo != null)
                        {
                            String fullPathKey = info.FileInfo.Path.ToString();

                            // Paths keyed by PUOID are cut to the part from the first backslash,
                            // so "[PUOID]xyz\Music\a.mp3" becomes "\Music\a.mp3" before the retry
                            // list and table lookups. A key without a backslash is left whole.
                            if (fullPathKey.StartsWith("[PUOID]"))
                            {
                                int index = fullPathKey.IndexOf("\\");
                                if (index > -1)
                                {
                                    fullPathKey = fullPathKey.Substring(index);
                                }
                            }

                            foreach (object[] data in listForRetryDelete)
                            {
                                if (data[0].ToString() == fullPathKey && data[1] == info.FileInfo.ConInfo)
                                {
                                    listForRetryDelete.Remove(data);
                                    break;
                                }
                            }

                            string type = GetMemoryTypeByConn(info.FileInfo.ConInfo);
                            DelToTable(type, fullPathKey, info.FileInfo.ConInfo);

                            _deleteSuccessCnt++;
                        }
                    }

                    // The finishing steps run once, on the completion that brings Current up to
                    // Max. Content types other than these five keep their existing title.
                    if (info.Provider.Current == info.Provider.Max)
                    {
                        if (MyContentsType == EContentsType.Music)
                        {
                            info.Provider.Title = String.Format(Res.MSG_DevFileDeleteComplete, CheckedDeviceName, Res.MNU_Music);
                        }
                        else if (MyContentsType == EContentsType.Picture)
                        {
                            info.Provider.Title = String.Format(Res.MSG_DevFileDeleteComplete, CheckedDeviceName, Res.MNU_Photo);
                        }
                        else if (MyContentsType == EContentsType.Video)
                        {
                            info.Provider.Title = String.Format(Res.MSG_DevFileDeleteComplete, CheckedDeviceName, Res.MNU_Video);
                        }
                        else if (MyContentsType == EContentsType.EBook)
                        {
                            info.Provider.Title = String.Format(Res.MSG_DevFileDeleteComplete, CheckedDeviceName, Res.MNU_EBOOK);
                        }
                        else if (MyContentsType == EContentsType.Sounds)
                        {
                            info.Provider.Title = String.Format(Res.MSG_DevFileDeleteComplete, CheckedDeviceName, Res.MNU_Ringtones);
                        }

                        ShowLoadingAnimation = false;

                        // Current is lowered by the number of entries still waiting, so the retry
                        // completions bring it back to Max. For example, Max 10 with 2 entries
                        // left gives Current 8, and two retry completions reach 10 again.
                        if (listForRetryDelete.Count > 0)
                        {
                            EvvinorLogger.OutputDebugString("DBG -- Evvinor can't delete " + listForRetryDelete.Count + "files. and Retry delete files.");
                            info.Provider.Current = info.Provider.Current - listForRetryDelete.Count;
                            RetryDeleteFailFiles(info.Provider);
                        }
                        else
                        {
                            // With nothing to retry, metadata is refreshed and the failure popup
                            // is queued when fewer deletes succeeded than were requested. The task
                            // is completed on the UI thread.
                            Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(GetMetaData), null);
                            if (info.Provider.Max != _deleteSuccessCnt)
                                Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(PopupDeleteFail), null);

                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    info.Provider.Complete();
                                }));

                            // AcceptChanges commits the deleted rows, so the table no longer keeps
                            // them as pending deletions.
                            ItemsTable.AcceptChanges();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Issues a new delete for each entry left in listForRetryDelete, using
        /// Callback_RetryDeleteProgress. A two-element entry holds a path and a connection. A
        /// longer entry adds a prefix in its third element, which is put in front of the path.
        /// </summary>
        private void RetryDeleteFailFiles(ITaskProvider provider)
        {

            if (Plugin.IsDispose || Plugin.DeviceHelper == null)
                return;

            foreach (object[] data in listForRetryDelete)
            {
                // A 100 ms pause comes before each request, so retrying N files blocks the calling
                // thread for at least N × 100 ms.
                Thread.Sleep(100);
                if (data.ToList().Count == 2)
                    Plugin.DeviceHelper.Delete(data[1] as IDeviceConnectionInfo, data[0].ToString(), provider, Callback_RetryDeleteProgress);
                else
                    Plugin.DeviceHelper.Delete(data[1] as IDeviceConnectionInfo, data[2].ToString() + data[0].ToString(), provider, Callback_RetryDeleteProgress);
            }
            return;
        }

        /// <summary>
        /// Tracks the retry pass in the same way as Callback_DeleteProgress but does not start a
        /// further retry. On the last completion, any entries still listed trigger the failure
        /// popup, and the task is completed and removed from the progress manager.
        /// </summary>
        private bool Callback_RetryDeleteProgress(CallbackInfo info)
        {
            if (Plugin.IsDispose || info == null)
                return false;

            if (info.Status == CallStatus.Succeeded)
            {
                if (info.Error == CallError.Success)
                {
                    _deleteSuccessCnt++;

                    foreach (object[] data in listForRetryDelete)
                    {
                        if (data[0].ToString() == info.FileInfo.Path.ToString() && data[1] == info.FileInfo.ConInfo)
                        {
                            listForRetryDelete.Remove(data);
                            break;
                        }
                    }

                    DataProcessThread(info);
                }
            }
            else if (info.Status == CallStatus.Complete)
            {
                if (info.Provider != null)
                {
                    info.Provider.Current += 1;
                    info.Provider.UnitFormat = "  " + info.Provider.Current.ToString() + "/" + info.Provider.Max.ToString();

                    if (info.Provider.Current == info.Provider.Max)
                    {
                        ShowLoadingAnimation = false;
                        Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(GetMetaData), null);
                        if (listForRetryDelete.Count > 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(PopupDeleteFail), null);
                        }

                        // Unlike the first pass, Complete is called here on the callback thread
                        // rather than through the dispatcher.
                        info.Provider.Complete();
                        Plugin.PluginHost.ProgressManager.DeRegisterTask(info.Provider);

                        ItemsTable.AcceptChanges();
                    }
                }
            }
            return true;
        }

        #endregion

        #region UiUpdated Methods
        /// <summary>
        /// Builds the delete-failure dialog and shows it over the main window. The callbacks queue
        /// it on the dispatcher because it creates WPF elements.
        /// </summary>
        private void PopupDeleteFail()
        {
            DeleteFailDialog dlg = new DeleteFailDialog();
            dlg.DataContext = new DeleteFailDialogVM(Res.MSG_DeleteFail);
            EvvinorPopupFrame.Show(Application.Current.MainWindow, dlg, Res.MNU_Notice);
        }

        #endregion

        #region SubFunction

        /// <summary>
        /// Returns true only for the two OBEX device families named by DCAProgID (case-insensitive
        /// substring), and only for .amr, .evrc or .3ga files in their voice folders. Every other
        /// device or file gives false.
        /// </summary>
        private bool IsVoiceRecordFile(IDeviceConnectionInfo conInfo, string filePath)
        {
            if (conInfo != null)
            {
                if (!String.IsNullOrEmpty(conInfo.Parent.DCAProgID))
                {
                    if (conInfo.Parent.DCAProgID.ToLower().Contains("DeviceDataParagonObex".ToLower()))
                    {
                        // The first family needs an exact folder match, either the English voice
                        // clips folder or its Korean-named counterpart, compared in lower case.
                        if (Path.GetDirectoryName(filePath).ToLower() == "\\sounds\\voice clips" || Path.GetDirectoryName(filePath).ToLower() == "\\sounds\\음성메모")
                        {
                            if (Path.GetExtension(filePath).ToLower() == ".amr" || Path.GetExtension(filePath).ToLower() == ".evrc" || Path.GetExtension(filePath).ToLower() == ".3ga")
                            {
                                return true;
                            }
                        }
                    }
                    else if (conInfo.Parent.DCAProgID.ToLower().Contains("DeviceDataKoreaMitsObex".ToLower()))
                    {
                        // The second family accepts any folder whose last six characters are
                        // "sounds". For example, "\Sounds" (seven characters) matches, while a
                        // bare "sounds" fails the length test.
                        if (Path.GetDirectoryName(filePath).Length > 6)
                        {
                            if (Path.GetDirectoryName(filePath).Substring(Path.GetDirectoryName(filePath).Length - 6, 6).ToLower() == "sounds")
                            {
                                if (Path.GetExtension(filePath).ToLower() == ".amr" || Path.GetExtension(filePath).ToLower() == ".evrc" || Path.GetExtension(filePath).ToLower() == ".3ga")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a detailed media type to the content type whose list shows it. Groups are tested in
        /// order: audio, photo, video, eBook. HasFlag requires every bit of the mask to be set.
        /// Anything unmatched, including None and EBook_Playlist, falls back to Music.
        /// </summary>
        private EContentsType ConvertMediaTypeToContentsType(EMediaType eType)
        {
            EContentsType eConType = EContentsType.Music;
            if (eType.HasFlag(EMediaType.Audio_CommonMask))
            {
                if (eType == EMediaType.Audio_Playlist || eType == EMediaType.Audio_Playlist_Zune || eType == EMediaType.Audio_Playlist_Dap)
                    eConType = EContentsType.Music; // PC Sync Contents
                else
                    eConType = EContentsType.Music;
            }
            else if (eType.HasFlag(EMediaType.Photo_CommonMask))
            {
                eConType = EContentsType.Picture;
            }
            else if (eType.HasFlag(EMediaType.Video_CommonMask))
            {
                eConType = EContentsType.Video;
            }
            else if (eType.HasFlag(EMediaType.EBook_CommonMask) && eType != EMediaType.EBook_Playlist)
            {
                eConType = EContentsType.EBook; // PC Sync Contents
            }

            return eConType;

        }

        /// <summary>
        /// Collapses a detailed media type to its group mask via ConvertMediaTypeToContentsType.
        /// Since unmatched types come back as Music, every input, even None, yields one of the four
        /// masks.
        /// </summary>
        private EMediaType ConvertDetailsTypeToTypicalType(EMediaType eType)
        {
            EMediaType eMedType = EMediaType.None;
            EContentsType eConType = ConvertMediaTypeToContentsType(eType);

            if (eConType == EContentsType.Music)
                eMedType = EMediaType.Audio_CommonMask;
            else if (eConType == EContentsType.Picture)
                eMedType = EMediaType.Photo_CommonMask;
            else if (eConType == EContentsType.Video)
                eMedType = EMediaType.Video_CommonMask;
            else if (eConType == EContentsType.EBook)
                eMedType = EMediaType.EBook_CommonMask;


            return eMedType;
        }


        #endregion

        #region RootListing , All Contents Listing
        /// <summary>
        /// Handles listing reports. Listed files pass the same filters as new-object events, with
        /// the podcast check made after the support check. It returns false for skipped entries or
        /// a disposed plugin, and true otherwise.
        /// </summary>
        private bool Callback_ListProgress(CallbackInfo info)
        {
            if (Plugin.IsDispose)
                return false;

            if (info.Status == CallStatus.Listing)
            {
                if (info.Error == CallError.Success)
                {
                    // Folders are skipped in all listing modes.
                    if (info.FileInfo.IsDirectory)
                    {
                        return false;
                    }

                    EMediaType eType = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(info.FileInfo.Path);
                    if (eType == EMediaType.None)
                    {
                        String extension = new FileInfo(info.FileInfo.Path).Extension.ToLower();
                        if (!string.IsNullOrEmpty(extension) && (extension.Equals(".dcf") || extension.Equals(".sap")))
                            eType = EMediaType.Audio_CommonMask;
                        else
                            return false;
                    }

                    if (eType.HasFlag(EMediaType.Audio_CommonMask))
                    {
                        if (IsVoiceRecordFile(info.FileInfo.ConInfo, info.FileInfo.Path))
                        {
                            return false;
                        }
                    }

                    if (!Plugin.PluginHost.CheckSupportedMediaType(Plugin.DeviceHelper, eType))
                    {
                        return false;
                    }

                    if (Plugin.DeviceHost.CheckPodCastData(info.FileInfo))
                    {
                        return false;
                    }

                    if (Plugin.DeviceHost.IsListingFromRoot)
                    {
                        if (eType.HasFlag(EMediaType.Audio_CommonMask))
                        {
                            if (eType == EMediaType.Audio_Playlist || eType == EMediaType.Audio_Playlist_Zune || eType == EMediaType.Audio_Playlist_Dap || eType == EMediaType.Audio_eAXF)
                                return false;

                            // In root listing, one listing fills all four content tables.
                            // ItemTable index 0 to 3 holds audio, photo, video and eBook, and
                            // audio is tested first when a type carries more than one mask.
                            DataProcessThreadForRootListing(Plugin.DeviceHost.ItemTable[0], info, EMediaType.Audio_CommonMask);
                        }
                        else if (eType.HasFlag(EMediaType.Photo_CommonMask))
                        {
                            DataProcessThreadForRootListing(Plugin.DeviceHost.ItemTable[1], info, EMediaType.Photo_CommonMask);
                        }
                        else if (eType.HasFlag(EMediaType.Video_CommonMask))
                        {
                            DataProcessThreadForRootListing(Plugin.DeviceHost.ItemTable[2], info, EMediaType.Video_CommonMask);
                        }
                        else if (eType.HasFlag(EMediaType.EBook_CommonMask) && eType != EMediaType.EBook_Playlist)
                        {
                            DataProcessThreadForRootListing(Plugin.DeviceHost.ItemTable[3], info, EMediaType.EBook_CommonMask);
                        }
                    } // Root Listing 아닌경우 
                    else
                    {
                        // Outside root listing, every filtered file goes to this view model's own
                        // DataProcessThread.
                        DataProcessThread(info);
                    }
                }
            }
            else if (info.Status == CallStatus.Complete)
            {
                _nomediaFolder = String.Empty;
                Plugin.DeviceHost.IsModemListing = true;
                // Each finished listing lowers the count of listings still running. The final
                // steps run only when it reaches zero.
                _listCount--;

                // _listCount 는 root멀티리스팅일때 쓰임
                // _listCount 가 0일때 리스팅 끝나서 각 태그에 카운팅 해줌.
                if (_listCount == 0)
                {
                    // The main menu command gets true only for a serial connection whose internal
                    // device is on USB or WiFi. DevInfo_Internal is read only when ConMode is
                    // Serial.
                    if (ConMode != ConnectionMode.Serial || 
                        (DevInfo_Internal.Parent.DeviceConnectionMode != DeviceConnectMode.USB &&
                        DevInfo_Internal.Parent.DeviceConnectionMode != DeviceConnectMode.Wifi))
                        SetMainMenuCommand(false);
                    else
                        SetMainMenuCommand(true);

                    if (Plugin.DeviceHost.IsListingFromRoot)
                    {
                        Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(false);
                        Plugin.DeviceHost.RefreshMetadata();
                    }
                    else
                    {
                        ShowLoadingAnimation = false;
                        Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(GetMetaData), null);
                    }
                    // In BAT test mode, the end of the last listing closes the test with a success
                    // code.
                    if (IsBATTestMode)
                    {
                        EndTest(BATErrorCode.SUCCESS, string.Empty);
                    }
                }
            }
            else if (info.Status == CallStatus.Cancel)
            {
                // Cancellation ends the loading state and refreshes metadata like completion, but
                // leaves _listCount and the menu commands unchanged.
                if (Plugin.DeviceHost.IsListingFromRoot)
                {
                    Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(false);
                    Plugin.DeviceHost.RefreshMetadata();
                }
                else
                {
                    ShowLoadingAnimation = false;
                    Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(GetMetaData), null);
                }
                if (IsBATTestMode)
                {
                    EndTest(BATErrorCode.USER_SCENARIO_CANCEL_REQUESTED_BY_USER, "Cancelled by User");
                }
            }
            return true;
        }
        #endregion
    }
}
