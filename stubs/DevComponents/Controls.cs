// Stands in for DevComponents DotNetBar's Controls namespace (not served). The dialogs import the namespace
// but call nothing in it beyond what WinForms gives: the DotNetBar text box over the WinForms one.
namespace DevComponents.DotNetBar.Controls
{
    public class TextBoxX : System.Windows.Forms.TextBox
    {
    }
}
