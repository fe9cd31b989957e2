namespace DbLayer.DTO
{
	/// <summary>
	/// Loop definition of a zone; ZoneLoopSpot rows refer to it through ZoneLoopID.
	/// </summary>
	public sealed class ZoneLoop
	{
		//Первичный ключ
		public System.Guid ZoneLoopID { get; set; }

		//Уникальное имя (не отображается)
		public System.Guid ZoneID { get; set; }
		//Зона воспроизведения ролика в кадре шаблона
		//Длина ролика
		public long Start { get; set; }
		/// <summary>
		/// Start and End are long values; LengthS is the loop length in seconds.
		/// </summary>
		public long End { get; set; }
		//Длина.
		public int LengthS { get; set; }
		//Фиксированное размещение выходов
		public bool FixedSpots { get; set; }
		//Возможна покупка мимо ротации
		public bool Overbookable { get; set; }
	}
}
