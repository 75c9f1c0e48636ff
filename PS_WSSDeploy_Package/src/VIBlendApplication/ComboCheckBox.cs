/*
 * Provides a checked-list picker with Select All, Deselect All and OK buttons under the list. Any
 * change to the check marks, whether made by the user or by the two bulk buttons, raises
 * ItemChecked with a summary such as "2 of 5 selected". OK raises Updated with every item and its
 * checked state. Items are added and cleared through public methods, so callers never touch the
 * inner list directly.
 */
namespace VIBlendApplication
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    public class ComboCheckBox : UserControl
    {
        private const string ControlBoxTextFormat = "{0} of {1} selected";
        private VIBlend.WinForms.Controls.vCheckedListBox vCheckedListBox1;
        private VIBlend.WinForms.Controls.vButton vSelectAllButton;
        private VIBlend.WinForms.Controls.vButton vDeselectAllButton;
        private VIBlend.WinForms.Controls.vButton vOKButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the three buttons in a row below the 200x164 list and wires each control's
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            vCheckedListBox1 = new VIBlend.WinForms.Controls.vCheckedListBox();
            vSelectAllButton = new VIBlend.WinForms.Controls.vButton();
            vDeselectAllButton = new VIBlend.WinForms.Controls.vButton();
            vOKButton = new VIBlend.WinForms.Controls.vButton();
            SuspendLayout();
            // 
            // vCheckedListBox1
            // 
            vCheckedListBox1.AllowAnimations = false;
            vCheckedListBox1.AllowDragDrop = false;
            vCheckedListBox1.AllowMultipleSelection = false;
            vCheckedListBox1.AllowSelection = true;
            vCheckedListBox1.BackColor = System.Drawing.Color.White;
            vCheckedListBox1.BorderColor = System.Drawing.Color.Black;
            vCheckedListBox1.CheckOnClick = true;
            vCheckedListBox1.DropFeedbackColor = System.Drawing.Color.Blue;
            vCheckedListBox1.HotTrack = true;
            vCheckedListBox1.ItemHeight = 17;
            vCheckedListBox1.Location = new System.Drawing.Point(0, 0);
            vCheckedListBox1.Name = "vCheckedListBox1";
            vCheckedListBox1.RoundedCornersMaskListItem = ((byte)(15));
            vCheckedListBox1.RoundedCornersRadiusListItem = 1;
            vCheckedListBox1.Size = new System.Drawing.Size(200, 164);
            vCheckedListBox1.SmartScrollEnabled = false;
            vCheckedListBox1.TabIndex = 0;
            vCheckedListBox1.Text = "vCheckedListBox1";
            vCheckedListBox1.UseThemeBackColor = true;
            vCheckedListBox1.VIBlendTheme = VIBlend.Utilities.VIBLEND_THEME.OFFICE2010BLUE;
            vCheckedListBox1.ItemChecked += new VIBlend.WinForms.Controls.ItemCheckChangedEventHandler(vCheckedListBox1_ItemChecked);
            // 
            // vSelectAllButton
            // 
            vSelectAllButton.BackColor = System.Drawing.Color.Transparent;
            vSelectAllButton.BorderStyle = VIBlend.WinForms.Controls.ButtonBorderStyle.None;
            vSelectAllButton.HighlightTextColor = System.Drawing.Color.Black;
            vSelectAllButton.Location = new System.Drawing.Point(3, 170);
            vSelectAllButton.Name = "vSelectAllButton";
            vSelectAllButton.PressedTextColor = System.Drawing.Color.Black;
            vSelectAllButton.RoundedCornersMask = ((byte)(15));
            vSelectAllButton.Size = new System.Drawing.Size(62, 20);
            vSelectAllButton.StyleKey = "Button";
            vSelectAllButton.TabIndex = 1;
            vSelectAllButton.Text = "Select All";
            vSelectAllButton.UseThemeTextColor = true;
            vSelectAllButton.UseVisualStyleBackColor = false;
            vSelectAllButton.VIBlendTheme = VIBlend.Utilities.VIBLEND_THEME.OFFICE2010BLUE;
            vSelectAllButton.Click += new System.EventHandler(vSelectAllButton_Click);
            // 
            // vDeselectAllButton
            // 
            vDeselectAllButton.BackColor = System.Drawing.Color.Transparent;
            vDeselectAllButton.BorderStyle = VIBlend.WinForms.Controls.ButtonBorderStyle.None;
            vDeselectAllButton.HighlightTextColor = System.Drawing.Color.Black;
            vDeselectAllButton.Location = new System.Drawing.Point(69, 170);
            vDeselectAllButton.Name = "vDeselectAllButton";
            vDeselectAllButton.PressedTextColor = System.Drawing.Color.Black;
            vDeselectAllButton.RoundedCornersMask = ((byte)(15));
            vDeselectAllButton.Size = new System.Drawing.Size(78, 20);
            vDeselectAllButton.StyleKey = "Button";
            vDeselectAllButton.TabIndex = 2;
            vDeselectAllButton.Text = "Deselect All";
            vDeselectAllButton.UseThemeTextColor = true;
            vDeselectAllButton.UseVisualStyleBackColor = false;
            vDeselectAllButton.VIBlendTheme = VIBlend.Utilities.VIBLEND_THEME.OFFICE2010BLUE;
            vDeselectAllButton.Click += new System.EventHandler(vDeselectAllButton_Click);
            // 
            // vOKButton
            // 
            vOKButton.BackColor = System.Drawing.Color.Transparent;
            vOKButton.BorderStyle = VIBlend.WinForms.Controls.ButtonBorderStyle.None;
            vOKButton.HighlightTextColor = System.Drawing.Color.Black;
            vOKButton.Location = new System.Drawing.Point(153, 170);
            vOKButton.Name = "vOKButton";
            vOKButton.PressedTextColor = System.Drawing.Color.Black;
            vOKButton.RoundedCornersMask = ((byte)(15));
            vOKButton.Size = new System.Drawing.Size(45, 20);
            vOKButton.StyleKey = "Button";
            vOKButton.TabIndex = 3;
            vOKButton.Text = "OK";
            vOKButton.UseThemeTextColor = true;
            vOKButton.UseVisualStyleBackColor = false;
            vOKButton.VIBlendTheme = VIBlend.Utilities.VIBLEND_THEME.OFFICE2010BLUE;
            vOKButton.Click += new System.EventHandler(vOKButton_Click);
            // 
            // ComboCheckBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(vOKButton);
            Controls.Add(vDeselectAllButton);
            Controls.Add(vSelectAllButton);
            Controls.Add(vCheckedListBox1);
            Name = "ComboCheckBox";
            Size = new System.Drawing.Size(237, 197);
            ResumeLayout(false);
        }

        public event EventHandler Updated;

        public event EventHandler ItemChecked;

        /// <summary>
        /// Forwards e unchanged, so any extra data comes from the caller, as vOKButton_Click does.
        /// </summary>
        public void InvokeUpdated(System.EventArgs e)
        {
            EventHandler handler = Updated;
            if ((handler != null))
                handler(this, e);
        }

        /// <summary>
        /// The incoming e is ignored and a new ComboCheckBoxEventArgs is built. The summary is only
        /// computed when a handler is subscribed.
        /// </summary>
        public void InvokeItemChecked(System.EventArgs e)
        {
            EventHandler handler = ItemChecked;
            if ((handler != null))
            {
                int totalCount = vCheckedListBox1.Items.Count;
                // Five items with two checked give "2 of 5 selected". With no items the text is
                // empty rather than "0 of 0 selected".
                string displayText = ((totalCount > 0) ? string.Format(ControlBoxTextFormat, GetSelectedItems().Count, totalCount) : string.Empty);
                ComboCheckBoxEventArgs args = new ComboCheckBoxEventArgs
                {
                    SelectedItemText = displayText
                };
                handler(this, args);
            }
        }

        private System.ComponentModel.IContainer components = null;

        public ComboCheckBox()
        {
            InitializeComponent();
        }

        public void AddItem(string itemText, bool selected)
        {
            VIBlend.WinForms.Controls.ListItem item = vCheckedListBox1.Items.Add(itemText);
            item.IsChecked = selected;
        }

        public void ClearAllItems()
        {
            vCheckedListBox1.Items.Clear();
        }

        private void vSelectAllButton_Click(object sender, System.EventArgs e)
        {
            SelectAllItems();
        }

        /// <summary>
        /// Checks every item, then repaints the list so the marks show. It raises ItemChecked once,
        /// after the loop, so the summary has the final counts.
        /// </summary>
        public void SelectAllItems()
        {
            foreach (VIBlend.WinForms.Controls.ListItem item in vCheckedListBox1.Items)
                item.IsChecked = true;
            vCheckedListBox1.Invalidate();
            InvokeItemChecked(System.EventArgs.Empty);
        }

        /// <summary>
        /// Mirrors SelectAllItems by unchecking every item, repainting, then raising ItemChecked
        /// once.
        /// </summary>
        private void vDeselectAllButton_Click(object sender, System.EventArgs e)
        {
            foreach (VIBlend.WinForms.Controls.ListItem item in vCheckedListBox1.Items)
                item.IsChecked = false;
            vCheckedListBox1.Invalidate();
            InvokeItemChecked(System.EventArgs.Empty);
        }

        /// <summary>
        /// Includes unchecked items as well, each with its Selected flag, so handlers get the full
        /// list.
        /// </summary>
        public void vOKButton_Click(object sender, System.EventArgs e)
        {
            ComboCheckBoxEventArgs args = new ComboCheckBoxEventArgs
            {
                Items = GetItems()
            };
            InvokeUpdated(args);
        }

        public System.Collections.Generic.List<string> GetSelectedItems()
        {
            // Returns the texts of checked items in list order. Its count feeds the summary text.
            return vCheckedListBox1.Items.Where(item => item.IsChecked).Select(item => item.Text).ToList();
        }

        public System.Collections.Generic.List<PS_WSSDeploy_Package.Settings.WebAppItem> GetItems()
        {
            return vCheckedListBox1.Items.Select(item => new PS_WSSDeploy_Package.Settings.WebAppItem
            {
                Name = item.Text,
                Selected = item.IsChecked
            }).ToList();
        }

        private void vCheckedListBox1_ItemChecked(object sender, VIBlend.WinForms.Controls.ItemCheckChangedEventArgs args)
        {
            InvokeItemChecked(System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises ItemChecked with the current counts even though no item has changed.
        /// </summary>
        public void UpdateChecked()
        {
            InvokeItemChecked(System.EventArgs.Empty);
        }

    }
}
