-- schema of the game's lobby server (stubs/lobby/serve loads it into database lobby)
CREATE TABLE Lobbies (lobbyname VARCHAR(64), ip VARCHAR(45), lan VARCHAR(45), port INT);
CREATE TABLE Players (lobbyname VARCHAR(64), ip VARCHAR(45), lan VARCHAR(45), port INT);
