namespace VIBlendApplication
{
    using System;
    using System.Collections.Generic;
    using PS_WSSDeploy_Package.Settings;

    /// <summary>
    /// What ComboCheckBox sends with its events: the summary text, or every item with its state.
    /// </summary>
    public class ComboCheckBoxEventArgs : EventArgs
    {
        public string SelectedItemText { get; set; }

        public List<WebAppItem> Items { get; set; }
    }
}
