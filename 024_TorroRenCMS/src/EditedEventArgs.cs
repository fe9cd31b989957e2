/*
 * Carries the account an edit produced to Edited handlers; the constructor rejects null, so
 * UserAccount is never null.
 */
using System;
using DbLayer.DTO;

namespace TorroRen.CMS
{
    public class EditedEventArgs : EventArgs
    {
        public UserAccount UserAccount { get; }

        public EditedEventArgs(UserAccount userAccount)
        {
            if (userAccount == null)
            {
                throw new ArgumentNullException(nameof(userAccount));
            }

            UserAccount = userAccount;
        }
    }
}
