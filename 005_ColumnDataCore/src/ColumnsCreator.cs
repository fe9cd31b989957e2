/*
 * Builds column descriptions from display names, taking each internal name from the private
 * enumeration member at the same position. The parameterless overload uses 23 built-in display
 * names, one for each of the 23 members.
 */
using System.Collections.Generic;
using System.Linq;

namespace ColumnDataCore
{
    public static class ColumnsCreator
    {
        private static readonly string[] DefaultColumnNames =
            new string[] {"Выбран", "Название", "Исполнитель", "Альбом", "Добавлен/Удалён", "BPM", "Композитор", "Загружен", "Длительность", "Имя исходного файла", "Источник файла", "Жанр", "ID", "Лицензия", "КС", "Настроение", "Ремиксер", "Теги", "Скорость", "Тип вокала", "Год", "Тональность", "Язык"};

        public static List<ColumnData> CreateColumns(IList<string> columnNames)
        {
            // Index 1 gives Name "Title". An index past the last member has no member name, so
            // ToString yields the number itself, such as "23".
            return columnNames.Select((t, i) => new ColumnData
                {
                    DisplayName = t,
                    Ignored = false,
                    Index = i,
                    Name = ((DefaultTrackInfoFields) i).ToString()
                }).ToList();
        }

        public static List<ColumnData> CreateColumns()
        {
            return CreateColumns(DefaultColumnNames);
        }

        /// <summary>
        /// Member order sets the internal names, so it must match the display name order.
        /// </summary>
        private enum DefaultTrackInfoFields
        {
            Checked,
            Title, Artist, Album, ActionDate, BeatsPerMinute,
            Compositor, DateAdded, Duration, FileName,
            FileSource, Genre, Id, License,
            Md5, Mood, Remixer, Tags,
            Tempo, TypeOfVocal, Year, Tonality, Language
        }
    }
}
