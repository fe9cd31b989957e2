using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    /// <summary>
    /// CMS user accounts with their claims; the login lookup takes the login and the password.
    /// </summary>
    public interface IDbUserAccounts
    {
        UserAccount GetUserAccount(Guid id);

        UserAccount GetUserAccount(Guid id, string password);

        UserAccount GetUserAccount(string login, string password);

        UserAccount GetUserAccount(string login);

        IEnumerable<UserAccount> GetUserAccounts(Guid clientId);

        void InsertUserAccount(UserAccount userAccount);

        /// <summary>
        /// The password is written only when changePassword is set.
        /// </summary>
        void UpdateUserAccount(UserAccount userAccount, bool changePassword);

        void DeleteUserAccount(Guid id);
    }
}
