-- Service states of players (the service contract state the player card picks, ids 0-4 of
-- PlayerWidget._playerServiceStates) and the current state of each player.
CREATE TABLE player_service_state (
  Id INT NOT NULL,
  Name VARCHAR(500) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE=InnoDB DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;

INSERT INTO player_service_state (Id, Name) VALUES (0, 'Обслуживание');
INSERT INTO player_service_state (Id, Name) VALUES (1, 'Обслуживание приостановлено');
INSERT INTO player_service_state (Id, Name) VALUES (2, 'Обслуживание отключено');
INSERT INTO player_service_state (Id, Name) VALUES (3, 'Тестовый период');
INSERT INTO player_service_state (Id, Name) VALUES (4, 'Внутреннее использование');

CREATE TABLE player_player_service_state_relations (
  PlayerId VARCHAR(36) NOT NULL,
  ServiceStateId INT NOT NULL,
  UpdatedTimestamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  UNIQUE KEY PlayerId_UNIQUE (PlayerId),
  CONSTRAINT fk_player_service_state FOREIGN KEY (ServiceStateId) REFERENCES player_service_state (Id)
) ENGINE=InnoDB DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
