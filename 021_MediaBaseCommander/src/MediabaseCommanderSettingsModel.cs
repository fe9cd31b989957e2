/*
 * Holds the column list the settings window edits, with a comma-separated string form for display
 * or storage. Both constructors make sure `Columns` is set: a null list passed in is replaced by
 * the default set from `ColumnsCreator`.
 */
using System.Collections.Generic;
using ColumnDataCore;
using Westwind.Utilities;

namespace MediaBaseCommander
{
	public class MediabaseCommanderSettingsModel
	{
		private static readonly string[] DefaultColumns =
		{
			"Выбран", "Название", "Исполнитель", "Альбом", "Дата операции", "BPM", "Композитор", "Загружен",
			"Длительность", "Имя исходного файла", "Источник файла", "Жанр", "ID", "Лицензия", "КС", "Настроение",
			"Ремиксер", "Теги", "Скорость", "Тип вокала", "Год", "Тональность", "Язвк"
		};

		public List<ColumnData> Columns { get; set; }

		public override string ToString()
		{
			// Serializes this object's public members into one comma-separated string.
			return StringSerializer.SerializeObject(this, ",");
		}

		public MediabaseCommanderSettingsModel(List<ColumnData> columns)
		{
			// Passing null gives the default column set rather than a null list.
			Columns = columns ?? ColumnsCreator.CreateColumns();
		}

		public MediabaseCommanderSettingsModel()
		{
			Columns = ColumnsCreator.CreateColumns(); 
		}
	}
}
