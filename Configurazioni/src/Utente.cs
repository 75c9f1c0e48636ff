/*
 * UserClass is the registered user, saved with XmlSerializer to the path Carica remembers. Its
 * constructor links a LicenseClass and a TrialClass back to the user. Because of that link,
 * LicenseClass.Write saves the whole user file, and TrialClass judges the trial from
 * DataPrimoAvvio. User.Save sends the user to a stored procedure when the SQL archive is active,
 * and otherwise writes the local file.
 */
using System;
using System.Xml.Serialization;

namespace Configurazioni
{
    /// <summary>The registered user, with the licence key and the date of the first start (the trial counts from it).</summary>
    public class UserClass
    {
        public UserClass()
        {
            // Going through the License setter also sets the licence's back reference to this
            // user.
            License = new LicenseClass();
            Trial = new TrialClass(this);
        }

        public string Cognome { get; set; } = string.Empty;
        public string Nome { get; set; } = string.Empty;
        public string CodiceFiscale { get; set; } = string.Empty;
        public string RagioneSociale { get; set; } = string.Empty;
        public string PartitaIva { get; set; } = string.Empty;
        public string CodiceFiscaleAzienda { get; set; } = string.Empty;
        public string CodiceDestinatario { get; set; } = string.Empty;
        public string Indirizzo { get; set; } = string.Empty;
        public string CAP { get; set; } = string.Empty;
        public string Citta { get; set; } = string.Empty;
        public string Provincia { get; set; } = string.Empty;
        public string Nazione { get; set; } = string.Empty;
        public string Telefono { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public string Mail { get; set; } = string.Empty;
        public string Richieste { get; set; } = string.Empty;
        public DateTime DataPrimoAvvio { get; set; }

        public LicenseClass License
        {
            get => _License;
            // Each assigned licence is re-linked to this user, so a null value throws a
            // NullReferenceException here.
            set { _License = value; _License.Utente = this; }
        }
        private LicenseClass _License;

        /// <summary>
        /// Built once in the constructor and not serialized, so it always reads this instance's
        /// DataPrimoAvvio.
        /// </summary>
        [XmlIgnore]
        public TrialClass Trial { get; }

        [XmlIgnore]
        public string NomeFile { get; set; }

        /// <summary>
        /// Either a surname or a company name counts as data.
        /// </summary>
        [XmlIgnore]
        public bool HasData => Cognome.Length > 0 || RagioneSociale.Length > 0;

        public static UserClass Carica(string nomeFile)
        {
            var utente = System.IO.File.Exists(nomeFile) ? Xml.Leggi<UserClass>(nomeFile) : new UserClass();
            utente.NomeFile = nomeFile;
            return utente;
        }

        public void Write()
        {
            Xml.Scrivi(NomeFile, this);
        }
    }

    public class LicenseClass
    {
        public string RegistrationKey { get; set; } = string.Empty;

        [XmlIgnore]
        internal UserClass Utente { get; set; }

        public void Write()
        {
            // Utente is set by UserClass.License, so this writes the whole user file, not just the
            // key.
            Utente.Write();
        }
    }

    /// <summary>The trial: valid for GiorniValidita days from the first start recorded with the user's data.</summary>
    public class TrialClass
    {
        public const int GiorniValidita = 30;
        private readonly UserClass _Utente;

        internal TrialClass(UserClass utente)
        {
            _Utente = utente;
        }

        public ControlloTrialResult Validita
        {
            get
            {
                // Only dates are compared, so the time of the first start does not count.
                DateTime oggi = DateTime.Today, inizio = _Utente.DataPrimoAvvio.Date;
                // A first start never recorded (MinValue), or one later than today, is not valid.
                if (inizio == DateTime.MinValue || oggi < inizio)
                    return ControlloTrialResult.DataNonValida;
                // Valid for days 0 to 29 after the first start. For example, 29 days after it 29 <
                // 30 gives Valido, and 30 days after it gives Scaduto.
                return (oggi - inizio).TotalDays < GiorniValidita ? ControlloTrialResult.Valido : ControlloTrialResult.Scaduto;
            }
        }
    }

    /// <summary>Keeps the user where the current connection says: the local file, or the SQL archive.</summary>
    public class User
    {
        public ConfigurazioniSoftware ConfigurazioniSoftware { get; set; }

        /// <summary>Returns "OK" or the error text.</summary>
        public string Save(UserClass utente)
        {
            // The licence key is not among the values sent, and the local file is not written in
            // this case.
            if (ArchivioSql.Attivo(ConfigurazioniSoftware))
                return ArchivioSql.Esegui(ConfigurazioniSoftware, "usp_UtenteSave", "@Cognome", utente.Cognome, "@Nome", utente.Nome, "@CodiceFiscale", utente.CodiceFiscale,
                    "@RagioneSociale", utente.RagioneSociale, "@PartitaIva", utente.PartitaIva, "@CodiceFiscaleAzienda", utente.CodiceFiscaleAzienda,
                    "@CodiceDestinatario", utente.CodiceDestinatario, "@Indirizzo", utente.Indirizzo, "@CAP", utente.CAP, "@Citta", utente.Citta, "@Provincia", utente.Provincia,
                    "@Nazione", utente.Nazione, "@Telefono", utente.Telefono, "@Fax", utente.Fax, "@Mail", utente.Mail, "@Richieste", utente.Richieste,
                    "@DataPrimoAvvio", utente.DataPrimoAvvio);
            try
            {
                utente.Write();
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
