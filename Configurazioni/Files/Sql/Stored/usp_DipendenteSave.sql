@Codice int, @Cognome nvarchar(100), @Nome nvarchar(100), @Matricola nvarchar(50), @Foto nvarchar(260),
@DataNascita datetime, @DataAssunzione datetime, @DataLicenziamento datetime
AS
UPDATE Dipendenti SET Cognome = @Cognome, Nome = @Nome, Matricola = @Matricola, Foto = @Foto,
    DataNascita = @DataNascita, DataAssunzione = @DataAssunzione, DataLicenziamento = @DataLicenziamento
WHERE Codice = @Codice;
INSERT INTO Dipendenti (Codice, Cognome, Nome, Matricola, Foto, DataNascita, DataAssunzione, DataLicenziamento)
SELECT CASE WHEN @Codice > 0 THEN @Codice ELSE (SELECT COALESCE(MAX(Codice), 0) + 1 FROM Dipendenti) END,
    @Cognome, @Nome, @Matricola, @Foto, @DataNascita, @DataAssunzione, @DataLicenziamento
WHERE NOT EXISTS (SELECT 1 FROM Dipendenti WHERE Codice = @Codice)
