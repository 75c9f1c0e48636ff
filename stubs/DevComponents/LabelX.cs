// Stands in for DevComponents DotNetBar (not served): the label with a background style whose text
// alignment the dialogs set, written over WinForms with only the members the callers use.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eStyleTextAlignment
    {
        Near,
        Center,
        Far
    }

    public class ElementStyle
    {
        private readonly Label _Owner;
        private eStyleTextAlignment _TextAlignment;

        internal ElementStyle(Label owner)
        {
            _Owner = owner;
        }

        public eStyleTextAlignment TextAlignment
        {
            get => _TextAlignment;
            set
            {
                _TextAlignment = value;
                _Owner.TextAlign = value == eStyleTextAlignment.Center ? ContentAlignment.MiddleCenter : value == eStyleTextAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
        }
    }

    public class LabelX : Label
    {
        public LabelX()
        {
            BackgroundStyle = new ElementStyle(this);
        }

        public ElementStyle BackgroundStyle { get; }
    }
}
