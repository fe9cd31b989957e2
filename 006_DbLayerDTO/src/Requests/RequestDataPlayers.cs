using System;

namespace DbLayer.DTO.Requests
{
	/// <summary>
	/// Adds the target player to the shared request fields.
	/// </summary>
	public class RequestDataPlayers : RequestData
	{
		/// <summery>
		/// Целевой плеер
		/// </summery>
		public Guid PlayerID;
	}
}
