-- HomeGroupId trigger for clients: a new client without a home group gets a fresh id.
DROP TRIGGER IF EXISTS clients_BINS_HomeGroupId;
CREATE TRIGGER clients_BINS_HomeGroupId BEFORE INSERT ON Clients FOR EACH ROW BEGIN
  IF NEW.HomeGroupId IS NULL THEN
    SET NEW.HomeGroupId = UUID();
  END IF;
END;
