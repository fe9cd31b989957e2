using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IdentityModel.Services;
using System.Linq;
using System.Text;
using System.Threading;
using DbLayer.DTO.Players;
using Gdk;
using GMap.NET;
using GMap.NET.GtkSharp;
using GMap.NET.GtkSharp.Markers;
using Gtk;
using Hyena;
using NLog;
using TorroRen.CMS.Authorization;
using TorroRen.CMS.StateProviders;
using PlayerLog;
using Action = System.Action;
using DateTimeUtil = Hyena.DateTimeUtil;
using Stock = Gtk.Stock;

namespace TorroRen.CMS
{
	/// <summary>
	/// A Gtk.Bin bound to one PointTreeNode: every load and save is keyed by Point.PlayerId.
	/// Widgets are created in Build, so no widget field can be used before the constructor has
	/// called it.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class PlayerWidget : Gtk.Bin
	{
		/// <summary>
		/// The player this panel edits, set once in the constructor. RefreshGeneral reloads it
		/// through LoadAllData, and UpdateName changes its Name only after the database has
		/// accepted the new name.
		/// </summary>
		public PointTreeNode Point { get; private set; }

		/// <summary>
		/// The single marker layer, registered on GeoMap in GeoMapBuild. UpdateMap clears it before
		/// adding a pin, so it holds at most one marker at a time.
		/// </summary>
		private readonly GMapOverlay _moverlay = new GMapOverlay();

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Maps the integer service-state codes kept in the database to the labels shown in
		/// comboPlayerServiceState. RefreshGeneral copies these pairs into an (int, string) store,
		/// and ReadServiceState matches the stored code against column 0. A code that is not in
		/// this table finds no row and leaves the combo's selection unchanged.
		/// </summary>
		private readonly Dictionary<int, string> _playerServiceStates = new Dictionary<int, string>
		{
			{4, "Внутреннее использование"},
			{0, "Обслуживание"},
			{1, "Обслуживание приостановлено"},
			{2, "Обслуживание отключено"},
			{3, "Тестовый период"}
		};

		/// <summary>
		/// Built in the constructor from a model bound to this player and the playerlogview1
		/// widget, and kept in a field so the pair lives as long as the panel.
		/// </summary>
		private PlayerLogPresenter _playerLogPresenter;

		/// <summary>
		/// These are the coordinates that UpdateAddress saves. They change only in RefreshAddress,
		/// in the geocoding button handler and in a successful UpdateMap, never while the user is
		/// typing in entryLatitude or entryLongitude.
		/// </summary>
		private double _coordLat;
		private double _coordLong;

		/// <summary>
		/// Months shown in LicensePeriodSpin when the stored period is 0. RefreshLicense also uses
		/// it with DateTime.Today to derive the default end date.
		/// </summary>
		private const int DefaultLicensePeriod = 3;

		/// <summary>
		/// The order of the calls matters. _pageInitializers must exist before SwitchPage can reach
		/// its handler. Build must create the widgets before NotesTreeViewBuild and GeoMapBuild
		/// touch them. GeoMapBuild runs after Build so that its zoom limits replace the zeros Build
		/// sets.
		/// </summary>
		public PlayerWidget(PointTreeNode point)
		{
			_logger.Debug("PlayerWidget {0}", point.Name);
			Point = point;
			InitPages();
			Build();
			NotesTreeViewBuild();
			GeoMapBuild();

			// The presenter needs playerlogview1, which exists only once Build has run.
			var playerLogModel = new PlayerLogModel(AppCMS.Db, point.PlayerId, AppCMS.Mediabase);
			_playerLogPresenter = new PlayerLogPresenter(playerLogModel, playerlogview1);
			// _curPage is static, so a new panel opens on the tab last selected in any
			// PlayerWidget. Changing the page can raise SwitchPage, which runs that tab's loader.
			PlayerPlaylist.Page = _curPage;

			// Colours the name entry once at start; from then on the Changed handler keeps the
			// colour current.
			HighlightPlayerNameField();
			_logger.Debug("PlayerWidget {0} initialized", point.Name);
		}

		/// <summary>
		/// Builds one loader per notebook tab, indexed by PageNumbers, whose values match the page
		/// positions set in Build. After it runs, each loader replaces its own slot with an empty
		/// action. A tab's data is therefore loaded the first time the tab is shown, and later
		/// visits keep what is on screen; reloading needs the refresh actions. Example: opening the
		/// License tab runs RefreshLicense and stores a no-op at index 5, so returning to that tab
		/// queries nothing.
		/// </summary>
		private void InitPages()
		{
			// The capacity argument only presizes the list. Eight loaders are added, one per
			// PageNumbers value, and OnPlayerPlaylistSwitchPage checks the index against Count.
			_pageInitializers = new List<Action>(9)
			{
				() =>
				{
					_logger.Debug("RefreshGeneral...");
					RefreshGeneral();
					ReadCopyrightType();
					ReadServiceState();
					// Overwriting its own slot is what makes this loader run only once. The lambda
					// reads _pageInitializers through the instance, so the write lands in the live
					// list.
					_pageInitializers[(int)PageNumbers.General] = () => { };
				},
				() =>
				{
					_logger.Debug("RefreshAddress...");
					// The loaders for the other tabs also reset the name entry from Point.Name, so
					// a name that was typed but not committed is replaced when a tab is opened for
					// the first time.
					PlayerNameEntry.Text = Point.Name;
					RefreshAddress();
					// Runs after RefreshAddress has filled the coordinate entries, so the map
					// centres on the loaded point; if the entries don't parse, the map is hidden.
					UpdateMap();
					_pageInitializers[(int)PageNumbers.Address] = () => { };
				},
				() =>
				{
					_logger.Debug("timesheetextwidget1...");
					PlayerNameEntry.Text = Point.Name;
					timesheetextwidget1.ActivePlayerId = Point.PlayerId;
					_pageInitializers[(int)PageNumbers.TimeSheet] = () => { };
				},
				() =>
				{
					_logger.Debug("reelwidget1...");
					PlayerNameEntry.Text = Point.Name;
					reelwidget1.ActivePlayerId = Point.PlayerId;
					_pageInitializers[(int)PageNumbers.Reels] = () => { };
				},
				() =>
				{
					_logger.Debug("playerproperties1...");
					PlayerNameEntry.Text = Point.Name;
					playerproperties1.ActivePlayerId = Point.PlayerId;
					_pageInitializers[(int)PageNumbers.Properties] = () => { };
				},
				() =>
				{
					_logger.Debug("RefreshLicense...");
					PlayerNameEntry.Text = Point.Name;
					RefreshLicense();
					_pageInitializers[(int)PageNumbers.License] = () => { };
				},
				//PlayerLog
				() =>
				{
					_logger.Debug("player log...");
					PlayerNameEntry.Text = Point.Name;
					playlog1.ActivePlayerId = Point.PlayerId;
					_pageInitializers[(int)PageNumbers.PlayerLog] = () => { };
				},
				//PlayLog
				() =>
				{
					_logger.Debug("playlog1...");
					PlayerNameEntry.Text = Point.Name;
					playlog1.ActivePlayerId = Point.PlayerId;
					_pageInitializers[(int)PageNumbers.PlayLog] = () => { };
				}
			};
		}

		/// <summary>
		/// Index of each notebook tab. The numeric values must stay equal to the Position each page
		/// gets in Build and to the order of the loaders in InitPages, because both are indexed by
		/// these values.
		/// </summary>
		private enum PageNumbers
		{
			General = 0,
			Address,
			TimeSheet,
			Reels,
			Properties,
			License,
			PlayerLog,
			PlayLog
		};

		/// <summary>
		/// Sets up three visible columns, bound to model columns 1 to 3, and a ListStore whose
		/// column 0 holds the PlayerNote object itself. Column 0 is never shown, but
		/// GetPlayerNotes, editing and removal all read the note from it. Every row added anywhere
		/// must therefore keep this four-column layout.
		/// </summary>
		private void NotesTreeViewBuild()
		{
			var noteCol = new TreeViewColumn
			{
				Title = "Примечание"
			};

			var noteCell = new CellRendererText();
			noteCol.PackStart(noteCell, true);

			var userCol = new TreeViewColumn
			{
				Title = "Пользователь"
			};

			var userCell = new CellRendererText();
			userCol.PackStart(userCell, true);

			var dateCol = new TreeViewColumn
			{
				Title = "Дата"
			};

			var dateCell = new CellRendererText();
			dateCol.PackStart(dateCell, true);

			NotesTreeView.AppendColumn(noteCol);
			NotesTreeView.AppendColumn(userCol);
			NotesTreeView.AppendColumn(dateCol);

			// Attribute indexes refer to model columns, not view columns: the note text is in
			// column 1 because column 0 holds the PlayerNote.
			noteCol.AddAttribute(noteCell, "text", 1);
			userCol.AddAttribute(userCell, "text", 2);
			dateCol.AddAttribute(dateCell, "text", 3);

			// The column types must match the AppendValues calls in RefreshGeneral and
			// OnAddNoteActionActivated: a PlayerNote followed by the text, the login and a
			// formatted local time.
			NotesTreeView.Model = new ListStore(
				typeof(PlayerNote),
				typeof(string),
				typeof(string),
				typeof(string)
			);
		}

		/// <summary>
		/// Configures the map that Build created. It sets the provider and tile access, zoom limits
		/// from 2 to 24 with a start at 15, and dragging with mouse button 1. These values replace
		/// the zero zoom limits and disabled markers set in Build, which is why this method runs
		/// after Build.
		/// </summary>
		private void GeoMapBuild()
		{
			GeoMap.MapProvider = GMap.NET.MapProviders.GMapProviders.GoogleMap;
			// The centre shown until UpdateMap finds valid coordinates for this player.
			GeoMap.Position = new PointLatLng(59.939, 30.31646);
			// ServerAndCache lets map tiles come from both the tile server and the local cache.
			GeoMap.Manager.Mode = AccessMode.ServerAndCache;
			GeoMap.MinZoom = 2;
			GeoMap.MaxZoom = 24;
			GeoMap.Zoom = 15d;
			GeoMap.CanDragMap = true;
			GeoMap.MarkersEnabled = true;
			GeoMap.DragButton = 1;

			// The overlay must be registered before UpdateMap adds markers to it, otherwise the
			// pin is not drawn.
			GeoMap.Overlays.Add(_moverlay);
		}

		/// <summary>
		/// Rebinds comboCompany to a new company model. Clear removes the previous renderers, so
		/// repeated calls from RefreshAddress and from the refresh button don't stack cells. Column
		/// 0 supplies both the entry text and the rendered text.
		/// </summary>
		private void FillCompanyComboBox(TreeModel store)
		{
			comboCompany.Clear();
			var cell = new CellRendererText();
			comboCompany.TextColumn = 0;
			comboCompany.PackStart(cell, false);
			comboCompany.SetCellDataFunc(cell, RenderCompanyItem);
			comboCompany.Model = store;
		}

		/// <summary>
		/// Cell data function for comboCompany: it reads column 0 of the row as a string and writes
		/// it to the text renderer. A row whose value is null returns early and leaves the
		/// renderer's text as it was. Renderers of other types are ignored.
		/// </summary>
		private static void RenderCompanyItem(CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
		{
			var renderer = cell as CellRendererText;
			if (renderer != null)
			{
				var value = new GLib.Value();
				treeModel.GetValue(iter, 0, ref value);
				if (value.Val == null)
				{
					return;
				}
				var strvalue = (string) value.Val;

				renderer.Text = strvalue;
			}
		}

		/// <summary>
		/// Commits the name entry to the database. Blank or whitespace-only text is refused with a
		/// warning, and the entry is reset to Point.Name. Unchanged text returns without a write.
		/// Both Enter and focus loss call this method, so pressing Enter and then leaving the field
		/// writes only once: the second call finds the name equal to the already updated
		/// Point.Name.
		/// </summary>
		private void UpdateName()
		{
			var name = PlayerNameEntry.Text;
			if (string.IsNullOrWhiteSpace(name))
			{
				var msgDialog = new MessageDialog(null, DialogFlags.Modal, MessageType.Warning, ButtonsType.Ok,
					"Переименование плеера не удалось");
				msgDialog.Run();
				msgDialog.Destroy();
				PlayerNameEntry.Text = Point.Name;
				return;
			}

			if (name == Point.Name)
			{
				return;
			}

			try
			{
				_logger.Info("Обновление названия плеера...");
				_logger.Debug("Updating player {0} name to {1}", Point.PlayerId, name);
				// Point.Name changes only after UpdatePlayerName returns. On a DbException it
				// keeps the old value, so the next commit tries the write again.
				AppCMS.Db.Players.UpdatePlayerName(Point.PlayerId, name);
				_logger.Debug("Updating player {0} name to {1} done", Point.PlayerId, name);
				_logger.Info("Обновление названия плеера завершено");
				Point.Name = name;
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}

			// Runs after both a successful write and a DbException; only the blank case and the
			// unchanged case skip it.
			AppCMS.MainWin.UpdatePointsTree();
		}

		private void OnPlayerNameEntryActivated(object sender, EventArgs e)
		{
			UpdateName();
		}

		void OnPlayerNameEntryFocusOutEvent(object o, FocusOutEventArgs args)
		{
			UpdateName();
		}

		/// <summary>
		/// Loads the Address tab. When a CRM provider is present, it enables the refresh button,
		/// fills the company combo and attaches a completion. It then reads the stored address and
		/// coordinates and writes them to the entries. A DbException during the read is reported
		/// and leaves the entries as they were.
		/// </summary>
		private void RefreshAddress()
		{
			if (AppCMS.CrmDataProvider != null)
			{
				_logger.Debug("CrmDataProvider...");
				btnRefreshCompanies.Sensitive = true;
				// This setting holds only if the address read below fails. After a successful
				// read, the combo is enabled whenever a provider exists, whether or not it has
				// companies.
				comboCompany.Sensitive = AppCMS.CrmDataProvider.Companies.Any();
				if (AppCMS.CrmDataProvider.Companies.Any(x => x.Name == Point.Name))
				{
					_logger.Debug("Found point in CRM, company: {0}", Point.Name);
					comboCompany.Entry.Text = Point.Name;
				}
				FillCompanyComboBox(AppCMS.CompaniesList);

				// Created after FillCompanyComboBox, so it takes the model just assigned to the
				// combo; column 0 supplies the completion text.
				comboCompany.Entry.Completion = new EntryCompletion
				{
					Model = comboCompany.Model,
					TextColumn = 0,
					MatchFunc = delegate(EntryCompletion completion, string key, TreeIter iter)
					{
						// A case-insensitive substring match instead of a prefix match: the key
						// "lab" matches a row "Main LAB". A row whose column 0 is null never
						// matches.
						var x = (string)completion.Model.GetValue(iter, 0);
						return x != null && x.ToLowerInvariant().Contains(key.ToLowerInvariant());
					}
				};
				_logger.Debug("CrmDataProvider done");
			}

			try
			{
				_logger.Info("Загрузка адреса...");
				string placeName, address, room, name, email, phone;
				double coordLat, coordLong;

				// One call returns the whole address record, including the coordinates that become
				// the saved _coordLat and _coordLong.
				AppCMS.Db.Players.GetPlayerAddress(Point.PlayerId, out placeName, out address, out room, out name,
					out email, out phone, out coordLat, out coordLong);
				_logger.Debug("Loaded address for [{0}]: placeName:{1}, address:{2}, room:{3}, name:{4}, email:{5}, phone:{6}",
					Point.Name, placeName, address, room, name, email, phone);
				_logger.Info("Загрузка адреса завершна");

				PlayerNameEntry.Text = Point.Name;
				PlayerPlaceNameEntry.Text = placeName;
				AddressText.Buffer.Text = address;
				RoomText.Buffer.Text = room;
				ContactNameEntry.Text = name;
				ContactEMailEntry.Text = email;
				ContactPhoneEntry.Text = phone;

				_coordLat = coordLat;
				_coordLong = coordLong;
				// The invariant culture writes a dot as the decimal separator, which is the format
				// PointTryParse expects, so UpdateMap can read these values back. For example,
				// 59.5 is shown as "59.5" whatever the user's locale.
				entryLatitude.Text = _coordLat.ToString(CultureInfo.InvariantCulture);
				entryLongitude.Text = _coordLong.ToString(CultureInfo.InvariantCulture);

				// Replaces any company text set above with the player's name, so after a
				// successful read the combo always starts from Point.Name.
				comboCompany.Entry.Text = Point.Name;
				comboCompany.Sensitive = AppCMS.CrmDataProvider != null;
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		private void RefreshGeneral()
		{
			_logger.Info("Загрузка основной информации...");
			// Reloads every Point property read below before any of them is displayed.
			Point.LoadAllData();

			PlayerNameEntry.Text = Point.Name;
			// A blank address shows as "-" in the entry.
			IPAddressEntry.Text = string.IsNullOrWhiteSpace(Point.IPAddress) ? "-" : Point.IPAddress;

			var status = new StringBuilder(200);

			// An empty hardware id marks a player that has been configured but has not started
			// yet. All technical fields then show "-", and no connection check is made.
			if (Point.HardwareId == string.Empty)
			{
				status.Append("Конфигурация для плеера, ожидается первое включение.");
				CreatedEntry.Text = "-";
				LastSeenEntry.Text = "-";
				MACEntry.Text = "-";
				HwKeyEntry.Text = "-";
				ApiVerEntry.Text = "-";
			}
			else
			{
				CreatedEntry.Text = Point.Registered.ToString("dd.MM.yyyy HH:mm:ss");
				LastSeenEntry.Text = Point.LastSeen.ToString("dd.MM.yyyy HH:mm:ss");
				MACEntry.Text = Point.Mac;
				HwKeyEntry.Text = Point.HardwareId;
				ApiVerEntry.Text = Point.ApiVersion;
				// Connection status depends on the time since last contact. More than 20 minutes
				// is a problem, and one day or more turns the warning into an error. Example: last
				// seen 3 hours ago gives the warning, 30 hours ago gives the error, and 5 minutes
				// ago falls through to the group check below.
				if (DateTime.Now.Subtract(Point.LastSeen) > TimeSpan.FromMinutes(20))
				{
					status.Append(DateTime.Now.Subtract(Point.LastSeen) >= TimeSpan.FromDays(1)
						? "Ошибка: Не выходит на связь."
						: "Предупреждение: Пропала связь с плеером.");
				}
				else
				{
					// A recently seen player whose parent has an empty id is still outside any
					// group and is reported as new.
					status.Append(Point.Parent.PointId == Guid.Empty
						? "Новый плеер, необходимо переместить в нужную группу."
						: "На связи.");
				}
			}
			// The playlist state is appended in every branch, after a space and followed by a full
			// stop.
			status.AppendFormat(" {0}.", PlaylistGenerateStateProvider.GetPlaylistState(Point.PlayerId));

			StatusEntry.Text = status.ToString();

			// The current culture here matches decimal.Parse in UpdateGeneral, which also uses the
			// current culture, so an unedited value parses back.
			entryPayoutPlayerSum.Text = Point.PayoutPlayerSum.ToString(CultureInfo.CurrentCulture);
			entryPayoutRightsSum.Text = Point.PayoutRightsSum.ToString(CultureInfo.CurrentCulture);

			// Clear drops the renderer from the previous call, and the one ComboBox.NewText
			// created, so only one cell draws each row. The data function shows column 1 and skips
			// rows with empty text.
			comboCopyright.Clear();
			var copyrightTypeCell = new CellRendererText();
			comboCopyright.PackStart(copyrightTypeCell, true);
			comboCopyright.SetCellDataFunc(copyrightTypeCell,
				(cellLayout, cell, model, iter) =>
				{
					var renderer = cell as CellRendererText;
					if (renderer != null)
					{
						var value = model.GetValue(iter, 1) as string;
						if (string.IsNullOrEmpty(value))
						{
							return;
						}

						renderer.Text = value;
					}
				});

			var copyrightStore = new ListStore(typeof(Guid), typeof(string));
			foreach (var kvpair in AppCMS.CopyrightTypes)
			{
				copyrightStore.AppendValues(kvpair.Key, kvpair.Value);
			}
			comboCopyright.Model = copyrightStore;

			comboPlayerServiceState.Clear();
			var serviceStateCell = new CellRendererText();
			comboPlayerServiceState.PackStart(serviceStateCell, true);
			comboPlayerServiceState.SetCellDataFunc(serviceStateCell,
				(cellLayout, cell, model, iter) =>
				{
					var renderer = cell as CellRendererText;
					if (renderer != null)
					{
						var value = model.GetValue(iter, 1) as string;
						if (string.IsNullOrEmpty(value))
						{
							return;
						}

						renderer.Text = value;
					}
				});

			// Service states use the same layout: the integer code in column 0 and the label in
			// column 1.
			var serviceStateStore = new ListStore(typeof(int), typeof(string));
			foreach (var kvpair in _playerServiceStates)
			{
				serviceStateStore.AppendValues(kvpair.Key, kvpair.Value);
			}
			comboPlayerServiceState.Model = serviceStateStore;

			// The notes list is emptied and refilled from the database. Notes added, edited or
			// removed in the panel but not yet saved with the General save action are lost.
			var store = (ListStore) NotesTreeView.Model;
			store.Clear();

			try
			{
				// The row layout matches NotesTreeViewBuild. Times are stored in UTC and shown in
				// local time.
				foreach (var note in AppCMS.Db.Players.GetPlayerNotes(Point.PlayerId))
				{
					store.AppendValues(note, note.Text, note.UserLogin, 
						note.CreatedTimeUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"));
				}

				ReadCopyrightType();
				ReadServiceState();
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}

			_logger.Info("Загрузка основной информации завершена");
		}

		private void ReadCopyrightType()
		{
			if (Point.PlayerId != Guid.Empty)
			{
				try
				{
					var copyrightTypeStore = comboCopyright.Model as ListStore;
					var playerInfo = AppCMS.Db.Players.GetPlayerAttributes(Point.PlayerId);
					if (playerInfo != null)
					{
						var copyrightId = playerInfo.CopyrightTypeId;
						if (copyrightTypeStore != null)
						{
							// Returning true from the Foreach callback stops the walk at the first
							// matching row.
							copyrightTypeStore.Foreach((model, path, iter) =>
							{
								var cpTypeId = (Guid) model.GetValue(iter, 0);
								if (cpTypeId != Guid.Empty && cpTypeId == copyrightId)
								{
									comboCopyright.SetActiveIter(iter);
									return true;
								}

								return false;
							});
						}
					}
					else
					{
						TreeIter iter;
						if (copyrightTypeStore != null && (copyrightTypeStore.GetIterFirst(out iter) && !iter.Equals(TreeIter.Zero)))
						{
							comboCopyright.SetActiveIter(iter);
						}
					}
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		private void UpdateCopyrightType()
		{
			if (Point.PlayerId != Guid.Empty)
			{
				try
				{
					TreeIter iter;
					var copyrightTypeStore = comboCopyright.Model as ListStore;
					if (comboCopyright.GetActiveIter(out iter) && copyrightTypeStore != null && !iter.Equals(TreeIter.Zero))
					{
						var cpTypeId = (Guid) copyrightTypeStore.GetValue(iter, 0);
						if (cpTypeId != Guid.Empty)
						{
							AppCMS.Db.Players.UpdateCopyrightType(Point.PlayerId, cpTypeId);
						}
					}
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		private void ReadServiceState()
		{
			if (Point.PlayerId != Guid.Empty)
			{
				try
				{
					var serviceStateStore = comboPlayerServiceState.Model as ListStore;
					var playerInfo = AppCMS.Db.DbPlayerServiceState.GetPlayerServiceState(Point.PlayerId);
					if (playerInfo != null)
					{
						var playerServiceState = playerInfo.StateId;
						if (serviceStateStore != null)
						{
							serviceStateStore.Foreach((model, path, iter) =>
							{
								if ((int) model.GetValue(iter, 0) == playerServiceState)
								{
									comboPlayerServiceState.SetActiveIter(iter);
									if (playerInfo.Updated != DateTime.MinValue)
									{
										labelPlayerServiceStateUpdated.Text = playerInfo.Updated.ToString("dd.MM.yyyy HH:mm:ss");
									}
									return true;
								}

								return false;
							});
						}
					}
					else
					{
						TreeIter iter;
						if (serviceStateStore != null && (serviceStateStore.GetIterFirst(out iter) && !iter.Equals(TreeIter.Zero)))
						{
							comboPlayerServiceState.SetActiveIter(iter);
						}
					}
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		/// <summary>
		/// Writes the selected state code when PlayerId is not empty and a row is active.
		/// </summary>
		private void UpdateServiceState()
		{
			if (Point.PlayerId != Guid.Empty)
			{
				try
				{
					TreeIter iter;
					var serviceStateStore = comboPlayerServiceState.Model as ListStore;
					if (comboPlayerServiceState.GetActiveIter(out iter) && serviceStateStore != null &&
						!iter.Equals(TreeIter.Zero))
					{
						var playerServiceState = (int) serviceStateStore.GetValue(iter, 0);
						AppCMS.Db.DbPlayerServiceState.SetPlayerServiceState(Point.PlayerId, playerServiceState);
						// The label gets the local clock time of this save, not a value read back
						// from the database.
						labelPlayerServiceStateUpdated.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
					}
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		/// <summary>
		/// Loads the License tab and fills blank values with defaults. Example with nothing stored:
		/// the empty key becomes a fresh Guid string, period 0 shows 3 months, the start and renew
		/// dates become today, and the end date is today plus 3 months. These defaults exist only
		/// on screen until UpdateLicense writes them.
		/// </summary>
		private void RefreshLicense()
		{
			_logger.Info("Загрузка лицензии...");
			try
			{
				_logger.Debug("Loading license...");
				string name, email, key;
				int period;
				long createDate, renewDate, expireDate;

				// The active flag is written straight into _licenseActive; SetLicenseActive then
				// applies it to the state widgets.
				AppCMS.Db.Players.GetPlayerLicense(Point.PlayerId, out name, out email, out key, out period,
				                                     out createDate, out renewDate, out expireDate, out _licenseActive);
				// The key is masked in the log; the other license fields are logged as they were
				// loaded.
				_logger.Debug(
					"License loaded: name:{0}, email:{1}, key:{2}, period:{3}, createDate:{4}, renewDate:{5}, expireDate:{6}, licenseActive:{7}",
					name, email, "***", period, createDate, renewDate, expireDate, _licenseActive);

				LicenseUserEntry.Text = name;
				LicenseEmailEntry.Text = email;
				LicenseKeyEntry.Text = key == string.Empty ? Guid.NewGuid().ToString() : key;
				// Setting the spin value can raise ValueChanged, which sets LicenseToDate from the
				// current renew date. The explicit LicenseToDate assignment below runs afterwards
				// and decides the final value.
				LicensePeriodSpin.Value = period == 0 ? DefaultLicensePeriod : period;
				// Dates are stored as time_t seconds, with 0 meaning not set; UpdateLicense
				// converts them back with ToTimeT.
				LicenseFromDate.Date = createDate == 0 ? DateTime.Today : DateTimeUtil.ToDateTime(createDate);
				LicenseRenewDate.Date = renewDate == 0 ? DateTime.Today : DateTimeUtil.ToDateTime(renewDate);
				// The default end date reads the spin after it was set above, so a stored period
				// of 0 has already become 3, and the end is three months from today.
				LicenseToDate.Date = expireDate == 0
					                       ? DateTime.Today.AddMonths(LicensePeriodSpin.ValueAsInt)
					                       : DateTimeUtil.ToDateTime(expireDate);
				SetLicenseActive(_licenseActive);
				RefreshPin();
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
			_logger.Info("Загрузка лицензии завершена");
		}

		/// <summary>
		/// Shows the stored PIN. A value of 0 means none and shows the "not set" text; any other
		/// value is shown as eight digits with leading zeros, so 1234 becomes "00001234".
		/// </summary>
		private void RefreshPin()
		{
			var pin = AppCMS.Db.Players.GetPlayerPin(Point.PlayerId);
			PinEntry.Text = pin == 0 ? "не задан" : pin.ToString("00000000");
		}

		/// <summary>
		/// Saves the address fields. The coordinates come from _coordLat and _coordLong, not from
		/// the entries, so text typed in the coordinate entries is saved only after UpdateMap has
		/// accepted it.
		/// </summary>
		private void UpdateAddress()
		{
			try
			{
				_logger.Info("Сохранение адреса...");
				_logger.Debug(
					"Updating address: placeName:{0}, address:{1}, room:{2}, name:{3}, email:{4}, phone:{5} [latitude:{6} x longitude:{7}] ",
					PlayerPlaceNameEntry.Text, AddressText.Buffer.Text, RoomText.Buffer.Text, ContactNameEntry.Text,
					ContactEMailEntry.Text, ContactPhoneEntry.Text, _coordLat, _coordLong);
				AppCMS.Db.Players.UpdatePlayerAddress(Point.PlayerId, PlayerPlaceNameEntry.Text, AddressText.Buffer.Text,
					RoomText.Buffer.Text, ContactNameEntry.Text, ContactEMailEntry.Text, ContactPhoneEntry.Text, _coordLat,
					_coordLong);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
			_logger.Info("Сохранение адреса завершено");
		}

		private void UpdateGeneral()
		{
			try
			{
				_logger.Info("Сохранение основной информации...");

				UpdatePlayerNotes();

				// NumberStyles.Currency accepts the current culture's currency symbol, group
				// separators and sign, so a value formatted by RefreshGeneral parses back.
				var rightsSum = decimal.Parse(entryPayoutRightsSum.Text, NumberStyles.Currency);
				var playerSum = decimal.Parse(entryPayoutPlayerSum.Text, NumberStyles.Currency);

				AppCMS.Db.Players.UpdatePlayerPayouts(Point.PlayerId, rightsSum, playerSum);

				var ipaddr = IPAddressEntry.Text;
				AppCMS.Db.Players.UpdatePlayerIPAddress(Point.PlayerId, ipaddr);

				// Each of these two catches and reports its own DbException, so a failure in one
				// doesn't stop the other.
				UpdateCopyrightType();
				UpdateServiceState();

				_logger.Info("Сохранение основной информации успешно завершено");
			}
			catch (FormatException ex)
			{
				// Only the payout parse raises this exception here; the dialog names the sum
				// format as the cause.
				AppCMS.ReportCommonError(ex, "Неверный формат суммы выплат.", true, false);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		/// <summary>
		/// Reconciles the database with the notes list by note Id. Each listed note that is new, or
		/// whose text differs, is passed to UpdatePlayerNote, and each stored note missing from the
		/// list is deleted. Example: stored {A, B} and listed {A with new text, C} write A and C
		/// and delete B. A note whose text is unchanged is not written, even if its user or time
		/// changed.
		/// </summary>
		private void UpdatePlayerNotes()
		{
			var existingNotes = AppCMS.Db.Players.GetPlayerNotes(Point.PlayerId).ToList();
			var updatedNotes = GetPlayerNotes().ToList();

			foreach (var updatedNote in updatedNotes)
			{
				var existingNote = existingNotes.FirstOrDefault(x => x.Id == updatedNote.Id);
				if (existingNote == null || existingNote.Text != updatedNote.Text)
				{
					AppCMS.Db.Players.UpdatePlayerNote(updatedNote);
				}
			}

			// Deletion runs after all writes and compares against the list read before them, so a
			// note written above is never deleted here.
			foreach (var existingNote in existingNotes)
			{
				if (updatedNotes.All(x => x.Id != existingNote.Id))
				{
					AppCMS.Db.Players.DeletePlayerNote(existingNote);
				}
			}
		}

		/// <summary>
		/// Writes the whole license from the widgets, including _licenseActive, and then reads the
		/// PIN again. The dates are converted with ToTimeT to match how RefreshLicense reads them.
		/// </summary>
		private void UpdateLicense()
		{
			try
			{
				_logger.Info("Сохранение лицензии...");
				_logger.Debug(
					"Updating license: name:{0}, email:{1}, key:{2}, period:{3}, createDate:{4}, renewDate:{5}, expireDate:{6}, licenseActive:{7}",
					LicenseUserEntry.Text, LicenseEmailEntry.Text, "***", LicensePeriodSpin.ValueAsInt,
					LicenseFromDate.Date, LicenseRenewDate.Date, LicenseToDate.Date, _licenseActive);
				AppCMS.Db.Players.UpdatePlayerLicense(Point.PlayerId, LicenseUserEntry.Text, LicenseEmailEntry.Text,
				                                      LicenseKeyEntry.Text, LicensePeriodSpin.ValueAsInt,
				                                      DateTimeUtil.ToTimeT(LicenseFromDate.Date),
				                                      DateTimeUtil.ToTimeT(LicenseRenewDate.Date),
				                                      DateTimeUtil.ToTimeT(LicenseToDate.Date), _licenseActive);
				// Rereads the PIN after the write so that PinEntry shows the value now stored.
				RefreshPin();
				_logger.Info("Сохранение лицензии успешно завершено");
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		/// <summary>
		/// Clears the player's hardware key and passes the current API version and MAC back
		/// unchanged. The General tab isn't refreshed here, so HwKeyEntry keeps showing the old key
		/// until RefreshGeneral runs.
		/// </summary>
		private void DisconnectLicense()
		{
			try
			{
				_logger.Info("Отсоединяем лицензию...");
				_logger.Debug("Disconnecting license from player {0} [{1}], APIVersion:{2}, MAC:{3}", 
					Point.Name, Point.PlayerId, Point.ApiVersion, Point.Mac);
				//reset HWKey
				AppCMS.Db.Players.UpdatePlayerData(Point.PlayerId, Point.ApiVersion, string.Empty, Point.Mac);
				_logger.Info("Отсоедиение лицензии завершено");
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		/// <summary>
		/// Saves the Address tab. A chosen company name first renames the player; any exception
		/// there is reported, and the address save still runs. UpdateMap runs before UpdateAddress
		/// so that valid coordinates typed in the entries are copied into _coordLat and _coordLong.
		/// Invalid ones hide the map, and the previous coordinates are saved.
		/// </summary>
		private void OnSaveAddressActionActivated(object sender, EventArgs e)
		{
			try
			{
				// The player is renamed to the chosen company only when the combo text is not
				// empty and differs from the current name.
				if (comboCompany.Entry.Text != Point.Name)
				{
					if (!string.IsNullOrEmpty(comboCompany.Entry.Text))
					{
						// Setting the name entry raises its Changed handler, which refreshes the
						// highlight.
						PlayerNameEntry.Text = comboCompany.Entry.Text;

						AppCMS.Db.Players.UpdatePlayerName(Point.PlayerId, comboCompany.Entry.Text);
						AppCMS.MainWin.UpdatePointsTree();
					}
				}
			}
			catch (Exception ex)
			{
				AppCMS.ReportCommonError(ex, null);
			}
			UpdateMap();
			UpdateAddress();
		}

		private void OnRefreshAddressActionActivated(object sender, EventArgs e)
		{
			RefreshAddress();
		}

		private void OnSaveGeneralActionActivated(object sender, EventArgs e)
		{
			UpdateGeneral();
		}

		private void OnRefreshGeneralActionActivated(object sender, EventArgs e)
		{
			RefreshGeneral();
		}

		/// <summary>
		/// Static, so the last selected tab is shared by all PlayerWidget instances; the
		/// constructor uses it to open the next panel on the same tab.
		/// </summary>
		private static int _curPage;
		/// <summary>
		/// One loader per tab, created by InitPages; each slot becomes a no-op after its first run.
		/// </summary>
		private List<Action> _pageInitializers;
		/// <summary>
		/// The license active flag as loaded or toggled. UpdateLicense saves it, and
		/// SetLicenseActive keeps the widgets in step with it.
		/// </summary>
		private bool _licenseActive;

		/// <summary>
		/// Records the new tab and runs its loader. It reads PlayerPlaylist.Page, not the event
		/// arguments. A page index outside 0 to 7 runs nothing.
		/// </summary>
		private void OnPlayerPlaylistSwitchPage(object o, SwitchPageArgs args)
		{
			_curPage = PlayerPlaylist.Page;
			if (_curPage >= 0 && _pageInitializers.Count > _curPage)
			{
				_pageInitializers[_curPage].Invoke();
			}
		}

		/// <summary>
		/// Every commit event of the user, e-mail and period fields saves the whole license, so
		/// pressing Enter and then leaving the field writes twice with the same values.
		/// </summary>
		private void OnLicenseUserEntryEditingDone(object sender, EventArgs e)
		{
			UpdateLicense();
		}

		private void OnLicenseEmailEntryEditingDone(object sender, EventArgs e)
		{
			UpdateLicense();
		}

		private void OnLicenseUserEntryActivated(object sender, EventArgs e)
		{
			UpdateLicense();
		}

		private void OnLicenseEmailEntryActivated(object sender, EventArgs e)
		{
			UpdateLicense();
		}

		private void OnLicenseUserEntryFocusOutEvent(object o, FocusOutEventArgs args)
		{
			UpdateLicense();
		}

		private void OnLicenseEmailEntryFocusOutEvent(object o, FocusOutEventArgs args)
		{
			UpdateLicense();
		}

		private void OnLicensePeriodSpinActivated(object sender, EventArgs e)
		{
			UpdateLicense();
		}

		private void OnLicensePeriodSpinFocusOutEvent(object o, FocusOutEventArgs args)
		{
			UpdateLicense();
		}

		/// <summary>
		/// Only recomputes the end date on screen, as the renew date plus the chosen months; the
		/// database is written on Enter or focus loss. AddMonths clamps to the last day of the
		/// month, so a renew date on day 31 plus one month into a 30-day month ends on day 30.
		/// </summary>
		private void OnLicensePeriodSpinValueChanged(object sender, EventArgs e)
		{
			LicenseToDate.Date = LicenseRenewDate.Date.AddMonths(LicensePeriodSpin.ValueAsInt);
		}

		/// <summary>
		/// Copies the displayed key text, which may be a Guid generated by RefreshLicense and not
		/// yet saved.
		/// </summary>
		private void OnButtonCopyClicked(object sender, EventArgs e)
		{
			try
			{
				// Copies to the system CLIPBOARD selection; any failure is ignored and nothing is
				// copied.
				Gtk.Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false)).Text = LicenseKeyEntry.Text;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Asks for confirmation in a modal Yes/No dialog naming the player. Only Yes calls
		/// DisconnectLicense; closing the dialog any other way does nothing. The dialog is
		/// destroyed before the answer is acted on.
		/// </summary>
		private void OnButtonDisconnectKeyClicked(object sender, EventArgs e)
		{
			var msgDialog = new MessageDialog(null, DialogFlags.Modal, MessageType.Question, ButtonsType.YesNo,
			                                  "Отвязать лицензионный ключ от плеера \"{0}\"?", Point.Name);
			var resp = (ResponseType) msgDialog.Run();
			msgDialog.Destroy();
			if (resp == ResponseType.Yes)
			{
				DisconnectLicense();
			}
		}

		/// <summary>
		/// Copies a CRM company into the address fields: place name, postal address, and
		/// comma-joined contacts, phones and e-mails. Null or blank items are dropped and the rest
		/// trimmed; the room text and the coordinates are left alone. Example: phones " 123 ", "",
		/// null and "456" give "123, 456". A null company returns without touching anything, and
		/// any other exception is reported.
		/// </summary>
		private void FillAddressFromCrm(CrmDataProvider.Company company)
		{
			if (company == null)
			{
				return;
			}

			try
			{
				PlayerPlaceNameEntry.Text = company.Name;
				AddressText.Buffer.Text = company.Address;
										
				// The three contact entries are cleared first, so if building one of the lists
				// throws, that entry and the ones after it stay empty.
				ContactPhoneEntry.Text = string.Empty;
				ContactNameEntry.Text = string.Empty;
				ContactEMailEntry.Text = string.Empty;

				// The seed holds the first trimmed name, and Skip(1) appends the rest after ", ",
				// so no separator leads the text; an empty list gives an empty string.
				var contactList = company.Contacts.Where(c => c != null).Select(c => c.ContactName).Where(c => !string.IsNullOrWhiteSpace(c)).ToArray();
				ContactNameEntry.Text = contactList.Skip(1).Aggregate(
					new StringBuilder((contactList.FirstOrDefault() ?? string.Empty).Trim()),
					(clist, cont) => clist.Append(", ").Append(cont.Trim()),
					res => res.ToString());
				
				// Phones and e-mails are joined the same way; IsNullOrWhiteSpace also drops null
				// items.
				var phoneList = company.Phones.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
				ContactPhoneEntry.Text = phoneList.Skip(1).Aggregate(
					new StringBuilder((phoneList.FirstOrDefault() ?? string.Empty).Trim()),
					(plist, phone) => plist.Append(", ").Append(phone.Trim()),
					res => res.ToString());

				var emailList = company.Emails.Where(e => !string.IsNullOrWhiteSpace(e)).ToArray();
				ContactEMailEntry.Text = emailList.Skip(1).Aggregate(
					new StringBuilder((emailList.FirstOrDefault() ?? string.Empty).Trim()),
					(elist, email) => elist.Append(", ").Append(email.Trim()),
					res => res.ToString());
			}
			catch (Exception ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		/// <summary>
		/// Returns the number that follows the first "ID:" in the text, or -1 when there is none.
		/// </summary>
		private static int SubstractId(string companyName)
		{
			int id;
			// Parses what follows the first "ID:". int.TryParse allows surrounding spaces, so
			// "Shop ID: 42" gives 42, but "Shop ID:42 extra" fails to parse.
			int.TryParse(companyName.Substring(companyName.IndexOf("ID:", StringComparison.Ordinal) + 3), out id);
			// A failed parse and an id of 0 both leave id at 0, so both return -1.
			if (id != default(int))
			{
				return id;
			}
			return -1;
		}

		/// <summary>
		/// Called from the combo's Changed and EditingDone events. Without a CRM provider, or when
		/// no company matches, the address fields are left unchanged.
		/// </summary>
		private void OnCompanyChanged()
		{
			if (AppCMS.CrmDataProvider != null)
			{
				CrmDataProvider.Company result;

				// Text containing "ID:" is looked up by numeric id; any other text is looked up by
				// name.
				if (comboCompany.Entry.Text.Contains("ID:"))
				{
					var id = SubstractId(comboCompany.Entry.Text);
					if (id == -1)
					{
						return;
					}

					result = AppCMS.CrmDataProvider.Companies.FirstOrDefault(c => c.Id == id);
					if (result == null)
					{
						return;
					}

					// Cuts the id suffix from the found company's name, preferring "_ID:" over
					// "ID:". Example: "Cafe_ID:17" becomes "Cafe", while "Cafe ID:17" becomes
					// "Cafe " with its trailing space kept. A name that starts with the marker
					// (index 0), or doesn't contain it, is left whole.
					var prefix = result.Name.IndexOf("_ID:", StringComparison.Ordinal) == -1
						? result.Name.IndexOf("ID:", StringComparison.Ordinal)
						: result.Name.IndexOf("_ID:", StringComparison.Ordinal);
					if (prefix > 0)
					{
						result.Name = result.Name.Remove(prefix);
					}
				}
				else
				{
					// Both sides are trimmed, so "Cafe " in the list matches "Cafe" typed in the
					// entry; the case still has to match.
					result = AppCMS.CrmDataProvider.Companies.FirstOrDefault(c => c.Name.Trim() == comboCompany.Entry.Text.Trim());
				}

				if (result == null)
				{
					return;
				}

				FillAddressFromCrm(result);
			}
		}

		private void OnComboCompanyChanged(object sender, EventArgs e)
		{
			OnCompanyChanged();
		}

		private void OnComboCompanyEditingDone(object sender, EventArgs e)
		{
			OnCompanyChanged();
		}

		/// <summary>
		/// Reloads the companies from the CRM and rebuilds the combo only when the list isn't
		/// empty. With no companies, the combo keeps its previous model and sensitivity.
		/// </summary>
		private void OnBtnRefreshCompaniesClicked(object sender, EventArgs e)
		{
			if (AppCMS.CrmDataProvider != null)
			{
				AppCMS.RefreshCompanies();
				if (AppCMS.CrmDataProvider.Companies.Any())
				{
					comboCompany.Sensitive = true;
					FillCompanyComboBox(AppCMS.CompaniesList);
					if (AppCMS.CrmDataProvider.Companies.Any(x => x.Name == Point.Name))
					{
						comboCompany.Entry.Text = Point.Name;
					}
				}
			}
		}

		/// <summary>
		/// Stores the flag and switches the icon, the status text and the button label between the
		/// active and blocked states; it doesn't save anything.
		/// </summary>
		private void SetLicenseActive(bool licenseActive)
		{
			_licenseActive = licenseActive;
			if (licenseActive)
			{
				imgLicenseState.Stock = Stock.Yes;
				labelLicenseState.Text = "Активна";
				btnLicenseState.Label = "Заблокировать";
			}
			else
			{
				imgLicenseState.Stock = Stock.No;
				labelLicenseState.Text = "Заблокирована";
				btnLicenseState.Label = "Актививровать";
			}
		}

		/// <summary>
		/// Each toggle inverts the stored flag, whatever the toggle button's own pressed state, and
		/// then saves the whole license.
		/// </summary>
		private void OnBtnLicenseStateToggled(object sender, EventArgs e)
		{
			SetLicenseActive(!_licenseActive);
			UpdateLicense();
		}

		private void OnPlayerNameEntryChanged(object sender, EventArgs e)
		{
			HighlightPlayerNameField();
		}

		/// <summary>
		/// Tints the entry's background when it is empty and resets it to white otherwise. Text
		/// made only of spaces counts as non-empty here, although UpdateName refuses it.
		/// </summary>
		private void HighlightPlayerNameField()
		{
			var white = new Gdk.Color(0xff, 0xff, 0xff);
			PlayerNameEntry.ModifyBase(StateType.Normal, PlayerNameEntry.Text.Length == 0 ? new Gdk.Color(0xff, 0x90, 0x75) : white);
		}

		/// <summary>
		/// Geocodes the postal address and shows the result. The fields and entries get the
		/// returned latitude and longitude, and UpdateMap then parses the entries again and moves
		/// the pin. Nothing is saved until the address save action runs.
		/// </summary>
		private void OnButtonGetCoordinatesFromAddressClicked(object sender, EventArgs e)
		{
			_logger.Info("Получение координат из адреса...");
			_logger.Debug("Getting coordinates from address: {0}", AddressText.Buffer.Text);
			// The tuple's first item is taken as latitude and the second as longitude.
			var coords = AppCMS.Geocoder.GetLocationByAddress(AddressText.Buffer.Text);
			_coordLat = coords.Item1;
			_coordLong = coords.Item2;
			_logger.Debug("Coordinates received: latitude:{0} x longitude:{1}", _coordLat, _coordLong);
			entryLatitude.Text = _coordLat.ToString(CultureInfo.InvariantCulture);
			entryLongitude.Text = _coordLong.ToString(CultureInfo.InvariantCulture);
			_logger.Info("Получение координат из адреса завершено");
			UpdateMap();
		}

		private void OnButtonUpdateMapClicked(object sender, EventArgs e)
		{
			UpdateMap();
		}

		/// <summary>
		/// Moves the map to the entered coordinates when both parse and are in range, replacing the
		/// pin and updating the fields that UpdateAddress saves. Otherwise the map is hidden, and
		/// the fields keep their previous values.
		/// </summary>
		private void UpdateMap()
		{
			_logger.Info("Обновление карты...");
			PointLatLng point;
			if (PointTryParse(entryLatitude.Text, entryLongitude.Text, out point))
			{
				// Clearing first keeps the overlay at a single pin for the current point.
				_moverlay.Markers.Clear();
				_moverlay.Markers.Add(new GMarkerGoogle(point, GMarkerGoogleType.red_pushpin));
				// The shown point is the one the address is saved with.
				_coordLat = point.Lat;
				_coordLong = point.Lng;
				GeoMap.Position = point;
				GeoMap.ChildVisible = true;
				_logger.Info("Обновление карты завершено");
			}
			else
			{
				GeoMap.ChildVisible = false;
				_logger.Info("Невалидная широта или долгота");
			}
		}

		/// <summary>
		/// Parses latitude and longitude with the invariant culture and accepts them only within
		/// -90 to 90 and -180 to 180. On failure, point stays PointLatLng.Empty and false is
		/// returned. NumberStyles.Number allows thousands separators, so a comma is read as one:
		/// "5,9" parses as 59, while "59,9" becomes 599 and is rejected.
		/// </summary>
		private bool PointTryParse(string latitude, string longitude, out PointLatLng point)
		{
			point = PointLatLng.Empty;
			double lat;
			double lon;
			if (double.TryParse(latitude, NumberStyles.Number, CultureInfo.InvariantCulture, out lat) &&
			    double.TryParse(longitude, NumberStyles.Number, CultureInfo.InvariantCulture, out lon))
			{
				if (lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180)
				{
					point = new PointLatLng(lat, lon);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Has the database generate a new PIN and then shows it. Unlike the other writes in this
		/// panel, it has no DbException handler.
		/// </summary>
		private void UpdatePin()
		{
			_logger.Info("Создание PIN...");
			AppCMS.Db.Players.UpdatePlayerPin(Point.PlayerId);
			RefreshPin();
			_logger.Info("Создание PIN вполнено");
		}
		
		protected void OnButtonPinRefreshClicked(object sender, EventArgs e)
		{
			UpdatePin();
		}
		
		/// <summary>
		/// Opens the note editor. When its window closes, a new note with a new Id, the current
		/// user and the UTC time is appended to the list. The note reaches the database only when
		/// the General tab is saved. If the current principal's identity isn't a CmsIdentity, no
		/// row is added.
		/// </summary>
		private void OnAddNoteActionActivated(object sender, EventArgs args)
		{
			var noteWnd = new PlayerNoteWindow("Добавление примечания");
			noteWnd.Closed += (s, e) =>
			{
				var cmsIdentity = Thread.CurrentPrincipal.Identity as CmsIdentity;
				if (cmsIdentity != null)
				{
					var playerNote = new PlayerNote
					{
						Id = Guid.NewGuid(),
						UserId = cmsIdentity.Id,
						UserLogin = cmsIdentity.Login,
						PlayerId = Point.PlayerId,
						CreatedTimeUtc = DateTime.UtcNow,
						Text = (s as PlayerNoteWindow).Text
					};

					((ListStore)NotesTreeView.Model).AppendValues(playerNote, playerNote.Text, playerNote.UserLogin, 
                        playerNote.CreatedTimeUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"));
				}
			};
			noteWnd.Show();
		}

		/// <summary>
		/// Edits the selected note in place. A note already stored requires the UpdateNote claim;
		/// Demand throws when the claim is missing, so the editor never opens. A note added in this
		/// session and not yet saved skips the check. When the editor closes, the new text, user
		/// and time replace the row's values, and they are saved with the General tab.
		/// </summary>
		private void OnEditNoteActionActivated(object sender, EventArgs args)
		{
			TreeIter iter;
			TreeModel model;
			// With nothing selected, iter stays TreeIter.Zero and the method does nothing.
			NotesTreeView.Selection.GetSelected(out model, out iter);
			if (model != null && !iter.Equals(TreeIter.Zero))
			{
				var pn = NotesTreeView.Model.GetValue(iter, 0) as PlayerNote;
				if (pn != null)
				{
					if (AppCMS.Db.Players.PlayerNoteExists(pn.Id))
					{
						var permission = new ClaimsPrincipalPermission("PlayersResource", "UpdateNote");
						permission.Demand();
					}

					var noteWnd = new PlayerNoteWindow("Редактирование примечания", pn.Text);
					noteWnd.Closed += (s, e) =>
					{
						var cmsIdentity = Thread.CurrentPrincipal.Identity as CmsIdentity;
						if (cmsIdentity != null)
						{
							pn.UserId = cmsIdentity.Id;
							pn.UserLogin = cmsIdentity.Login;
							pn.CreatedTimeUtc = DateTime.UtcNow;
							pn.Text = (s as PlayerNoteWindow).Text;

							// All four columns are rewritten, and column 0 keeps the same
							// PlayerNote object, whose Id UpdatePlayerNotes compares against the
							// database.
							NotesTreeView.Model.SetValue(iter, 0, pn);
							NotesTreeView.Model.SetValue(iter, 1, pn.Text);
							NotesTreeView.Model.SetValue(iter, 2, pn.UserLogin);
							NotesTreeView.Model.SetValue(iter, 3, pn.CreatedTimeUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"));
						}
					};
					noteWnd.Show();
				}
			}
		}

		/// <summary>
		/// Removes the selected row, first demanding the DeleteNote claim if the note is already
		/// stored. The database row is deleted only when the General tab is saved and
		/// UpdatePlayerNotes finds the note missing from the list.
		/// </summary>
		private void OnRemoveNoteActionActivated(object sender, EventArgs e)
		{
			TreeModel model;
			TreeIter iter;
			NotesTreeView.Selection.GetSelected(out model, out iter);
			if (model != null && !iter.Equals(TreeIter.Zero))
			{
				var pn = model.GetValue(iter, 0) as PlayerNote;
				if (pn != null)
				{
					if (AppCMS.Db.Players.PlayerNoteExists(pn.Id))
					{
						var permission = new ClaimsPrincipalPermission("PlayersResource", "DeleteNote");
						permission.Demand();
					}
					((ListStore) model).Remove(ref iter);
				}
			}
		}

		/// <summary>
		/// Collects the PlayerNote from column 0 of every top-level row, in list order; rows whose
		/// column 0 isn't a PlayerNote are skipped. With an empty list, the loop body never runs.
		/// </summary>
		private IEnumerable<PlayerNote> GetPlayerNotes()
		{
			var notes = new List<PlayerNote>();
			TreeIter iter;
			TreeModel model = NotesTreeView.Model;
			model.GetIterFirst(out iter);
			for (var i = 0; i < model.IterNChildren(); i++)
			{
				var playerNote = model.GetValue(iter, 0) as PlayerNote;
				if (playerNote != null)
				{
					notes.Add(playerNote);
				}
				model.IterNext(ref iter);
			}
			return notes;
		}

		/// <summary>
		/// The widget and action fields below are assigned only in Build; the handlers and loaders
		/// above reach the widgets through them.
		/// </summary>
		private Gtk.UIManager UIManager;
		private Gtk.Action saveGeneralAction;
		private Gtk.Action refreshGeneralAction;
		private Gtk.Action saveAddressAction;
		private Gtk.Action refreshAddressAction;
		private Gtk.Action savePlayerSettingsAction;
		private Gtk.Action undoPlayerSettingsAction;
		private Gtk.Action AddNoteAction;
		private Gtk.Action RemoveNoteAction;
		private Gtk.Action EditNoteAction;
		private VBox datafield;
		private VBox PlayerData;
		private HBox hbox18;
		private Label PlayerTitle;
		private Entry PlayerNameEntry;
		private Notebook PlayerPlaylist;
		private VBox vbox7;
		private Toolbar toolbar2;
		private Frame TechFrame;
		private Alignment GtkAlignment8;
		private Table table4;
		private Entry ApiVerEntry;
		private Label ApiVerLabel;
		private HBox hbox10;
		private Label HwKeyLabel;
		private Button ButtonDisconnectKey;
		private Entry HwKeyEntry;
		private Entry IPAddressEntry;
		private Label IPAddressLabel;
		private Entry MACEntry;
		private Label MACLabel;
		private Label GtkLabel2;
		private Frame StatusFrame;
		private Alignment GtkAlignment9;
		private Table table3;
		private Entry CreatedEntry;
		private Label CreatedLabel;
		private HBox hbox1;
		private Gtk.Image imgLastTransferredTrackStatus;
		private Label labelLastTransferredTrackStatus;
		private Label label1;
		private Label label27;
		private Entry LastSeenEntry;
		private Label LastSeenLabel;
		private Entry StatusEntry;
		private Label StatusLabel;
		private Entry timeShiftEntry;
		private Label GtkLabel27;
		private Frame frame8;
		private Alignment GtkAlignment44;
		private HBox hbox34;
		private Label label30;
		private Entry entryPayoutRightsSum;
		private Label label31;
		private Entry entryPayoutPlayerSum;
		private Label GtkLabel101;
		private HBox hbox35;
		private Frame frame10;
		private Alignment GtkAlignment50;
		private Fixed fixed2;
		private ComboBox comboCopyright;
		private Label GtkLabel102;
		private Frame frame3;
		private Alignment GtkAlignment52;
		private HBox hbox36;
		private ComboBox comboPlayerServiceState;
		private Label label32;
		private Label labelPlayerServiceStateUpdated;
		private Label GtkLabel103;
		private Frame NotesFrame;
		private Alignment GtkAlignment10;
		private VBox NotesVBox;
		private Toolbar NotesToolbar;
		private ScrolledWindow GtkScrolledWindow8;
		private TreeView NotesTreeView;
		private Label GtkLabel28;
		private Label GeneralTabLabel;
		private HPaned hpaned5;
		private VBox vbox20;
		private Toolbar toolbar7;
		private Frame CompanyFrame;
		private Alignment GtkAlignment43;
		private HBox hbox29;
		private ComboBoxEntry comboCompany;
		private Button btnRefreshCompanies;
		private Label GtkLabel97;
		private Frame frame4;
		private Alignment GtkAlignment45;
		private VBox vbox21;
		private HBox hbox30;
		private Label label23;
		private Entry PlayerPlaceNameEntry;
		private Frame frame6;
		private Alignment GtkAlignment46;
		private VBox vbox22;
		private HBox hbox33;
		private ScrolledWindow GtkScrolledWindow22;
		private TextView AddressText;
		private Label GtkLabel99;
		private Button buttonGetCoordinatesFromAddress;
		private Frame frame7;
		private Alignment GtkAlignment48;
		private ScrolledWindow GtkScrolledWindow23;
		private TextView RoomText;
		private Label GtkLabel100;
		private Label GtkLabel105;
		private Frame frame5;
		private Alignment GtkAlignment51;
		private Table table12;
		private Entry ContactEMailEntry;
		private Entry ContactNameEntry;
		private Entry ContactPhoneEntry;
		private Label label24;
		private Label label25;
		private Label label29;
		private Label GtkLabel107;
		private Frame frame2;
		private Alignment GtkAlignment49;
		private VBox vbox23;
		private HBox hbox32;
		private Label label33;
		private Entry entryLatitude;
		private Label label34;
		private Entry entryLongitude;
		private Button buttonUpdateMap;
		private GMapControl GeoMap;
		private Label GtkLabel106;
		private Label AddressTabLabel;
		private TimesheetExtWidget timesheetextwidget1;
		private Label TimesheetExtLabel;
		private ReelWidget reelwidget1;
		private Label ReelLabel;
		private PlayerProperties playerproperties1;
		private Label PropLabel;
		private VBox vbox18;
		private Frame frame9;
		private Alignment GtkAlignment27;
		private Table table9;
		private HBox hbox20;
		private Gtk.Image imgLicenseState;
		private Label labelLicenseState;
		private ToggleButton btnLicenseState;
		private Alignment alignment1;
		private HBox hbox21;
		private SpinButton LicensePeriodSpin;
		private Label label26;
		private HBox hbox22;
		private Label LicenseKeyLabel;
		private Button buttonCopy;
		private HBox hbox28;
		private Label PinLabel;
		private Button buttonPinRefresh;
		private Label label28;
		private Entry LicenseEmailEntry;
		private Label LicenseEmailLabel;
		private Entry LicenseKeyEntry;
		private Label LicensePeriodLabel;
		private Entry LicenseUserEntry;
		private Label LicenseUserLabel;
		private Entry PinEntry;
		private Label LicenseFrameLabel;
		private Table table10;
		private Gtk.Calendar LicenseFromDate;
		private Label LicenseFromLabel;
		private Gtk.Calendar LicenseRenewDate;
		private Label LicenseRenewLabel;
		private Gtk.Calendar LicenseToDate;
		private Label LicenseToLabel;
		private Label LicenseTabLabel;
		private PlayerLogView playerlogview1;
		private Label PlayerLogTabLabel;
		private PlayLog playlog1;
		private Label PlayTabLabel;

		/// <summary>
		/// Creates the whole widget tree: the name row, then an eight-page notebook for general
		/// data, address, schedule, reels, settings, license, player log and play log. It then
		/// wires all event handlers. Handlers are attached only after every widget exists, so the
		/// setup done here doesn't run them.
		/// </summary>
		protected virtual void Build()
		{
			// The Stetic helpers set up the designer runtime and the container that the UI manager
			// is attached to at the end.
			Stetic.Gui.Initialize(this);
			var binContainer = Stetic.BinContainer.Attach(this);
			UIManager = new Gtk.UIManager();
			// Each action's name must match an action attribute in the UI strings passed to
			// AddUiFromString; otherwise the toolbar item has no action.
			var actionGroup = new ActionGroup("Default");
			saveGeneralAction = new Gtk.Action("saveGeneralAction", null, null, "gtk-save");
			actionGroup.Add(saveGeneralAction, null);
			refreshGeneralAction = new Gtk.Action("refreshGeneralAction", null, null, "gtk-refresh");
			actionGroup.Add(refreshGeneralAction, null);
			saveAddressAction = new Gtk.Action("saveAddressAction", null, null, "gtk-save");
			actionGroup.Add(saveAddressAction, null);
			refreshAddressAction = new Gtk.Action("refreshAddressAction", null, null, "gtk-refresh");
			actionGroup.Add(refreshAddressAction, null);
			savePlayerSettingsAction = new Gtk.Action("savePlayerSettingsAction", null, null, "gtk-save");
			actionGroup.Add(savePlayerSettingsAction, null);
			undoPlayerSettingsAction = new Gtk.Action("undoPlayerSettingsAction", null, null, "gtk-undo");
			actionGroup.Add(undoPlayerSettingsAction, null);
			AddNoteAction = new Gtk.Action("AddNoteAction", null, null, "gtk-add");
			actionGroup.Add(AddNoteAction, null);
			RemoveNoteAction = new Gtk.Action("RemoveNoteAction", null, null, "gtk-remove");
			actionGroup.Add(RemoveNoteAction, null);
			EditNoteAction = new Gtk.Action("EditNoteAction", null, null, "gtk-edit");
			actionGroup.Add(EditNoteAction, null);
			UIManager.InsertActionGroup(actionGroup, 0);
			Events = Gdk.EventMask.EnterNotifyMask | Gdk.EventMask.LeaveNotifyMask;
			Name = "TorroRen.CMS.PlayerWidget";

			datafield = new VBox();
			datafield.Name = "datafield";
			datafield.Spacing = 6;
			PlayerData = new VBox();
			PlayerData.Name = "PlayerData";
			PlayerData.Spacing = 6;
			hbox18 = new HBox();
			hbox18.Name = "hbox18";
			hbox18.Spacing = 6;
			PlayerTitle = new Label();
			PlayerTitle.Name = "PlayerTitle";
			PlayerTitle.LabelProp = Mono.Unix.Catalog.GetString("Данные по плееру");
			hbox18.Add(PlayerTitle);
			var w1 = (Box.BoxChild) hbox18[PlayerTitle];
			w1.Position = 0;
			w1.Expand = false;
			w1.Fill = false;
			PlayerNameEntry = new Entry();
			PlayerNameEntry.CanFocus = true;
			PlayerNameEntry.Name = "PlayerNameEntry";
			PlayerNameEntry.IsEditable = true;
			PlayerNameEntry.InvisibleChar = '•';
			hbox18.Add(PlayerNameEntry);
			var w2 = (Box.BoxChild) hbox18[PlayerNameEntry];
			w2.Position = 1;
			PlayerData.Add(hbox18);
			var w3 = (Box.BoxChild) PlayerData[hbox18];
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			datafield.Add(PlayerData);
			var w4 = (Box.BoxChild) datafield[PlayerData];
			w4.Position = 0;
			w4.Expand = false;
			w4.Fill = false;

			// Pages are added in PageNumbers order, and the Position set after each Add keeps that
			// order.
			PlayerPlaylist = new Notebook();
			PlayerPlaylist.CanFocus = true;
			PlayerPlaylist.Name = "PlayerPlaylist";
			PlayerPlaylist.CurrentPage = 0;

			// General page
			vbox7 = new VBox();
			vbox7.Name = "vbox7";
			vbox7.Spacing = 6;
			// Toolbar for the General tab. Its items are bound to saveGeneralAction and
			// refreshGeneralAction, whose Activated events are wired at the end.
			UIManager.AddUiFromString("<ui><toolbar name='toolbar2'><toolitem name='saveGeneralAction' action='saveGeneralAction'/><toolitem name='refreshGeneralAction' action='refreshGeneralAction'/></toolbar></ui>");
			toolbar2 = (Toolbar) UIManager.GetWidget("/toolbar2");
			toolbar2.Name = "toolbar2";
			toolbar2.ShowArrow = false;
			vbox7.Add(toolbar2);
			var w5 = (Box.BoxChild) vbox7[toolbar2];
			w5.Position = 0;
			w5.Expand = false;
			w5.Fill = false;

			TechFrame = new Frame();
			TechFrame.Name = "TechFrame";
			GtkAlignment8 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment8.Name = "GtkAlignment8";
			GtkAlignment8.LeftPadding = 12;
			// In each table, TopAttach and BottomAttach choose the row and LeftAttach and
			// RightAttach the column, with labels in column 0 and values in column 1. Attach
			// values that are not set default to the first row and the first column.
			table4 = new Table(4, 2, false);
			table4.Name = "table4";
			table4.RowSpacing = 6;
			table4.ColumnSpacing = 6;
			ApiVerEntry = new Entry();
			ApiVerEntry.CanFocus = true;
			ApiVerEntry.Name = "ApiVerEntry";
			// The technical fields are read-only, except the IP address entry, which UpdateGeneral
			// saves.
			ApiVerEntry.IsEditable = false;
			ApiVerEntry.InvisibleChar = '•';
			table4.Add(ApiVerEntry);
			var w6 = (Table.TableChild) table4[ApiVerEntry];
			w6.TopAttach = 3;
			w6.BottomAttach = 4;
			w6.LeftAttach = 1;
			w6.RightAttach = 2;
			w6.YOptions = AttachOptions.Fill;
			ApiVerLabel = new Label();
			ApiVerLabel.Name = "ApiVerLabel";
			ApiVerLabel.LabelProp = Mono.Unix.Catalog.GetString("Версия");
			table4.Add(ApiVerLabel);
			var w7 = (Table.TableChild) table4[ApiVerLabel];
			w7.TopAttach = 3;
			w7.BottomAttach = 4;
			w7.XOptions = AttachOptions.Fill;
			w7.YOptions = AttachOptions.Fill;
			hbox10 = new HBox();
			hbox10.Name = "hbox10";
			hbox10.Spacing = 6;
			HwKeyLabel = new Label();
			HwKeyLabel.Name = "HwKeyLabel";
			HwKeyLabel.LabelProp = Mono.Unix.Catalog.GetString("Аппаратный ключ");
			hbox10.Add(HwKeyLabel);
			var w8 = (Box.BoxChild) hbox10[HwKeyLabel];
			w8.Position = 0;
			w8.Expand = false;
			w8.Fill = false;
			ButtonDisconnectKey = new Button();
			ButtonDisconnectKey.TooltipMarkup = "Отвязать ключ";
			ButtonDisconnectKey.CanFocus = true;
			ButtonDisconnectKey.Name = "ButtonDisconnectKey";
			ButtonDisconnectKey.UseUnderline = true;
			var disconnectImage = new Gtk.Image();
			disconnectImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-disconnect", IconSize.Menu);
			ButtonDisconnectKey.Image = disconnectImage;
			hbox10.Add(ButtonDisconnectKey);
			var w9 = (Box.BoxChild) hbox10[ButtonDisconnectKey];
			w9.Position = 1;
			w9.Expand = false;
			w9.Fill = false;
			table4.Add(hbox10);
			var w10 = (Table.TableChild) table4[hbox10];
			w10.TopAttach = 2;
			w10.BottomAttach = 3;
			w10.XOptions = AttachOptions.Fill;
			w10.YOptions = AttachOptions.Fill;
			HwKeyEntry = new Entry();
			HwKeyEntry.CanFocus = true;
			HwKeyEntry.Name = "HwKeyEntry";
			HwKeyEntry.IsEditable = false;
			HwKeyEntry.InvisibleChar = '•';
			table4.Add(HwKeyEntry);
			var w11 = (Table.TableChild) table4[HwKeyEntry];
			w11.TopAttach = 2;
			w11.BottomAttach = 3;
			w11.LeftAttach = 1;
			w11.RightAttach = 2;
			w11.YOptions = AttachOptions.Fill;
			IPAddressEntry = new Entry();
			IPAddressEntry.CanFocus = true;
			IPAddressEntry.Name = "IPAddressEntry";
			IPAddressEntry.IsEditable = true;
			IPAddressEntry.InvisibleChar = '•';
			table4.Add(IPAddressEntry);
			var w12 = (Table.TableChild) table4[IPAddressEntry];
			w12.TopAttach = 1;
			w12.BottomAttach = 2;
			w12.LeftAttach = 1;
			w12.RightAttach = 2;
			w12.YOptions = AttachOptions.Fill;
			IPAddressLabel = new Label();
			IPAddressLabel.Name = "IPAddressLabel";
			IPAddressLabel.LabelProp = Mono.Unix.Catalog.GetString("IP-адрес");
			IPAddressLabel.MaxWidthChars = 45;
			table4.Add(IPAddressLabel);
			var w13 = (Table.TableChild) table4[IPAddressLabel];
			w13.TopAttach = 1;
			w13.BottomAttach = 2;
			w13.XOptions = AttachOptions.Fill;
			w13.YOptions = AttachOptions.Fill;
			MACEntry = new Entry();
			MACEntry.CanFocus = true;
			MACEntry.Name = "MACEntry";
			MACEntry.IsEditable = false;
			MACEntry.InvisibleChar = '•';
			table4.Add(MACEntry);
			var w14 = (Table.TableChild) table4[MACEntry];
			w14.LeftAttach = 1;
			w14.RightAttach = 2;
			w14.YOptions = AttachOptions.Fill;
			MACLabel = new Label();
			MACLabel.Name = "MACLabel";
			MACLabel.LabelProp = Mono.Unix.Catalog.GetString("MAC-адрес");
			table4.Add(MACLabel);
			var w15 = (Table.TableChild) table4[MACLabel];
			w15.XOptions = AttachOptions.Fill;
			w15.YOptions = AttachOptions.Fill;
			GtkAlignment8.Add(table4);
			TechFrame.Add(GtkAlignment8);
			GtkLabel2 = new Label();
			GtkLabel2.Name = "GtkLabel2";
			GtkLabel2.LabelProp = Mono.Unix.Catalog.GetString("Технические данные");
			GtkLabel2.UseMarkup = true;
			TechFrame.LabelWidget = GtkLabel2;
			vbox7.Add(TechFrame);
			var w16 = (Box.BoxChild) vbox7[TechFrame];
			w16.Position = 1;
			w16.Expand = false;
			w16.Fill = false;

			StatusFrame = new Frame();
			StatusFrame.Name = "StatusFrame";
			GtkAlignment9 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment9.Name = "GtkAlignment9";
			GtkAlignment9.LeftPadding = 12;
			table3 = new Table(5, 2, false);
			table3.Name = "table3";
			table3.RowSpacing = 6;
			table3.ColumnSpacing = 6;
			CreatedEntry = new Entry();
			CreatedEntry.CanFocus = true;
			CreatedEntry.Name = "CreatedEntry";
			CreatedEntry.IsEditable = false;
			CreatedEntry.InvisibleChar = '•';
			table3.Add(CreatedEntry);
			var w17 = (Table.TableChild) table3[CreatedEntry];
			w17.LeftAttach = 1;
			w17.RightAttach = 2;
			w17.YOptions = AttachOptions.Fill;
			CreatedLabel = new Label();
			CreatedLabel.Name = "CreatedLabel";
			CreatedLabel.LabelProp = Mono.Unix.Catalog.GetString("Первое подключение");
			table3.Add(CreatedLabel);
			var w18 = (Table.TableChild) table3[CreatedLabel];
			w18.XOptions = AttachOptions.Fill;
			w18.YOptions = AttachOptions.Fill;
			hbox1 = new HBox();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;
			imgLastTransferredTrackStatus = new Gtk.Image();
			imgLastTransferredTrackStatus.Name = "imgLastTransferredTrackStatus";
			imgLastTransferredTrackStatus.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-refresh", IconSize.Menu);
			hbox1.Add(imgLastTransferredTrackStatus);
			var w19 = (Box.BoxChild) hbox1[imgLastTransferredTrackStatus];
			w19.Position = 0;
			w19.Expand = false;
			labelLastTransferredTrackStatus = new Label();
			labelLastTransferredTrackStatus.Name = "labelLastTransferredTrackStatus";
			labelLastTransferredTrackStatus.LabelProp = Mono.Unix.Catalog.GetString("---");
			hbox1.Add(labelLastTransferredTrackStatus);
			var w20 = (Box.BoxChild) hbox1[labelLastTransferredTrackStatus];
			w20.Position = 1;
			w20.Expand = false;
			table3.Add(hbox1);
			var w21 = (Table.TableChild) table3[hbox1];
			w21.TopAttach = 4;
			w21.BottomAttach = 5;
			w21.LeftAttach = 1;
			w21.RightAttach = 2;
			w21.XOptions = AttachOptions.Fill;
			w21.YOptions = AttachOptions.Fill;
			label1 = new Label();
			label1.Name = "label1";
			label1.LabelProp = Mono.Unix.Catalog.GetString("Последний переданный трек");
			table3.Add(label1);
			var w22 = (Table.TableChild) table3[label1];
			w22.TopAttach = 4;
			w22.BottomAttach = 5;
			w22.XOptions = AttachOptions.Fill;
			w22.YOptions = AttachOptions.Fill;
			label27 = new Label();
			label27.Name = "label27";
			label27.LabelProp = Mono.Unix.Catalog.GetString("Отклонение времени");
			table3.Add(label27);
			var w23 = (Table.TableChild) table3[label27];
			w23.TopAttach = 3;
			w23.BottomAttach = 4;
			w23.XOptions = AttachOptions.Fill;
			w23.YOptions = AttachOptions.Fill;
			LastSeenEntry = new Entry();
			LastSeenEntry.CanFocus = true;
			LastSeenEntry.Name = "LastSeenEntry";
			LastSeenEntry.IsEditable = false;
			LastSeenEntry.InvisibleChar = '•';
			table3.Add(LastSeenEntry);
			var w24 = (Table.TableChild) table3[LastSeenEntry];
			w24.TopAttach = 1;
			w24.BottomAttach = 2;
			w24.LeftAttach = 1;
			w24.RightAttach = 2;
			w24.YOptions = AttachOptions.Fill;
			LastSeenLabel = new Label();
			LastSeenLabel.Name = "LastSeenLabel";
			LastSeenLabel.LabelProp = Mono.Unix.Catalog.GetString("Последнее подключение");
			table3.Add(LastSeenLabel);
			var w25 = (Table.TableChild) table3[LastSeenLabel];
			w25.TopAttach = 1;
			w25.BottomAttach = 2;
			w25.XOptions = AttachOptions.Fill;
			w25.YOptions = AttachOptions.Fill;
			StatusEntry = new Entry();
			StatusEntry.CanFocus = true;
			StatusEntry.Name = "StatusEntry";
			StatusEntry.IsEditable = false;
			StatusEntry.InvisibleChar = '•';
			table3.Add(StatusEntry);
			var w26 = (Table.TableChild) table3[StatusEntry];
			w26.TopAttach = 2;
			w26.BottomAttach = 3;
			w26.LeftAttach = 1;
			w26.RightAttach = 2;
			w26.YOptions = AttachOptions.Fill;
			StatusLabel = new Label();
			StatusLabel.Name = "StatusLabel";
			StatusLabel.LabelProp = Mono.Unix.Catalog.GetString("Статус");
			table3.Add(StatusLabel);
			var w27 = (Table.TableChild) table3[StatusLabel];
			w27.TopAttach = 2;
			w27.BottomAttach = 3;
			w27.XOptions = AttachOptions.Fill;
			w27.YOptions = AttachOptions.Fill;
			timeShiftEntry = new Entry();
			timeShiftEntry.CanFocus = true;
			timeShiftEntry.Name = "timeShiftEntry";
			timeShiftEntry.IsEditable = false;
			timeShiftEntry.InvisibleChar = '●';
			table3.Add(timeShiftEntry);
			var w28 = (Table.TableChild) table3[timeShiftEntry];
			w28.TopAttach = 3;
			w28.BottomAttach = 4;
			w28.LeftAttach = 1;
			w28.RightAttach = 2;
			w28.YOptions = AttachOptions.Fill;
			GtkAlignment9.Add(table3);
			StatusFrame.Add(GtkAlignment9);
			GtkLabel27 = new Label();
			GtkLabel27.Name = "GtkLabel27";
			GtkLabel27.LabelProp = Mono.Unix.Catalog.GetString("Статус");
			GtkLabel27.UseMarkup = true;
			StatusFrame.LabelWidget = GtkLabel27;
			vbox7.Add(StatusFrame);
			var w29 = (Box.BoxChild) vbox7[StatusFrame];
			w29.Position = 2;
			w29.Expand = false;
			w29.Fill = false;

			frame8 = new Frame();
			frame8.Name = "frame8";
			frame8.ShadowType = ShadowType.None;
			GtkAlignment44 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment44.Name = "GtkAlignment44";
			GtkAlignment44.LeftPadding = 12;
			hbox34 = new HBox();
			hbox34.Name = "hbox34";
			hbox34.Spacing = 6;
			label30 = new Label();
			label30.Name = "label30";
			label30.LabelProp = Mono.Unix.Catalog.GetString("Сумма выплат по правам");
			hbox34.Add(label30);
			var w30 = (Box.BoxChild) hbox34[label30];
			w30.Position = 0;
			w30.Expand = false;
			w30.Fill = false;
			entryPayoutRightsSum = new Entry();
			entryPayoutRightsSum.CanFocus = true;
			entryPayoutRightsSum.Name = "entryPayoutRightsSum";
			entryPayoutRightsSum.IsEditable = true;
			entryPayoutRightsSum.InvisibleChar = '●';
			hbox34.Add(entryPayoutRightsSum);
			var w31 = (Box.BoxChild) hbox34[entryPayoutRightsSum];
			w31.Position = 1;
			label31 = new Label();
			label31.Name = "label31";
			label31.LabelProp = Mono.Unix.Catalog.GetString("Сумма выплат за плеер");
			hbox34.Add(label31);
			var w32 = (Box.BoxChild) hbox34[label31];
			w32.Position = 2;
			w32.Expand = false;
			w32.Fill = false;
			entryPayoutPlayerSum = new Entry();
			entryPayoutPlayerSum.CanFocus = true;
			entryPayoutPlayerSum.Name = "entryPayoutPlayerSum";
			entryPayoutPlayerSum.IsEditable = true;
			entryPayoutPlayerSum.InvisibleChar = '●';
			hbox34.Add(entryPayoutPlayerSum);
			var w33 = (Box.BoxChild) hbox34[entryPayoutPlayerSum];
			w33.Position = 3;
			GtkAlignment44.Add(hbox34);
			frame8.Add(GtkAlignment44);
			GtkLabel101 = new Label();
			GtkLabel101.Name = "GtkLabel101";
			GtkLabel101.LabelProp = Mono.Unix.Catalog.GetString("Платежи");
			frame8.LabelWidget = GtkLabel101;
			vbox7.Add(frame8);
			var w34 = (Box.BoxChild) vbox7[frame8];
			w34.Position = 3;
			w34.Expand = false;
			w34.Fill = false;

			hbox35 = new HBox();
			hbox35.Name = "hbox35";
			hbox35.Spacing = 6;
			frame10 = new Frame();
			frame10.Name = "frame10";
			frame10.ShadowType = ShadowType.None;
			GtkAlignment50 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment50.Name = "GtkAlignment50";
			GtkAlignment50.LeftPadding = 12;
			fixed2 = new Fixed();
			fixed2.WidthRequest = 100;
			fixed2.Name = "fixed2";
			fixed2.HasWindow = false;
			// ComboBox.NewText creates its own text renderer and model; RefreshGeneral clears both
			// and installs its own.
			comboCopyright = ComboBox.NewText();
			comboCopyright.WidthRequest = 200;
			comboCopyright.Name = "comboCopyright";
			fixed2.Add(comboCopyright);
			var w35 = (Fixed.FixedChild) fixed2[comboCopyright];
			w35.X = 4;
			w35.Y = 3;
			GtkAlignment50.Add(fixed2);
			frame10.Add(GtkAlignment50);
			GtkLabel102 = new Label();
			GtkLabel102.Name = "GtkLabel102";
			GtkLabel102.LabelProp = Mono.Unix.Catalog.GetString("Copyright");
			frame10.LabelWidget = GtkLabel102;
			hbox35.Add(frame10);
			var w36 = (Box.BoxChild) hbox35[frame10];
			w36.Position = 0;
			frame3 = new Frame();
			frame3.Name = "frame3";
			frame3.ShadowType = ShadowType.None;
			GtkAlignment52 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment52.Name = "GtkAlignment52";
			GtkAlignment52.LeftPadding = 12;
			hbox36 = new HBox();
			hbox36.Name = "hbox36";
			hbox36.Spacing = 6;
			comboPlayerServiceState = ComboBox.NewText();
			comboPlayerServiceState.Name = "comboPlayerServiceState";
			hbox36.Add(comboPlayerServiceState);
			var w37 = (Box.BoxChild) hbox36[comboPlayerServiceState];
			w37.Position = 0;
			label32 = new Label();
			label32.Name = "label32";
			label32.LabelProp = Mono.Unix.Catalog.GetString("Обновлено");
			hbox36.Add(label32);
			var w38 = (Box.BoxChild) hbox36[label32];
			w38.Position = 1;
			w38.Expand = false;
			w38.Fill = false;
			labelPlayerServiceStateUpdated = new Label();
			labelPlayerServiceStateUpdated.Name = "labelPlayerServiceStateUpdated";
			hbox36.Add(labelPlayerServiceStateUpdated);
			var w39 = (Box.BoxChild) hbox36[labelPlayerServiceStateUpdated];
			w39.Position = 2;
			w39.Expand = false;
			w39.Fill = false;
			GtkAlignment52.Add(hbox36);
			frame3.Add(GtkAlignment52);
			GtkLabel103 = new Label();
			GtkLabel103.Name = "GtkLabel103";
			GtkLabel103.LabelProp = Mono.Unix.Catalog.GetString("Статус обслуживания");
			frame3.LabelWidget = GtkLabel103;
			hbox35.Add(frame3);
			var w40 = (Box.BoxChild) hbox35[frame3];
			w40.Position = 1;
			vbox7.Add(hbox35);
			var w41 = (Box.BoxChild) vbox7[hbox35];
			w41.Position = 4;
			w41.Expand = false;
			w41.Fill = false;

			NotesFrame = new Frame();
			NotesFrame.Name = "NotesFrame";
			GtkAlignment10 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment10.Name = "GtkAlignment10";
			GtkAlignment10.LeftPadding = 12;
			NotesVBox = new VBox();
			NotesVBox.Name = "NotesVBox";
			NotesVBox.Spacing = 6;
			// The note toolbar's items are bound to the add, edit and remove actions whose
			// handlers work only on the list until the General save.
			UIManager.AddUiFromString("<ui><toolbar name='NotesToolbar'><toolitem name='AddNoteAction' action='AddNoteAction'/><toolitem name='EditNoteAction' action='EditNoteAction'/><toolitem name='RemoveNoteAction' action='RemoveNoteAction'/></toolbar></ui>");
			NotesToolbar = (Toolbar) UIManager.GetWidget("/NotesToolbar");
			NotesToolbar.Name = "NotesToolbar";
			NotesToolbar.ShowArrow = false;
			NotesToolbar.ToolbarStyle = ToolbarStyle.Icons;
			NotesToolbar.IconSize = IconSize.SmallToolbar;
			NotesVBox.Add(NotesToolbar);
			var w42 = (Box.BoxChild) NotesVBox[NotesToolbar];
			w42.Position = 0;
			w42.Expand = false;
			w42.Fill = false;
			GtkScrolledWindow8 = new ScrolledWindow();
			GtkScrolledWindow8.Name = "GtkScrolledWindow8";
			GtkScrolledWindow8.ShadowType = ShadowType.In;
			NotesTreeView = new TreeView();
			NotesTreeView.CanFocus = true;
			NotesTreeView.Name = "NotesTreeView";
			GtkScrolledWindow8.Add(NotesTreeView);
			NotesVBox.Add(GtkScrolledWindow8);
			var w43 = (Box.BoxChild) NotesVBox[GtkScrolledWindow8];
			w43.Position = 1;
			GtkAlignment10.Add(NotesVBox);
			NotesFrame.Add(GtkAlignment10);
			GtkLabel28 = new Label();
			GtkLabel28.Name = "GtkLabel28";
			GtkLabel28.LabelProp = Mono.Unix.Catalog.GetString("Примечания");
			GtkLabel28.UseMarkup = true;
			NotesFrame.LabelWidget = GtkLabel28;
			vbox7.Add(NotesFrame);
			var w44 = (Box.BoxChild) vbox7[NotesFrame];
			w44.Position = 5;
			PlayerPlaylist.Add(vbox7);
			GeneralTabLabel = new Label();
			GeneralTabLabel.Name = "GeneralTabLabel";
			GeneralTabLabel.LabelProp = Mono.Unix.Catalog.GetString("Общие");
			PlayerPlaylist.SetTabLabel(vbox7, GeneralTabLabel);
			GeneralTabLabel.ShowAll();

			// Address page
			hpaned5 = new HPaned();
			hpaned5.CanFocus = true;
			hpaned5.Name = "hpaned5";
			// Sets the initial divider position between the address form and the map; the left
			// pane doesn't resize with the panel.
			hpaned5.Position = 609;
			vbox20 = new VBox();
			vbox20.Name = "vbox20";
			vbox20.Spacing = 6;
			UIManager.AddUiFromString("<ui><toolbar name='toolbar7'><toolitem name='saveAddressAction' action='saveAddressAction'/><toolitem name='refreshAddressAction' action='refreshAddressAction'/></toolbar></ui>");
			toolbar7 = (Toolbar) UIManager.GetWidget("/toolbar7");
			toolbar7.Name = "toolbar7";
			toolbar7.ShowArrow = false;
			vbox20.Add(toolbar7);
			var w45 = (Box.BoxChild) vbox20[toolbar7];
			w45.Position = 0;
			w45.Expand = false;
			w45.Fill = false;
			CompanyFrame = new Frame();
			CompanyFrame.Name = "CompanyFrame";
			CompanyFrame.ShadowType = ShadowType.None;
			GtkAlignment43 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment43.Name = "GtkAlignment43";
			GtkAlignment43.LeftPadding = 12;
			hbox29 = new HBox();
			hbox29.Name = "hbox29";
			hbox29.Spacing = 6;
			// The company combo and its refresh button start disabled. RefreshAddress enables them
			// only when a CRM provider exists.
			comboCompany = new ComboBoxEntry();
			comboCompany.Sensitive = false;
			comboCompany.Name = "comboCompany";
			hbox29.Add(comboCompany);
			var w46 = (Box.BoxChild) hbox29[comboCompany];
			w46.Position = 0;
			btnRefreshCompanies = new Button();
			btnRefreshCompanies.Sensitive = false;
			btnRefreshCompanies.CanFocus = true;
			btnRefreshCompanies.Name = "btnRefreshCompanies";
			btnRefreshCompanies.UseUnderline = true;
			btnRefreshCompanies.Label = Mono.Unix.Catalog.GetString("Обновить");
			var refreshCompaniesImage = new Gtk.Image();
			refreshCompaniesImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-refresh", IconSize.Menu);
			btnRefreshCompanies.Image = refreshCompaniesImage;
			hbox29.Add(btnRefreshCompanies);
			var w47 = (Box.BoxChild) hbox29[btnRefreshCompanies];
			w47.Position = 1;
			w47.Expand = false;
			w47.Fill = false;
			GtkAlignment43.Add(hbox29);
			CompanyFrame.Add(GtkAlignment43);
			GtkLabel97 = new Label();
			GtkLabel97.Name = "GtkLabel97";
			GtkLabel97.LabelProp = Mono.Unix.Catalog.GetString("Выбор контрагента");
			CompanyFrame.LabelWidget = GtkLabel97;
			vbox20.Add(CompanyFrame);
			var w48 = (Box.BoxChild) vbox20[CompanyFrame];
			w48.Position = 1;
			w48.Expand = false;
			w48.Fill = false;
			frame4 = new Frame();
			frame4.Name = "frame4";
			GtkAlignment45 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment45.Name = "GtkAlignment45";
			GtkAlignment45.LeftPadding = 12;
			vbox21 = new VBox();
			vbox21.Name = "vbox21";
			vbox21.Spacing = 6;
			hbox30 = new HBox();
			hbox30.Name = "hbox30";
			hbox30.Spacing = 6;
			label23 = new Label();
			label23.Name = "label23";
			label23.LabelProp = Mono.Unix.Catalog.GetString("Название места установки");
			hbox30.Add(label23);
			var w49 = (Box.BoxChild) hbox30[label23];
			w49.Position = 0;
			w49.Expand = false;
			w49.Fill = false;
			PlayerPlaceNameEntry = new Entry();
			PlayerPlaceNameEntry.CanFocus = true;
			PlayerPlaceNameEntry.Name = "PlayerPlaceNameEntry";
			PlayerPlaceNameEntry.IsEditable = true;
			PlayerPlaceNameEntry.InvisibleChar = '•';
			hbox30.Add(PlayerPlaceNameEntry);
			var w50 = (Box.BoxChild) hbox30[PlayerPlaceNameEntry];
			w50.Position = 1;
			vbox21.Add(hbox30);
			var w51 = (Box.BoxChild) vbox21[hbox30];
			w51.Position = 0;
			w51.Expand = false;
			w51.Fill = false;
			frame6 = new Frame();
			frame6.Name = "frame6";
			frame6.ShadowType = ShadowType.None;
			GtkAlignment46 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment46.Name = "GtkAlignment46";
			GtkAlignment46.LeftPadding = 12;
			vbox22 = new VBox();
			vbox22.Name = "vbox22";
			vbox22.Spacing = 6;
			hbox33 = new HBox();
			hbox33.Name = "hbox33";
			hbox33.Spacing = 6;
			GtkScrolledWindow22 = new ScrolledWindow();
			GtkScrolledWindow22.Name = "GtkScrolledWindow22";
			GtkScrolledWindow22.ShadowType = ShadowType.In;
			AddressText = new TextView();
			AddressText.CanFocus = true;
			AddressText.Name = "AddressText";
			GtkScrolledWindow22.Add(AddressText);
			hbox33.Add(GtkScrolledWindow22);
			var w52 = (Box.BoxChild) hbox33[GtkScrolledWindow22];
			w52.Position = 0;
			vbox22.Add(hbox33);
			var w53 = (Box.BoxChild) vbox22[hbox33];
			w53.Position = 0;
			GtkAlignment46.Add(vbox22);
			frame6.Add(GtkAlignment46);
			GtkLabel99 = new Label();
			GtkLabel99.Name = "GtkLabel99";
			GtkLabel99.LabelProp = Mono.Unix.Catalog.GetString("Почтовый адрес");
			GtkLabel99.UseMarkup = true;
			frame6.LabelWidget = GtkLabel99;
			vbox21.Add(frame6);
			var w54 = (Box.BoxChild) vbox21[frame6];
			w54.Position = 1;
			buttonGetCoordinatesFromAddress = new Button();
			buttonGetCoordinatesFromAddress.CanFocus = true;
			buttonGetCoordinatesFromAddress.Name = "buttonGetCoordinatesFromAddress";
			buttonGetCoordinatesFromAddress.UseUnderline = true;
			buttonGetCoordinatesFromAddress.Label = Mono.Unix.Catalog.GetString("Получить координаты >>>");
			var convertImage = new Gtk.Image();
			convertImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-convert", IconSize.Menu);
			buttonGetCoordinatesFromAddress.Image = convertImage;
			vbox21.Add(buttonGetCoordinatesFromAddress);
			var w55 = (Box.BoxChild) vbox21[buttonGetCoordinatesFromAddress];
			w55.Position = 2;
			w55.Expand = false;
			w55.Fill = false;
			frame7 = new Frame();
			frame7.Name = "frame7";
			frame7.ShadowType = ShadowType.None;
			GtkAlignment48 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment48.Name = "GtkAlignment48";
			GtkAlignment48.LeftPadding = 12;
			GtkScrolledWindow23 = new ScrolledWindow();
			GtkScrolledWindow23.Name = "GtkScrolledWindow23";
			GtkScrolledWindow23.ShadowType = ShadowType.In;
			RoomText = new TextView();
			RoomText.CanFocus = true;
			RoomText.Name = "RoomText";
			GtkScrolledWindow23.Add(RoomText);
			GtkAlignment48.Add(GtkScrolledWindow23);
			frame7.Add(GtkAlignment48);
			GtkLabel100 = new Label();
			GtkLabel100.Name = "GtkLabel100";
			GtkLabel100.LabelProp = Mono.Unix.Catalog.GetString("Уточнение места установки");
			GtkLabel100.UseMarkup = true;
			frame7.LabelWidget = GtkLabel100;
			vbox21.Add(frame7);
			var w56 = (Box.BoxChild) vbox21[frame7];
			w56.Position = 3;
			GtkAlignment45.Add(vbox21);
			frame4.Add(GtkAlignment45);
			GtkLabel105 = new Label();
			GtkLabel105.Name = "GtkLabel105";
			GtkLabel105.LabelProp = Mono.Unix.Catalog.GetString("Адрес плеера");
			GtkLabel105.UseMarkup = true;
			frame4.LabelWidget = GtkLabel105;
			vbox20.Add(frame4);
			var w57 = (Box.BoxChild) vbox20[frame4];
			w57.Position = 2;
			frame5 = new Frame();
			frame5.Name = "frame5";
			GtkAlignment51 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment51.Name = "GtkAlignment51";
			GtkAlignment51.LeftPadding = 12;
			table12 = new Table(3, 2, false);
			table12.Name = "table12";
			table12.RowSpacing = 6;
			table12.ColumnSpacing = 6;
			ContactEMailEntry = new Entry();
			ContactEMailEntry.CanFocus = true;
			ContactEMailEntry.Name = "ContactEMailEntry";
			ContactEMailEntry.IsEditable = true;
			ContactEMailEntry.InvisibleChar = '•';
			table12.Add(ContactEMailEntry);
			var w58 = (Table.TableChild) table12[ContactEMailEntry];
			w58.TopAttach = 1;
			w58.BottomAttach = 2;
			w58.LeftAttach = 1;
			w58.RightAttach = 2;
			w58.YOptions = AttachOptions.Fill;
			ContactNameEntry = new Entry();
			ContactNameEntry.CanFocus = true;
			ContactNameEntry.Name = "ContactNameEntry";
			ContactNameEntry.IsEditable = true;
			ContactNameEntry.InvisibleChar = '•';
			table12.Add(ContactNameEntry);
			var w59 = (Table.TableChild) table12[ContactNameEntry];
			w59.LeftAttach = 1;
			w59.RightAttach = 2;
			w59.YOptions = AttachOptions.Fill;
			ContactPhoneEntry = new Entry();
			ContactPhoneEntry.CanFocus = true;
			ContactPhoneEntry.Name = "ContactPhoneEntry";
			ContactPhoneEntry.IsEditable = true;
			ContactPhoneEntry.InvisibleChar = '•';
			table12.Add(ContactPhoneEntry);
			var w60 = (Table.TableChild) table12[ContactPhoneEntry];
			w60.TopAttach = 2;
			w60.BottomAttach = 3;
			w60.LeftAttach = 1;
			w60.RightAttach = 2;
			w60.YOptions = AttachOptions.Fill;
			label24 = new Label();
			label24.Name = "label24";
			label24.LabelProp = Mono.Unix.Catalog.GetString("Телефон");
			table12.Add(label24);
			var w61 = (Table.TableChild) table12[label24];
			w61.TopAttach = 2;
			w61.BottomAttach = 3;
			w61.XOptions = AttachOptions.Fill;
			w61.YOptions = AttachOptions.Fill;
			label25 = new Label();
			label25.Name = "label25";
			label25.LabelProp = Mono.Unix.Catalog.GetString("E-mail");
			table12.Add(label25);
			var w62 = (Table.TableChild) table12[label25];
			w62.TopAttach = 1;
			w62.BottomAttach = 2;
			w62.XOptions = AttachOptions.Fill;
			w62.YOptions = AttachOptions.Fill;
			label29 = new Label();
			label29.Name = "label29";
			label29.LabelProp = Mono.Unix.Catalog.GetString("Имя");
			table12.Add(label29);
			var w63 = (Table.TableChild) table12[label29];
			w63.XOptions = AttachOptions.Fill;
			w63.YOptions = AttachOptions.Fill;
			GtkAlignment51.Add(table12);
			frame5.Add(GtkAlignment51);
			GtkLabel107 = new Label();
			GtkLabel107.Name = "GtkLabel107";
			GtkLabel107.LabelProp = Mono.Unix.Catalog.GetString("Отвественное лицо");
			GtkLabel107.UseMarkup = true;
			frame5.LabelWidget = GtkLabel107;
			vbox20.Add(frame5);
			var w64 = (Box.BoxChild) vbox20[frame5];
			w64.Position = 3;
			hpaned5.Add(vbox20);
			var w65 = (Paned.PanedChild) hpaned5[vbox20];
			w65.Resize = false;
			frame2 = new Frame();
			frame2.Name = "frame2";
			frame2.ShadowType = ShadowType.None;
			GtkAlignment49 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment49.Name = "GtkAlignment49";
			GtkAlignment49.LeftPadding = 12;
			vbox23 = new VBox();
			vbox23.Name = "vbox23";
			vbox23.Spacing = 6;
			hbox32 = new HBox();
			hbox32.Name = "hbox32";
			hbox32.Spacing = 6;
			label33 = new Label();
			label33.Name = "label33";
			label33.LabelProp = Mono.Unix.Catalog.GetString("Широта");
			hbox32.Add(label33);
			var w66 = (Box.BoxChild) hbox32[label33];
			w66.Position = 0;
			w66.Expand = false;
			w66.Fill = false;
			entryLatitude = new Entry();
			entryLatitude.CanFocus = true;
			entryLatitude.Name = "entryLatitude";
			entryLatitude.IsEditable = true;
			entryLatitude.InvisibleChar = '●';
			hbox32.Add(entryLatitude);
			var w67 = (Box.BoxChild) hbox32[entryLatitude];
			w67.Position = 1;
			label34 = new Label();
			label34.Name = "label34";
			label34.LabelProp = Mono.Unix.Catalog.GetString("Долгота");
			hbox32.Add(label34);
			var w68 = (Box.BoxChild) hbox32[label34];
			w68.Position = 2;
			w68.Expand = false;
			w68.Fill = false;
			entryLongitude = new Entry();
			entryLongitude.CanFocus = true;
			entryLongitude.Name = "entryLongitude";
			entryLongitude.IsEditable = true;
			entryLongitude.InvisibleChar = '●';
			hbox32.Add(entryLongitude);
			var w69 = (Box.BoxChild) hbox32[entryLongitude];
			w69.Position = 3;
			buttonUpdateMap = new Button();
			buttonUpdateMap.CanFocus = true;
			buttonUpdateMap.Name = "buttonUpdateMap";
			buttonUpdateMap.UseUnderline = true;
			buttonUpdateMap.Label = Mono.Unix.Catalog.GetString("Обновить");
			hbox32.Add(buttonUpdateMap);
			var w70 = (Box.BoxChild) hbox32[buttonUpdateMap];
			w70.PackType = PackType.End;
			w70.Position = 4;
			w70.Expand = false;
			w70.Fill = false;
			vbox23.Add(hbox32);
			var w71 = (Box.BoxChild) vbox23[hbox32];
			w71.Position = 0;
			w71.Expand = false;
			w71.Fill = false;
			// These zoom limits and the disabled markers are overwritten by GeoMapBuild, which
			// runs after Build.
			GeoMap = new GMapControl();
			GeoMap.Name = "GeoMap";
			GeoMap.MaxZoom = 0;
			GeoMap.MinZoom = 0;
			GeoMap.MouseWheelZoomEnabled = true;
			GeoMap.ShowTileGridLines = false;
			GeoMap.GrayScaleMode = false;
			GeoMap.NegativeMode = false;
			GeoMap.HasFrame = false;
			GeoMap.Bearing = 0F;
			GeoMap.Zoom = 0D;
			GeoMap.RoutesEnabled = false;
			GeoMap.PolygonsEnabled = false;
			GeoMap.MarkersEnabled = false;
			GeoMap.CanDragMap = true;
			vbox23.Add(GeoMap);
			var w72 = (Box.BoxChild) vbox23[GeoMap];
			w72.Position = 1;
			GtkAlignment49.Add(vbox23);
			frame2.Add(GtkAlignment49);
			GtkLabel106 = new Label();
			GtkLabel106.Name = "GtkLabel106";
			GtkLabel106.LabelProp = Mono.Unix.Catalog.GetString("Карта");
			GtkLabel106.UseMarkup = true;
			frame2.LabelWidget = GtkLabel106;
			hpaned5.Add(frame2);
			PlayerPlaylist.Add(hpaned5);
			var w73 = (Notebook.NotebookChild) PlayerPlaylist[hpaned5];
			w73.Position = 1;
			AddressTabLabel = new Label();
			AddressTabLabel.Name = "AddressTabLabel";
			AddressTabLabel.LabelProp = Mono.Unix.Catalog.GetString("Адрес");
			PlayerPlaylist.SetTabLabel(hpaned5, AddressTabLabel);
			AddressTabLabel.ShowAll();

			// Timesheet page
			timesheetextwidget1 = new TimesheetExtWidget();
			timesheetextwidget1.Events = Gdk.EventMask.ButtonPressMask;
			timesheetextwidget1.Name = "timesheetextwidget1";
			PlayerPlaylist.Add(timesheetextwidget1);
			var w74 = (Notebook.NotebookChild) PlayerPlaylist[timesheetextwidget1];
			w74.Position = 2;
			TimesheetExtLabel = new Label();
			TimesheetExtLabel.Name = "TimesheetExtLabel";
			TimesheetExtLabel.LabelProp = Mono.Unix.Catalog.GetString("Расписание");
			PlayerPlaylist.SetTabLabel(timesheetextwidget1, TimesheetExtLabel);
			TimesheetExtLabel.ShowAll();

			// Reels page
			reelwidget1 = new ReelWidget();
			reelwidget1.Events = Gdk.EventMask.ButtonPressMask;
			reelwidget1.Name = "reelwidget1";
			PlayerPlaylist.Add(reelwidget1);
			var w75 = (Notebook.NotebookChild) PlayerPlaylist[reelwidget1];
			w75.Position = 3;
			ReelLabel = new Label();
			ReelLabel.Name = "ReelLabel";
			ReelLabel.LabelProp = Mono.Unix.Catalog.GetString("Ролики");
			PlayerPlaylist.SetTabLabel(reelwidget1, ReelLabel);
			ReelLabel.ShowAll();

			// Properties page
			playerproperties1 = new PlayerProperties();
			playerproperties1.Events = Gdk.EventMask.ButtonPressMask;
			playerproperties1.Name = "playerproperties1";
			PlayerPlaylist.Add(playerproperties1);
			var w76 = (Notebook.NotebookChild) PlayerPlaylist[playerproperties1];
			w76.Position = 4;
			PropLabel = new Label();
			PropLabel.Name = "PropLabel";
			PropLabel.LabelProp = Mono.Unix.Catalog.GetString("Настройки");
			PlayerPlaylist.SetTabLabel(playerproperties1, PropLabel);
			PropLabel.ShowAll();

			// License page
			vbox18 = new VBox();
			vbox18.Name = "vbox18";
			vbox18.Spacing = 6;
			frame9 = new Frame();
			frame9.Name = "frame9";
			GtkAlignment27 = new Alignment(0F, 0F, 1F, 1F);
			GtkAlignment27.Name = "GtkAlignment27";
			GtkAlignment27.LeftPadding = 12;
			table9 = new Table(6, 2, false);
			table9.Name = "table9";
			table9.RowSpacing = 6;
			table9.ColumnSpacing = 6;
			hbox20 = new HBox();
			hbox20.Name = "hbox20";
			hbox20.Spacing = 6;
			imgLicenseState = new Gtk.Image();
			imgLicenseState.Name = "imgLicenseState";
			imgLicenseState.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-yes", IconSize.Menu);
			hbox20.Add(imgLicenseState);
			var w77 = (Box.BoxChild) hbox20[imgLicenseState];
			w77.Position = 0;
			w77.Expand = false;
			w77.Fill = false;
			labelLicenseState = new Label();
			labelLicenseState.Name = "labelLicenseState";
			labelLicenseState.LabelProp = Mono.Unix.Catalog.GetString("Активна");
			hbox20.Add(labelLicenseState);
			var w78 = (Box.BoxChild) hbox20[labelLicenseState];
			w78.Position = 1;
			w78.Expand = false;
			btnLicenseState = new ToggleButton();
			btnLicenseState.CanFocus = true;
			btnLicenseState.Name = "btnLicenseState";
			btnLicenseState.UseUnderline = true;
			btnLicenseState.Label = Mono.Unix.Catalog.GetString("Заблокировать");
			hbox20.Add(btnLicenseState);
			var w79 = (Box.BoxChild) hbox20[btnLicenseState];
			w79.Position = 2;
			w79.Expand = false;
			w79.Fill = false;
			alignment1 = new Alignment(0.5F, 0.5F, 1F, 1F);
			alignment1.Name = "alignment1";
			hbox20.Add(alignment1);
			var w80 = (Box.BoxChild) hbox20[alignment1];
			w80.Position = 3;
			table9.Add(hbox20);
			var w81 = (Table.TableChild) table9[hbox20];
			w81.TopAttach = 5;
			w81.BottomAttach = 6;
			w81.LeftAttach = 1;
			w81.RightAttach = 2;
			w81.XOptions = AttachOptions.Fill;
			w81.YOptions = AttachOptions.Fill;
			hbox21 = new HBox();
			hbox21.Name = "hbox21";
			hbox21.Spacing = 6;
			// The period is in whole months, from 0 to 100. RefreshLicense shows a stored 0 as
			// DefaultLicensePeriod.
			LicensePeriodSpin = new SpinButton(0D, 100D, 1D);
			LicensePeriodSpin.CanFocus = true;
			LicensePeriodSpin.Name = "LicensePeriodSpin";
			LicensePeriodSpin.Adjustment.PageIncrement = 10D;
			LicensePeriodSpin.ClimbRate = 1D;
			LicensePeriodSpin.Numeric = true;
			hbox21.Add(LicensePeriodSpin);
			var w82 = (Box.BoxChild) hbox21[LicensePeriodSpin];
			w82.Position = 0;
			w82.Expand = false;
			w82.Fill = false;
			label26 = new Label();
			label26.Name = "label26";
			label26.LabelProp = Mono.Unix.Catalog.GetString("(месяцы)");
			hbox21.Add(label26);
			var w83 = (Box.BoxChild) hbox21[label26];
			w83.Position = 1;
			w83.Expand = false;
			w83.Fill = false;
			table9.Add(hbox21);
			var w84 = (Table.TableChild) table9[hbox21];
			w84.TopAttach = 4;
			w84.BottomAttach = 5;
			w84.LeftAttach = 1;
			w84.RightAttach = 2;
			w84.XOptions = AttachOptions.Fill;
			w84.YOptions = AttachOptions.Fill;
			hbox22 = new HBox();
			hbox22.Name = "hbox22";
			hbox22.Spacing = 6;
			LicenseKeyLabel = new Label();
			LicenseKeyLabel.Name = "LicenseKeyLabel";
			LicenseKeyLabel.LabelProp = Mono.Unix.Catalog.GetString("Ключ лицензии");
			hbox22.Add(LicenseKeyLabel);
			var w85 = (Box.BoxChild) hbox22[LicenseKeyLabel];
			w85.Position = 0;
			w85.Expand = false;
			w85.Fill = false;
			buttonCopy = new Button();
			buttonCopy.CanFocus = true;
			buttonCopy.Name = "buttonCopy";
			buttonCopy.UseUnderline = true;
			var copyImage = new Gtk.Image();
			copyImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-copy", IconSize.Menu);
			buttonCopy.Image = copyImage;
			hbox22.Add(buttonCopy);
			var w86 = (Box.BoxChild) hbox22[buttonCopy];
			w86.Position = 1;
			w86.Expand = false;
			w86.Fill = false;
			table9.Add(hbox22);
			var w87 = (Table.TableChild) table9[hbox22];
			w87.TopAttach = 2;
			w87.BottomAttach = 3;
			w87.XOptions = AttachOptions.Fill;
			w87.YOptions = AttachOptions.Fill;
			hbox28 = new HBox();
			hbox28.Name = "hbox28";
			hbox28.Spacing = 6;
			PinLabel = new Label();
			PinLabel.Name = "PinLabel";
			PinLabel.LabelProp = Mono.Unix.Catalog.GetString("PIN");
			hbox28.Add(PinLabel);
			var w88 = (Box.BoxChild) hbox28[PinLabel];
			w88.Position = 0;
			w88.Fill = false;
			buttonPinRefresh = new Button();
			buttonPinRefresh.CanFocus = true;
			buttonPinRefresh.Name = "buttonPinRefresh";
			buttonPinRefresh.UseUnderline = true;
			var pinRefreshImage = new Gtk.Image();
			pinRefreshImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-refresh", IconSize.Menu);
			buttonPinRefresh.Image = pinRefreshImage;
			hbox28.Add(buttonPinRefresh);
			var w89 = (Box.BoxChild) hbox28[buttonPinRefresh];
			w89.Position = 1;
			w89.Expand = false;
			w89.Fill = false;
			table9.Add(hbox28);
			var w90 = (Table.TableChild) table9[hbox28];
			w90.TopAttach = 3;
			w90.BottomAttach = 4;
			w90.XOptions = AttachOptions.Fill;
			w90.YOptions = AttachOptions.Fill;
			label28 = new Label();
			label28.Name = "label28";
			label28.LabelProp = Mono.Unix.Catalog.GetString("Статус лицензии");
			table9.Add(label28);
			var w91 = (Table.TableChild) table9[label28];
			w91.TopAttach = 5;
			w91.BottomAttach = 6;
			w91.XOptions = AttachOptions.Fill;
			w91.YOptions = AttachOptions.Fill;
			LicenseEmailEntry = new Entry();
			LicenseEmailEntry.CanFocus = true;
			LicenseEmailEntry.Name = "LicenseEmailEntry";
			LicenseEmailEntry.IsEditable = true;
			LicenseEmailEntry.InvisibleChar = '•';
			table9.Add(LicenseEmailEntry);
			var w92 = (Table.TableChild) table9[LicenseEmailEntry];
			w92.TopAttach = 1;
			w92.BottomAttach = 2;
			w92.LeftAttach = 1;
			w92.RightAttach = 2;
			w92.YOptions = AttachOptions.Fill;
			LicenseEmailLabel = new Label();
			LicenseEmailLabel.Name = "LicenseEmailLabel";
			LicenseEmailLabel.LabelProp = Mono.Unix.Catalog.GetString("E-mail");
			table9.Add(LicenseEmailLabel);
			var w93 = (Table.TableChild) table9[LicenseEmailLabel];
			w93.TopAttach = 1;
			w93.BottomAttach = 2;
			w93.XOptions = AttachOptions.Fill;
			w93.YOptions = AttachOptions.Fill;
			LicenseKeyEntry = new Entry();
			LicenseKeyEntry.CanFocus = true;
			LicenseKeyEntry.Name = "LicenseKeyEntry";
			// The license key can't be typed in. It comes from the database or a generated Guid
			// and can be copied with buttonCopy.
			LicenseKeyEntry.IsEditable = false;
			LicenseKeyEntry.InvisibleChar = '•';
			table9.Add(LicenseKeyEntry);
			var w94 = (Table.TableChild) table9[LicenseKeyEntry];
			w94.TopAttach = 2;
			w94.BottomAttach = 3;
			w94.LeftAttach = 1;
			w94.RightAttach = 2;
			w94.YOptions = AttachOptions.Fill;
			LicensePeriodLabel = new Label();
			LicensePeriodLabel.Name = "LicensePeriodLabel";
			LicensePeriodLabel.LabelProp = Mono.Unix.Catalog.GetString("Срок лицензии");
			table9.Add(LicensePeriodLabel);
			var w95 = (Table.TableChild) table9[LicensePeriodLabel];
			w95.TopAttach = 4;
			w95.BottomAttach = 5;
			w95.XOptions = AttachOptions.Fill;
			w95.YOptions = AttachOptions.Fill;
			LicenseUserEntry = new Entry();
			LicenseUserEntry.CanFocus = true;
			LicenseUserEntry.Name = "LicenseUserEntry";
			LicenseUserEntry.IsEditable = true;
			LicenseUserEntry.InvisibleChar = '•';
			table9.Add(LicenseUserEntry);
			var w96 = (Table.TableChild) table9[LicenseUserEntry];
			w96.LeftAttach = 1;
			w96.RightAttach = 2;
			w96.YOptions = AttachOptions.Fill;
			LicenseUserLabel = new Label();
			LicenseUserLabel.Name = "LicenseUserLabel";
			LicenseUserLabel.LabelProp = Mono.Unix.Catalog.GetString("Пользователь");
			table9.Add(LicenseUserLabel);
			var w97 = (Table.TableChild) table9[LicenseUserLabel];
			w97.XOptions = AttachOptions.Fill;
			w97.YOptions = AttachOptions.Fill;
			PinEntry = new Entry();
			PinEntry.CanFocus = true;
			PinEntry.Name = "PinEntry";
			PinEntry.IsEditable = false;
			PinEntry.InvisibleChar = '●';
			table9.Add(PinEntry);
			var w98 = (Table.TableChild) table9[PinEntry];
			w98.TopAttach = 3;
			w98.BottomAttach = 4;
			w98.LeftAttach = 1;
			w98.RightAttach = 2;
			w98.XOptions = AttachOptions.Fill;
			w98.YOptions = AttachOptions.Fill;
			GtkAlignment27.Add(table9);
			frame9.Add(GtkAlignment27);
			LicenseFrameLabel = new Label();
			LicenseFrameLabel.Name = "LicenseFrameLabel";
			LicenseFrameLabel.LabelProp = Mono.Unix.Catalog.GetString("Информация по лицензии");
			LicenseFrameLabel.UseMarkup = true;
			frame9.LabelWidget = LicenseFrameLabel;
			vbox18.Add(frame9);
			var w99 = (Box.BoxChild) vbox18[frame9];
			w99.Position = 0;
			w99.Expand = false;
			w99.Fill = false;
			table10 = new Table(2, 3, false);
			table10.Name = "table10";
			table10.RowSpacing = 6;
			table10.ColumnSpacing = 6;
			LicenseFromDate = new Gtk.Calendar();
			// The three calendars are insensitive, so their dates are set only by RefreshLicense
			// and by the period spin.
			LicenseFromDate.Sensitive = false;
			LicenseFromDate.CanFocus = true;
			LicenseFromDate.Name = "LicenseFromDate";
			LicenseFromDate.DisplayOptions = CalendarDisplayOptions.ShowHeading | CalendarDisplayOptions.ShowDayNames;
			table10.Add(LicenseFromDate);
			var w100 = (Table.TableChild) table10[LicenseFromDate];
			w100.TopAttach = 1;
			w100.BottomAttach = 2;
			w100.XOptions = AttachOptions.Fill;
			w100.YOptions = AttachOptions.Fill;
			LicenseFromLabel = new Label();
			LicenseFromLabel.Name = "LicenseFromLabel";
			LicenseFromLabel.LabelProp = Mono.Unix.Catalog.GetString("Дата выдачи лицензии");
			table10.Add(LicenseFromLabel);
			var w101 = (Table.TableChild) table10[LicenseFromLabel];
			w101.YOptions = AttachOptions.Fill;
			LicenseRenewDate = new Gtk.Calendar();
			LicenseRenewDate.Sensitive = false;
			LicenseRenewDate.CanFocus = true;
			LicenseRenewDate.Name = "LicenseRenewDate";
			LicenseRenewDate.DisplayOptions = CalendarDisplayOptions.ShowHeading | CalendarDisplayOptions.ShowDayNames;
			table10.Add(LicenseRenewDate);
			var w102 = (Table.TableChild) table10[LicenseRenewDate];
			w102.TopAttach = 1;
			w102.BottomAttach = 2;
			w102.LeftAttach = 1;
			w102.RightAttach = 2;
			w102.XOptions = AttachOptions.Fill;
			w102.YOptions = AttachOptions.Fill;
			LicenseRenewLabel = new Label();
			LicenseRenewLabel.Name = "LicenseRenewLabel";
			LicenseRenewLabel.LabelProp = Mono.Unix.Catalog.GetString("Дата обновления лицензии");
			table10.Add(LicenseRenewLabel);
			var w103 = (Table.TableChild) table10[LicenseRenewLabel];
			w103.LeftAttach = 1;
			w103.RightAttach = 2;
			w103.YOptions = AttachOptions.Fill;
			LicenseToDate = new Gtk.Calendar();
			LicenseToDate.Sensitive = false;
			LicenseToDate.CanFocus = true;
			LicenseToDate.Name = "LicenseToDate";
			LicenseToDate.DisplayOptions = CalendarDisplayOptions.ShowHeading | CalendarDisplayOptions.ShowDayNames;
			table10.Add(LicenseToDate);
			var w104 = (Table.TableChild) table10[LicenseToDate];
			w104.TopAttach = 1;
			w104.BottomAttach = 2;
			w104.LeftAttach = 2;
			w104.RightAttach = 3;
			w104.XOptions = AttachOptions.Fill;
			w104.YOptions = AttachOptions.Fill;
			LicenseToLabel = new Label();
			LicenseToLabel.Name = "LicenseToLabel";
			LicenseToLabel.LabelProp = Mono.Unix.Catalog.GetString("Дата окончания лицензии");
			table10.Add(LicenseToLabel);
			var w105 = (Table.TableChild) table10[LicenseToLabel];
			w105.LeftAttach = 2;
			w105.RightAttach = 3;
			w105.YOptions = AttachOptions.Fill;
			vbox18.Add(table10);
			var w106 = (Box.BoxChild) vbox18[table10];
			w106.Position = 1;
			PlayerPlaylist.Add(vbox18);
			var w107 = (Notebook.NotebookChild) PlayerPlaylist[vbox18];
			w107.Position = 5;
			LicenseTabLabel = new Label();
			LicenseTabLabel.Name = "LicenseTabLabel";
			LicenseTabLabel.LabelProp = Mono.Unix.Catalog.GetString("Лицензия");
			PlayerPlaylist.SetTabLabel(vbox18, LicenseTabLabel);
			LicenseTabLabel.ShowAll();

			// Player log page
			playerlogview1 = new PlayerLogView();
			playerlogview1.Events = Gdk.EventMask.ButtonPressMask;
			playerlogview1.Name = "playerlogview1";
			PlayerPlaylist.Add(playerlogview1);
			var w108 = (Notebook.NotebookChild) PlayerPlaylist[playerlogview1];
			w108.Position = 6;
			PlayerLogTabLabel = new Label();
			PlayerLogTabLabel.Name = "PlayerLogTabLabel";
			PlayerLogTabLabel.LabelProp = Mono.Unix.Catalog.GetString("Журнал работы");
			PlayerPlaylist.SetTabLabel(playerlogview1, PlayerLogTabLabel);
			PlayerLogTabLabel.ShowAll();

			// Play log page
			playlog1 = new PlayLog();
			playlog1.Events = Gdk.EventMask.ButtonPressMask;
			playlog1.Name = "playlog1";
			PlayerPlaylist.Add(playlog1);
			var w109 = (Notebook.NotebookChild) PlayerPlaylist[playlog1];
			w109.Position = 7;
			PlayTabLabel = new Label();
			PlayTabLabel.Name = "PlayTabLabel";
			PlayTabLabel.LabelProp = Mono.Unix.Catalog.GetString("Журнал воспроизведения");
			PlayerPlaylist.SetTabLabel(playlog1, PlayTabLabel);
			PlayTabLabel.ShowAll();

			// The notebook goes below the name row in datafield, which becomes the Bin's only
			// child.
			datafield.Add(PlayerPlaylist);
			var w110 = (Box.BoxChild) datafield[PlayerPlaylist];
			w110.Position = 1;
			Add(datafield);
			// All children are shown, but the Bin itself is hidden at the end, so the container
			// that holds the panel has to show it.
			if (Child != null)
			{
				Child.ShowAll();
			}
			binContainer.SetUiManager(UIManager);
			Hide();

			// Event wiring comes last so that building the widgets above triggers none of these
			// handlers. The constructor relies on this when it sets the page after Build.
			saveGeneralAction.Activated += OnSaveGeneralActionActivated;
			refreshGeneralAction.Activated += OnRefreshGeneralActionActivated;
			saveAddressAction.Activated += OnSaveAddressActionActivated;
			refreshAddressAction.Activated += OnRefreshAddressActionActivated;
			AddNoteAction.Activated += OnAddNoteActionActivated;
			RemoveNoteAction.Activated += OnRemoveNoteActionActivated;
			EditNoteAction.Activated += OnEditNoteActionActivated;
			PlayerNameEntry.Activated += OnPlayerNameEntryActivated;
			PlayerNameEntry.FocusOutEvent += OnPlayerNameEntryFocusOutEvent;
			PlayerNameEntry.Changed += OnPlayerNameEntryChanged;
			PlayerPlaylist.SwitchPage += OnPlayerPlaylistSwitchPage;
			ButtonDisconnectKey.Clicked += OnButtonDisconnectKeyClicked;
			comboCompany.Changed += OnComboCompanyChanged;
			comboCompany.EditingDone += OnComboCompanyEditingDone;
			btnRefreshCompanies.Clicked += OnBtnRefreshCompaniesClicked;
			buttonGetCoordinatesFromAddress.Clicked += OnButtonGetCoordinatesFromAddressClicked;
			buttonUpdateMap.Clicked += OnButtonUpdateMapClicked;
			LicenseUserEntry.EditingDone += OnLicenseUserEntryEditingDone;
			LicenseUserEntry.Activated += OnLicenseUserEntryActivated;
			LicenseUserEntry.FocusOutEvent += OnLicenseUserEntryFocusOutEvent;
			LicenseEmailEntry.EditingDone += OnLicenseEmailEntryEditingDone;
			LicenseEmailEntry.Activated += OnLicenseEmailEntryActivated;
			LicenseEmailEntry.FocusOutEvent += OnLicenseEmailEntryFocusOutEvent;
			buttonPinRefresh.Clicked += OnButtonPinRefreshClicked;
			buttonCopy.Clicked += OnButtonCopyClicked;
			LicensePeriodSpin.Activated += OnLicensePeriodSpinActivated;
			LicensePeriodSpin.FocusOutEvent += OnLicensePeriodSpinFocusOutEvent;
			LicensePeriodSpin.ValueChanged += OnLicensePeriodSpinValueChanged;
			btnLicenseState.Toggled += OnBtnLicenseStateToggled;
		}
	}
}
