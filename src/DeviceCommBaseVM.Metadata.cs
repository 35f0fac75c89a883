/*
 * Turns device file callbacks into rows of the view model's items table, reads and shows media
 * metadata, and drives the e-book scan and load cycle against EBookDataService.
 * InsertDataRowOthers and InsertDataRowMSC add one row per file, with a column order that differs
 * by media type. GetEbookMetadata(object), GetScanResultCallback and CheckScanMetadata poll the
 * scan state until the data can be loaded. The loaded data then reaches EBookResponseParser
 * through GetResponseDataCallback, and the parser fills the existing rows by primary key. The rest
 * handles list selection, playlist selection and deletion, and the PC transfer summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Common.Util;
using Evvinor.Interface.DeviceDataService;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.UI.Controls;
using Evvinor.UI.Dialogs;

namespace Evvinor.Plugin.DeviceCommonLib
{
	public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
	{
		#region Methods
		/// <summary>
		/// Adds one row by position, so each Rows.Add argument list must match the column order of
		/// the table for that media type. It also sets bSuccessMTP to true when the connection is
		/// MTP. Any exception is only logged, so dtRow can be left as the caller passed it.
		/// </summary>
		private void InsertDataRowOthers(DataTable dataTable, EMediaType dataType, CallbackInfo callbackinfo, string strName, string strFilePath, string MemType, ref DataRow dtRow, ref bool bSuccessMTP)
		{
			try
			{
				//Check if plugin is disposed
				if(this.Plugin.IsDispose || callbackinfo.FileInfo.ConInfo == null) return;

				#region [Music]
				if(dataType == EMediaType.Music)
				{
					// Music rows store PUOID as their last value; the MSC variant stores an empty
					// string there instead.
					dtRow = dataTable.Rows.Add(false, false, (int)EPlayState.Unknown, strName, (long)callbackinfo.FileInfo.Size, strName, "", "", "", "", MemType,
						strFilePath, "", callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), callbackinfo.FileInfo.PUOID);
					if(callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.MTP) bSuccessMTP = true;
					PlayStates play = PlayStates.Unknown;

					// A play state is written only when IsItemPlayed reports one for this path;
					// otherwise the row keeps Unknown.
					if(IsItemPlayed(strFilePath, ref play))
					{
						dtRow["PlayState"] = (int)play;
					}
				}

				else if(dataType == EMediaType.Photo)
				{
					#region [++]
					var newCreatedTime = string.Empty;
					var newModifiedTime = string.Empty;

					// A date whose short form contains "1899" is stored as an empty string rather
					// than as its text; the same rule is applied to movies and ePub below.
					if(callbackinfo.FileInfo.CreatedTime.ToShortDateString().Contains("1899"))
						newCreatedTime = string.Empty;
					else
						newCreatedTime = callbackinfo.FileInfo.CreatedTime.ToString();

					if(callbackinfo.FileInfo.ModifiedTime.ToShortDateString().Contains("1899"))
						newModifiedTime = string.Empty;
					else
						newModifiedTime = callbackinfo.FileInfo.ModifiedTime.ToString();

					dtRow = dataTable.Rows.Add(false, false, DBNull.Value, strName, newCreatedTime, newModifiedTime, (long)callbackinfo.FileInfo.Size, 0, 0, "",
						MemType, strFilePath, callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), callbackinfo.FileInfo.PUOID, "", "", "", newModifiedTime);
					#endregion

					if(callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.MTP)
					{
						bSuccessMTP = true;
					}

					if(callbackinfo.Status == CallStatus.Successful)
					{
						// The PC copy is recorded only for a successful call with a source path
						// outside the system temp folder; the size is stored as the length in
						// bytes, as a string.
						if(!string.IsNullOrEmpty(callbackinfo.FileInfo.SourcePath) && !callbackinfo.FileInfo.SourcePath.Contains(Path.GetTempPath()))
						{
							dtRow["PCFilePath"] = callbackinfo.FileInfo.SourcePath;
							FileInfo fi = new FileInfo(callbackinfo.FileInfo.SourcePath);
							dtRow["PCFileSize"] = fi.Length.ToString();
						}
					}
				}
				else if(dataType == EMediaType.Movie)
				{
					#region [++]
					var newCreatedTime = string.Empty;
					var newModifiedTime = string.Empty;

					if(callbackinfo.FileInfo.CreatedTime.ToShortDateString().Contains("1899"))
						newCreatedTime = string.Empty;
					else
						newCreatedTime = callbackinfo.FileInfo.CreatedTime.ToString();

					if(callbackinfo.FileInfo.ModifiedTime.ToShortDateString().Contains("1899"))
						newModifiedTime = string.Empty;
					else
						newModifiedTime = callbackinfo.FileInfo.ModifiedTime.ToString();

					dtRow = dataTable.Rows.Add(false, false, (int)EPlayState.Unknown, strName, "", newCreatedTime, newModifiedTime, (long)callbackinfo.FileInfo.Size, 0, 0, "",
						MemType, strFilePath, "", callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), callbackinfo.FileInfo.PUOID, DBNull.Value, "", newModifiedTime);
					#endregion

					if(callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.MTP) bSuccessMTP = true;
				}
				else if(dataType == EMediaType.ePub)
				{
					#region [++]
					var newCreatedTime = string.Empty;
					var newModifiedTime = string.Empty;

					if(callbackinfo.FileInfo.CreatedTime.ToShortDateString().Contains("1899"))
						newCreatedTime = string.Empty;
					else
						newCreatedTime = callbackinfo.FileInfo.CreatedTime.ToString();

					if(callbackinfo.FileInfo.ModifiedTime.ToShortDateString().Contains("1899"))
						newModifiedTime = string.Empty;
					else
						newModifiedTime = callbackinfo.FileInfo.ModifiedTime.ToString();

					// ePub rows put the file path first, use the name without its extension as the
					// default title, and store PUOID as the last value.
					dtRow = dataTable.Rows.Add(false, false, strFilePath, strName, (long)callbackinfo.FileInfo.Size, "",
						MemType, callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), newCreatedTime, newModifiedTime,
						Path.GetFileNameWithoutExtension(strName), "", "", "", "", "", "", "", "", null, "", callbackinfo.FileInfo.PUOID);
					#endregion

					if(callbackinfo.FileInfo.ConInfo.ConnectionMode == ConnectionMode.MTP) bSuccessMTP = true;
				}
				#endregion
			}
			catch(Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}

		/// <summary>
		/// The MSC counterpart of InsertDataRowOthers: it uses the same column layouts but fills
		/// empty strings where PUOID goes, does not blank "1899" dates and does not touch an MTP
		/// flag. strFilePath is passed by ref because the ePub branch rewrites it for the caller.
		/// </summary>
		private void InsertDataRowMSC(DataTable dataTable, EMediaType dataType, CallbackInfo callbackinfo, string strName, ref string strFilePath, string MemType, ref DataRow dtRow)
		{
			try
			{
				//Check if plugin is disposed
				if(this.Plugin.IsDispose || callbackinfo.FileInfo.ConInfo == null) return;

				#region [Music]
				if(dataType == EMediaType.Music)
				{
					dtRow = dataTable.Rows.Add(false, false, (int)EPlayState.Unknown, strName, (long)callbackinfo.FileInfo.Size, strName, "", "", "", "", MemType,
						strFilePath, "", callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), "");
					PlayStates play = PlayStates.Unknown;

					if(IsItemPlayed(strFilePath, ref play))
					{
						dtRow["PlayState"] = (int)play;
					}
				}

				else if(dataType == EMediaType.Photo)
				{
					dtRow = dataTable.Rows.Add(false, false, DBNull.Value, strName, callbackinfo.FileInfo.CreatedTime.ToString(), callbackinfo.FileInfo.ModifiedTime.ToString(), (long)callbackinfo.FileInfo.Size, 0, 0, "",
						MemType, strFilePath, callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), "", "", "", "", callbackinfo.FileInfo.ModifiedTime.ToString());

					if(callbackinfo.Status == CallStatus.Successful)
					{
						if(!string.IsNullOrEmpty(callbackinfo.FileInfo.SourcePath) && !callbackinfo.FileInfo.SourcePath.Contains(Path.GetTempPath()))
						{
							dtRow["PCFilePath"] = callbackinfo.FileInfo.SourcePath;
							FileInfo fi = new FileInfo(callbackinfo.FileInfo.SourcePath);
							dtRow["PCFileSize"] = fi.Length.ToString();
						}
					}
				}
				else if(dataType == EMediaType.Movie)
				{
					dtRow = dataTable.Rows.Add(false, false, (int)EPlayState.Unknown, strName, "", callbackinfo.FileInfo.CreatedTime.ToString(), callbackinfo.FileInfo.ModifiedTime.ToString(), (long)callbackinfo.FileInfo.Size, 0, 0, "",
						MemType, strFilePath, "", callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), "", DBNull.Value, "", callbackinfo.FileInfo.ModifiedTime.ToString());
				}
				else if(dataType == EMediaType.ePub)
				{
					// Collapses doubled backslashes before the path is stored, so
					// "\\\\dev\\\\a.epub" becomes "\\dev\\a.epub" here and in the caller's
					// variable.
					strFilePath = strFilePath.Replace("\\\\", "\\");
					dtRow = dataTable.Rows.Add(false, false, strFilePath, strName, (long)callbackinfo.FileInfo.Size, "",
						MemType, callbackinfo.FileInfo.ConInfo.VolumeInfo.ToString(), callbackinfo.FileInfo.CreatedTime.ToString(), callbackinfo.FileInfo.ModifiedTime.ToString(),
						Path.GetFileNameWithoutExtension(strName), "", "", "", "", "", "", "", "", null, "", "");
				}
				#endregion
			}
			catch(Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}

		/// <summary>
		/// Reports the result of a transfer to the PC from the two counters and then resets them.
		/// It shows nothing when both counters are zero or when there are no failures. It does not
		/// reset the counters when the plugin is disposed.
		/// </summary>
		protected virtual void TransferEnd_PC()
		{
			if(this.Plugin.IsDispose) return;

			if(_FailCnt_PC == 0 && _SuccessCnt_PC == 0)
			{ }
			else
			{
				if(_FailCnt_PC > 0)
				{
					if(_SuccessCnt_PC == 0)
					{
						EvvinorMessageBox.Show(string.Format("{0}\n{1}", Res.MSG_SaveShortage, Res.MSG_SaveShortage2), Res.MNU_Notice, MessageBoxButton.OK);
					}
					else
					{
						// A partial failure shows the successes over the total, then the failures;
						// with 3 successes and 2 failures this reads 3/5 and 2.
						EvvinorMessageBox.Show(string.Format("{0}\n\n{1}:{2}/{3}개\n{4}:{5}개", Res.MSG_SaveShortage3,
							Res.MNU_SuccessTransport, _SuccessCnt_PC, _SuccessCnt_PC + _FailCnt_PC, Res.MNU_CannotTransport, _FailCnt_PC), Res.MNU_Notice, MessageBoxButton.OK);
					}
				}

			}
			_FailCnt_PC = _SuccessCnt_PC = 0;
		}

		/// <summary>
		/// Lists every public property of the metadata object as "Name = value" on its own line, in
		/// a message box titled with the runtime type name. A property whose getter throws is left
		/// out, and a null argument shows nothing.
		/// </summary>
		private void PrintMeataData(MetadataBase meta)
		{
			if(meta != null)
			{
				StringBuilder sb = new StringBuilder();
				System.Reflection.PropertyInfo[] arrPropInfo = meta.GetType().GetProperties();
				foreach(var p in arrPropInfo)
				{
					try
					{
						sb.AppendFormat("{0} = {1}", p.Name, p.GetValue(meta, null));
						sb.AppendLine();
					}
					catch
					{

					}
				}

				EvvinorMessageBox.Show(sb.ToString(), meta.GetType().Name);
			}
		}


		/// <summary>
		/// Returns whatever the host metadata manager puts in the out parameter for this path, or
		/// null when the plugin is disposed.
		/// </summary>
		public AudioMetadata GetMusicMetadata(string strFilePath)
		{
			if(this.Plugin.IsDispose) return null;

			AudioMetadata meta = null;
			Plugin.PluginHost.MetadataManager.GetAudioMetadata(strFilePath, out meta);
			return meta;
		}

		public void SetMusicMetadata(string strFilePath)
		{
			if(this.Plugin.IsDispose) return;

			AudioMetadata meta = new AudioMetadata();
			// Passes a newly constructed AudioMetadata for the path to the host metadata manager.
			Plugin.PluginHost.MetadataManager.SetMetadata(strFilePath, meta);
		}

		public ImageMetadata GetPhotoMetadata(string strFilePath)
		{
			if(this.Plugin.IsDispose) return null;

			ImageMetadata meta = null;
			Plugin.PluginHost.MetadataManager.GetImageMetadata(strFilePath, out meta);

			return meta;
		}
		public void SetPhotoMetadata(string strFilePath)
		{
		}

		public VideoMetadata GetVideoMetadata(string strFilePath)
		{
			if(this.Plugin.IsDispose) return null;

			VideoMetadata meta = null;
			Plugin.PluginHost.MetadataManager.GetVideoMetadata(strFilePath, out meta);

			return meta;
		}

		public void SetVideoMetadata()
		{
		}

		/// <summary>
		/// For Internal_MDM connections and files recognised as ePub, it reads the container.xml
		/// under a folder named after the book. Other cases go through the single-path overload.
		/// </summary>
		public EBookMetadata GetEbookMetadata(string strFilePath)
		{
			if(this.Plugin.IsDispose) return null;

			EBookMetadata meta = null;
			if(ConMode == ConnectionMode.Internal_MDM && Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(strFilePath) == EMediaType.ePub)
			{
				// Traced for "C:\\b\\book.epub": the file name becomes ".book", which gives
				// "C:\\b\\.book\\META-INF\\container.xml".
				string strContentFile = strFilePath.Replace(Path.GetFileName(strFilePath), "." + Path.GetFileNameWithoutExtension(strFilePath)) + @"\META-INF\container.xml";
				Plugin.PluginHost.MetadataManager.GetEBookMetadata(strFilePath, strContentFile, out meta);

			}
			else
			{
				Plugin.PluginHost.MetadataManager.GetEBookMetadata(strFilePath, out meta);
			}

			return meta;
		}

		public void SetEbookMetadata()
		{
		}

		/// <summary>
		/// Starts the scan polling cycle: the scan check reports back through
		/// GetScanResultCallback.
		/// </summary>
		private void GetEbookMetadata(Object obj)
		{
			EBookDataService.CheckScan(GetScanResultCallback);
		}

		/// <summary>
		/// Status 0 stops the poll timer and loads the data. Status 2 starts a one-second timer
		/// only when none exists and the counter is zero, so later status-2 replies during polling
		/// add no second timer. Any other status stops polling and calls DeInit.
		/// </summary>
		private void GetScanResultCallback(uint scanStatus)
		{
			if(this.Plugin.IsDispose) return;

			if(scanStatus == 0u)
			{
				if(_eBookScanTimer != null) _eBookScanTimer.Dispose();
				_eBookScanTimer = null;
				_eBookCheckScanCount = 0;

				EBookDataService.Load(GetResponseDataCallback);
			}
			else if(scanStatus == 2u)
			{
				if(_eBookCheckScanCount == 0 && _eBookScanTimer == null)
				{
					_eBookScanTimer = new System.Threading.Timer(CheckScanMetadata, null, 0, 1000);                    
				}
			}
			else
			{
				if(_eBookScanTimer != null) _eBookScanTimer.Dispose();
				_eBookScanTimer = null;
				_eBookCheckScanCount = 0;

				EBookDataService.DeInit();
			}
		}

		/// <summary>
		/// Runs on each timer tick. The limit comes from the eBookScanTimeOut registry value and
		/// defaults to 180, and ulong.Parse throws on a value that is not a number. Each tick
		/// either advances the counter and asks for the scan state again, or loads once the counter
		/// passes the limit. With 180, the first tick increments the counter from 0, and the load
		/// happens on the 182nd tick, about three minutes later.
		/// </summary>
		private void CheckScanMetadata(object status)
		{
			if(this.Plugin.IsDispose) return;

			string timeout_s = RegistryManager.GetValue(string.Empty, "eBookScanTimeOut", string.Empty);
			ulong timeout = 180;
			if(!string.IsNullOrEmpty(timeout_s))
			{
				timeout = ulong.Parse(timeout_s);
			}

			if(_eBookCheckScanCount > timeout)
			{
				_eBookScanTimer.Dispose();
				_eBookScanTimer = null;
				_eBookCheckScanCount = 0;

				EBookDataService.Load(GetResponseDataCallback);
			}
			else
			{
				_eBookCheckScanCount++;
				EBookDataService.CheckScan(GetScanResultCallback);
			}
		}

		/// <summary>
		/// Asks the service for a scan when it exists, then clears EBookJob whether or not a scan
		/// was requested.
		/// </summary>
		private void ScanEbookMetadata(Object obj)
		{
			if(this.Plugin.IsDispose) return;

			if(EBookDataService != null) EBookDataService.EbookScan();
			EBookJob = null;
		}

		/// <summary>
		/// Response 1 only parses the chunk. Response 0 also hides the loading animation and clears
		/// EBookJob before it parses. Other response codes are ignored.
		/// </summary>
		private void GetResponseDataCallback(long response, byte[] retData)
		{
			if(this.Plugin.IsDispose) return;

			if(response == 1L)
			{
				EBookResponseParser(retData);
			}
			else if(response == 0L)
			{
				ShowLoadingAnimation = false;
				EBookJob = null;
				EBookResponseParser(retData);
			}
		}

		/// <summary>
		/// Escapes a value for a DataTable.Select LIKE expression: wildcard and bracket characters
		/// are wrapped in brackets and single quotes are doubled. For example, "a%b'c" becomes
		/// "a[%]b''c", so the pattern matches only the literal name.
		/// </summary>
		private static string EscapeLikeValue(string value)
		{
			if(string.IsNullOrEmpty(value)) return value;

			StringBuilder sb = new StringBuilder(value.Length);
			foreach(char c in value)
			{
				switch(c)
				{
					case '[':
					case ']':
					case '*':
					case '%':
						sb.Append('[').Append(c).Append(']');
						break;
					case '\'':
						sb.Append("''");
						break;
					default:
						sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Copies the metadata of each downloaded-folder entry onto every row whose FileName
		/// matches it. ReadDate is reset to the not-read text, and Cover is changed only when the
		/// entry has a cover. A null row stops the whole update, not just that entry.
		/// </summary>
		private void UpdateDBTableForDownloadFolder()
		{
			try
			{
				if(this.Plugin.IsDispose) return;

				foreach(EBookMetadata metadata in EBookDownloadFolderMetaList)
				{
					string selectstring = string.Format("FileName Like '{0}'", EscapeLikeValue(metadata.FileName));

					DataRow[] update = ItemsTable.Select(selectstring);

					foreach(DataRow row in update)
					{
						if(row == null) return;
						if(metadata != null)
						{
							row["Title"] = metadata.Title;
							row["Author"] = metadata.Author;
							row["Category"] = metadata.Category;
							row["Copyright"] = metadata.Copyright;
							row["Publisher"] = metadata.Publisher;
							// The published date is stored as text in year-month-day form, for
							// example 2020-03-07.
							row["PublishedDate"] = metadata.Date.ToString("yyyy-MM-dd");
							row["ISBN"] = metadata.ISBN;
							row["ReadDate"] = Res.MSG_Ebook_NoRead;
							if(metadata.BookCover != null)
								row["Cover"] = metadata.BookCover;

						}
					}
				}
			}
			catch(Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}

		/// <summary>
		/// Reads the service's XML reply as a stream of elements and updates matching rows in
		/// place. Rows are not added here, so items missing from ItemsTable are skipped. Any
		/// exception is rethrown after the finally block has run.
		/// </summary>
		private void EBookResponseParser(byte[] retData)
		{
			using(XmlTextReader xtr = new XmlTextReader(new MemoryStream(retData)))
			{
				// With no resolver, external entities and DTDs referenced by the reply are not
				// fetched.
				xtr.XmlResolver = null;
				DataRow row = null;
				string tempPath = string.Empty;
				string tempFile = string.Empty;

				try
				{
					while(xtr.Read())
					{
						switch(xtr.NodeType)
						{
							case XmlNodeType.Element:
								// A path element must come before its filename element.
								// "internal:/Books/x" gives location "in" and folder "\\Books\\x";
								// any other prefix gives "out_add1".
								if(xtr.Name.ToLower().Equals("path"))
								{
									string val = xtr.ReadString();
									if(val.Contains("internal:/"))
									{
										tempPath = "in";
										tempFile = val.Replace("internal:/", "\\");
									}
									else
									{
										tempPath = "out_add1";
										tempFile = val.Replace("external:/", "\\");
									}
									tempFile = tempFile.Replace("/", "\\");
								}
								if(xtr.Name.ToLower().Equals("filename"))
								{
									tempFile = tempFile + "\\" + xtr.ReadString();

									// Find requires ItemsTable's primary key to be the file path
									// followed by the location, in that order; no match leaves row
									// null, so the later fields of that item are ignored.
									row = ItemsTable.Rows.Find(new object[] { tempFile, tempPath });
								}

								// row is not cleared between items, so fields that come before the
								// next filename element are written to the previous item's row.
								if(row != null)
								{
									if(xtr.Name.ToLower().Equals("title")) row["Title"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("author")) row["Author"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("series")) row["Category"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("readtime")) row["ReadDate"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("publisher")) row["Publisher"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("publishdate")) row["PublishedDate"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("isbn")) row["ISBN"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("rights")) row["Copyright"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("drm")) row["drm"] = xtr.ReadString();
									if(xtr.Name.ToLower().Equals("image"))
									{
										// The cover path is taken only when the image element's
										// first attribute is named path; the storage prefixes are
										// stripped and slashes are turned into backslashes.
										if(xtr.GetAttribute(0).ToLower().Equals("path"))
										{
											string strTemp = xtr.ReadString();
											strTemp = strTemp.Replace("internal:", "");
											strTemp = strTemp.Replace("external:", "");
											strTemp = strTemp.Replace("/", "\\");
											row["CoverPath"] = strTemp;
										}
									}
								}

								break;
							case XmlNodeType.EndElement:
								// At the end of each media item, an empty ReadDate gets the
								// not-read text and a change of ItemsTable is raised, once per
								// item.
								if(xtr.Name.ToLower() == "mediaitem")
								{
									if(row != null && row["ReadDate"].ToString() == string.Empty)
										row["ReadDate"] = Res.MSG_Ebook_NoRead;

									OnPropertyChanged("ItemsTable");
								}

								break;
						}
					}
				}
				catch(Exception)
				{
					throw;
				}
				finally
				{
					// The downloaded-folder update runs once per refresh: bRefresh is cleared
					// first, so later replies skip it until it is set again.
					if(this.EBookDownloadFolderMetaList.Count > 0 && bRefresh)
					{
						bRefresh = false;
						UpdateDBTableForDownloadFolder();
					}
				}
			}
		}
		#endregion

		#region ICommand
		/// <summary>
		/// Created on first use; the command can always execute.
		/// </summary>
		public ICommand ItemSelectionChangedCommand
		{
			get
			{
				if(_itemSelectionChangedCommand == null)
				{
					_itemSelectionChangedCommand = new RelayCommand(ItemSelectionChangedCommand_Execute, (param) => true);
				}

				return _itemSelectionChangedCommand;
			}
		}

		/// <summary>
		/// Keeps IsAllSelected in step with the list view: it is true when every item is selected
		/// and false when the list is empty or the selection is partial. SetContentsInfo runs for
		/// any non-null argument, even one that is not a selection event.
		/// </summary>
		public virtual void ItemSelectionChangedCommand_Execute(object sender)
		{
			if(sender == null) return;

			// The lock serialises selection handling on this instance with any other code that
			// locks on it.
			lock(this)
			{
				var selectionChangeEvent = sender as System.Windows.Controls.SelectionChangedEventArgs;
				if(selectionChangeEvent != null)
				{
					MultiDragListView listView = selectionChangeEvent.OriginalSource as MultiDragListView;
					if(listView != null)
					{
						if(listView.Items != null && listView.Items.Count == 0)
							IsAllSelected = false;
						else
						{
							if(listView.SelectedItems != null)
							{
								if(listView.Items.Count == listView.SelectedItems.Count)
								{
									IsAllSelected = true;
								}
								else
								{
									if(IsAllSelected)
									{
										IsAllSelected = false;
									}
								}
							}
						}
						SelectedItems = listView.SelectedItems;
					}
					else
					{
						// For selection events from other controls, the selection of the control
						// that raised the event is taken; a control without one gives null.
						SelectedItems = (selectionChangeEvent.OriginalSource as System.Windows.Controls.ListBox)?.SelectedItems
							?? (selectionChangeEvent.OriginalSource as System.Windows.Controls.Primitives.MultiSelector)?.SelectedItems;
					}
				}
			}
			SetContentsInfo();
		}
		#endregion

		#region select All
		/// <summary>
		/// The setter raises the change on every set, even when the value is unchanged.
		/// </summary>
		public bool IsAllSelected
		{
			get
			{
				return _isAllSelected;
			}
			set
			{
				_isAllSelected = value;
				OnPropertyChanged("IsAllSelected");
			}
		}
		#endregion

		#region function
		public virtual void SetContentsInfo()
		{ }

		public virtual void ViewChangeByConnectionMode()
		{ }

		/// <summary>
		/// Only the music view exposes a playlist. The getter and setter both cast Plugin to
		/// IPlaylistFramework, which throws if the plugin does not implement it.
		/// </summary>
		public IPluginPlaylist SelectedPlaylist
		{
			get
			{
				if(this.Plugin.IsDispose) return null;

				if(MyContentsType == EContentsType.MUSIC && Plugin != null)
					return ((IPlaylistFramework)Plugin).SelectedPlaylist;
				else
					return null;
			}

			set
			{
				if(Plugin != null && !Plugin.IsDispose)
					((IPlaylistFramework)Plugin).SelectedPlaylist = value;
			}
		}


		#endregion

		#region IViewProperties
		public IPluginPlaylist PlayedPlaylist
		{
			get
			{
				return _playedPlaylist;
			}
			set
			{
				_playedPlaylist = value;
			}
		}
		public virtual void InitPluginContextMenu()
		{ }

		/// <summary>
		/// Ignored while the parent device is busy with a Get operation on an MTP or MSC
		/// connection. When a playlist is selected, it either lists the playlist afresh through the
		/// device helper or binds the cached items. The search text is cleared afterwards, on
		/// selection and deselection alike, unless an early return happens first.
		/// </summary>
		public virtual void OnPlaylistSelected(IPluginPlaylist playlist, bool isSelected)
		{
			try
			{
				if(this.Plugin.IsDispose || DevInfo_Current == null) return;

				if(ConMode == ConnectionMode.MTP || ConMode == ConnectionMode.MSC || ConMode == ConnectionMode.MSC_REAL)
				{
					if(DevInfo_Current.Parent.CheckWorking(DeviceOperation.Get))
					{
						return;
					}
				}

				if(isSelected)
				{
					if(_PlayListItemsTable != null)
					{
						_PlayListItemsTable.Clear();
					}

					// A playlist with no item manager stops here, so the table stays cleared and
					// SearchText keeps its value.
					var playlistItemMgr = FindPlaylistItemMgr(playlist.Name);
					if(playlistItemMgr == null) return;

					// The loading animation is shown for external connections only.
					// _isPlaylistItmeListing marks that it must be hidden once listing ends.
					if(ConMode != ConnectionMode.Internal_MDM && ConMode != ConnectionMode.Internal_Browser)
					{
						_isPlaylistItmeListing = true;
						ShowLoadingAnimation = true;
					}

					// A stale cache is emptied before a new listing is requested; the results
					// arrive through PlayListItemListingCallBack.
					if(playlistItemMgr.IsNeedUpdate)
					{
						playlistItemMgr.iteminPlaylist.Clear();
						Plugin.DeviceHelper.ListPlaylistItem(EContentsType.PLAYLIST_AUDIO, playlist.Name, PlayListItemListingCallBack);
					}
					else
					{
						BindPlaylistItemtoTable(playlist.Name);
						if(_isPlaylistItmeListing)
						{
							_isPlaylistItmeListing = false;
							ShowLoadingAnimation = false;
						}
						ShowLoadingAnimation = false;
					}
				}

				SearchText = string.Empty;
			}
			catch(Exception e)
			{
				THNRLogger.Log(e.Message);
			}
		}

		/// <summary>
		/// Asks the device helper to delete the audio playlist by name; the outcome is reported
		/// through PlayListProcCallBack.
		/// </summary>
		public virtual void OnDeletePlaylist(IPluginPlaylist playlist)
		{
			if(this.Plugin.IsDispose || playlist == null) return;

			Plugin.DeviceHelper.DeletePlaylist(EContentsType.PLAYLIST_AUDIO, playlist.Name, PlayListProcCallBack);
		}

		#endregion
	}
}
