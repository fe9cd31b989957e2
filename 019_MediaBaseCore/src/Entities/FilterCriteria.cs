/*
 * Holds a set of track search filters (text fields, year, tempo and date bounds, paging and a
 * video flag) that can be reset, checked for emptiness, copied from another instance, and compared
 * by value. The constructor calls SetEmpty, so a new instance starts in the state that IsEmpty
 * reports as empty. Update copies every filter and paging value, so after it this.Equals(other)
 * holds. Equals and GetHashCode cover the same 23 values, so equal criteria hash alike. Because
 * every property is mutable, an instance stored as a dictionary key or set member must not be
 * changed while stored.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Telvevio.Core;

namespace MediaBase.Core.Entities
{
	/// <summary>
	/// Критерий фильтрации
	/// </summary>
	[DataContract]
	[TypeConverter(typeof(CustomTypeToJsonConverter))]
	public sealed class FilterCriteria : NotificationObject
	{
		/// <summary>
		/// Количество элементов по умолчанию
		/// </summary>
		public const int DefaultCount = 100;

		#region Private fields

		/// <summary>
		/// Backing fields for the properties whose setters go through SetValue; the private Equals
		/// reads these fields directly rather than the properties.
		/// </summary>
		private string _title;
		private string _artist;
		private string _compositor;
		private string _remixer;
		private string _album;
		private string _recordLabel;
		/// <summary>
		/// A null in a Begin/End pair leaves that bound unset; SetEmpty writes null here and
		/// IsEmpty requires null.
		/// </summary>
		private int? _beginYear;
		private int? _endYear;
		private string _genre;
		private string _mood;
		private string _tempo;
		private string _license;
		private string _typeOfVocal;
		private string _fileSource;
		private int? _beginBeatsPerMinute;
		private int? _endBeatsPerMinute;
		private string _tag;
		/// <summary>
		/// Only a lower bound for the add date exists; there is no matching end-date field.
		/// </summary>
		private DateTime? _beginAddDate;
		private string _tonality;
		private string _language;
		#endregion // Private fields

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public FilterCriteria()
		{
			// Without this call, strings would start as null and Count as 0, so a fresh instance
			// would fail IsEmpty because Count would not equal DefaultCount.
			SetEmpty();
		}
		#endregion // Constructor

		#region Public properties

		/// <summary>
		/// Название трека
		/// </summary>
		[DataMember]
		public string Title
		{
			get { return _title; }
			// Each setter passes the property name as a literal string to the base SetValue, so
			// renaming a property means changing this string too.
			set { SetValue(value, ref _title, "Title"); }
		}


		/// <summary>
		/// Исполнитель
		/// </summary>
		[DataMember]
		public string Artist
		{
			get { return _artist; }
			set { SetValue(value, ref _artist, "Artist"); }
		}


		/// <summary>
		/// Композитор
		/// </summary>
		[DataMember]
		public string Compositor
		{
			get { return _compositor; }
			set { SetValue(value, ref _compositor, "Compositor"); }
		}


		/// <summary>
		/// Ремиксер
		/// </summary>
		[DataMember]
		public string Remixer
		{
			get { return _remixer; }
			set { SetValue(value, ref _remixer, "Remixer"); }
		}


		/// <summary>
		/// Название альбома
		/// </summary>
		[DataMember]
		public string Album
		{
			get { return _album; }
			set { SetValue(value, ref _album, "Album"); }
		}


		/// <summary>
		/// Выпустившая студия
		/// </summary>
		[DataMember]
		public string RecordLabel
		{
			get { return _recordLabel; }
			set { SetValue(value, ref _recordLabel, "RecordLabel"); }
		}


		/// <summary>
		/// Минимальный год выпуска иди null
		/// </summary>
		[DataMember]
		public int? BeginYear
		{
			get { return _beginYear; }
			set { SetValue(value, ref _beginYear, "BeginYear"); }
		}


		/// <summary>
		/// Год выпуска или null
		/// </summary>
		[DataMember]
		public int? EndYear
		{
			get { return _endYear; }
			set { SetValue(value, ref _endYear, "EndYear"); }
		}


		/// <summary>
		/// Жанр
		/// </summary>
		[DataMember]
		public string Genre
		{
			get { return _genre; }
			set { SetValue(value, ref _genre, "Genre"); }
		}


		/// <summary>
		/// Настроение
		/// </summary>
		[DataMember]
		public string Mood
		{
			get { return _mood; }
			set { SetValue(value, ref _mood, "Mood"); }
		}


		/// <summary>
		/// Номер или название темпа
		/// </summary>
		[DataMember]
		public string Tempo
		{
			get { return _tempo; }
			set { SetValue(value, ref _tempo, "Tempo"); }
		}


		/// <summary>
		/// Допустимая лицензия
		/// </summary>
		[DataMember]
		public string License
		{
			get { return _license; }
			set { SetValue(value, ref _license, "License"); }
		}


		/// <summary>
		/// Тональность
		/// </summary>
		[DataMember]
		public string Tonality
		{
			get { return _tonality; }
			set { SetValue(value, ref _tonality, "Tonality"); }
		}

		/// <summary>
		/// Язык
		/// </summary>
		[DataMember]
		public string Language
		{
			get { return _language; }
			set { SetValue(value, ref _language, "Language"); }
		}


		/// <summary>
		/// Тип вокала
		/// </summary>
		[DataMember]
		public string TypeOfVocal
		{
			get { return _typeOfVocal; }
			set { SetValue(value, ref _typeOfVocal, "TypeOfVocal"); }
		}


		/// <summary>
		/// Источник файла (Boss_Music, Sound image)
		/// </summary>
		[DataMember]
		public string FileSource
		{
			get { return _fileSource; }
			set { SetValue(value, ref _fileSource, "FileSource"); }
		}


		/// <summary>
		/// Минимальное количество ударов в минуту
		/// </summary>
		[DataMember]
		public int? BeginBeatsPerMinute
		{
			get { return _beginBeatsPerMinute; }
			set { SetValue(value, ref _beginBeatsPerMinute, "BeginBeatsPerMinute"); }
		}


		/// <summary>
		/// Максимальное количество ударов в минуту
		/// </summary>
		[DataMember]
		public int? EndBeatsPerMinute
		{
			get { return _endBeatsPerMinute; }
			set { SetValue(value, ref _endBeatsPerMinute, "EndBeatsPerMinute"); }
		}


		/// <summary>
		/// Тэг
		/// </summary>
		[DataMember]
		public string Tag
		{
			get { return _tag; }
			set { SetValue(value, ref _tag, "Tag"); }
		}


		/// <summary>
		/// Дата добавления
		/// </summary>
		[DataMember]
		public DateTime? BeginAddDate
		{
			get { return _beginAddDate; }
			set { SetValue(value, ref _beginAddDate, "BeginAddDate"); }
		}

		/// <summary>
		/// Смещение
		/// </summary>
		[DataMember]
		public int Offset { get; set; }

		/// <summary>
		/// Количество элементов в результирующей выборкe
		/// </summary>
		[DataMember]
		public int Count { get; set; }

		/// <summary>
		/// Значение, равное true, если задано IsVideo = true.
		/// </summary>
		[DataMember]
		public bool IsVideo { get; set; }
		#endregion // Public properties

		#region Public methods

		/// <summary>
		/// Сбросить фильтр
		/// </summary>
		public void SetEmpty()
		{
			// Strings are reset to empty rather than null; IsEmpty treats both alike, but Equals
			// does not, so a criterion with Title null is not equal to a freshly reset one.
			Title = string.Empty;
			Artist = string.Empty;
			Compositor = string.Empty;
			Remixer = string.Empty;
			Album = string.Empty;
			RecordLabel = string.Empty;
			Genre = string.Empty;
			Mood = string.Empty;
			Tempo = string.Empty;
			License = string.Empty;
			Tonality = string.Empty;
			Language = string.Empty;
			TypeOfVocal = string.Empty;
			FileSource = string.Empty;
			BeginBeatsPerMinute = null;
			EndBeatsPerMinute = null;
			Tag = string.Empty;
			BeginYear = null;
			EndYear = null;
			BeginAddDate = null;
			// Offset and Count are set directly, as they have no backing fields.
			Offset = 0;
			// Count goes back to 100, the only value IsEmpty accepts.
			Count = DefaultCount;
		}

		/// <summary>
		/// Евляется ли критерий пустым
		/// </summary>
		/// <returns>Является</returns>
		public bool IsEmpty()
		{
			// Whitespace counts as unset. For example, Title "  " with every other value at its
			// reset state and Count 100 gives true. The same criterion with Count 50, Offset 10 or
			// IsVideo true gives false, because paging and the video flag take part in the check.
			if (string.IsNullOrWhiteSpace(Title) &&
				string.IsNullOrWhiteSpace(Artist) &&
				string.IsNullOrWhiteSpace(Compositor) &&
				string.IsNullOrWhiteSpace(Album) &&
				string.IsNullOrWhiteSpace(RecordLabel) &&
				string.IsNullOrWhiteSpace(Remixer) &&
				string.IsNullOrWhiteSpace(Genre) &&
				string.IsNullOrWhiteSpace(Mood) &&
				string.IsNullOrWhiteSpace(Tempo) &&
				string.IsNullOrWhiteSpace(License) &&
				string.IsNullOrWhiteSpace(Tonality) &&
				string.IsNullOrWhiteSpace(Language) &&
				string.IsNullOrWhiteSpace(TypeOfVocal) &&
				string.IsNullOrWhiteSpace(FileSource) &&
				BeginBeatsPerMinute == null &&
				EndBeatsPerMinute == null &&
				string.IsNullOrWhiteSpace(Tag) &&
				BeginYear == null &&
				EndYear == null &&
				BeginAddDate == null &&
				Offset == 0 &&
				!IsVideo &&
				Count == DefaultCount)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Обновить свойства
		/// </summary>
		/// <param name="other">Источник</param>
		public void Update(FilterCriteria other)
		{
			// The check runs before any assignment, so a null argument leaves this instance
			// unchanged.
			if (other == null)
			{
				throw new ArgumentNullException("other", "Не задан критерий фильтрации");
			}
			// Strings are shared by reference with the source, which is harmless since .NET
			// strings are immutable. The nullable and int values are copied by value.
			Title = other.Title;
			Artist = other.Artist;
			Compositor = other.Compositor;
			Album = other.Album;
			RecordLabel = other.RecordLabel;
			Remixer = other.Remixer;
			Genre = other.Genre;
			Mood = other.Mood;
			Tempo = other.Tempo;
			License = other.License;
			Tonality = other.Tonality;
			Language = other.Language;
			TypeOfVocal = other.TypeOfVocal;
			FileSource = other.FileSource;
			Tag = other.Tag;
			BeginBeatsPerMinute = other.BeginBeatsPerMinute;
			EndBeatsPerMinute = other.EndBeatsPerMinute;
			BeginYear = other.BeginYear;
			EndYear = other.EndYear;
			BeginAddDate = other.BeginAddDate;
			Offset = other.Offset;
			// IsVideo is copied here too, so this method carries it over even though SetEmpty does
			// not set it.
			IsVideo = other.IsVideo;
			Count = other.Count;
		}

		#endregion // Public methods

		#region Object class Overrides

		/// <summary>
		/// Strings compare ordinally and exactly, so null and empty, or "Rock" and "rock", differ
		/// here even though IsEmpty treats null and empty alike. Offset and Count are compared too:
		/// two criteria that differ only in paging are not equal.
		/// </summary>
		private bool Equals(FilterCriteria other)
		{
			if (string.Equals(_title, other._title) &&
				string.Equals(_artist, other._artist) &&
				string.Equals(_compositor, other._compositor) &&
				string.Equals(_remixer, other._remixer) &&
				string.Equals(_album, other._album) &&
				string.Equals(_recordLabel, other._recordLabel) &&
				string.Equals(_genre, other._genre) &&
				string.Equals(_tempo, other._tempo) &&
				string.Equals(_mood, other._mood) &&
				string.Equals(_tag, other._tag) &&
				string.Equals(_typeOfVocal, other._typeOfVocal) &&
				string.Equals(_fileSource, other._fileSource) &&
				string.Equals(_license, other._license) &&
				string.Equals(_tonality, other._tonality) &&
				string.Equals(_language, other._language) &&
				_beginBeatsPerMinute == other._beginBeatsPerMinute &&
				_endBeatsPerMinute == other._endBeatsPerMinute &&
				_beginYear == other._beginYear && _endYear == other._endYear && IsVideo == other.IsVideo &&
				Offset == other.Offset && Count == other.Count)
			{
				// DateTime equality compares ticks only, so two dates with the same moment but
				// different Kind are equal. Two nulls are also equal.
				return _beginAddDate == other.BeginAddDate;
			}
			return false;
		}

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="obj">other</param>
		/// <returns>true if equals</returns>
		public override bool Equals(object obj)
		{
			// Null is checked first so the cast below never sees it. A reference match then
			// returns true without comparing 23 values.
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The type test guards the cast. Since the class is sealed, no subclass can reach the
			// private Equals.
			return obj is FilterCriteria && Equals((FilterCriteria)obj);
		}

		/// <summary>
		/// GetHashCode
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// Each step multiplies the running hash by 397 and XORs in the next value. Null
			// strings contribute 0, and a null int? or DateTime? also hashes to 0. For example,
			// with Tag null the start is 0, and if EndBeatsPerMinute is 120 the next value is
			// 0*397 ^ 120.GetHashCode(), which is 120. Overflow from the multiplications wraps in
			// the default unchecked context.
			int hashCode = Tag != null ? Tag.GetHashCode() : 0;
			// Every value compared in Equals is mixed in here, and none are skipped. Adding a
			// filter means adding it to Equals, GetHashCode, SetEmpty, IsEmpty and Update.
			hashCode = (hashCode * 397) ^ EndBeatsPerMinute.GetHashCode();
			hashCode = (hashCode * 397) ^ BeginBeatsPerMinute.GetHashCode();
			hashCode = (hashCode * 397) ^ (TypeOfVocal != null ? TypeOfVocal.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (FileSource != null ? FileSource.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (License != null ? License.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Tonality != null ? Tonality.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Language != null ? Language.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Tempo != null ? Tempo.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Mood != null ? Mood.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Genre != null ? Genre.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ EndYear.GetHashCode();
			hashCode = (hashCode * 397) ^ BeginYear.GetHashCode();
			hashCode = (hashCode * 397) ^ (Album != null ? Album.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (RecordLabel != null ? RecordLabel.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Remixer != null ? Remixer.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Compositor != null ? Compositor.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Artist != null ? Artist.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Title != null ? Title.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ BeginAddDate.GetHashCode();
			hashCode = (hashCode * 397) ^ Offset.GetHashCode();
			hashCode = (hashCode * 397) ^ IsVideo.GetHashCode();
			hashCode = (hashCode * 397) ^ Count.GetHashCode();
			return hashCode;
		}

		/// <summary>
		///  Оператор ==
		/// </summary>
		public static bool operator ==(FilterCriteria left, FilterCriteria right)
		{
			// This resolves to the static object.Equals. It returns true when both sides are null
			// or the same reference, false when only one is null, and otherwise calls the override
			// above. Writing left == right here would call this operator again and recurse without
			// end.
			return Equals(left, right);
		}

		/// <summary>
		/// Оператор !=
		/// </summary>
		public static bool operator !=(FilterCriteria left, FilterCriteria right)
		{
			// This negates the same static comparison, so != always stays the opposite of ==.
			return !Equals(left, right);
		}
		#endregion // Overrides

	}
}
