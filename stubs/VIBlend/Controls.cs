// Stands in for VIBlend's WinForms controls (vCheckedListBox, vButton): the members ComboCheckBox uses, over the
// WinForms CheckedListBox and Button; the theme and look properties are only kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VIBlend.Utilities
{
    /// <summary>
    /// Keeps each ListItem as an entry of the inherited WinForms item list, so checking happens in
    /// the base CheckedListBox; the ItemCheck override copies the new state into the item, with its
    /// Owner cleared so the setter does not loop back into the box, then raises ItemChecked.
    /// </summary>
    public enum VIBLEND_THEME
    {
        OFFICE2010BLUE,
        OFFICE2010SILVER,
        OFFICE2010BLACK
    }
}

namespace VIBlend.WinForms.Controls
{
    using VIBlend.Utilities;

    public enum ButtonBorderStyle
    {
        None,
        Solid
    }

    public class ItemCheckChangedEventArgs : EventArgs
    {
        public ItemCheckChangedEventArgs(ListItem item)
        {
            Item = item;
        }

        public ListItem Item { get; }
    }

    public delegate void ItemCheckChangedEventHandler(object sender, ItemCheckChangedEventArgs args);

    /// <summary>An entry of a vCheckedListBox; its check state follows the box.</summary>
    public class ListItem
    {
        private bool _isChecked;
        internal vCheckedListBox Owner;

        public string Text { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                var index = Owner == null ? -1 : Owner.BaseItems.IndexOf(this);
                if (index >= 0 && Owner.GetItemChecked(index) != value) Owner.SetItemChecked(index, value);
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class ListItemCollection : IEnumerable<ListItem>
    {
        private readonly vCheckedListBox _owner;

        internal ListItemCollection(vCheckedListBox owner)
        {
            _owner = owner;
        }

        public int Count => _owner.BaseItems.Count;

        public ListItem this[int index] => (ListItem)_owner.BaseItems[index];

        public ListItem Add(string text)
        {
            var item = new ListItem { Text = text, Owner = _owner };
            _owner.BaseItems.Add(item);
            return item;
        }

        public void Clear()
        {
            _owner.BaseItems.Clear();
        }

        public IEnumerator<ListItem> GetEnumerator()
        {
            foreach (ListItem item in _owner.BaseItems) yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class vCheckedListBox : CheckedListBox
    {
        public vCheckedListBox()
        {
            Items = new ListItemCollection(this);
        }

        public event ItemCheckChangedEventHandler ItemChecked;

        public new ListItemCollection Items { get; }

        internal ObjectCollection BaseItems => base.Items;

        public bool AllowAnimations { get; set; }
        public bool AllowDragDrop { get; set; }
        public bool AllowMultipleSelection { get; set; }
        public bool AllowSelection { get; set; }
        public Color BorderColor { get; set; }
        public Color DropFeedbackColor { get; set; }
        public bool HotTrack { get; set; }
        public byte RoundedCornersMaskListItem { get; set; }
        public int RoundedCornersRadiusListItem { get; set; }
        public bool SmartScrollEnabled { get; set; }
        public bool UseThemeBackColor { get; set; }
        public VIBLEND_THEME VIBlendTheme { get; set; }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            var item = (ListItem)BaseItems[ice.Index];
            item.Owner = null;
            item.IsChecked = ice.NewValue == CheckState.Checked;
            item.Owner = this;
            ItemChecked?.Invoke(this, new ItemCheckChangedEventArgs(item));
        }
    }

    public class vButton : Button
    {
        public ButtonBorderStyle BorderStyle { get; set; }
        public Color HighlightTextColor { get; set; }
        public Color PressedTextColor { get; set; }
        public byte RoundedCornersMask { get; set; }
        public string StyleKey { get; set; }
        public bool UseThemeTextColor { get; set; }
        public VIBLEND_THEME VIBlendTheme { get; set; }
    }
}
