namespace Configurazioni
{
    /// <summary>The appointment calendar of the dialogs.</summary>
    public class MyCalendar : System.Windows.Forms.Calendar.Calendar
    {
    }
}
