/*
 * Carries a newly inserted account to Registered handlers; the constructor rejects null, so
 * UserAccount is never null.
 */
using System;
using DbLayer.DTO;

namespace TorroRen.CMS
{
    public class RegisteredEventArgs : EventArgs
    {
        public UserAccount UserAccount { get; }

        public RegisteredEventArgs(UserAccount userAccount)
        {
            if (userAccount == null)
            {
                throw new ArgumentNullException(nameof(userAccount));
            }

            UserAccount = userAccount;
        }
    }
}
