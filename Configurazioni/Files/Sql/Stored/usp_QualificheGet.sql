AS
SELECT Codice, Descrizione FROM Qualifiche ORDER BY Codice
