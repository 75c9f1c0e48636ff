AS
SELECT COALESCE(MAX(Codice), 0) + 1 AS Codice FROM Qualifiche
