-- HomeGroupId trigger for user accounts: a new account without a home group gets a fresh id.
DROP TRIGGER IF EXISTS user_accounts_BINS_HomeGroupId;
CREATE TRIGGER user_accounts_BINS_HomeGroupId BEFORE INSERT ON user_accounts FOR EACH ROW BEGIN
  IF NEW.HomeGroupId IS NULL THEN
    SET NEW.HomeGroupId = UUID();
  END IF;
END;
