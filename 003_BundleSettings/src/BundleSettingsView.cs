using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;
using EventHandlerExtensions;
using Gdk;
using Gtk;
using Gtk.TreeViewExtensions;
using MediaBase.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Resources;

namespace BundleSettings
{
	public partial class BundleSettingsView : Gtk.Dialog, IControllableBundleView
	{
		/// <summary>
		/// Upper limit in bytes for an image file chosen as the cover; 1048576 is 1024 * 1024.
		/// </summary>
		private const int MaxImageSize = 1048576; //1Mb
		/// <summary>
		/// The same limit in megabytes, used only in the error text: 1048576 / 1048576 gives 1.
		/// </summary>
		private const int MaxImageSizeMb = MaxImageSize / 1048576;

		/// <summary>
		/// Widget fields used by the properties and handlers below; the constructor touches them
		/// only after calling Build.
		/// </summary>
		private Gtk.UIManager UIManager;
		private Gtk.Action saveAction;
		private Gtk.Action revertToSavedAction;
		private Gtk.Toolbar toolbar1;
		private Gtk.HBox hbox2;
		private Gtk.VBox vbox2;
		private Gtk.Label label1;
		private Gtk.HBox hbox4;
		private Gtk.Entry entryPlaylistName;
		private Gtk.Label label2;
		private Gtk.HBox hbox7;
		private Gtk.ComboBox comboUpdatePeriod;
		private Gtk.HBox hbox6;
		private Gtk.Label label6;
		private Gtk.SpinButton spinbuttonSimilarArtistTracksStep;
		private Gtk.Label label4;
		private Gtk.SpinButton spinbuttonUpdatesVolume;
		private Gtk.VBox vbox4;
		private Gtk.ComboBox comboCopyright;
		private Gtk.Label label3;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TreeView treeviewTags;
		private Gtk.HBox hbox1;
		private Gtk.Button buttonAddTag;
		private Gtk.Button buttonRemoveTag;
		private Gtk.Label label8;
		private Gtk.ScrolledWindow GtkScrolledWindow1;
		private Gtk.TextView textviewNotes;
		private Gtk.Label label5;
		private Gtk.Table table1;
		private Gtk.CheckButton checkButtonPublic;
		private Gtk.CheckButton checkButtonShared;
		private Gtk.CheckButton checkButtonShuffle;
		private Gtk.CheckButton checkButtonVideo;
		private Gtk.Label label7;
		private Gtk.HBox hbox5;
		private Gtk.ComboBox comboClient;
		private Gtk.Button UnbindClientBtn;
		private Gtk.HBox hbox3;
		private Gtk.VBox vbox3;
		private Gtk.Image imageCover;
		private Gtk.Button buttonSelectImage;
		private Gtk.Button buttonClose;

		#region IControllableBundleView Members

		#region IViewControllable Members

		/// <summary>
		/// Raised by the add-tag button with the button's own sender and args; the view itself adds
		/// no row to the tag store.
		/// </summary>
		public event EventHandler<EventArgs> RaiseTagAdded;
		/// <summary>
		/// Raised once for each selected non-empty tag; the row stays in the store until RemoveTag
		/// is called.
		/// </summary>
		public event EventHandler<EventArgs<string>> RaiseTagDeleted;

		/// <summary>
		/// Raised by Commit with null args, so handlers must not read the EventArgs.
		/// </summary>
		public event EventHandler<EventArgs> RaiseAllCommited;

		public event EventHandler<EventArgs> RaiseAllCanceled;

		/// <summary>
		/// Raised by the unbind button, after which the client combo is reset to the "-" row.
		/// </summary>
		public event EventHandler<EventArgs> RaiseClientUnbinded;

		/// <summary>
		/// Raised through the Destroyed handler and also by the close button, which does not
		/// destroy the dialog; a listener that answers the button with CloseView therefore receives
		/// this event a second time.
		/// </summary>
		public event EventHandler<EventArgs> RaiseViewClosed;

		/// <summary>
		/// Destroying the dialog fires Destroyed, which the constructor forwards to
		/// RaiseViewClosed.
		/// </summary>
		public void CloseView()
		{
			Destroy();
		}

		public void ShowView()
		{
			ShowAll();
		}

		/// <summary>
		///     Сохранить изменения в бд
		/// </summary>
		public void Commit()
		{
			// Copying the delegate first means the null check and the call use the same invocation
			// list even if a handler unsubscribes in between; the other handlers follow the same
			// pattern.
			var handler = RaiseAllCommited;
			if (handler != null)
			{
				handler(this, null);
			}
		}

		#endregion

		/// <summary>
		/// String-only model for the tags; Tags, AddTag and RemoveTag work on it even when
		/// enableTags is false and the tree never shows it.
		/// </summary>
		private readonly ListStore _tagsStore = new ListStore(typeof(string));

		/// <summary>
		/// enableTags chooses between setting up the tag column and sorter, or hiding the tag label
		/// and tree.
		/// </summary>
		public BundleSettingsView(bool enableTags)
		{
			Build();

			// Forwards widget destruction to RaiseViewClosed with the Gtk sender and args.
			Destroyed += (sender, args) =>
			{
				var handler = RaiseViewClosed;
				if (handler != null)
				{
					handler(sender, args);
				}
			};

			if (enableTags)
			{
				InitTagsTree();
			}
			else
			{
				// The hide is queued with Application.Invoke, so it takes effect on a later
				// main-loop pass rather than inside the constructor.
				Application.Invoke((s, e) => { label3.Visible = treeviewTags.Visible = false; });
			}

			// Clear removes any cell renderers already packed into the combos, so each combo ends
			// up showing only the one text cell added below.
			comboCopyright.Clear();
			comboClient.Clear();

			var cellCopyright = new CellRendererText();
			comboCopyright.PackStart(cellCopyright, true);
			// Column 1 holds the display name; a null or empty name returns early and leaves the
			// renderer's text unchanged for that row.
			comboCopyright.SetCellDataFunc(cellCopyright, (cellLayout, cell, model, iter) =>
			{
				var renderer = cell as CellRendererText;
				if (renderer != null)
				{
					var name = model.GetValue(iter, 1) as string;
					if (string.IsNullOrEmpty(name))
					{
						return;
					}
					renderer.Text = name;
				}
			});
			var copyrightStore = new ListStore(typeof(Guid), typeof(string));
			comboCopyright.Model = copyrightStore;

			var cellClient = new CellRendererText();
			comboClient.PackStart(cellClient, true);
			comboClient.SetCellDataFunc(cellClient, (cellLayout, cell, model, iter) =>
			{
				var renderer = cell as CellRendererText;
				if (renderer != null)
				{
					var name = model.GetValue(iter, 1) as string;
					if (string.IsNullOrEmpty(name))
					{
						return;
					}
					renderer.Text = name;
				}
			});
			var clientStore = new ListStore(typeof(Guid), typeof(string));
			comboClient.Model = clientStore;
		}

		/// <summary>
		/// Sentinel "-" row appended after the real clients; the Client getter maps it to null, and
		/// the setter selects it when given null.
		/// </summary>
		private readonly KeyValuePair<Guid, string> _defaultClientValue =
			new KeyValuePair<Guid, string>(Guid.Parse("4ca5d7b2-670a-4b0c-b529-26b9f218dda0"), "-");

		private void InitTagsTree()
		{
			// The data delegate draws column 0 of _tagsStore and, as in the combos, skips empty
			// tags.
			treeviewTags.AppendTextColumn(
				_tagsStore, "Тэги",
				(cellLayout, cell, treeModel, iter) =>
					{
						var renderer = cell as CellRendererText;
						if (renderer != null)
						{
							var tag = treeModel.GetValue(iter, 0) as string;
							if (string.IsNullOrEmpty(tag))
							{
								return;
							}
							renderer.Text = tag;
						}
					}, 0
				);

			// Compares tags by current culture while ignoring case, so "rock" and "Rock" compare
			// as equal.
			_tagsStore.SetSortFunc(0, (model, tia, tib) =>
			{
				var tagA = model.GetValue(tia, 0) as string;
				var tagB = model.GetValue(tib, 0) as string;
				return string.Compare(tagA, tagB, StringComparison.CurrentCultureIgnoreCase);
			});
			treeviewTags.Model = _tagsStore;
		}

		/// <summary>
		/// Appends each pair in dictionary enumeration order without clearing the store first, so a
		/// second call adds the rows again; nothing happens if the model is not a ListStore.
		/// </summary>
		public void SetAvalibleCopyrightTypes(IDictionary<Guid, string> types)
		{
			var copyrightStore = comboCopyright.Model as ListStore;
			if (copyrightStore != null)
			{
				foreach (var type in types)
				{
					copyrightStore.AppendValues(type.Key, type.Value);
				}
			}
		}

		public void SetAvalibleClients(IDictionary<Guid, string> clients)
		{
			// Orders clients by name with the default string comparer; for example, {g1: "Zeta",
			// g2: "Alpha"} yields the rows Alpha, Zeta, then "-".
			var sortedClients = clients.ToList()
				.OrderBy(x => x.Value)
				.ToArray();
			var clientStore = comboClient.Model as ListStore;
			if (clientStore != null)
			{
				foreach (var client in sortedClients)
				{
					clientStore.AppendValues(client.Key, client.Value);
				}

				//инициализируем "-"
				clientStore.AppendValues(_defaultClientValue.Key, _defaultClientValue.Value);
			}
		}

		/// <summary>
		/// Returns the selected row's Guid and name, or default(KeyValuePair), which is Guid.Empty
		/// with a null name, when nothing is selected.
		/// </summary>
		public KeyValuePair<Guid, string> CopyrightType
		{
			get
			{
				TreeIter iter;
				var model = comboCopyright.Model as ListStore;
				if (comboCopyright.GetActiveIter(out iter))
				{
					var id = (Guid)model.GetValue(iter, 0);
					var name = model.GetValue(iter, 1) as string;
					return new KeyValuePair<Guid, string>(id, name);
				}
				return new KeyValuePair<Guid, string>();
			}
			set
			{
				var model = comboCopyright.Model as ListStore;
				if (model != null)
				{
					// Foreach stops at the first row whose Guid matches by returning true;
					// Guid.Empty never matches, so an empty or unknown key leaves the current
					// selection as it was.
					model.Foreach(
						(m, path, iter) =>
						{
							var t = (Guid) m.GetValue(iter, 0);
							if (t != Guid.Empty && t == value.Key)
							{
								comboCopyright.SetActiveIter(iter);
								return true;
							}
							return false;
						});
				}
			}
		}

		/// <summary>
		/// A null value means no client: the getter returns null when nothing is selected or when
		/// the "-" row is active.
		/// </summary>
		public KeyValuePair<Guid, string>? Client
		{
			get
			{
				TreeIter iter;
				var model = comboClient.Model as ListStore;
				if (comboClient.GetActiveIter(out iter))
				{
					var id = (Guid)model.GetValue(iter, 0);
					var name = model.GetValue(iter, 1) as string;
					// Both the Guid and the name must equal the sentinel's before null is
					// returned.
					if (id == _defaultClientValue.Key && name == _defaultClientValue.Value)
					{
						return null;
					}
					return new KeyValuePair<Guid, string>(id, name);
				}
				return null;
			}
			set
			{
				var model = comboClient.Model as ListStore;
				if (model != null)
				{
					// For null, the "-" row is found by its Guid alone and selected.
					if (value == null)
					{
						//select "-"
						model.Foreach(
							(m, path, iter) =>
							{
								var t = (Guid)m.GetValue(iter, 0);
								if (t == _defaultClientValue.Key)
								{
									comboClient.SetActiveIter(iter);
									return true;
								}
								return false;
							});

						return;
					}

					// Otherwise the row with the given Guid is selected; a Guid.Empty key or a
					// Guid not in the list leaves the selection unchanged.
					model.Foreach(
						(m, path, iter) =>
						{
							var t = (Guid)m.GetValue(iter, 0);
							if (t != Guid.Empty && t == value.Value.Key)
							{
								comboClient.SetActiveIter(iter);
								return true;
							}
							return false;
						});
				}
			}
		}

		public string PlaylistName
		{
			get { return entryPlaylistName.Text; }
			set { entryPlaylistName.Text = value; }
		}

		public bool Shuffle
		{
			get { return checkButtonShuffle.Active; }
			set { checkButtonShuffle.Active = value; }
		}

		public bool Video
		{
			get { return checkButtonVideo.Active; }
			set { checkButtonVideo.Active = value; }
		}

		public bool Public
		{
			get { return checkButtonPublic.Active; }
			set { checkButtonPublic.Active = value; }
		}

		public bool Shared
		{
			get { return checkButtonShared.Active; }
			set { checkButtonShared.Active = value; }
		}

		/// <summary>
		/// The combo text holds the enum's integer values; the getter parses the active text, and
		/// the setter selects the row whose text equals (int)value, e.g. a value with integer 7
		/// matches the row "7", with no change when no row matches.
		/// </summary>
		public BundleUpdatePeriods UpdatePeriod
		{
			get { return (BundleUpdatePeriods) Convert.ToInt32(comboUpdatePeriod.ActiveText); }
			set
			{
				TreeIter iter;
				if (comboUpdatePeriod.Model.GetIterFirst(out iter))
				{
					do
					{
						if (comboUpdatePeriod.Model.GetValue(iter, 0) as string == ((int) value).ToString())
						{
							comboUpdatePeriod.SetActiveIter(iter);
							break;
						}
					} while (comboUpdatePeriod.Model.IterNext(ref iter));
				}
			}
		}

		/// <summary>
		/// The getter skips null or empty rows; the setter replaces every row with the given tags
		/// in their order.
		/// </summary>
		public IList<string> Tags
		{
			get
			{
				var result = new List<string>();
				TreeIter iter;
				if (_tagsStore.GetIterFirst(out iter))
				{
					do
					{
						var tag = _tagsStore.GetValue(iter, 0) as string;
						if (!string.IsNullOrEmpty(tag))
						{
							result.Add(tag);
						}
					} while (_tagsStore.IterNext(ref iter));
				}
				return result;
			}
			set
			{
				_tagsStore.Clear();
				foreach (var tag in value)
				{
					_tagsStore.AppendValues(tag);
				}
			}
		}

		#region Операции с тэгами

		/// <summary>
		/// Appends without checking for an equal tag, so the same tag can end up in the store
		/// twice.
		/// </summary>
		public void AddTag(string tag)
		{
			_tagsStore.AppendValues(tag);
		}

		/// <summary>
		/// Breaks right after Remove, so only the first row equal to tag is deleted, even when the
		/// tag occurs more than once.
		/// </summary>
		public void RemoveTag(string tag)
		{
			TreeIter iter;
			if (_tagsStore.GetIterFirst(out iter))
			{
				do
				{
					var value = _tagsStore.GetValue(iter, 0) as string;
					if (!string.IsNullOrEmpty(value) && value == tag)
					{
						_tagsStore.Remove(ref iter);
						break;
					}
				} while (_tagsStore.IterNext(ref iter));
			}
		}

		#endregion

		public uint UpdatesVolume
		{
			get { return (uint)spinbuttonUpdatesVolume.ValueAsInt; }
			set { spinbuttonUpdatesVolume.Value = value; }
		}

		/// <summary>
		/// The getter re-encodes the shown pixbuf as JPEG and decodes that into a new Bitmap on
		/// each read; it returns null when no image is shown.
		/// </summary>
		public System.Drawing.Bitmap Cover
		{
			get 
			{
				if (imageCover.Pixbuf != null)
				{
					return new System.Drawing.Bitmap(new System.IO.MemoryStream(imageCover.Pixbuf.SaveToBuffer("jpeg")));
				}
				return null;
			}
			set 
			{
				// Assigning null leaves the current image in place rather than clearing it.
				if (value != null) {
					// The pixbuf is built from the bitmap's bytes at the image widget's requested
					// width and height.
					imageCover.Pixbuf = new Pixbuf(value.ToByteArray(), imageCover.WidthRequest, imageCover.HeightRequest);
				}
			}
		}

		public uint SimilarArtistTracksStep
		{
			get { return (uint) spinbuttonSimilarArtistTracksStep.ValueAsInt; }
			set { spinbuttonSimilarArtistTracksStep.Value = value; }
		}

		public string Notes
		{
			get { return textviewNotes.Buffer.Text; }
			set { textviewNotes.Buffer.Text = value; }
		}

		#endregion

		private void OnButtonAddTagClicked(object sender, EventArgs e)
		{
			var handler = RaiseTagAdded;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		private void OnButtonRemoveTagClicked(object sender, EventArgs e)
		{
			// Nothing is reported when no one listens; this handler never changes the store
			// itself.
			var handler = RaiseTagDeleted;
			if (handler != null)
			{
				TreeModel model;
				var paths = treeviewTags.Selection.GetSelectedRows(out model);

				if (paths.Length > 0)
				{
					// Walks the selected paths from last to first: for paths [0, 2, 5] it reports
					// rows 5, 2, then 0, so a listener that removes each reported row does not
					// shift the rows still to be read.
					for (var i = paths.Length; i > 0; i--)
					{
						TreeIter iter;
						model.GetIter(out iter, paths[i - 1]);
						var tag = model.GetValue(iter, 0) as string;

						if (!string.IsNullOrEmpty(tag))
						{
							// CreateArgs wraps the tag in the EventArgs<string> that the handler
							// receives.
							var arg = handler.CreateArgs(tag);
							handler(sender, arg);
						}
					}
				}
			}
		}

		private void OnSaveActionActivated(object sender, EventArgs e)
		{
			// The save action goes through Commit, the same path an outside caller uses.
			Commit();
		}

		/// <summary>
		/// Raises RaiseAllCanceled only; the widgets keep their current values for the listener to
		/// reset.
		/// </summary>
		private void OnRevertToSavedActionActivated(object sender, EventArgs e)
		{
			var handler = RaiseAllCanceled;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		private void OnButtonSelectImageClicked(object sender, EventArgs e)
		{
            FileChooserDialog fileChooser = new FileChooserDialog (
                    "backend",
                    "Добавить элемент",
                    null,
                    FileChooserAction.Open,
                    Stock.Cancel,
                    ResponseType.Cancel,
                    Stock.Open,
                    ResponseType.Accept);

            // Filters by file extension only; the Bitmap load below is what actually checks the
            // contents.
            FileFilter filter = new FileFilter () { Name = "Image files" };
            filter.AddPattern ("*.jpg");
            filter.AddPattern ("*.jpeg");
            filter.AddPattern ("*.png");
            filter.AddPattern ("*.tif");
            filter.AddPattern ("*.bmp");
            filter.AddPattern ("*.gif");
            filter.AddPattern ("*.tiff");

            fileChooser.AddFilter (filter);

            try {
            if (fileChooser.Run () == (int)ResponseType.Accept) {
				var fileInfo = new FileInfo (fileChooser.Filename);
				// Files larger than 1048576 bytes get an error dialog and are never decoded.
				if (fileInfo.Length > MaxImageSize) {
					var errorMessage = new MessageDialog (null, DialogFlags.Modal, MessageType.Error, ButtonsType.Ok, string.Format("Превышен максимальный размер файла: {0} Мб", MaxImageSizeMb));
					errorMessage.Run ();
					errorMessage.Destroy ();
				} else {
					try {
						// Decoding goes through System.Drawing and then the Cover setter; any
						// exception there shows a generic load-error dialog instead of
						// propagating.
						Cover = new System.Drawing.Bitmap (fileChooser.Filename);
					} catch (Exception) {
						var loadError = new MessageDialog (null, DialogFlags.Modal, MessageType.Error, ButtonsType.Ok, "Не удалось загрузить изображение");
						loadError.Run ();
						loadError.Destroy ();
					}
				}
			}
            } finally {
            // The finally destroys the chooser whether the user accepted, cancelled, or an
            // exception escaped.
            fileChooser.Destroy ();
            }
		}

		/// <summary>
		/// Закрытие окна
		/// </summary>
		private void OnButtonCloseClicked(object sender, EventArgs e)
		{
			// Raises RaiseViewClosed without destroying the dialog, leaving the actual close to
			// the listener.
			var handler = RaiseViewClosed;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
		/// <summary>
		/// The combo is reset to "-" only when a listener is attached; with none, the click does
		/// nothing.
		/// </summary>
		protected void OnUnbindClientBtnClicked(object sender, EventArgs e)
		{
			var handler = RaiseClientUnbinded;
			if (handler != null)
			{
				handler(sender, e);
				Client = null;
			}
		}
	}
}
