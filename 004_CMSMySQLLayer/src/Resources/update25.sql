-- user_accounts.ClientId already exists by this version (base schema); Clients keeps its columns.
DO 0;
