/*
 * Registers the uninstall menu command. Running it queues the command, and TaskExecute passes the
 * project's WSP path to ClientContext.Uninstall, which goes once per selected web application.
 * Failures, including none being selected, are written with the WSP file name and the exception
 * message.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
    class UninstallCmd : BaseCmd, Task
    {
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            UninstallCmd cmd = new UninstallCmd();
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidUninstallCommand);
            menuCmdService.AddCommand(new MenuCommand(cmd.Callback, menuCommandId));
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
                Cc.Uninstall(WSPFullFileName);
                WriteOutput(string.Format(WssDeployResources.UninstallCmd_UninstallSolutionSucceeded, WSPFileName));
                SetSuccess();
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.UninstallCmd_UninstallSolutionError, WSPFileName, ex.Message));
                SetFailed();
            }
        }
    }
}
