/*
 * Holds a user account with its claims and formats it as one line of name, login and claim values.
 */
using System;
using System.Collections.Generic;

namespace DbLayer.DTO
{
	/// <summary>
	/// Учетная запись пользователя системы.
	/// </summary>
	public class UserAccount
	{
		public Guid Id { get; set; }

		public Guid ClientId { get; set; }

		public string Login { get; set; }

		public string Name { get; set; }

		public string Password { get; set; }

		public IEnumerable<UserClaim> UserClaims { get; set; }

		public override string ToString()
		{
			var ret = new System.Text.StringBuilder("имя:" + Name + ",логин:" + Login);
			// Each claim appends a comma and its Value, so claims A and B give
			// "имя:N,логин:L,A,B".
			foreach (var uc in UserClaims)
				ret.Append(String.Format(",{0}", uc));
			return ret.ToString();
		}
	}
}
