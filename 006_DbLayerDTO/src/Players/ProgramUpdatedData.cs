/*
 * Pairs a player identifier with a time; plain data, no behaviour.
 */
using System;

namespace DbLayer.DTO.Players
{
	public class ProgramUpdatedData
	{
		public Guid		PlayerID;
		public DateTime	Time;
	}
}
