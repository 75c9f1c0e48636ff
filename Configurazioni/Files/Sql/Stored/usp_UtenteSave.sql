@Cognome nvarchar(100), @Nome nvarchar(100), @CodiceFiscale nvarchar(16), @RagioneSociale nvarchar(200),
@PartitaIva nvarchar(20), @CodiceFiscaleAzienda nvarchar(16), @CodiceDestinatario nvarchar(7),
@Indirizzo nvarchar(200), @CAP nvarchar(10), @Citta nvarchar(100), @Provincia nvarchar(50), @Nazione nvarchar(50),
@Telefono nvarchar(50), @Fax nvarchar(50), @Mail nvarchar(200), @Richieste nvarchar(max), @DataPrimoAvvio datetime
AS
DELETE FROM Utenti;
INSERT INTO Utenti (Cognome, Nome, CodiceFiscale, RagioneSociale, PartitaIva, CodiceFiscaleAzienda, CodiceDestinatario,
    Indirizzo, CAP, Citta, Provincia, Nazione, Telefono, Fax, Mail, Richieste, DataPrimoAvvio)
VALUES (@Cognome, @Nome, @CodiceFiscale, @RagioneSociale, @PartitaIva, @CodiceFiscaleAzienda, @CodiceDestinatario,
    @Indirizzo, @CAP, @Citta, @Provincia, @Nazione, @Telefono, @Fax, @Mail, @Richieste, @DataPrimoAvvio)
