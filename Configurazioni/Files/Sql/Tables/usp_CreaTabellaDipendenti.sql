AS
IF OBJECT_ID('Dipendenti') IS NULL CREATE TABLE Dipendenti (
    Codice int NOT NULL PRIMARY KEY, Cognome nvarchar(100), Nome nvarchar(100), Matricola nvarchar(50), Foto nvarchar(260),
    DataNascita datetime, DataAssunzione datetime, DataLicenziamento datetime)
