namespace FunzioniComuni.My
{
    /// <summary>
    /// The Visual Basic "My" helpers that GestioneFiles uses.
    /// </summary>
    internal static class MyProject
    {
        public static readonly Microsoft.VisualBasic.Devices.Computer Computer = new();
        public static readonly Microsoft.VisualBasic.ApplicationServices.User User = new();
    }
}
