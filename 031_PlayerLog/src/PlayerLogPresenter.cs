using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Logging;
using DbLayer.DTO;
using EventHandlerExtensions;

namespace PlayerLog
{
    /// <summary>
    /// Loads the work log of the picked period off the GTK thread and hands it to the view.
    /// </summary>
    public class PlayerLogPresenter
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly PlayerLogModel _model;
        private readonly PlayerLogView _view;

        public PlayerLogPresenter(PlayerLogModel model, PlayerLogView view)
        {
            _model = model;
            _view = view;
            _view.RaiseDateChanged += OnDateChanged;
            _view.RaiseViewClosed += OnViewClosed;

            // The view opens on today.
            Load(DateTime.Today, DateTime.Today);
        }

        private void OnDateChanged(object sender, EventArgs<Tuple<DateTime, DateTime>> e)
        {
            // Item1 is the start of the period and Item2 is its end.
            Load(e.Parameter.Item1, e.Parameter.Item2);
        }

        private void OnViewClosed(object sender, EventArgs e)
        {
            // Unhooking stops later view events from starting loads after the window is closed.
            _view.RaiseDateChanged -= OnDateChanged;
            _view.RaiseViewClosed -= OnViewClosed;
        }

        private Task Load(DateTime dateFrom, DateTime dateTo)
        {
            return Task.Run(() =>
            {
                List<EventLogData> protocols;
                try
                {
                    protocols = _model.GetProtocols(dateFrom, dateTo);
                }
                catch (Exception ex)
                {
                    Logger.Error("Work log is not loaded", ex);
                    // When loading fails, an empty list replaces the rows of the previous period
                    // instead of leaving them on screen.
                    protocols = new List<EventLogData>();
                }
                // Widgets may only be touched on the GTK main thread, so the result is handed over
                // through Invoke.
                Gtk.Application.Invoke(delegate { _view.Protocols = protocols; });
            });
        }
    }
}
