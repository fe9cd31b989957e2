/*
 * Exports statistics for every player to a CSV file the user picks, from a widget with a language
 * choice and a save button. The language buttons only set the field delimiter: a comma for
 * English, a semicolon for Russian. The file is written on a background thread while the GTK main
 * loop keeps running behind a wait window. Any exception from the write is rethrown on the UI
 * thread after the wait window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Gtk;

namespace TorroRen.CMS
{
    [global::System.ComponentModel.ToolboxItem(true)]
    public class PlayerStatWidget : Bin
    {
        private VBox vbox2;
        private HBox hbox1;
        private RadioButton RussianVersionButton;
        private RadioButton EnglishVersionButton;
        private Button StateSaveButton;

	    /// <summary>
	    /// Folder of the last accepted save, used as the chooser's starting folder next time; empty
	    /// until the first save.
	    /// </summary>
	    private string lastFolder = String.Empty;
		
	    public PlayerStatWidget()
        {
            Build();
        }

        protected void OnStateSaveButtonClicked(object sender, EventArgs e)
        {
            var stockSave = Stock.SaveAs;            

            // Wraps SaveStat so a failure comes back as the return value instead of escaping on
            // the worker thread.
            Func<string, string, Exception> savingTask = (filename, delimiter) =>
            {
                try
                {
                    SaveStat(filename, delimiter);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            };

            var fileChooser = new FileChooserDialog("",
                                                    "Выгрузить статистику по плееру в CSV-файл",
                                                    null,
                                                    FileChooserAction.Save,
                                                    Stock.Cancel, ResponseType.Cancel,
                                                    stockSave, ResponseType.Accept);

            // The default name stamps the current time with a two-digit year and 12-hour hh, so
            // exports at 09:00 and 21:00 get the same hour digits 09.
            fileChooser.CurrentName = string.Format("players{0}.csv", DateTime.Now.ToString("yyMMddhhmmss"));
            fileChooser.SetCurrentFolder(lastFolder);
            var response = (ResponseType)fileChooser.Run();

            if (response == ResponseType.Accept)
            {
                lastFolder = fileChooser.CurrentFolder;
				
                var wait = new WaitWindow(false);
                wait.Message = "Выгрузка статистики по плеерам..."; 
                wait.ShowAll();

                // Delegate BeginInvoke runs the save on a thread-pool thread; the delimiter comes
                // from the language choice.
                var saveTask = savingTask.BeginInvoke(fileChooser.Filename, EnglishVersionButton.Active ? "," : ";", null, null);
                fileChooser.Destroy();
	
                // This busy loop processes pending GTK events so the wait window is drawn and the
                // interface responds until the save finishes.
                while (!saveTask.IsCompleted)
                {
                    while (Gtk.Application.EventsPending())
                        Gtk.Application.RunIteration();
                }

                // EndInvoke returns the caught exception or null, and the wait window is destroyed
                // before any rethrow.
                var exinfo = savingTask.EndInvoke(saveTask);

                wait.Destroy();

                if(exinfo !=null)
                    throw exinfo;
            }
            else
            {
                fileChooser.Destroy();
            }
        }
        
        /// <summary>
        /// Overwrites the file in UTF-8 with a header and one row per player sorted by name. Names
        /// are quoted with inner quotes doubled, so Bob "X" is written as "Bob ""X"""; the
        /// Registered and LastSeen dates use the general G format of the current culture.
        /// </summary>
        private void SaveStat(string filename, string delimiter)
        {
            using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                writer.WriteLine("Название плеера{0}Зарегиcтрирован{0}Последнее подключение", delimiter);            	
            	
	            var players = AppCMS.Db.Players.GetAllPlayersStats().ToList().OrderBy(player => player.Name).ToList();
	            foreach (var player in players)            
	                writer.WriteLine("\"{1}\"{0}{2}{0}{3}",  delimiter, player.Name.Replace("\"", "\"\""), player.Registered.ToString("G"),  player.LastSeen.ToString("G"));	            
	        }
        }

        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer.Attach(this);
            Name = "TorroRen.CMS.PlayerStatWidget";

            vbox2 = new VBox { Name = "vbox2", Spacing = 6 };
            hbox1 = new HBox { Name = "hbox1", Spacing = 6 };

            RussianVersionButton = new RadioButton(Mono.Unix.Catalog.GetString("Русская версия"))
            {
                CanFocus = true,
                Name = "RussianVersionButton",
                DrawIndicator = true,
                UseUnderline = true
            };
            // An empty SList starts a new radio group. English joins it below, so only one of the
            // two buttons can be active.
            RussianVersionButton.Group = new GLib.SList(IntPtr.Zero);
            hbox1.Add(RussianVersionButton);
            var russianChild = (Box.BoxChild)hbox1[RussianVersionButton];
            russianChild.Position = 0;

            EnglishVersionButton = new RadioButton(Mono.Unix.Catalog.GetString("English version"))
            {
                CanFocus = true,
                Name = "EnglishVersionButton",
                DrawIndicator = true,
                UseUnderline = true
            };
            EnglishVersionButton.Group = RussianVersionButton.Group;
            hbox1.Add(EnglishVersionButton);
            var englishChild = (Box.BoxChild)hbox1[EnglishVersionButton];
            englishChild.Position = 1;

            vbox2.Add(hbox1);
            var optionsChild = (Box.BoxChild)vbox2[hbox1];
            optionsChild.Position = 0;
            // With Expand and Fill off, the option row and the save button keep their natural
            // height.
            optionsChild.Expand = false;
            optionsChild.Fill = false;

            StateSaveButton = new Button
            {
                CanFocus = true,
                Name = "StateSaveButton",
                UseStock = true,
                UseUnderline = true,
                Label = "gtk-save-as"
            };
            vbox2.Add(StateSaveButton);
            var saveChild = (Box.BoxChild)vbox2[StateSaveButton];
            saveChild.Position = 1;
            saveChild.Expand = false;
            saveChild.Fill = false;

            // Child.ShowAll makes the contents visible, while the widget itself stays hidden until
            // its container shows it.
            Add(vbox2);
            if (Child != null)
                Child.ShowAll();
            Hide();

            StateSaveButton.Clicked += OnStateSaveButtonClicked;
        }
    }
}
