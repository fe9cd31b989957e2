/*
 * Links one request to one target player by their identifiers.
 */
namespace DbLayer.DTO.Requests
{
	public class RequestPlayers
	{
		public System.Guid RequestID;
		public System.Guid PlayerID;
	}
}
