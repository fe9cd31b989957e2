using System;

namespace DbLayer.DTO
{
	/// <summary>
	/// Права доступа пользователя.
	/// </summary>
	/// <example>
	/// Type: UserView, AlterPlaylists, UserManipulate...
	/// </example>
	public class UserClaim
	{
		public Guid Id { get; set; }

		public Guid UserId { get; set; }

		public string Type { get; set; }

        public string Value { get; set; }

		/// <summary>
		/// Only Value is printed, so claims of different Type but equal Value look alike in logs.
		/// </summary>
		public override string ToString()
		{
			return Value;
		}
	}
}
