/*
 * Menu command that opens the settings dialog for the solution's config file. It overrides the
 * base steps so that nothing else runs: there is no config check, since the dialog is itself the
 * way to create the file, no build window header and no result task.
 */
using System.Windows.Forms;
using Microsoft.VisualStudio.CommandBars;
using ZENRIVAN.WSSDeploy.VSAddin.Application;
using ZENRIVAN.WSSDeploy.VSAddin.Menu;
using ZENRIVAN.WSSDeploy.VSAddin.Settings;
using Command = EnvDTE.Command;

namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
	internal class SettingsCmd : BaseCmd
	{
		#region Factory Methods

		public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
		{
			var instance = new SettingsCmd();
			instance.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
				"SETTINGS",
				"&Settings...",
				"Show settings dialog",
				"Global::Ctrl+`,S",
				instance.Execute,
				instance.Status);

			if (DTEManager.Instance.Menu != null)
			{
				DTEManager.Instance.Menu.AddToCommandBars(instance.CommandInstance, beginGroup, commandbars);
			}

			return instance;
		}

		#endregion

		public override void DoExecute()
		{
			// The dialog result is ignored; whatever the form saves is read the next time a
			// command loads the file.
			var form = new SettingForm(SolutionPath);
			form.ShowDialog();
		}

		public override bool DoCheckExistConfig()
		{
			return true;
		}

		public override void DoPreExecute()
		{
		}

		public override void DoPostExecute()
		{
		}
	}
}
