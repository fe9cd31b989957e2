/*
 * Runs the batch report window. It builds the model and view and copies the view's checkbox and
 * date events into the model. On a generation request it loads the played tracks of every selected
 * player concurrently, merges them, and writes a VoisKim spreadsheet and then a Rao spreadsheet
 * into the Отчёты folder. Initialize must be called first, because it loads the players and wires
 * the handlers. Progress runs from 0 to 80 for the play logs, reaches 90 when the Rao report
 * starts and 100 when it ends. A token source, replaced on each run, is cancelled by the view's
 * cancel and close events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using DbLayer.Interface;
using MediaBase.Core;
using MediaBase.Core.Entities;
using OpenXml.TemplateGenerators;
using TrackInfoExCore;
using EventArgs = System.EventArgs;

namespace BatchReportGenerator
{
    public class Presenter : IDisposable, IProgress<Tuple<double, string>>
    {
        private IModel _model;
        private IView _view;
        /// <summary>
        /// A new source is made at the start of each generation run, so a cancel from an earlier
        /// run does not stop the next one.
        /// </summary>
        private CancellationTokenSource _cts;
        private CancellationToken _ct;
        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Points at this instance, so every report goes through the explicit IProgress.Report
        /// below and straight to the view.
        /// </summary>
        private readonly IProgress<Tuple<double, string>> _progress;


        public Presenter(IDatabase db, MediaBaseClient mb, IEnumerable<PlayerInfo> players = null)
        {
            _model = new Model(db, mb, players);
            _view = new View();
            _progress = this;
        }

        /// <summary>
        /// Players must be loaded before UpdateView gives the list to the view.
        /// </summary>
        public async Task Initialize()
        {
            await _model.GetPlayers().ConfigureAwait(continueOnCapturedContext : false);
            AssignHandlers();
            UpdateView();
            _cts = new CancellationTokenSource();
            _ct = _cts.Token;
        }

        private void UpdateView()
        {
            _view.Players = _model.Players;
        }

        private void AssignHandlers()
        {
            // Item1 is the player id and Item2 the new flag value. First throws if the id is not
            // in the model's list.
            _view.CheckedChanged += (sender, args) => _model.Players.First(x => x.PlayerID == args.Parameter.Item1).Checked = args.Parameter.Item2;
            _view.RaoChanged += (sender, args) => _model.Players.First(x => x.PlayerID == args.Parameter.Item1).RaoSelected = args.Parameter.Item2;
            _view.VoisKimChanged += (sender, args) => _model.Players.First(x => x.PlayerID == args.Parameter.Item1).VoisKimSelected = args.Parameter.Item2;
            // Date drops the time of day. The model's GetPlayedTracks stretches DateTo to the last
            // second of that day.
            _view.DateFromChanged += (sender, e) => { _model.DateFrom = e.Parameter.Date; };
            _view.DateToChanged += (sender, e) => { _model.DateTo = e.Parameter.Date; };
            // Closing cancels any running generation, then Dispose nulls the model and view. This
            // is why the handlers below check _view for null before using it.
            _view.ViewClosed += (sender, args) =>
            {
                if (_cts != null)
                    _cts.Cancel();

                Dispose();
            };
            _view.GenerationCommited += async (sender, args) =>
            {
                _cts = new CancellationTokenSource();
                _ct = _cts.Token;

                try
                {
                    _view.DisableControls();
                    _progress.Report(Tuple.Create(0d, "Загрузка журналов проигрывания"));
                    // A failed player query or a cancel thrown here skips both reports and lands
                    // in one of the catch blocks.
                    var tracks = await GetPlayedTracks(_progress, _ct).ConfigureAwait(continueOnCapturedContext: true);

                    // The folder is relative to the working directory. Both report generators
                    // write into it through Path.Combine.
                    if (!Directory.Exists("Отчёты"))
                        Directory.CreateDirectory("Отчёты");

                    await GenerateVoisKimReport(tracks, _model.DateFrom, _model.DateTo, _progress).ConfigureAwait(continueOnCapturedContext: false);
                    await GenerateRaoReport(tracks, _model.DateFrom, _model.DateTo, _progress).ConfigureAwait(continueOnCapturedContext: false);
                    _view.StatusText = "Операция успешно завершена";
                }
                catch (OperationCanceledException)
                {
                    _logger.Info("Downloading of playlogs cancelled by user");
                    if (_view != null)
                    {
                        _view.PercentText = 0;
                        _view.StatusText = "Операция отменена пользователем";
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Unexpected error: ", e);
                    if (_view != null)
                    {
                        _view.PercentText = 0;
                        _view.StatusText = $"Ошибка в процессе выполнения операции: {e.Message}, см. лог для подробного описания";
                    }
                }
                finally
                {
                    // Controls are re-enabled after success, cancel or error, unless the window
                    // has already closed.
                    if (_view != null)
                        _view.EnableControls();
                }
            };
            _view.GenerationCancelled += (sender, args) =>
            {
                if (_cts != null)
                    _cts.Cancel();
            };
        }

        /// <summary>
        /// The model is called once per selected player when ToList enumerates the query, so the
        /// queries run concurrently. With 4 players each one adds 20, giving 20, 40, 60 and 80.
        /// With no players the increment is infinity, the loop is skipped and the result is empty.
        /// </summary>
        private async Task<List<TrackInfoReportDecorator>> GetPlayedTracks(IProgress<Tuple<double, string>> progress, CancellationToken ct)
        {
            var playedTracksTasks = _model.SelectedPlayers.Select(player => _model.GetPlayedTracks(player.PlayerID,   _model.DateFrom, _model.DateTo));

            double percentCounter = 0.0;
            var playedTracksTaskList = playedTracksTasks.ToList();
            var totalPlayersCount = playedTracksTaskList.Count;
            var counter = 0;
            double percentIncrement = 80.0/playedTracksTaskList.Count;
            _logger.DebugFormat("Downloading play logs for {0} players", playedTracksTaskList.Count);
            var playedTracks = new ConcurrentBag<List<TrackInfoReportDecorator>>();
            while (playedTracksTaskList.Count > 0)
            {
                // WhenAny returns the first finished task. Removing it at 249 stops it from being
                // picked again. Awaiting it at 250 rethrows the error if it failed.
                var t = await Task.WhenAny(playedTracksTaskList).ConfigureAwait(continueOnCapturedContext: false);
                percentCounter += percentIncrement;
                progress.Report(Tuple.Create(percentCounter, $"Загрузка журналов проигрывания (обработано {++counter} плееров из {totalPlayersCount})"));
                _logger.DebugFormat("Downloaded play logs for {0} players of {1}", counter, totalPlayersCount);
                playedTracksTaskList.Remove(t);
                var playerTracks = await t.ConfigureAwait(continueOnCapturedContext: true);
                playedTracks.Add(playerTracks);
                // Cancellation is checked only after each finished player is collected. The model
                // calls get no token, so queries already running keep going.
                ct.ThrowIfCancellationRequested();
            }

            // Merges tracks with the same title and artist across players. Count becomes the
            // sum of their plays.
            return playedTracks.SelectMany(x => x).GroupBy(x => x, new TrackInfoReportTitleArtistDecoratorComparer())
                .Select(x =>
                {
                    // The first decorator of each group stands for the whole group, and its Count
                    // is overwritten. For example, 3 plays on one player and 2 on another give one
                    // entry with Count 5.
                    var track = x.First();
                    track.Count = x.Sum(t => t.Count);
                    return track;
                })
                .ToList();
        }

        /// <summary>
        /// Only drops the references. Later progress reports and handler endings then leave the
        /// view alone.
        /// </summary>
        public void Dispose()
        {
            _model = null;
            _view = null;
        }

        private async Task GenerateVoisKimReport(IEnumerable<TrackInfoReportDecorator> playedTracks, DateTime dateFrom, DateTime dateTo, IProgress<Tuple<double, string>> progress, string defaultVoisFileName = "Отчет ВОИС КИМ - #fromDate-#toDate.xlsx", string defaultFolderName = "Отчёты")
        {
            // Day and Month are written without leading zeros, so each placeholder becomes a
            // day.month.year text.
            var reportFileName = defaultVoisFileName.Replace("#fromDate", $"{dateFrom.Day}.{dateFrom.Month}.{dateFrom.Year}").Replace("#toDate", $"{dateTo.Day}.{dateTo.Month}.{dateTo.Year}");
            _logger.DebugFormat("Generating report file: {0}", reportFileName);
            // Progress stays at 80 both before and after this report.
            progress.Report(Tuple.Create(80.0, $"Создание отчёта ВОИС КИМ для {playedTracks.Count()} записей"));
            var voisKimGenerator = VoisKimReportGeneratorFactory.GetGenerator(Path.Combine(defaultFolderName, reportFileName));
            await Task.Run(() =>
            {
                // The builder chain runs on the thread pool, and GenerateReport writes the file to
                // the path given to the factory.
                voisKimGenerator
                .FromDate(dateFrom)
                .ToDate(dateTo)
                .WithRewardSum(0) //this is obsolete
                .WithAgreementDate(DateTime.MinValue) //this is obsolete
                .WithAgreementNum(string.Empty) //this is obsolete
                .WithPlayedTracks(playedTracks)
                .GenerateReport();
            }).ConfigureAwait(continueOnCapturedContext: false);
            progress.Report(Tuple.Create(80.0, "Создание отчёта ВОИС КИМ завершено"));
            _logger.Debug("Generating report file done");
        }

        private async Task GenerateRaoReport(IEnumerable<TrackInfoReportDecorator> playedTracks, DateTime dateFrom, DateTime dateTo, IProgress<Tuple<double, string>> progress, string defaultRaoFileName = "Отчет РАО - #fromDate-#toDate.xlsx", string defaultFolderName = "Отчёты")
        {
            var reportFileName = defaultRaoFileName.Replace("#fromDate", $"{dateFrom.Day}.{dateFrom.Month}.{dateFrom.Year}").Replace("#toDate", $"{dateTo.Day}.{dateTo.Month}.{dateTo.Year}");
            // The tracks are counted once, and that count is used for both the log and the
            // progress message.
            var playedTracksCount = playedTracks.Count();
            _logger.DebugFormat("Generating report file: {0} (played tracks {1})", reportFileName, playedTracksCount);
            progress.Report(Tuple.Create(90.0, $"Создание отчёта РАО для {playedTracksCount} записей"));
            var raoGenerator = RaoReportGeneratorFactory.GetGenerator(Path.Combine(defaultFolderName, reportFileName));
            await Task.Run(() =>
            {
                raoGenerator
                .FromDate(dateFrom)
                .ToDate(dateTo)
                .WithRewardSum(0) //this is obsolete
                .WithPlayedTracks(playedTracks)
                .GenerateReport();
            }).ConfigureAwait(continueOnCapturedContext: false);
            progress.Report(Tuple.Create(100.0, "Создание отчёта РАО завершено"));
            _logger.Debug("Generating report file done");
        }

        /// <summary>
        /// Reports reach the view at once and in the order made (GTK# 2 has no synchronization
        /// context to post them to); the view hands them on to the GTK thread.
        /// </summary>
        void IProgress<Tuple<double, string>>.Report(Tuple<double, string> progress) => ReportProgress(progress);

        /// <summary>
        /// Once Dispose has nulled the view, any later report is dropped.
        /// </summary>
        private void ReportProgress(Tuple<double, string> progress)
        {
            if (_view == null)
                return;
            _view.PercentText = progress.Item1;
            _view.StatusText = progress.Item2;
        }
    }
}
