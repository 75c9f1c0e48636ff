/*
 * Edits one server entry of the solution's Config in a code-built two-column dialog. The
 * constructor loads the Config, picks the entry whose name matches ActiveServerName or appends a
 * new default one, and fills each control from it through AddRow. OK writes the controls back into
 * that entry, makes its name the active one and saves. Cancel saves nothing, so an entry appended
 * here stays only in memory.
 */
using System;
using System.Windows.Forms;

namespace ZENRIVAN.WSSDeploy.VSAddin.Settings
{
	/// <summary>
	/// Settings dialog over the solution's Config (wssdeploy.config.xml): OK saves the active server's values.
	/// </summary>
	public class SettingForm : Form
	{
		private readonly Config config;
		private readonly ServerInfo info;
		private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };

		private readonly TextBox serverName = new TextBox { Name = "serverName" };
		private readonly TextBox servicePort = new TextBox { Name = "servicePort" };
		private readonly CheckBox useTargetPath = new CheckBox { Name = "useTargetPath", Text = "Use target path" };
		private readonly CheckBox useAllContentUrls = new CheckBox { Name = "useAllContentUrls", Text = "Use all content URLs" };
		private readonly CheckBox recycleAppPools = new CheckBox { Name = "recycleAppPools", Text = "Recycle app pools before copy to GAC" };
		private readonly TextBox remoteDebuggerLogin = new TextBox { Name = "remoteDebuggerLogin" };
		private readonly TextBox remoteDebuggerPassword = new TextBox { Name = "remoteDebuggerPassword", UseSystemPasswordChar = true };
		private readonly CheckBox useCertificate = new CheckBox { Name = "useCertificate", Text = "Use certificate" };
		private readonly TextBox certificateFileName = new TextBox { Name = "certificateFileName" };
		private readonly TextBox certificateFilePassword = new TextBox { Name = "certificateFilePassword", UseSystemPasswordChar = true };
		private readonly TextBox identityDnsName = new TextBox { Name = "identityDnsName" };

		public SettingForm(string solutionPath)
		{
			config = Config.Create(solutionPath);
			// Exact, case-sensitive name match. With no match, including a Config with no servers,
			// a default ServerInfo is appended, and it is written only if OK saves.
			info = config.ServerList.Find(item => item.ServerName == config.ActiveServerName);
			if (info == null)
			{
				info = new ServerInfo();
				config.ServerList.Add(info);
			}

			AddRow("Server name", serverName, info.ServerName);
			AddRow("Service port", servicePort, info.ServicePort);
			AddRow(null, useTargetPath, info.UseTargetPath);
			AddRow(null, useAllContentUrls, info.UseAllContentUrls);
			AddRow(null, recycleAppPools, info.RecycleAppPoolsBeforeCopyToGAC);
			AddRow("Remote debugger login", remoteDebuggerLogin, info.RemoteDebuggerLogin);
			AddRow("Remote debugger password", remoteDebuggerPassword, info.GetRemoteDebuggerPassword());
			AddRow(null, useCertificate, info.UseCertificate);
			AddRow("Certificate file", certificateFileName, info.CertificateFileName);
			AddRow("Certificate password", certificateFilePassword, info.GetCertificateFilePassword());
			AddRow("Identity DNS name", identityDnsName, info.IdentityDnsName);

			var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK };
			ok.Click += OkClick;
			AcceptButton = ok;
			CancelButton = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
			// Buttons flow left to right, OK first and then Cancel.
			buttons.Controls.AddRange(new[] { ok, (Button)CancelButton });
			// Added last, the button row spans both columns under the fields.
			table.Controls.Add(buttons);
			table.SetColumnSpan(buttons, 2);
			Controls.Add(table);
			Text = "WSSDeploy settings";
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
		}

		/// <summary>
		/// A CheckBox needs a bool value, because the cast throws for null or any other type. Other
		/// controls take a string, and anything else, null included, shows as empty. Example:
		/// ("Service port", servicePort, "9000") adds a label and a 260-wide box, while (null,
		/// useTargetPath, true) adds a ticked, 400-wide box across both columns.
		/// </summary>
		private void AddRow(string label, Control control, object value)
		{
			var checkBox = control as CheckBox;
			if (checkBox != null) checkBox.Checked = (bool)value;
			else control.Text = value as string ?? string.Empty;
			if (label != null) table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			control.Width = label != null ? 260 : 400;
			table.Controls.Add(control);
			if (label == null) table.SetColumnSpan(control, 2);
		}

		private void OkClick(object sender, EventArgs e)
		{
			info.ServerName = serverName.Text;
			info.ServicePort = servicePort.Text;
			info.UseTargetPath = useTargetPath.Checked;
			info.UseAllContentUrls = useAllContentUrls.Checked;
			info.RecycleAppPoolsBeforeCopyToGAC = recycleAppPools.Checked;
			info.RemoteDebuggerLogin = remoteDebuggerLogin.Text;
			info.SetRemoteDebuggerPassword(remoteDebuggerPassword.Text);
			info.UseCertificate = useCertificate.Checked;
			info.CertificateFileName = certificateFileName.Text;
			info.SetCertificateFilePassword(certificateFilePassword.Text);
			info.IdentityDnsName = identityDnsName.Text;
			// The active name follows the edited server name, so the next open finds this entry
			// again.
			config.ActiveServerName = info.ServerName;
			config.Save();
		}
	}
}
