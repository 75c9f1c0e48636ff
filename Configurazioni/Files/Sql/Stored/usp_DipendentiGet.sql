AS
SELECT Codice, Cognome, Nome, Matricola, Foto, DataNascita, DataAssunzione, DataLicenziamento FROM Dipendenti
