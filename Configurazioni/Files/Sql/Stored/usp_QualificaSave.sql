@Codice int, @Descrizione nvarchar(100)
AS
DELETE FROM Qualifiche WHERE Codice = @Codice;
INSERT INTO Qualifiche (Codice, Descrizione) VALUES (@Codice, @Descrizione)
