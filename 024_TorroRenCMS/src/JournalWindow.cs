// ReSharper disable once CheckNamespace
// ReSharper disable InconsistentlySynchronizedField
namespace TorroRen.CMS {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using DbLayer.DTO;
    using Gdk;
    using Gtk;
    using CMSMySQLLayer.Logging;

    public partial class JournalWindow : Gtk.Window {
        /// <summary>
        /// Display format for the interval entries. GoToPage formats row dates with the same
        /// pattern written inline.
        /// </summary>
        private readonly string _dateTimeFormat = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// The default interval runs from midnight today to the moment the window is built. Both
        /// bounds are local times and are converted to UTC only when querying.
        /// </summary>
        private DateTime _startDateTime = DateTime.Today;
        private DateTime _endDateTime = DateTime.Now;
        /// <summary>
        /// Null until Apply is first pressed. It then holds the page size, the total count and the
        /// current page for the pagination controls.
        /// </summary>
        private PageInfo _pageInfo;
        private Menu _rmbMenu;
        private Gtk.UIManager UIManager;
        private Gtk.Alignment alignment;
        private Gtk.VBox vbox;
        private Gtk.Frame FrameSettings;
        private Gtk.Alignment FrameAlignment;
        private Gtk.VBox FrameVbox;
        private Gtk.Label SouceLabel;
        private Gtk.ComboBox SourceCombobox;
        private Gtk.HBox hbox;
        private Gtk.Label StartDateLabel;
        private Gtk.Entry StartDateEntry;
        private Gtk.Button StartDateButton;
        private Gtk.Label EndDateLabel;
        private Gtk.Entry EndDateEntry;
        private Gtk.Button EndDateButton;
        private Gtk.HBox PageSizeHbox;
        private Gtk.Label PageSizeLabel;
        private Gtk.SpinButton PageSizeSpinButton;
        private Gtk.HButtonBox hbuttonbox;
        private Gtk.Button ApplyButton;
        private Gtk.Label FrameLabel;
        private Gtk.ScrolledWindow scrolledwindow;
        private Gtk.TreeView TreeView;
        private Gtk.Alignment PaginationAlignment;
        private Gtk.HBox PaginationHbox;
        private Gtk.Button PreviousButton;
        private Gtk.Label PageLabel;
        private Gtk.SpinButton SpinButton;
        private Gtk.Label FromLabel;
        private Gtk.Label PageNumberLabel;
        private Gtk.Button NextButton;
        
        /// <summary>
        /// Build must run first, because the helper methods and the entry texts below use the
        /// widgets it creates. Pagination stays insensitive until Apply computes at least one page.
        /// </summary>
        public JournalWindow() : base(Gtk.WindowType.Toplevel) {
            this.Build();
            BuildSourceCombobox();
            RenderTreeView();
            CreateRmbMenu();

            this.StartDateEntry.Text = this._startDateTime.ToString(this._dateTimeFormat);
            this.EndDateEntry.Text = this._endDateTime.ToString(this._dateTimeFormat);
            
            this.PaginationHbox.Sensitive = false;
            this.ApplyButton.GrabFocus();
        }

        /// <summary>
        /// Формирует выбор источников записей 
        /// </summary>
        private void BuildSourceCombobox() {
            var strRenderer = new CellRendererText();
            this.SourceCombobox.PackStart(strRenderer, false);
            // Column 0 holds the Russian caption shown in the list, column 1 the enum value.
            this.SourceCombobox.AddAttribute(strRenderer, "text", 0); 
            // Row 0, "all sources", stores null as its enum value, which TryGetEventSourceId reads
            // as no filter. Enum members without a Description are skipped, so only described
            // sources can be chosen.
            var cmsSourceType = typeof (CmsEventSource);
            var store = new ListStore(typeof (string), cmsSourceType);            
            store.AppendValues("Все", null);
            foreach (CmsEventSource cmsEventSource in Enum.GetValues(cmsSourceType)) {
                string cmsEventSourceName = GetDescription(cmsEventSource);
                if (cmsEventSourceName != null)
                    store.AppendValues(cmsEventSourceName, cmsEventSource);
            }
            this.SourceCombobox.Model = store;
            // Starting on row 0 makes the first query unfiltered by source.
            this.SourceCombobox.Active = 0;
        }

        /// <summary>
        /// Формирует таблицу для вывожа записей
        /// </summary>
        private void RenderTreeView() {
            var tvcColumnClient = new TreeViewColumn { Title = "Клиент" };
            var tvcCellClient = new CellRendererText();
            tvcColumnClient.PackStart(tvcCellClient, true);

            var tvcColumnLogin = new TreeViewColumn { Title = "Логин" };
            var tvcCellLogin = new CellRendererText();
            tvcColumnLogin.PackStart(tvcCellLogin, true);

            var tvcColumnEventSourceId = new TreeViewColumn { Title = "Источник" };
            var tvcCellSourceId = new CellRendererText();
            tvcColumnEventSourceId.PackStart(tvcCellSourceId, true);

            var tvcColumnDate = new TreeViewColumn { Title = "Дата" };
            var tvcCellDate = new CellRendererText();
            tvcColumnDate.PackStart(tvcCellDate, true);

            var tvcColumnMessage = new TreeViewColumn { Title = "Сообщение" };
            var tvcCellMessage = new CellRendererText();
            tvcColumnMessage.PackStart(tvcCellMessage, true);
            
            TreeView.AppendColumn(tvcColumnClient);
            TreeView.AppendColumn(tvcColumnLogin);
            TreeView.AppendColumn(tvcColumnEventSourceId);
            TreeView.AppendColumn(tvcColumnDate);
            TreeView.AppendColumn(tvcColumnMessage);

            // Cell bindings follow the five string columns of the store built in GoToPage: client,
            // login, source, date and message.
            tvcColumnClient.AddAttribute(tvcCellClient, "text", 0);
            tvcColumnLogin.AddAttribute(tvcCellLogin, "text", 1);
            tvcColumnEventSourceId.AddAttribute(tvcCellSourceId, "text", 2);
            tvcColumnDate.AddAttribute(tvcCellDate, "text", 3);
            tvcColumnMessage.AddAttribute(tvcCellMessage, "text", 4);

            // Multiple selection lets the context menu copy several rows at once.
            TreeView.Selection.Mode = SelectionMode.Multiple;           
        }

        #region RightMouseButton menu

        private void CreateRmbMenu() {
            this._rmbMenu = new Menu();
            MenuItem selectAll = new MenuItem("Выделить всё");
            MenuItem copyText = new MenuItem("Копировать");

            selectAll.Activated += (sender, e) => SelectAll();
            copyText.Activated += (sender, e) => CopyTextToClipboard();
            this._rmbMenu.Add(selectAll);
            this._rmbMenu.Add(copyText);
        }

        private void SelectAll() {
            this.TreeView.Selection.SelectAll();
        }

        private void CopyTextToClipboard() {
            // Uses the CLIPBOARD selection, the one that Ctrl+V pastes from, not PRIMARY.
            var clipboard = Clipboard.Get(Atom.Intern("CLIPBOARD", false));
            var strBuilder = new StringBuilder();
            var rows = this.TreeView.Selection.GetSelectedRows(out TreeModel treeModel);
            // With nothing selected, the method returns and the clipboard keeps its previous
            // contents.
            if (rows.Length < 1)
                return;
            // Each selected row becomes one line: five labelled fields separated by "| " and ended
            // with CRLF.
            foreach (TreePath path in rows) {
                treeModel.GetIter(out TreeIter iter, path);
                strBuilder.AppendFormat("Клиент - {0}| ", (string)treeModel.GetValue(iter, 0));
                strBuilder.AppendFormat("Логин - {0}| ", (string)treeModel.GetValue(iter, 1));
                strBuilder.AppendFormat("Источник - {0}| ", (string)treeModel.GetValue(iter, 2));
                strBuilder.AppendFormat("Дата - {0}| ", (string)treeModel.GetValue(iter, 3));
                strBuilder.AppendFormat("Сообщение - {0}\r\n", (string)treeModel.GetValue(iter, 4));
            }
            clipboard.Text = strBuilder.ToString();
        }
        #endregion

        #region PROTECTED

        /// <summary>
        /// Открывает окно выбора даты и времени начала интервала записей
        /// </summary>
        protected void OnStartDateButtonClicked(object sender, EventArgs e) {
            // Each click opens a fresh picker. Its handler below checks the interval and then
            // destroys the picker itself, because DateTimeWindow does not close on selection.
            DateTimeWindow dw = new DateTimeWindow {
                DateTime = _startDateTime,
                WindowPosition = WindowPosition.Mouse
            };
            dw.Show();
            dw.OnDateTimeSelected += (o, eA) => {
                var dateTime = ((DateTimeWindow) o).DateTime;
                // The start must stay strictly before the current end; otherwise the choice is
                // dropped and the picker still closes. Example: with the end at 12:00, picking
                // 12:00 or later leaves the start unchanged.
                if (dateTime < this._endDateTime) {
                    this._startDateTime = dateTime;
                    this.StartDateEntry.Text = this._startDateTime.ToString(this._dateTimeFormat);
                }
                ((DateTimeWindow) o).Destroy();
            };
        }

        /// <summary>
        /// Открывает окно выбора даты и времени конца интервала записей
        /// </summary>
        protected void OnEndDateButtonClicked(object sender, EventArgs e) {
            DateTimeWindow dw = new DateTimeWindow {
                DateTime = this._endDateTime,
                WindowPosition = WindowPosition.Mouse
            };
            dw.Show();
            dw.OnDateTimeSelected += (o, eA) => {
                var dateTime = ((DateTimeWindow) o).DateTime;
                // Mirror rule for the end: it must be strictly after the current start, or nothing
                // changes.
                if (dateTime > this._startDateTime) {
                    this._endDateTime = dateTime;
                    this.EndDateEntry.Text = this._endDateTime.ToString(this._dateTimeFormat);
                }
                ((DateTimeWindow) o).Destroy();
            };
        }

        /// <summary>
        /// Формирует объект для управления таблицей
        /// </summary>
        protected void OnApplyButtonClicked(object sender, EventArgs e) {
            // кол-во записей, установиться автоматически в св-во TotalItems
            var t = this.GetCountUserEventLogs();
            // The count query runs first so that PageInfo can derive the page total; the table is
            // then filled with page 1. Example: 45 records with a page size of 20 give 3 pages.
            var size = this.PageSizeSpinButton.ValueAsInt;
            this._pageInfo = new PageInfo(size, t);

            this.PageNumberLabel.Text = this._pageInfo.TotalPages.ToString();
            // The spin button's bounds are set before its value, so the value 1 fits within
            // 1..TotalPages.
            if (this._pageInfo.TotalPages > 0) {
                this.PaginationHbox.Sensitive = true;
                this.SpinButton.Adjustment.Lower = 1;
                this.SpinButton.Adjustment.Upper = this._pageInfo.TotalPages;
                this.SpinButton.Value = 1;
                this.GoToPage(1);
            } else {
                // With no records, the spin button shows 0 and the table gets one placeholder row
                // with the message in the last column. GoToPage returns early while TotalPages is
                // 0.
                this.SpinButton.Adjustment.Lower = 0;
                this.SpinButton.Value = 0;
                this.PaginationHbox.Sensitive = false;
                var store = new ListStore(typeof(string), typeof(string),
                    typeof(string), typeof(string), typeof(string));
                store.AppendValues(null, null, null, null, "Нет записей");
                this.TreeView.Model = store;
            }
        }

        protected void OnPreviousButtonClicked(object sender, EventArgs e) {
            // Does not load a page itself; it only moves the spin button, and
            // OnSpinButtonValueChanged turns a new value into GoToPage. The spin button's range
            // keeps the value between its bounds.
            this.SpinButton.Value = this._pageInfo.PageNumber - 1;
        }

        protected void OnNextButtonClicked(object sender, EventArgs e) {
            this.SpinButton.Value = this._pageInfo.PageNumber + 1;
        }

        protected void OnSpinButtonValueChanged(object sender, EventArgs e) {
            this.GoToPage(this.SpinButton.ValueAsInt);
        }

        /// <summary>
        /// ConnectBefore runs this ahead of the tree view's own handling. Setting RetVal to true
        /// stops that handling, so a right click (button 3) opens the menu without changing the
        /// selection.
        /// </summary>
        [GLib.ConnectBefore]
        protected void OnTreeViewButtonPressEvent(object o, ButtonPressEventArgs args) {
            // проверяем, что была нажата RMB
            if (args.Event.Button == 3) {
                this._rmbMenu.Popup();
                this._rmbMenu.ShowAll();
                args.RetVal = true;
            }
            
        } 
        #endregion

        #region PRIVATE

        /// <summary>
        /// Переходит на указанный номер страницы,
        /// заполняет таблицу записями
        /// </summary>
        /// <param name="pageNumber">Номер страницы</param>
        private void GoToPage(int pageNumber) {
            // Guards the zero-page state that Apply sets up, where the spin value is 0.
            if (this._pageInfo.TotalPages == 0)
                return;
            // обновляем номер текущей страницы
            this._pageInfo.PageNumber = pageNumber;
            //включаем/выключаем кнопки
            this.PreviousButton.Sensitive = this._pageInfo.PageNumber > 1;
            this.NextButton.Sensitive = this._pageInfo.PageNumber < this._pageInfo.TotalPages;

            // получаем записи для вывода
            var offset = (pageNumber - 1) * this._pageInfo.PageSize;
            // Example: page 3 with a page size of 20 gives offset 40 and limit 20, which are
            // records 41 to 60.
            var limit = this._pageInfo.PageSize;
            var userEventLogs = this.GetUserEventLogs(offset, limit);

            // A new store replaces the model on every page change instead of the old one being
            // cleared.
            var store = new ListStore(typeof(string), typeof(string),
                typeof(string), typeof(string), typeof(string));
            foreach (var log in userEventLogs) {
                string clientName = log.ClientName;
                string login = log.UserAccountLogin;
                // The source id is cast back to the enum to read its Description. A source without
                // a description yields null and leaves the cell empty.
                string source = GetDescription((CmsEventSource) log.EventSourceId);
                // Records are stored in UTC and shown in local time, matching the local-time
                // interval entries.
                DateTime date = log.CreatedTimeUtc.ToLocalTime();
                string message = log.Message;
                store.AppendValues(clientName, login, source, date.ToString("dd.MM.yyyy HH:mm:ss"), message);
            }
            this.TreeView.Model = store;
        }

        /// <summary>
        /// Возвращает кол-во записей
        /// </summary>
        private long GetCountUserEventLogs() {
            // Interval bounds are sent to the database in UTC. Values picked in DateTimeWindow
            // have Unspecified kind, which ToUniversalTime treats as local time.
            var fromDateTime = this._startDateTime.ToUniversalTime();
            var toDateTime = this._endDateTime.ToUniversalTime();
            // A chosen source adds its id to the query; the "all" row falls through to the
            // unfiltered overload.
            if (this.TryGetEventSourceId(out int eventSourceId)) {
                return AppCMS.Db.UserEventLogs.GetCountUserEventLogs(eventSourceId, fromDateTime, toDateTime);
            } 
            return AppCMS.Db.UserEventLogs.GetCountUserEventLogs(fromDateTime, toDateTime);
        }

        /// <summary>
        /// Выбирает записи OFFSET + LIMIT и возвращает IEnumerable
        /// </summary>
        /// <param name="offset">Начало выборки</param>
        /// <param name="limit">Кол-во записей</param>
        private IEnumerable<UserEventLog> GetUserEventLogs(int offset, int limit) {
            var fromDateTime = this._startDateTime.ToUniversalTime();
            var toDateTime = this._endDateTime.ToUniversalTime(); 
            // Uses the same source branching as the count query, so the page contents agree with
            // the page total computed from it.
            if (this.TryGetEventSourceId(out int eventSourceId)) {
                return AppCMS.Db.UserEventLogs.GetUserEventLogs(eventSourceId, fromDateTime, toDateTime, offset, limit);
            }
            return AppCMS.Db.UserEventLogs.GetUserEventLogs(fromDateTime, toDateTime, offset, limit);
        }

        /// <summary>
        /// Получить id выбранного источника записи
        /// </summary>
        /// <param name="eventSourceId">id источника записи</param>
        private bool TryGetEventSourceId(out int eventSourceId) {
            // -1 is only a placeholder; callers use the id only when the method returns true.
            eventSourceId = -1;
            if (this.SourceCombobox.GetActiveIter(out TreeIter iter)) {
                // Column 1 holds the enum value. It is null for the "all" row, and having no
                // active row also returns false.
                var value = this.SourceCombobox.Model.GetValue(iter, 1);
                if (value != null) {
                    var cmsEventSource = (CmsEventSource)value;
                    eventSourceId = (int)cmsEventSource;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получить описание записи по ee типу
        /// </summary>
        /// <param name="cmsEventSource">Тип записи</param>
        private static string GetDescription(CmsEventSource cmsEventSource)
        {
            var type = typeof (CmsEventSource);
            // Looks up the enum field by member name and returns its Description, or null when the
            // member has none.
            var memInfo = type.GetField(Enum.GetName(type, cmsEventSource));
            var descriptionAttribute = (System.ComponentModel.DescriptionAttribute)memInfo.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), true).FirstOrDefault();
            return descriptionAttribute?.Description;
        }
        #endregion
    }
}
