namespace Configurazioni
{
    /// <summary>An entry of a list shown in a combo box (months, hours, orderings, languages).</summary>
    public class GenericListClass
    {
        public int ID { get; set; }
        public string Key { get; set; } = string.Empty;
        public string Descrizione { get; set; } = string.Empty;

        public override string ToString()
        {
            return Descrizione;
        }
    }

    /// <summary>Where a data manager reads or writes: the local files or the SQL archive.</summary>
    public enum ConnectionTypeClass
    {
        Local = 0,
        Sql = 1
    }

    public enum RequestTypeEnum
    {
        OpenTestLicense
    }

    public enum ControlloTrialResult
    {
        Valido,
        Scaduto,
        DataNonValida
    }
}

namespace Configurazioni.ClassConstants
{
    /// <summary>Named indexes of the language texts.</summary>
    public static class DescrizioniInLingua
    {
        public const int PartitaIva = 24;
    }
}
