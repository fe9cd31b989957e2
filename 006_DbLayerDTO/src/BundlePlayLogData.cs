namespace DbLayer.DTO
{
	/// <summary>
	/// Класс для статистики проигрывания бандлов ротации.
	/// </summary>
	public class BundlePlayLogData
	{
		/// <summary>
		/// Bundle identifier; pairs with Name for play statistics per bundle.
		/// </summary>
		public System.Guid	BundleID;

		/// <summary>
		/// Имя бандла
		/// </summary>
		public string		Name;
	}
}
