namespace DbLayer.DTO
{
	/// <summary>
	/// Данные элемента ротаций.
	/// В том числе и копии внешних Design.
	/// </summary>
	public class DesignData
	{
		/// <summary>
		/// Always set by the constructor; the forwarding properties below read and write through
		/// it.
		/// </summary>
		public Design Design { get; set; }

		/// <summary>
		/// Имя трека для удобства работы с реестром.
		/// </summary>
		public string TrackName { get; set; }
		/// <summary>
		/// Дата и время выгрузки трека на устройства.
		/// </summary>
		public System.DateTime Added { get; set; }
		/// <summary>
		/// Дата и время удаления трека из ротации.
		/// </summary>
		public System.DateTime Removed { get; set; }

		/// <summary>
		/// Creates Design up front so the forwarding properties never hit a null Design on a fresh
		/// object.
		/// </summary>
		public DesignData()
		{
			Design = new Design();
		}
		#region	Bypass

		/// <summary>
		/// These properties only forward to Design; replacing Design with null makes every one of
		/// them throw.
		/// </summary>
		public System.Guid	DesignID
		{
			get { return Design.DesignID; }
			set { Design.DesignID = value; }
		}
		public System.Guid	BundleID
		{
			get { return Design.BundleID; }
			set { Design.BundleID = value; }
		}
		public int			BundleOrder
		{
			get { return Design.BundleOrder; }
			set { Design.BundleOrder = value; }
		}
		/// <summary>
		/// Stored as a string here, while the play-log records hold URN as a Guid.
		/// </summary>
		public string		URN
		{
			get { return Design.URN; }
			set { Design.URN = value; }
		}
		/// <summary>
		/// Milliseconds, as int, so the largest value is about 24.8 days.
		/// </summary>
		public int			DurationMs
		{
			get { return Design.DurationMs; }
			set { Design.DurationMs = value; }
		}
		public string Checksum
		{
			get { return Design.Checksum; }
			set { Design.Checksum = value; }
		}

		#endregion
	}
}
