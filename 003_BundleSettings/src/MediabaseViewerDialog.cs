/*
 * Dialog that lists tags in a sorted tree view and narrows the list as text is typed into the
 * entry. The public constructor fills a list store with the given tags and wraps it in a filter
 * that the tree view shows. Pressing Add raises RaiseTagsAdded with the selected tags and leaves
 * the dialog open. Cancel raises RaiseViewClosed, and the dialog is destroyed only when a
 * subscriber calls CloseView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventHandlerExtensions;
using Gtk;
using Gtk.TreeViewExtensions;
using Stetic;

namespace BundleSettings
{
    public partial class MediabaseViewerDialog : Gtk.Dialog, IControllableMediaBaseView
    {
        private Gtk.HBox hbox1;

        private Gtk.Image image1;

        private Gtk.Entry entry1;

        private Gtk.ScrolledWindow GtkScrolledWindow;

        private Gtk.TreeView treeviewMediaBase;

        private Gtk.Button buttonCancel;

        private Gtk.Button buttonAdd;

        /// <summary>
        /// Field initializers run before this body, so _tagsStore exists when the column and sort
        /// function are bound to it; the filter is created later by the public constructor.
        /// </summary>
        private MediabaseViewerDialog()
        {
            Build();

            treeviewMediaBase.AppendTextColumn(_tagsStore, "Тэг", (cellLayout, cell, treeModel, iter) =>
            {
                var textRenderer = cell as CellRendererText;

                if (textRenderer != null)
                {
                    var tagValue = treeModel.GetValue(iter, 0) as string;

                    if (string.IsNullOrEmpty(tagValue)) return;

                    textRenderer.Text = tagValue;
                }
            }, 0);

            // Case-insensitive comparison, so "rock" and "Rock" sort as equal; a null value sorts
            // before any string.
            _tagsStore.SetSortFunc(0, (TreeModel model, TreeIter tia, TreeIter tib) =>
            {
                var a = model.GetValue(tia, 0) as string;
                var b = model.GetValue(tib, 0) as string;
                return string.Compare(a, b, StringComparison.InvariantCultureIgnoreCase);
            });

            _tagsStore.SetSortColumnId(0, SortType.Ascending);
        }

        public MediabaseViewerDialog(IEnumerable<string> tags)
            : this()
        {
            foreach (var tag in tags)
            {
                _tagsStore.AppendValues(tag);
            }

            _tagsFilter = new TreeModelFilter(_tagsStore, null)
            {
                VisibleFunc = (model, iter) =>
                {
                    if (model == null || iter.Equals(TreeIter.Zero))
                    {
                        return false;
                    }

                    var tagValue = model.GetValue(iter, 0) as string;

                    // An empty entry matches every tag, since IndexOf of an empty string returns
                    // 0.
                    if (tagValue != null && tagValue.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }

                    return false;
                }
            };

            // The tree view shows the filter, not the store, so selected paths refer to filtered
            // rows.
            treeviewMediaBase.Model = _tagsFilter;
        }

        private string FilterText
        {
            get { return entry1.Text; }
        }

        private readonly ListStore _tagsStore = new ListStore(typeof(string));

        private readonly TreeModelFilter _tagsFilter;

        #region IControllableMediabaseView Members

        public event EventHandler<EventArgs<IEnumerable<string>>> RaiseTagsAdded;
        public event EventHandler<System.EventArgs> RaiseViewClosed;

        /// <summary>
        /// Lazy: the selection is read when the sequence is enumerated, not when the property is
        /// read.
        /// </summary>
        public IEnumerable<string> SelectedTags
        {
            get
            {
                var selection = treeviewMediaBase.Selection;

                TreeModel model;
                // The returned model is the filter set on the tree view, so the iterators below
                // are taken from it.
                var selectedPaths = selection.GetSelectedRows(out model);

                if (!selectedPaths.Any()) yield break;

                // Walks the selection backwards: with rows 0, 2 and 5 selected, tags are yielded
                // for 5, then 2, then 0.
                for (int i = selectedPaths.Length; i > 0; i-- )
                {
                    TreeIter iter;
                    model.GetIter(out iter, selectedPaths[i - 1]);

                    var tagObject = model.GetValue(iter, 0);

                    var tag = tagObject as string;

                    if (!string.IsNullOrEmpty(tag))
                    {
                        yield return tag;
                    }
                }
            }
        } 

        public void CloseView()
        {
            Destroy();
        }

        public void ShowView()
        {
            Run();
        }
        #endregion

        private void OnEntry1Changed(object sender, System.EventArgs e)
        {
            // Re-runs VisibleFunc for every row with the new entry text.
            _tagsFilter.Refilter();
        }

        private void OnButtonAddClicked(object sender, System.EventArgs e)
        {
            var tagsAdded = RaiseTagsAdded;

            if (tagsAdded != null)
            {
                // The lazy SelectedTags sequence is wrapped as it is, so the selection is read
                // when a subscriber enumerates it.
                var args = tagsAdded.CreateArgs(SelectedTags);

                tagsAdded(sender, args);
            }
        }

        private void OnButtonCancelClicked(object sender, System.EventArgs e)
        {
            var viewClosed = RaiseViewClosed;

            if (viewClosed != null)
            {
                viewClosed(sender, e);
            }
        }
    }
}
