using System.Collections.Generic;

namespace DbLayer.DTO.Players
{
	public class PlayerData
	{
		public System.Guid			PlayerID;
		/// <summery>
		/// Шаблон. Список зон.
		/// </summery>
		public System.Guid			FaceID;
		/// <summary>
		/// Null unless set.
		/// </summary>
		public List<ZoneData>		Zones;
	}
}
