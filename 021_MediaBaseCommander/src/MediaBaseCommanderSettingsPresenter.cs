/*
 * Keeps a settings view's shown and ignored column lists in step with the model's column entries.
 * The presenter subscribes to the view's add and remove events, updates the matching column's
 * Ignored flag and Index, then rebuilds both lists from the model.
 */
using System.Linq;
using EventHandlerExtensions;

namespace MediaBaseCommander
{
    public class MediaBaseCommanderSettingsPresenter
    {
        private MediaBaseCommanderSettingsView _view;
        private readonly MediabaseCommanderSettingsModel _model;

        public MediaBaseCommanderSettingsPresenter(MediabaseCommanderSettingsModel model = null,
            MediaBaseCommanderSettingsView view = null)
        {
            _model = model;
            SetView(view);
        }

        /// <summary>
        /// A null view leaves the presenter without events or refresh.
        /// </summary>
        private void SetView(MediaBaseCommanderSettingsView view)
        {
            if (view == null) return;

            _view = view;
            _view.ShownColumnAdded += OnShownColumnAdded;
            _view.ShownColumnRemoved += OnShownColumnRemoved;

            RefreshView();
        }

        private void OnShownColumnRemoved(object sender, EventArgs<string> e)
        {
            // Matches by display name, taking the first match; an unknown name changes nothing but
            // still refreshes.
            var columnData = _model.Columns.FirstOrDefault(x => x.DisplayName == e.Parameter);
            if (columnData != null)
            {
                columnData.Ignored = true;
                // Hiding also clears the position to -1; showing the column again gives it a new
                // position after the others.
                columnData.Index = -1;
            }

            RefreshView();
        }

        private void OnShownColumnAdded(object sender, EventArgs<string> e)
        {
            var columnData = _model.Columns.FirstOrDefault(x => x.DisplayName == e.Parameter);
            if (columnData != null)
            {
                columnData.Ignored = false;
                // Placed one past the highest index: indexes 0, 1, 4 give 5; if all are hidden
                // (-1), it gets 0.
                columnData.Index = _model.Columns.Max(x => x.Index) + 1;
            }

            RefreshView();
        }

        /// <summary>
        /// Both lists follow model order, not Index.
        /// </summary>
        private void RefreshView()
        {
            _view.IgnoredColumns = _model.Columns
                .Where(x => x.Ignored)
                .Select(x => x.DisplayName).ToList();
            _view.ShownColumns = _model.Columns
                .Where(x => !x.Ignored)
                .Select(x => x.DisplayName).ToList();
        }
    }
}
