namespace BundleSettings
{
	/// <summary>
	/// Класс, читающий\записывающий данные с\в бд
	/// </summary>
	public interface IDbSynchronized
	{
		/// <summary>
		/// Loads the model's state from the database.
		/// </summary>
		void ReadFromDb();
		/// <summary>
		/// Saves the model's state to the database.
		/// </summary>
		void WriteToDb();
	}
}
