using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Common.Logging;
using DbLayer.DTO;
using EventHandlerExtensions;
using Telvevio.Core.Extensions;

namespace BundleSettings
{
    /// <summary>
    /// Обеспечивает настройку плейлистов.
    /// </summary>
    public sealed class BundleSettingsPresenter : IBundleSettingsPresenter
    {
        #region Свойства и поля

        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Представление для настройки плейлиста.
        /// </summary>
        private IControllableBundleView _view;

        /// <summary>
        /// Модель обеспечивающая настройку плейлиста.
        /// </summary>
        private BundleSettingsModel _model;

        #endregion


        #region Конструкторы

        /// <summary>
        /// The model is assigned before SetView, because SetView reads the model's lookup tables
        /// and fields; passing a view with a null model throws there.
        /// </summary>
        public BundleSettingsPresenter(IControllableBundleView view = null, BundleSettingsModel model = null)
        {
            _model = model;
            SetView(view);
        }
        #endregion

        #region Методы

        /// <summary>
        /// Использование другого представления. 
        /// </summary>
        /// <param name="view">Новое представление для презентера.</param>
        public void SetView(IControllableBundleView view)
        {
            // A null view is ignored and the current one is kept.
            if (view != null)
            {
                _view = view;          

                //Получение положительного ответа
                _view.RaiseAllCommited += OnRaiseAllCommited;

                //Получение отрицательного ответа
                _view.RaiseAllCanceled += OnRaiseAllCancelled;

                //Получение нажатия кнопоки закрыть
                _view.RaiseViewClosed += OnRaiseViewClosed;


                //Обработка событий, связанных с тэгами
                _view.RaiseTagAdded += OnRaiseTagAdded;

                _view.RaiseTagDeleted += OnRaiseTagDeleted;

                // Unbinding clears the model's ClientId at once rather than at commit, but commit
                // then overwrites it from the view's Client.
                _view.RaiseClientUnbinded += OnRaiseClientUnbinded;

                _view.SetAvalibleCopyrightTypes(_model.AvalibleCopyrightTypes);

                _view.SetAvalibleClients(_model.AvailableClients);
                // Only the key carries information here; the display name passed with it is empty.
                _view.Client = _model.ClientId.HasValue 
                    ? new KeyValuePair<Guid, string>(_model.ClientId.Value, string.Empty)
                    : (KeyValuePair<Guid, string>?)null;
                
                // Fills the remaining fields; Client is set only here in SetView, not in
                // RefreshView, so cancel does not reset it.
                RefreshView();
            }
        }

        /// <summary>
        /// A null model is ignored, and the view is not refreshed, so it keeps showing the previous
        /// model's values until RefreshView runs through SetView or cancel.
        /// </summary>
        public void SetModel(BundleSettingsModel model)
        {
            if (model != null)
                _model = model;
        }
        
        #endregion
        
        #region Обработка редактирования полей

        //Обработка событий, связанных с вводом полей

        private void OnRaiseNameChanged(object sender, EventArgs<string> args)
        {
            _model.Name = args.Parameter;
        }


        private void OnRaiseUpdatePeriodChanged(object sender, EventArgs<BundleUpdatePeriods> args)
        {
            _model.UpdatePeriod = args.Parameter;
        }


        private void OnRaiseClientUnbinded(object sender, EventArgs args)
        {
            _model.ClientId = null;
        }


        private void OnRaiseClientChanged(object sender, EventArgs<Guid> args)
        {
            _model.ClientId = args.Parameter;
        }


        /// <summary>
        /// Builds the dialog from the current MediaBase tags; each add request creates a new dialog
        /// with its own handlers.
        /// </summary>
        private void OnRaiseTagAdded(object sender, EventArgs args)
        {
            //Открываем просмотрщик медиабазы
            var mediaBaseView = new MediabaseViewerDialog(_model.AvalibleTags);     

            // The dialog shows itself from Build; ShowView (a modal Run) is not called here.
            mediaBaseView.RaiseTagsAdded +=
                (o, eventArgs) =>
                {
                    // Tags already shown are dropped, but duplicates inside the selection itself are
                    // kept. The view's list changes, and the model only on commit, so cancel
                    // restores the model's tags.
                    var tags = _view.Tags;
                    // Example: the view holds a, b and the selection is b, c, c; tagsForAdd
                    // becomes c, c, so the list ends as a, b, c, c.
                    var tagsForAdd = eventArgs.Parameter.Where(x => tags.All(y => x != y)).ToList();
                    
                    if (tagsForAdd.Any())
                    {
                        tags.AddRange(tagsForAdd);
                    }

                    // The list is passed to the view on every add, even when nothing new was
                    // added.
                    _view.Tags = tags;
                };

            // Closing only destroys the dialog; adding tags does not close it, so several adds can
            // be made before cancel.
            mediaBaseView.RaiseViewClosed +=
                (o, eventArgs) =>
                {
                    mediaBaseView.CloseView();
                };
        }

        private void OnRaiseTagDeleted(object sender, EventArgs<string> args)
        {
            // As on add, the view's list changes and the model keeps its tags until commit.
            var tags = _view.Tags;
            // List.Remove drops only the first matching tag and does nothing when the tag is
            // absent.
            tags.Remove(args.Parameter);

            _view.Tags = tags;
        }

        /// <summary>
        /// Edits the model's list directly: the first match of Item1 is removed and Item2 is
        /// appended at the end, so the tag's position is not kept.
        /// </summary>
        private void OnRaiseTagChanged(object sender, EventArgs<Tuple<string, string>> args)
        {
            _model.Tags.Remove(args.Parameter.Item1);

            _model.Tags.Add(args.Parameter.Item2);
        }

        private void OnRaiseUpdatesVolumeChanged(object sender, EventArgs<uint> args)
        {
            _model.UpdatesVolume = args.Parameter;
        }

        private void OnRaiseCoverChanged(object sender, EventArgs<Bitmap> args)
        {
            _model.Cover = args.Parameter;
        }

        private void OnRaiseSimilarArtistTracksStepChanged(object sender, EventArgs<uint> args)
        {
            _model.SimilarArtistTracksStep = args.Parameter;
        }

        private void OnRaiseNotesChanged(object sender, EventArgs<string> args)
        {
            _model.Notes = args.Parameter;
        }
        #endregion

        #region Обработка принятия и закрытия окна

        /// <summary>
        /// Принимает все изменения сделанные пользователем.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="args">Окружение.</param>
        private void OnRaiseAllCommited(object sender, EventArgs args)
        {
            // Logged before the copy below, so each "was" value is still the model's old value;
            // the same text goes to Info in Russian and to Debug in English.
            _logger.InfoFormat("Настройки плелиста были изменены: Имя {0} (было {1}), Примечения {2} (было {3}), Совпадение исполнителей {4} (было {5}), Объем обновлений {6} (было {7}), Тэги {8} (было {9}), Период обновлений {10} (было {11}), Copyright {12}, Перемешать {13}, Видео {14}, Публичный {15}, Стриминг {16}", _view.PlaylistName, _model.Name, _view.Notes, _model.Notes, _view.SimilarArtistTracksStep, _model.SimilarArtistTracksStep, _view.UpdatesVolume, _model.UpdatesVolume, string.Join(";", _view.Tags), string.Join(";", _model.Tags), _view.UpdatePeriod, _model.UpdatePeriod, _view.CopyrightType.Value, _view.Shuffle, _view.Video, _view.Public, _view.Shared);
            _logger.DebugFormat("Changed playlist settings: Name {0} (was {1}), Notes {2} (was {3}), SimilarArtistTracksStep {4} (was {5}), UpdatesVolume {6} (was {7}), Tags {8} (was {9}), UpdatePeriod {10} (was {11}), Copyright {12}, Shuffle {13}, Video {14}, Public {15}, Shared {16}", _view.PlaylistName, _model.Name, _view.Notes, _model.Notes, _view.SimilarArtistTracksStep, _model.SimilarArtistTracksStep, _view.UpdatesVolume, _model.UpdatesVolume, string.Join(";", _view.Tags), string.Join(";", _model.Tags), _view.UpdatePeriod, _model.UpdatePeriod, _view.CopyrightType.Value, _view.Shuffle, _view.Video, _view.Public, _view.Shared);
            
            _model.Name = _view.PlaylistName;
            _model.Shuffle = _view.Shuffle;
            _model.Video = _view.Video;
            _model.Public = _view.Public;
            _model.Shared = _view.Shared;
            _model.Notes = _view.Notes;
            _model.SimilarArtistTracksStep = _view.SimilarArtistTracksStep;
            _model.Cover = _view.Cover;
            _model.UpdatesVolume = _view.UpdatesVolume;
            _model.Tags = _view.Tags;
            _model.UpdatePeriod = _view.UpdatePeriod;
            _model.CopyrightTypeId = _view.CopyrightType.Key;
            // A view with no client selected clears the binding.
            _model.ClientId = _view.Client.HasValue ? _view.Client.Value.Key : (Guid?)null;

            // Writes to the database and flags the bundle's playlists for update; with no database
            // nothing is stored, but the model still holds the new values.
            _model.Save();
        }

        /// <summary>
        /// Закрывает дилог.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="args">Окружение.</param>
        private void OnRaiseViewClosed(object sender, EventArgs args)
        {
            // Only closes the view; changes not committed are neither saved nor copied to the
            // model.
            _view.CloseView();
        }

        /// <summary>
        /// Отменяет все изменения сделанные пользователем.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="args">Окружение.</param>
        private void OnRaiseAllCancelled(object sender, EventArgs args)
        {
            // Discards view edits by copying the model back; cancel leaves the model itself
            // unchanged.
            RefreshView();
        }



        #endregion

        

        #region Обновление свойств представления

        private void RefreshView()
        {
            _view.PlaylistName = _model.Name;
            _view.Shuffle = _model.Shuffle;
            _view.Video = _model.Video;
            _view.Public = _model.Public;
            _view.Shared = _model.Shared;
            _view.Notes = _model.Notes;
            _view.Cover = _model.Cover;
            _view.SimilarArtistTracksStep = _model.SimilarArtistTracksStep;
            _view.Tags = _model.Tags;
            _view.UpdatePeriod = _model.UpdatePeriod;
            _view.UpdatesVolume = _model.UpdatesVolume;
            _view.CopyrightType = new KeyValuePair<Guid, string>(_model.CopyrightTypeId, string.Empty);
        }

        #endregion
    }
}
