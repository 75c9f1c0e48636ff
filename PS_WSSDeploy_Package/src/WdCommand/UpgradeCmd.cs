/*
 * Menu command that upgrades the package file named by WSPFullFileName through Cc. Create
 * registers it under the upgrade command ID in the package's command set. DoExecute queues the
 * object through AddTask, and TaskExecute calls Upgrade. It then reports success with the file
 * name, or failure with the file name and error text, and sets the outcome.
 */
using System;
using PS_WSSDeploy_Package.Utils;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Design;
using ZENRIVAN.WSSDeploy.Client;

namespace PS_WSSDeploy_Package.WdCommand
{
    class UpgradeCmd : BaseCmd, Task
    {
        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            UpgradeCmd cmd = new UpgradeCmd();
            // Create the command for the menu item.
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidUpgradeCommand);
            // The delegate binds this instance's Callback, so the instance lives as long as the
            // registered menu command.
            MenuCommand menuItem = new MenuCommand(cmd.Callback, menuCommandId);
            menuCmdService.AddCommand(menuItem);
            return cmd;
        }

        public override void DoExecute()
        {
            AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                // Uses the full path for the call, while the messages show only WSPFileName.
                Cc.Upgrade(WSPFullFileName);
                WriteOutput(string.Format(WssDeployResources.UpgradeCmd_UpgradeSucceeded, WSPFileName));
                SetSuccess();
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.UpgradeCmd_UpgradeError, WSPFileName, ex.Message));
                SetFailed();
            }
        }
    }
}
