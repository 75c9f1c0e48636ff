using System.Windows.Forms;

namespace Calendario.My
{
    /// <summary>The parts of the project's My namespace the dialogs use.</summary>
    internal static class MyProject
    {
        internal static MyComputer Computer { get; } = new MyComputer();

        internal sealed class MyComputer
        {
            public Screen Screen => Screen.PrimaryScreen;
        }
    }
}
