/*
 * Carries the values a filter can be narrowed by, one array per track field, as a data contract.
 * DataContractJsonSerializer writes only members marked DataMember, under their property names, so
 * renaming a property changes the JSON member name the other side reads.
 */
using System.Runtime.Serialization;

namespace MediaBase.Core.Entities
{
	/// <summary>
	/// Значения, по которым можно уточнить фильтр: различающиеся непустые значения полей треков,
	/// удовлетворяющих критерию фильтрации.
	/// </summary>
	[DataContract]
	public class FilterData
	{
		[DataMember]
		public string[] Artists { get; set; }

		[DataMember]
		public string[] Genres { get; set; }

		[DataMember]
		public string[] Moods { get; set; }

		[DataMember]
		public string[] Tempos { get; set; }

		[DataMember]
		public string[] Albums { get; set; }

		[DataMember]
		public string[] Compositors { get; set; }

		[DataMember]
		public string[] Titles { get; set; }

		[DataMember]
		public string[] Remixers { get; set; }

		[DataMember]
		public string[] Licenses { get; set; }

		[DataMember]
		public string[] Tags { get; set; }

		[DataMember]
		public string[] TypesOfVocal { get; set; }

		[DataMember]
		public string[] FileSources { get; set; }

		[DataMember]
		public string[] Tonalities { get; set; }

		[DataMember]
		public string[] Languages { get; set; }

		/// <summary>
		/// From here on the four arrays hold numbers instead of strings, and they are written and
		/// read the same way as the text arrays.
		/// </summary>
		[DataMember]
		public int[] BeginBeatsPerMinutes { get; set; }

		[DataMember]
		public int[] EndBeatsPerMinutes { get; set; }

		[DataMember]
		public int[] BeginYears { get; set; }

		[DataMember]
		public int[] EndYears { get; set; }
	}
}
