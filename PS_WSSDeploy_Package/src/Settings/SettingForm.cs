/*
 * Builds a two-column settings dialog in code over the very Config object the ClientContext holds,
 * filling the controls from it at construction. Connect queries the server for the farm's servers
 * and web applications through the ClientContext. So does the first showing of the form when a
 * server name is already set, and both keep the web applications ticked before. OK copies every
 * control back into that Config and saves it beside the solution. Values written to the shared
 * Config before OK, such as the port in LoadFromServer, stay in memory for the ClientContext's
 * later calls even if the dialog is cancelled.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PS_WSSDeploy_Package.Client;
using VIBlendApplication;

namespace PS_WSSDeploy_Package.Settings
{
    /// <summary>
    /// Settings dialog: server and options; the farm's servers and web applications are asked of the server, and
    /// OK saves the choice in the solution's Config.
    /// </summary>
    public class SettingForm : Form
    {
        private readonly ClientContext _cc;
        private readonly Config _config;
        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
        private readonly ComboBox _serverName = new ComboBox { Name = "serverName", Width = 260 };
        private readonly TextBox _servicePort = new TextBox { Name = "servicePort", Width = 260 };
        private readonly Button _connect = new Button { Name = "connect", Text = "Connect", AutoSize = true };
        private readonly Label _webAppsText = new Label { Name = "webAppsText", AutoSize = true };
        private readonly ComboCheckBox _webApps = new ComboCheckBox { Name = "webApplications" };
        private readonly CheckBox _useTargetPath = new CheckBox { Name = "useTargetPath", Text = "Use target path", AutoSize = true };
        private readonly CheckBox _recycle = new CheckBox { Name = "recycleAppPools", Text = "Recycle app pools before copy to GAC", AutoSize = true };
        private readonly TextBox _debuggerLogin = new TextBox { Name = "remoteDebuggerLogin", Width = 260 };
        private readonly TextBox _debuggerPassword = new TextBox { Name = "remoteDebuggerPassword", Width = 260, UseSystemPasswordChar = true };
        private readonly CheckBox _useCertificate = new CheckBox { Name = "useCertificate", Text = "Use certificate", AutoSize = true };
        private readonly TextBox _certificateFile = new TextBox { Name = "certificateFileName", Width = 260 };
        private readonly TextBox _certificatePassword = new TextBox { Name = "certificateFilePassword", Width = 260, UseSystemPasswordChar = true };
        private readonly TextBox _identityDnsName = new TextBox { Name = "identityDnsName", Width = 260 };

        public SettingForm(ClientContext cc)
        {
            _cc = cc;
            // This is the same instance as cc.Config, not a copy, so CreateClient sees any change
            // made to it here.
            _config = cc.Config;
            Text = "WSSDeploy settings";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            _serverName.Text = _config.ServerName;
            _servicePort.Text = _config.ServicePort;
            _useTargetPath.Checked = _config.UseTargetPath;
            _recycle.Checked = _config.RecycleAppPoolsBeforeCopyToGAC;
            _debuggerLogin.Text = _config.RemoteDebuggerLogin;
            // The getter decrypts the stored bytes and gives an empty string when none are stored.
            _debuggerPassword.Text = _config.RemoteDebuggerPassword;
            _useCertificate.Checked = _config.UseCertificate;
            _certificateFile.Text = _config.CertificateFileName;
            _certificatePassword.Text = _config.CertificateFilePassword;
            _identityDnsName.Text = _config.IdentityDnsName;
            // The saved web applications and their ticks show right away, before any server is
            // queried.
            foreach (var item in _config.WebApplications)
            {
                _webApps.AddItem(item.Name, item.Selected);
            }

            // The call order is the layout order. The table has two columns and fills across: a
            // labelled row takes a label cell and a control cell, and an unlabelled row spans both
            // columns.
            AddRow("Server name", _serverName);
            AddRow("Service port", _servicePort);
            AddRow(null, _connect);
            AddRow("Web applications", _webAppsText);
            AddRow(null, _webApps);
            AddRow(null, _useTargetPath);
            AddRow(null, _recycle);
            AddRow("Remote debugger login", _debuggerLogin);
            AddRow("Remote debugger password", _debuggerPassword);
            AddRow(null, _useCertificate);
            AddRow("Certificate file", _certificateFile);
            AddRow("Certificate password", _certificatePassword);
            AddRow("Identity DNS name", _identityDnsName);

            var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OkClick;
            // With RightToLeft flow, Cancel is added first and sits at the right, with OK to its
            // left.
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AddRow(null, buttons);
            Controls.Add(_table);
            // Enter and Esc map to OK and Cancel. Each button's DialogResult closes the dialog
            // after its Click handlers have run, so OkClick saves before the form closes.
            AcceptButton = ok;
            CancelButton = cancel;

            _webApps.ItemChecked += (sender, e) => _webAppsText.Text = ((ComboCheckBoxEventArgs)e).SelectedItemText;
            _connect.Click += (sender, e) => LoadFromServer();
            // Shown fires after the form first appears, so the server query runs with the window
            // visible; it is skipped while the server name is empty.
            Shown += (sender, e) =>
            {
                if (_serverName.Text.Length > 0) LoadFromServer();
            };
            _webApps.UpdateChecked();
        }

        /// <summary>
        /// Example: AddRow("Server name", _serverName) adds a label cell and then the box, while
        /// AddRow(null, _connect) adds the button alone across both columns.
        /// </summary>
        private void AddRow(string label, Control control)
        {
            if (label != null)
            {
                _table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
                _table.Controls.Add(control);
            }
            else
            {
                _table.Controls.Add(control);
                _table.SetColumnSpan(control, 2);
            }
        }

        /// <summary>
        /// Fills the server list with the farm's servers and the web applications with the server's, keeping the
        /// ones chosen before.
        /// </summary>
        private void LoadFromServer()
        {
            try
            {
                // The port goes into the shared Config first because CreateClient reads it from
                // there, while the server name is passed directly. This way the query uses the
                // port as typed.
                _config.ServicePort = _servicePort.Text;
                var server = _serverName.Text;
                var selected = _webApps.GetItems().Where(item => item.Selected).Select(item => item.Name).ToList();
                _serverName.Items.Clear();
                _serverName.Items.AddRange(_cc.GetFarmServerList(server).ToArray());
                // The typed name is put back after the item list is replaced, so the box keeps the
                // server that was queried.
                _serverName.Text = server;
                _webApps.ClearAllItems();
                foreach (var url in _cc.GetWebApplicationList(server))
                {
                    _webApps.AddItem(url, selected.Contains(url));
                }

                _webApps.UpdateChecked();
            }
            catch (Exception ex)
            {
                // Errors are shown in the web-applications label instead of thrown. If the second
                // query fails, the server list has already been replaced and the web-application
                // list is left empty.
                _webAppsText.Text = ex.Message;
            }
        }

        /// <summary>
        /// The passwords go through setters that encrypt them, and WebApplications takes every
        /// item, ticked or not. Exceptions from Save are not caught here.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            _config.ServerName = _serverName.Text;
            _config.ServicePort = _servicePort.Text;
            _config.WebApplications = _webApps.GetItems();
            _config.UseTargetPath = _useTargetPath.Checked;
            _config.RecycleAppPoolsBeforeCopyToGAC = _recycle.Checked;
            _config.RemoteDebuggerLogin = _debuggerLogin.Text;
            _config.RemoteDebuggerPassword = _debuggerPassword.Text;
            _config.UseCertificate = _useCertificate.Checked;
            _config.CertificateFileName = _certificateFile.Text;
            _config.CertificateFilePassword = _certificatePassword.Text;
            _config.IdentityDnsName = _identityDnsName.Text;
            _config.Save(_cc.SolutionPath);
        }
    }
}
