AS
IF OBJECT_ID('Qualifiche') IS NULL CREATE TABLE Qualifiche (Codice int NOT NULL PRIMARY KEY, Descrizione nvarchar(100))
