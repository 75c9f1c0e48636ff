/*
 * Menu command that asks Cc to recycle the application pools. Create registers the command under
 * its ID in the package's command set. DoExecute queues the object through AddTask, and
 * TaskExecute performs the recycle, then writes a success message or the error text and sets the
 * matching outcome.
 */
using System;
using PS_WSSDeploy_Package.Utils;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Design;
using ZENRIVAN.WSSDeploy.Client;

namespace PS_WSSDeploy_Package.WdCommand
{
    class RecycleAppPoolsCmd : BaseCmd, Task
    {
        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            RecycleAppPoolsCmd cmd = new RecycleAppPoolsCmd();
            // Create the command for the menu item.
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int) PkgCmdIDList.cmdidRecycleAppPoolsCommand);
            // The shell calls cmd.Callback when the menu item runs. The instance created here is
            // the one whose TaskExecute does the work.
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
                // Any exception thrown here skips the success message and is reported below with
                // its message text.
                Cc.RecycleAppPools();
                WriteOutput(WssDeployResources.RecycleAppPoolsCmd_RecycleSucceeded);
                SetSuccess();
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.RecycleAppPoolsCmd_RecycleError, ex.Message));
                SetFailed();
            }
        }
    }
}
