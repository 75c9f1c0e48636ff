/*
 * Registers the settings menu command, which opens SettingForm modally over the command's
 * ClientContext; the dialog saves its own changes.
 */
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using PS_WSSDeploy_Package.Settings;

namespace PS_WSSDeploy_Package.WdCommand
{
    class SettingsCmd : BaseCmd
    {
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            SettingsCmd cmd = new SettingsCmd();
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidSettingsCommand);
            menuCmdService.AddCommand(new MenuCommand(cmd.Callback, menuCommandId));
            return cmd;
        }

        /// <summary>
        /// Returns true without looking for a config file.
        /// </summary>
        public override bool DoCheckExistConfig()
        {
            return true;
        }

        /// <summary>
        /// Empty overrides: this command does nothing before or after the dialog.
        /// </summary>
        public override void DoPreExecute()
        {
        }

        public override void DoExecute()
        {
            new SettingForm(Cc).ShowDialog();
        }

        public override void DoPostExecute()
        {
        }
    }
}
