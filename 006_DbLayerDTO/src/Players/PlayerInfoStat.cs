/*
 * Formats a player's name and connection times as one line.
 */
using System;

namespace DbLayer.DTO.Players
{
	public class PlayerInfoStat
	{
		public string	Name;
		public DateTime Registered;
		public DateTime LastSeen;

		public override string ToString()
		{
			// A default LastSeen drops the last-connection clause entirely.
			string lastSeen = LastSeen == default(DateTime) ? String.Empty :
				String.Format(", последнее подключение: {0}", LastSeen);
			return String.Format("имя: {0}, зарегистрирован: {1}{2}", Name, Registered, lastSeen);
		}
	}
}
