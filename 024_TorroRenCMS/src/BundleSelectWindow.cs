/*
 * A dialog that lists the non-archived bundles of one zone, each with a checkbox that starts
 * ticked. Rows are kept in a ListStore of (bool, BundleData), and two cell data functions draw
 * them. The per-row and all-rows toggle handlers keep selectedReelsCount, the tri-state
 * AllReelsCheck and the OK button's sensitivity in step. Selected yields the IDs of the ticked
 * rows.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;
using Gtk;
using System.Linq;

namespace TorroRen.CMS
{
	public partial class BundleSelectWindow : Gtk.Dialog
	{
		/// <summary>
		/// The handlers keep these counts up to date by hand, so they never rescan the model to
		/// decide the check and button state.
		/// </summary>
		int selectedReelsCount, totalReelsCount;

		CheckButton AllReelsCheck;
		ScrolledWindow GtkScrolledWindow;
		TreeView ReelsTreeview;
		Button buttonCancel;
		Button buttonOk;

		public BundleSelectWindow (Guid zoneID)
		{
			// FillModel uses ReelsTreeview and buttonOk, so it must run after Build.
			this.Build ();

			FillModel (zoneID);
		}

		public IEnumerable<Guid> Selected {
			get {
				// The model is read when Selected is enumerated, so ticks made after the property
				// was fetched still count. Column 0 holds the tick and column 1 the bundle.
				foreach (object[] row in (ListStore)ReelsTreeview.Model)
					if ((bool)row [0])
						yield return ((BundleData)row [1]).BundleID;
			}
		}

		void FillModel (Guid zoneID)
		{
			var model = new ListStore (typeof (bool), typeof (BundleData));

			var isSelectedColumn = new TreeViewColumn ();
			var selectedRenderer = new CellRendererToggle ();

			isSelectedColumn.PackStart (selectedRenderer, true);
			isSelectedColumn.SetCellDataFunc (selectedRenderer, RenderSelectedToggle);
			selectedRenderer.Toggled += selectedReelToggled;

			ReelsTreeview.AppendColumn (isSelectedColumn);

			var reelColumn = new TreeViewColumn ();
			reelColumn.Title = " ";
			var nameRenderer = new CellRendererText ();
			reelColumn.PackStart (nameRenderer, true);
			reelColumn.SetCellDataFunc (nameRenderer, RenderBundleText);
			ReelsTreeview.AppendColumn (reelColumn);

			totalReelsCount = 0;
			foreach (var reel in AppCMS.Db.Bundles.GetReelsByZone (zoneID).Where (reel => !reel.Archived)) {
				model.AppendValues (true, reel);
				totalReelsCount++;
			}

			// Every row starts ticked, so the selected count equals the total. With no bundles in
			// the zone both are zero and OK stays disabled.
			selectedReelsCount = totalReelsCount;
			buttonOk.Sensitive = selectedReelsCount > 0;
			ReelsTreeview.Model = model;
		}

		void selectedReelToggled (object o, ToggledArgs args)
		{
			if (o is CellRendererToggle) {
				var model = (ListStore)ReelsTreeview.Model;
				TreeIter iter;
				if (model.GetIterFromString (out iter, args.Path)) {
					bool newState = !(bool)model.GetValue (iter, 0);
					model.SetValue (iter, 0, newState);
					// Example: with 5 rows all ticked, unticking one gives 4, which is neither 0
					// nor 5, so the all-check becomes inconsistent.
					selectedReelsCount += newState ? 1 : -1;
					if (selectedReelsCount == 0) {
						// Inconsistent is cleared before Active changes because
						// OnAllReelsCheckToggled treats an inconsistent check as select-all.
						AllReelsCheck.Inconsistent = false;
						AllReelsCheck.Active = false;
						buttonOk.Sensitive = false;
					}
					else if (selectedReelsCount == totalReelsCount) {
						AllReelsCheck.Inconsistent = false;
						AllReelsCheck.Active = true;
						buttonOk.Sensitive = true;
					}
					else {
						AllReelsCheck.Inconsistent = true;
						buttonOk.Sensitive = true;
					}
				}
			}
		}

		void RenderBundleText (TreeViewColumn tree_column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var reelObj = model.GetValue (iter, 1);
			var cellText = cell as CellRendererText;
			var reel = reelObj as BundleData;
			if (reel != null) {
				cellText.Text = reel.Name;
			}
		}

		void RenderSelectedToggle (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var toggleObj = model.GetValue (iter, 0);
			var renderer = cell as CellRendererToggle;
			if (toggleObj is bool) {
				renderer.Active = (bool)toggleObj;
			}
		}

		protected void OnAllReelsCheckToggled (object sender, EventArgs e)
		{
			var model = (ListStore)ReelsTreeview.Model;
			// A partial (inconsistent) state resolves to ticking every row. Otherwise the check's
			// new Active value applies to all rows.
			bool newState = AllReelsCheck.Inconsistent || AllReelsCheck.Active;
			model.Foreach ((_model, path, iter) => {
				model.SetValue (iter, 0, newState);
				// Returning false keeps Foreach walking to the end of the model.
				return false;
			});
			selectedReelsCount = newState ? totalReelsCount : 0;
			AllReelsCheck.Inconsistent = false;
			AllReelsCheck.Active = newState;
			buttonOk.Sensitive = selectedReelsCount > 0;
		}
	}
}
