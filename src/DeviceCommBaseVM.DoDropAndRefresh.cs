/*
 * Copies selected device rows to the PC by drag and drop, reloads the listing and item metadata,
 * tears the view model down on dispose, and runs the BAT delete and list tests. DoDrop checks any
 * external-memory rows first, sorts the selection into per-memory lists and starts TransferToPC
 * with TransferPC_DragDrop as its callback. That callback collects created PC paths in
 * _listDragDropFiles and registers them on RESULT or ERROR, and RESULT also reruns GetMetaData.
 * The BAT routines reset shared counters, issue requests and end through EndTest once
 * Callback_BATDeleteProgress has counted every expected RESULT.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.UI.Dialogs;
using Application = System.Windows.Application;
using DataColumnCollection = System.Data.DataColumnCollection;
using DataRow = System.Data.DataRow;
using DesignDetails = Evvinor.Common.Util.DesignDetails;
using FileMode = System.IO.FileMode;
using Int32 = System.Int32;
using Path = System.IO.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace Evvinor.Plugin.DeviceCommonLib
{
	public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
	{
		#region Drag

		/// <summary>
		/// Returns false when the plugin is disposed, a connection check fails, the DRM notice is
		/// declined or an exception is caught. Otherwise it returns true, even when no file was
		/// queued. The copy itself runs asynchronously, so true only means the transfer was
		/// started.
		/// </summary>
		public bool DoDrop()
		{
			try
			{
				if (this.Plugin.IsDispose)
					return false;

				// A fresh list on each drop means TransferPC_DragDrop registers only the files
				// created by this transfer.
				_listDragDropFiles = new List<string>();

				var internalFiles = new List<string>();
				var internalFiles2 = new List<string>();
				var internalFiles3 = new List<string>();
				var externalFiles = new List<string>();

				DataRowView drv = null;

				ulong size = 0;

				// The selection is copied here so the second loop can walk it by index. A
				// connection failure breaks out early and leaves this copy incomplete, but the
				// method then returns before the copy is used.
				IList collection = new List<DataRowView>();
				bool bConnError = false;
				foreach (DataRowView source in SelectedItems)
				{
					collection.Add(source);
					// Only rows at "out_add1" are checked for a live connection. For them
					// GetConnectionInfo falls through to DevInfo_External, because the position is
					// none of the three internal names.
					if (!source.Row["Position"].ToString().Equals("out_add1")) continue;

					IDeviceConnectionInfo devInfo = null;
					if (MyContentsType == EContentsType.RINGTONE) devInfo = DevInfo_Ringtone;
					else devInfo = GetConnectionInfo(source.Row["Position"].ToString());

                    // In MTP or MS mode a drive that is not ready counts as disconnected. In other
                    // modes a reported total memory size of zero counts as disconnected.
                    if (ConMode == ConnectionMode.MTP_MODE || ConMode == ConnectionMode.MS_MODE)
					{
						if (devInfo == null || !this.Plugin.DeviceHelper.IsDriveReady(devInfo))
						{
							bConnError = true;
							// The first failing row marks every external row as LinkError and
							// stops the check, so one error dialog covers the whole drop.
							ExternalMemoryEject();
							break;
						}
					}
					else
					{
						long free = 0, total = 0;
						if (devInfo == null)
						{
							bConnError = true;
							ExternalMemoryEject();
							break;
						}
						else
						{
                            this.Plugin.DeviceHelper.GetMemorySize(devInfo, ref free, ref total);
							if (total == 0)
							{
								bConnError = true;
								ExternalMemoryEject();
								break;
							}
						}
					}
				}

				if (bConnError)
				{
                    // The list is refreshed only when the error dialog returns true. Either way,
                    // nothing is transferred.
                    if (PopUpErrorMsgBox(CheckedDeviceName))
					{
						RefreshList();
					}
					return false;
				}

				// The selection is walked from last to first, so each per-memory list holds its
				// files in reverse selection order.
				for (int i = collection.Count - 1; i >= 0; i--)
				{
					drv = collection[i] as DataRowView;

					if (MyContentsType == EContentsType.EBOOK)
					{
						if (ConMode == ConnectionMode.MTP_MODE)
						{
							// A DRM-protected eBook over MTP is skipped entirely. It is neither
							// sized nor queued, and the resulting shortfall is what later triggers
							// the DRM notice.
							if (drv.Row["DRM"].ToString() == "MP_DRM_PROTECTED") continue;
						}
					}

					// "in", "in_2" and "in_3" go to the three internal lists, and any other
					// position goes to the external list. An empty FileSize counts as 0, so sizes
					// "1000" and "" add 1000. A non-numeric size throws, and the catch below
					// returns false.
					if (drv.Row["Position"].ToString() == "in")
					{
						size += ulong.Parse(drv.Row["FileSize"].ToString() == "" ? "0" : drv.Row["FileSize"].ToString());

						if (!string.IsNullOrEmpty(drv.Row["PUOID"].ToString()))
						{
							// With a PUOID present, the device path becomes "[PUOID]" + PUOID +
							// FilePath. For example, PUOID "X1" and FilePath "\a.mp3" give
							// "[PUOID]X1\a.mp3".
							var tmp = "[PUOID]" + drv.Row["PUOID"] + drv.Row["FilePath"];
							internalFiles.Add(tmp);
						}
						else
							internalFiles.Add(drv.Row["FilePath"].ToString());
					}
					else if (drv.Row["Position"].ToString() == "in_2")
					{
						size += ulong.Parse(drv.Row["FileSize"].ToString() == "" ? "0" : drv.Row["FileSize"].ToString());

						if (!string.IsNullOrEmpty(drv.Row["PUOID"].ToString()))
						{
							var tmp = "[PUOID]" + drv.Row["PUOID"] + drv.Row["FilePath"];
							internalFiles2.Add(tmp);
						}

						else
							internalFiles2.Add(drv.Row["FilePath"].ToString());
					}
					else if (drv.Row["Position"].ToString() == "in_3")
					{
						size += ulong.Parse(drv.Row["FileSize"].ToString() == "" ? "0" : drv.Row["FileSize"].ToString());

						if (!string.IsNullOrEmpty(drv.Row["PUOID"].ToString()))
						{
							var tmp = "[PUOID]" + drv.Row["PUOID"] + drv.Row["FilePath"];
							internalFiles3.Add(tmp);
						}

						else
							internalFiles3.Add(drv.Row["FilePath"].ToString());
					}
					else
					{
						size += ulong.Parse(drv.Row["FileSize"].ToString() == "" ? "0" : drv.Row["FileSize"].ToString());

						if (!string.IsNullOrEmpty(drv.Row["PUOID"].ToString()))
						{
							var tmp = "[PUOID]" + drv.Row["PUOID"] + drv.Row["FilePath"];
							externalFiles.Add(tmp);
						}
						else
							externalFiles.Add(drv.Row["FilePath"].ToString());
					}
					if (MyContentsType == EContentsType.RINGTONE)
					{
						// A ringtone row whose PlayState is PLAY stops playback before it is copied.
						if (int.Parse(drv.Row["PlayState"].ToString()) == (int)EPlayState.PLAY)
							PlayStop(false);
					}
				}
				if (MyContentsType == EContentsType.EBOOK)
				{
					// The selection can only outnumber the queued files when DRM rows were skipped
					// above. Unless DoNotAskLaterDRM is set, the user must accept the notice or
					// nothing is copied. After acceptance only the unprotected files go on.
					if (SelectedItems.Count > (internalFiles.Count + internalFiles2.Count + internalFiles3.Count + externalFiles.Count))
					{
                        if (!this.Plugin.PluginHost.EnvironVar.DoNotAskLaterDRM)
						{
							var dialog = new DRMFileDialog();

							var Msg = string.Format(Res.MSG_DeviceDRMFileTransfer, CheckedDeviceName);

							dialog.DataContext = new DRMFileDialogVM(this.Plugin.PluginHost, Msg, false);

							EvvinorPopupFrame.Show(Application.Current.MainWindow, dialog, Res.MNU_Notice);

							if (!dialog.DialogResult)
								return false;
						}
					}
				}
				if (internalFiles.Count > 0 || internalFiles2.Count > 0 || internalFiles3.Count > 0 || externalFiles.Count > 0)
				{
				    // The loading animation is shown only outside MTP and MS mode.
				    // TransferPC_DragDrop clears it on RESULT or ERROR.
				    if (ConMode != ConnectionMode.MTP_MODE && ConMode != ConnectionMode.MS_MODE)
				        ShowLoadingAnimation = true;

					// CurSelectedItems holds the number of files actually queued, which can be
					// lower than the number of selected rows.
					CurSelectedItems = (internalFiles.Count + internalFiles2.Count + internalFiles3.Count + externalFiles.Count);
					// Each path is paired with the connection info of its memory, in the order
					// internal, internal 2, internal 3, external.
					var fileArr = new List<DevFileInfo>();
					foreach (var file in internalFiles)
					{
						var path = file;
						DevFileInfo info = new DevFileInfo {conInfo = DevInfo_Internal, devicePath = path};
						fileArr.Add(info);
					}
					foreach (var file in internalFiles2)
					{
						var path = file;
						DevFileInfo info = new DevFileInfo {conInfo = DevInfo_Internal_2, devicePath = path};
						fileArr.Add(info);
					}
					foreach (var file in internalFiles3)
					{
						var path = file;
						DevFileInfo info = new DevFileInfo {conInfo = DevInfo_Internal_3, devicePath = path};
						fileArr.Add(info);
					}
					foreach (var file in externalFiles)
					{
						var path = file;
						DevFileInfo info = new DevFileInfo {conInfo = DevInfo_External, devicePath = path};
						fileArr.Add(info);
					}
					// The metadata thread is stopped before the copy starts. The transfer callback
					// restarts metadata loading through GetMetaData when it reports RESULT.
					StopMetaDataThread();
					// size is the summed FileSize of the queued rows. The target folder is the
					// default PC folder for this content type, from GetDefaultPCPos.
					this.Plugin.DeviceHelper.TransferToPC(fileArr.ToArray(), size, GetDefaultPCPos(), TransferPC_DragDrop, true);
				}

				return true;
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Called by the device helper for each transfer event. Returns false when disposed or
		/// after a caught exception, and true otherwise.
		/// </summary>
		bool TransferPC_DragDrop(CallbackInfo info)
		{
			try
			{
				if (this.Plugin.IsDispose)
					return false;
				if (info.Status == CallStatus.CREATE_FILE)
				{
					if (info.Error == CallError.NONE)
					{
						// Every file created without error is recorded for registration. Images
						// are also written to the device database through
						// SaveDeviceDBForTransferPC.
						_listDragDropFiles.Add(info.FileInfo.Path);

						if (MyContentsType == EContentsType.IMAGE)
						{
							SaveDeviceDBForTransferPC(info);
						}
					}
				}
				else if (info.Status == CallStatus.RESULT)
				{
					// On completion the animation is cleared, metadata is reloaded and the
					// collected files are registered. The ERROR branch below does the same but
					// skips the metadata reload, so files created before the error are still
					// registered.
					ShowLoadingAnimation = false;
					GetMetaData();
					if (_listDragDropFiles != null && _listDragDropFiles.Count > 0)
						FileRegisterCallback(_listDragDropFiles);
				}
				else if (info.Status == CallStatus.ERROR)
				{
					ShowLoadingAnimation = false;

					if (_listDragDropFiles != null && _listDragDropFiles.Count > 0)
						FileRegisterCallback(_listDragDropFiles);
				}

				return true;
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
				return false;
			}
		}
		#endregion

		#region Helper
		/// <summary>
		/// Marks the external memory as gone. The memory selector is hidden only when there is no
		/// second internal memory. Rows at "out_add1" stay in MusicTable with LinkError set to true
		/// rather than being removed.
		/// </summary>
		public void ExternalMemoryEject()
		{
			try
			{
				if (this.Plugin.IsDispose)
					return;
				IsExistExternalMemory = false;
				if (DevInfo_Internal_2 == null)
					IsShowMemorySelectTool = false;
				var arr = MusicTable.Select("Position='out_add1'");
				if (arr != null)
				{
					foreach (DataRow _dr in arr)
						_dr["LinkError"] = true;
				}
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}

		/// <summary>
		/// Any position other than "in", "in_2" or "in_3", including null or an unknown name,
		/// resolves to DevInfo_External.
		/// </summary>
		public IDeviceConnectionInfo GetConnectionInfo(string MemPosion)
		{
			if (MemPosion == "in")
			{
				return DevInfo_Internal;
			}
			else if (MemPosion == "in_2")
			{
				return DevInfo_Internal_2;
			}
			else if (MemPosion == "in_3")
			{
				return DevInfo_Internal_3;
			}
			else
			{
				return DevInfo_External;
			}
		}

		/// <summary>
		/// Returns an empty string when the plugin is disposed or the content type is not one of
		/// the five cases below.
		/// </summary>
		private string GetDefaultPCPos()
		{
			if (this.Plugin.IsDispose)
				return string.Empty;
			string defaultpath = string.Empty;
			switch (MyContentsType)
			{
				case EContentsType.MUSIC:
					defaultpath = this.Plugin.PluginHost.EnvironVar.DefaultAudioFolder;
					break;
				case EContentsType.IMAGE:
					defaultpath = this.Plugin.PluginHost.EnvironVar.DefaultPhotoFolder;
					break;
				case EContentsType.VIDEO:
					defaultpath = this.Plugin.PluginHost.EnvironVar.DefaultVideoFolder;
					break;
				case EContentsType.EBOOK:
					defaultpath = this.Plugin.PluginHost.EnvironVar.DefaultEbookFolder;
					break;
				case EContentsType.RINGTONE:
					defaultpath = this.Plugin.PluginHost.EnvironVar.DefaultRingtoneFolder;
					break;
			}
			return defaultpath;
		}
		#endregion

		/// <summary>
		/// Raises the change notification on every set, even when the value is unchanged.
		/// </summary>
		public bool ShowLoadingAnimation
		{
			get
			{
				return _showLoadingAnimation;
			}
			set
			{
				_showLoadingAnimation = value;
				OnPropertyChanged("ShowLoadingAnimation");
			}
		}

		#region View Properties & View In Windows Explorer
		public ICommand GetViewPropertiesCommand
		{
			get { return ViewPropertiesCommand; }
		}

		public ICommand GetViewInWindowsExplorerCommand
		{
			get { return ViewInWindowsExplorerCommand; }
		}
		#endregion

		#region Drag&Drop

		public EContentsType DragContentsType { get { return MyContentsType; } }

		/// <summary>
		/// The dialog binds to this view model and shows the formatted message through DeviceName.
		/// DeviceName therefore ends up holding the whole message, not the plain device name.
		/// Returns the dialog's result.
		/// </summary>
		public bool PopUpErrorMsgBox(String deviceName)
		{
			var dlg = new ErrorPopup();
			dlg.DataContext = this;
            DeviceName = string.Format(Res.MSG_SelectedItemsNotFound, deviceName);
			EvvinorPopupFrame.Show(Application.Current.MainWindow, dlg, Res.MNU_Notify);
			return dlg.DialogResult;
		}


        public string DeviceName
        {
            get
            {
                return _DeviceName;
            }
            set
            {
                _DeviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

		/// <summary>
		/// Names longer than 20 bytes in the system default encoding are cut to about 17 bytes plus
		/// "...". Bytes below 128 are appended as characters, and any other byte is decoded
		/// together with the byte after it, skipping that byte. A 25-character ASCII name therefore
		/// becomes its first 17 characters plus "...", 20 in all. A pair that begins at index 16
		/// consumes 18 bytes. Errors yield an empty string.
		/// </summary>
		public string CheckedDeviceName
		{
			get
			{
				try
				{
					if (this.Plugin.IsDispose)
						return string.Empty;
					int length = System.Text.Encoding.Default.GetByteCount(this.Plugin.DeviceHelper.Device.DisplayName);
					string retVal = string.Empty;
					byte[] ascii = System.Text.Encoding.Default.GetBytes(this.Plugin.DeviceHelper.Device.DisplayName);
					// check only the length of device name regardless of OS language set
					if (length > 20)
					{
						for (int i = 0; i < 17; i++)
						{
							if (ascii[i] < 128) retVal += (char)ascii[i];
							else
							{
								retVal += System.Text.Encoding.Default.GetString(new[] { ascii[i], ascii[i + 1] });
								i++;
							}
							if (i == 80 || i == 81)
							{
								break;
							}
						}
						retVal += "...";
						return retVal;
					}
					return this.Plugin.DeviceHelper.Device.DisplayName;
				}
				catch (Exception e)
				{
					THNRLogger.Log(e.Message);
					return string.Empty;
				}
			}
		}
		#endregion

		#region GetMetaData
		/// <summary>
		/// Gathers the rows that still need metadata and hands them to a background thread or, for
		/// eBooks, to a SyncJob. Images and videos are first filled from the host's ID table for
		/// this device, so only misses are queued. Rows still marked IsListing are left alone.
		/// </summary>
		public virtual void GetMetaData()
		{
			try
			{
				if (this.Plugin.IsDispose)
					return;
				THNRLogger.OutputDebugString("[alex] GetMetaData(+)");
				if (ConMode == ConnectionMode.PC_MODE && (DevInfo_Internal.Parent.DeviceConnectionMode == DeviceConnectMode.MS || DevInfo_Internal.Parent.DeviceConnectionMode == DeviceConnectMode.MTP))
				{
					GetDeviceInformation();
				}
                // For MTP photos, loading is postponed while the plugin is not loaded or the user
                // stopped it. With an empty table, NeedMTPPhotoMetadata is set and the stop flag
                // cleared. A busy device gets one 100 ms retry before this call gives up.
                if (IsMTPPhoto)
                {
                    if (!PluginLoaded || UserStoppedMetadataLoading)
                    {
                        if (ItemsTable.Rows.Count <= 0)
                        {
                            this.NeedMTPPhotoMetadata = true;
                            this.UserStoppedMetadataLoading = false;

                            ShowLoadingAnimation = false;
                            ShowThumbnailStatusBar = false;
                        }
                        return;
                    }
                    else if (DevInfo_Current.Parent.CheckWorking(DeviceOperation.IS_TASKING))
                    {
                        Thread.Sleep(100);
                        if (DevInfo_Current.Parent.CheckWorking(DeviceOperation.IS_TASKING))
                        {
                            return;
                        }
                    }
                }
				var listRefresh = new List<DataRow>();
				var bUIUpdate = false;
				var currentIDTable = this.Plugin.PluginHost.DeviceMediaFileManager.GetSpecificIDTable(DeviceID);
				foreach (DataRow row in ItemsTable.Rows)
				{
					if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
						continue;
					var _dr = row;
					var IsListing = (bool)_dr["IsListing"];
				    if (IsListing) continue;

				    if (MyContentsType == EContentsType.IMAGE || MyContentsType == EContentsType.VIDEO)
				    {
				        try
				        {
				            // A row filled from the ID table flags a UI update and is not queued.
				            // A miss is queued only when IsUseThumbnailDB is set, and any
				            // exception while reading the table queues the row anyway.
				            if (currentIDTable != null && currentIDTable.Rows.Count > 0)
				            {
				                if (GetMetaDataFromDB(currentIDTable, ref _dr))
				                {
				                    bUIUpdate = true;
				                    continue;
				                }
				            }

				            if (IsUseThumbnailDB)
				            {
				                listRefresh.Add(_dr);
				            }
				        }
				        catch (Exception)
				        {
				            listRefresh.Add(_dr);
				        }
				    }
				    else
				    {
				        listRefresh.Add(_dr);
				    }
				}

				if (listRefresh.Count > 0)
				{
					// An eBook refresh creates the job only when none exists. With a job already
					// present it falls through to the metadata thread like the other types.
					if (MyContentsType == EContentsType.EBOOK && EBookJob == null)
					{
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                            (Action)(() =>
                            {
                                // The job is built on the UI thread at Send priority. It runs
                                // GetEbookMetadata with EBookDataService as its parameter.
                                EBookJob = new SyncJob();
                                ((IDeviceJob)EBookJob).BeginFunc = GetEbookMetadata;
                                EBookJob.provider = null;
                                EBookJob.Parameter = EBookDataService;
                                ((IDeviceJob)EBookJob).DeviceName = this.Plugin.DeviceHost.DeviceHelper.DeviceName;

                                ((IDeviceJob)EBookJob).Begin();
                            })
                        );
                        // This return skips the IsItemsAdded and _isShowPlayListTable updates at
                        // the end of the method.
                        return;
					}
					else
					{
						// The counters are reset and any running metadata thread is stopped before
						// a new background thread takes the queued rows.
						_ListFileCnt = _GetMetaDataFile = 0;
						StopMetaDataThread();
						_getMetaDataThread = new Thread(GetMetaDataThreadFunc) {IsBackground = true};
						_getMetaDataThread.Start(listRefresh);
					}
				}
				else
				{
					// With nothing to load, the UI is told to update only if some rows were filled
					// from the ID table. The loading indicators are cleared here because no thread
					// will clear them.
					if (bUIUpdate)
					{
						UIUpdate = true;
					}

	                ShowLoadingAnimation = false;
					ShowThumbnailStatusBar = false;
				}
				
				IsItemsAdded = false;
				_isShowPlayListTable = true;

				THNRLogger.OutputDebugString("[alex] GetMetaData(-)");
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}
		#endregion

        #region ReadyToPlayInfo
		/// <summary>
		/// The dialog is kept in _Info so EndPopupReadyToPlayInfo can close it later.
		/// </summary>
		public void PopupReadyToPlayInfo()
		{
			ProgressbarforReadyToPlay = 0;
			_Info = new ReadytoPlayInfo();
			_Info.DataContext = this;
			EvvinorPopupFrame.Show(Application.Current.MainWindow, _Info, Res.MNU_Notice);
		}

		/// <summary>
		/// When no dialog is open, this only resets the progress value.
		/// </summary>
		public void EndPopupReadyToPlayInfo()
		{
			ProgressbarforReadyToPlay = 0;
			if (_Info != null)
			{
				_Info.DialogResult = true;
				_Info.Close();
				_Info = null;
			}
		}
		#endregion

		#region Commands

		#region Expander Related Command

		/// <summary>
		/// Commands are created on first access and cached. Dispose nulls the caches, so a later
		/// access builds a new command.
		/// </summary>
		public ICommand ReadToPlayInfoCancel
		{
			get { return _ReadToPlayInfoCancel ?? (_ReadToPlayInfoCancel = new RelayCommand(excute => ReadToPlayInfoCancel_Exec(), canexecute => true)); }
		}

		public virtual void ReadToPlayInfoCancel_Exec()
		{
			_taskProviderForMTP.Abort();
		}

		public ICommand RefreshCommand
		{
			get { return _refreshCommand ?? (_refreshCommand = new RelayCommand(excute => RefreshCommand_Exec(), canexecute => true)); }
		}

		public void RefreshCommand_Exec()
		{
			RefreshList();
		}
		#endregion

		/// <summary>
		/// Hook called by RefreshList before the tables are cleared. The base version does nothing.
		/// </summary>
		public virtual void ReflashData()
		{
		}

		/// <summary>
		/// The base version reports every item as not played and leaves state untouched.
		/// </summary>
		public virtual bool IsItemPlayed(string filePath, ref PlayStates state)
		{
            return false;
		}

		/// <summary>
		/// The order of steps matters: the hook runs, the tables are cleared and the playlist
		/// selection dropped, then the data is reloaded from root or the listing flags are reset.
		/// DataLoading is queued on the dispatcher, so it runs after this call rather than inside
		/// it.
		/// </summary>
		public void RefreshList()
		{
			try
			{
				if (this.Plugin.IsDispose)
					return;
				bRefresh = true;

				ReflashData();

				ClearDataTable();

				if (SelectedPlaylist != null)
					SelectedPlaylist = null;

				if (this.Plugin.DeviceHost.IsListingFromRoot)
				{
					this.Plugin.DeviceHost.DevicePluginReload();
					ListPlayList();
				}
				else
				{
					IsListed = false;
					InitListFlag();
				}
				SetMemoryMenu(true);

				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					(Action)(() => { DataLoading(true); })
				);
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}

		/// <summary>
		/// In root-listing mode the four shared host tables, indexes 0 to 3, are cleared. Otherwise
		/// only this view model's ItemsTable is cleared.
		/// </summary>
		private void ClearDataTable()
		{
			try
			{
				if (this.Plugin.IsDispose)
					return;
				if (this.Plugin.DeviceHost.IsListingFromRoot)
				{
					for (int i = 0; i < 4; ++i)
					{
						this.Plugin.DeviceHost.ItemTable[i].Clear();
					}
				}
				else
				{
					ItemsTable.Clear();
				}
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// A failed delete of the thumbnail folder is only logged. The finally block still stops
		/// the metadata thread, unhooks the events and drops the cached commands before
		/// base.Dispose runs. The DeviceCenter handlers are removed only when UseAddMTPEvent is
		/// set.
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			try
			{
				if (Directory.Exists(LocalThumbnailFolder))
				{
					Directory.Delete(LocalThumbnailFolder, true);
				}
			}
			catch (Exception e)
			{
				THNRLogger.Log(e.Message);
			}
			finally
			{
				StopMetaDataThread();
				this.Plugin.DeviceHelper.FileEvent -= DeviceHelper_FileEvent;
				this.Plugin.DeviceHelper.Device.AddableConnectionEvent -= AddableConnection_Event;
				if (UseAddMTPEvent)
				{
					this.Plugin.PluginHost.DeviceCenter.OnDirectCreated -= DeviceCenter_OnDirectCreated;
					this.Plugin.PluginHost.DeviceCenter.OnDirectDeleted -= DeviceCenter_OnDirectDeleted;
					this.Plugin.PluginHost.DeviceCenter.OnDirectUpdated -= DeviceCenter_OnDirectUpdated;
				}
				if (_waitMTPTransfer != null)
				{
					_waitMTPTransfer = null;
				}
				_addFilesCommand = null;
				_addFolderCommand = null;
				_delFilesCommand = null;
				_saveFilesCommand = null;
				_noticeCommand = null;
				_ViewInWindowsExplorerCommand = null;
				_selecteAllCommand = null;
				_deSelectAllCommand = null;
				_copyCommand = null;
				_pasteCommand = null;
				_viewPropertiesCommand = null;
				_reLoadClickCommand = null;
				_MemorySelectCommand_File = null;
				_PreviewMouseLeftButtonDownCommand = null;
				_itemSelectionChangedCommand = null;
				_addPlaylistCommand = null;
				_addPhotoAlbumCommand = null;
				_addVideoPlayListCommand = null;
				_deletePlaylistCommand = null;
				_renamePlaylistCommand = null;
				_saveToPCPlayListCommand = null;
				_PlaylistMenuEnable = null;
				_addToPlaylistCommand = null;
				_ReadToPlayInfoCancel = null;
				_refreshCommand = null;
				base.Dispose(isDisposing);
			}
		}
		#endregion

		#region Window Services

		#region Utility method

		#region BAT

		/// <summary>
		/// BATTotalCount is the number of delete requests: one per file for delete-all, which
		/// passes full paths and deletes each one directly, and one per file and default folder
		/// otherwise.
		/// </summary>
		public void BATDeleteTest(List<string> fileList, EMediaType type, bool IsDeleteAll)
		{
			// The paths are copied into a new list, so the caller's list is not changed by this
			// method.
			List<string> oneLevelFileList = new List<string>();

			if (fileList.Count > 0)
			{
				foreach (string file in fileList)
				{
					oneLevelFileList.Add(file);
				}
			}

			// The per-run counters start at zero. BATTotalValidFileSize is not reset here; only
			// the four-argument EndTest clears it.
			BATDeleteTotalList = new List<string>();
			BATFileSendCount = 0;
			BATSuccessCount = 0;
			BATProgressCount = 0;
			BATTotalCount = oneLevelFileList.Count;

			//Save Folder List
			string[] savedFolderList = this.Plugin.DeviceHost.GetDefaultFolder(DevInfo_Current, type, true).Split(';');

			//Change Directory / to \ 
			if (savedFolderList.Length > 0)
			{
				for (int i = 0; i < savedFolderList.Length; i++)
				{
					savedFolderList[i] = savedFolderList[i].Replace('/', '\\');
				}
			}
			// Outside delete-all, each file is requested once per default folder. For example, 3
			// files and 2 folders give a BATTotalCount of 6, while delete-all keeps it at 3.
			if (!IsDeleteAll)
				BATTotalCount = oneLevelFileList.Count * savedFolderList.Length;

			foreach (string path in oneLevelFileList)
			{
                if (!IsDeleteAll)
				{
					foreach (string folderPath in savedFolderList)
					{
						// Only the file name is kept and joined to each default folder, so
						// "\x\y\a.mp3" with folder "\Music" becomes "\Music\a.mp3". Each target is
						// recorded so the callback can strike it off on success.
						BATDeleteTotalList.Add(folderPath + @"\" + System.IO.Path.GetFileName(path));
						BATFileSendCount++;
							
						// Dispatcher.Invoke waits until each delete request has been issued on the
						// UI thread before the loop moves on.
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
						{
							this.Plugin.DeviceHelper.Delete(DevInfo_Current, folderPath + "\\" + System.IO.Path.GetFileName(path), Callback_BATDeleteProgress);
						}));
					}
				}
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
					{
						this.Plugin.DeviceHelper.Delete(DevInfo_Current, path, Callback_BATDeleteProgress);
					}));
                }
			}
		}
		public void BATDeleteTest(List<string> fileList, EMediaType type)//for BAT
		{
			BATDeleteTest(fileList, type, false);
		}

		/// <summary>
		/// Collects live rows whose converted media type matches and whose POSITION matches the
		/// current memory. With no match the test ends at once with success; otherwise the full
		/// paths are deleted in delete-all mode.
		/// </summary>
		public void BATDeleteAllTest(EMediaType MediaType)//for BAT
		{
			List<string> ItemFilePath = new List<string>();

			string filePath = string.Empty;

			foreach (DataRow _dr in ItemsTable.Rows)
			{
                if (_dr.RowState == DataRowState.Deleted || _dr.RowState == DataRowState.Detached)
                    continue;
				filePath = _dr["FilePath"].ToString();
				EMediaType converted = this.Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(filePath);
				if (MediaType == ConvertDetailsTypeToTypicalType(converted))
				{
					if (_dr["POSITION"].ToString() == GetMemoryTypeByConn(DevInfo_Current))
						ItemFilePath.Add(_dr["FilePath"].ToString());
				}
			}
			if (ItemFilePath.Count == 0)
				EndTest(BATErrorCode.NONE, string.Empty);
			else
				BATDeleteTest(ItemFilePath, MediaType, true);
		}

		/// <summary>
		/// An empty folder path means the listing is not filtered by folder.
		/// </summary>
		public void BATListTest(EContentsType ContentsType)//for BAT
		{
			ShowLoadingAnimation = true;
			BATListTest(ContentsType, string.Empty);
		}

		/// <summary>
		/// BAT mode is set and _listCount reset first. The UI thread then selects the content item,
		/// clears the table, resets the listing-progress flag, starts the listing and refreshes the
		/// view, all within one synchronous Invoke.
		/// </summary>
		public void BATListTest(EContentsType type, string folderPath)
		{
			string str = "EContentsType : " + type + " folderName : " + folderPath;

			IsBATTestMode = true;
			_listCount = 0;

			Application.Current.Dispatcher.Invoke(
					DispatcherPriority.Normal, (Action)(() =>
					{
						THNRLogger.DebugLog(str);

						switch (type)
						{
							case EContentsType.MUSIC:
								DropDownContent(forceMusicCBI);
								break;
							case EContentsType.IMAGE:
								DropDownContent(forcePhotoCBI);
								break;
							case EContentsType.VIDEO:
								DropDownContent(forceVideoCBI);
								break;
							case EContentsType.EBOOK:
								DropDownContent(forceEbookCBI);
								break;
							case EContentsType.RINGTONE:
								DropDownContent(forceRingtoneCBI);
								break;
						}

						ItemsTable.Clear();

						this.Plugin.DeviceHelper.IsListingProgressed = false;

						Listing(type, folderPath);

						ReFreash();

					})
				);
		}

		/// <summary>
		/// These items exist only so DropDownContent can select a content type programmatically
		/// during BAT listing.
		/// </summary>
		private readonly System.Windows.Controls.ComboBoxItem forceMusicCBI = new System.Windows.Controls.ComboBoxItem { Content = EContentsType.Music };
		private readonly System.Windows.Controls.ComboBoxItem forcePhotoCBI = new System.Windows.Controls.ComboBoxItem { Content = EContentsType.Image };
		private readonly System.Windows.Controls.ComboBoxItem forceVideoCBI = new System.Windows.Controls.ComboBoxItem { Content = EContentsType.Video };
		private readonly System.Windows.Controls.ComboBoxItem forceEbookCBI = new System.Windows.Controls.ComboBoxItem { Content = EContentsType.Ebook };
		private readonly System.Windows.Controls.ComboBoxItem forceRingtoneCBI = new System.Windows.Controls.ComboBoxItem { Content = EContentsType.Ringtone };

		/// <summary>
		/// Chooses the contents item of the test's dropdown, as a user would.
		/// </summary>
		private void DropDownContent(System.Windows.Controls.ComboBoxItem item)
		{
			item.IsSelected = true;
		}

		/// <summary>
		/// Lists the files of the current memory that lie in the folder (all of them for an empty
		/// folder); Callback_ListProgress ends the test when the last listing ends.
		/// </summary>
		private void Listing(EContentsType type, string folderPath)
		{
			// Each call adds one to _listCount. Non-listing events always reach
			// Callback_ListProgress, while listing events reach it only when the folder is empty
			// or the path starts with it, ignoring case. For example, folder "\Music" passes
			// "\music\a.mp3" and returns false for "\Video\b.mp4".
			_listCount++;
			this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Current, type, info =>
				info.Status != CallStatus.Listing || string.IsNullOrEmpty(folderPath)
				|| info.FileInfo.Path.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase)
					? Callback_ListProgress(info) : false);
		}

		private void ReFreash()
		{
			if (_mdListView != null)
				_mdListView.Items.Refresh();
		}

		/// <summary>
		/// DELETE events count successes and sizes and strike matching targets off
		/// BATDeleteTotalList, comparing the host's relative path with the event path. RESULT
		/// events advance the progress count, and FILE_NOT_FOUND also counts as a success. The test
		/// ends only when progress exactly equals the expected total.
		/// </summary>
		private bool Callback_BATDeleteProgress(CallbackInfo info)
		{
			if (this.Plugin.IsDispose || info == null)
				return false;
			if (info.Status == CallStatus.DELETE)
			{
				// A DELETE event without connection info returns false and is not counted.
				if (info.FileInfo.ConInfo == null)
					return false;
				if (info.Error == CallError.NONE)
				{
					BATSuccessCount++;
					BATTotalValidFileSize += (long)info.FileInfo.Size;

					List<string> deletedList = BATDeleteTotalList.FindAll(delegate(string removingString)
					{
						return this.Plugin.DeviceHost.GetRelativePath(removingString) == info.FileInfo.Path;
					});

					foreach (string rmString in deletedList)
						BATDeleteTotalList.Remove(rmString);
					DataProcessThread(info);
				}
			}
			else if (info.Status == CallStatus.RESULT)
			{
				if (info.Error == CallError.FILE_NOT_FOUND)
				{
					BATSuccessCount++;
				}

				BATProgressCount++;
				if (BATProgressCount == BATTotalCount)
				{
					BATStringBuilder = new StringBuilder();
					BATErrorCode retCode = BATErrorCode.NONE;

					// For example, if 6 requests report RESULT but only 5 successes were counted,
					// the code is DELETE_FAIL and the targets never struck off are listed.
					if (BATSuccessCount == BATTotalCount)
					{
						retCode = BATErrorCode.NONE;
					}
					else
					{
						retCode = BATErrorCode.DELETE_FAIL;

						BATStringBuilder.Append("\nDelete Fail - No Exist or Yet Delete.\n");

						foreach (string deleted in BATDeleteTotalList)
						{
							BATStringBuilder.Append(deleted + "\n");
						}
					}
					EndTest(retCode, BATStringBuilder.ToString(), BATSuccessCount, BATTotalValidFileSize);
				}
			}
			return true;
		}

		/// <summary>
		/// Sends the result for the current BAT action and clears BAT mode and the counters, but
		/// leaves BATTotalValidFileSize unchanged.
		/// </summary>
		public void EndTest(BATErrorCode errorCode, string errorMessage)
		{
			ActionResponse res = new ActionResponse();
			res.ActionID = this.Plugin.BatActionID;
			res.Parameter.ErrorCode = errorCode;
			res.Parameter.ErrorDescription = errorMessage;

			this.Plugin.PluginHost.SendBATResult(res);

			IsBATTestMode = false;

			BATTotalCount = BATProgressCount = BATSuccessCount = 0;
		}

		/// <summary>
		/// Like the two-argument overload, but it also reports the success count and total size,
		/// and resets that size to zero.
		/// </summary>
		public void EndTest(BATErrorCode errorCode, string errorMessage, int validFileCount, long totalValidFileSize)
		{
			ActionResponse res = new ActionResponse();
			res.ActionID = this.Plugin.BatActionID;
			res.Parameter.ErrorCode = errorCode;
			res.Parameter.ErrorDescription = errorMessage;
			res.Parameter.ValidFileCount = validFileCount;
			res.Parameter.TotalValidFileSize = totalValidFileSize;

			this.Plugin.PluginHost.SendBATResult(res);

			IsBATTestMode = false;

			BATTotalCount = BATProgressCount = BATSuccessCount = 0;
			BATTotalValidFileSize = 0;
		}
		#endregion
		#endregion

		#endregion
	}
}
