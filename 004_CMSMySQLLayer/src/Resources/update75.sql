-- Service states of players (what a player is busy with) and the current state of each player.
CREATE TABLE player_service_state (
  Id INT NOT NULL,
  Name VARCHAR(500) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE=InnoDB DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;

INSERT INTO player_service_state (Id, Name) VALUES (0, 'UpToDate');
INSERT INTO player_service_state (Id, Name) VALUES (1, 'SendingLogs');
INSERT INTO player_service_state (Id, Name) VALUES (2, 'Downloading');

CREATE TABLE player_player_service_state_relations (
  PlayerId VARCHAR(36) NOT NULL,
  ServiceStateId INT NOT NULL,
  UpdatedTimestamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  UNIQUE KEY PlayerId_UNIQUE (PlayerId),
  CONSTRAINT fk_player_service_state FOREIGN KEY (ServiceStateId) REFERENCES player_service_state (Id)
) ENGINE=InnoDB DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
