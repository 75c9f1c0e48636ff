/*
 * Registers the menu command that stops the remote debugger monitor on the server. Running it
 * queues the command, and TaskExecute asks the ClientContext for the stop and writes a success or
 * error message. It then marks the result. Any exception, such as the selected server not
 * answering, takes the error path with its message.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
    class KillRemoteDebuggerCmd : BaseCmd, Task
    {
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            KillRemoteDebuggerCmd cmd = new KillRemoteDebuggerCmd();
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidKillRemoteDebuggerCommand);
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
                Cc.KillRemoteDebuggerMonitor();
                WriteOutput(WssDeployResources.KillRemoteDebuggerCmd_KillDebuggerSucceeded);
                SetSuccess();
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.KillRemoteDebuggerCmd_KillDebuggerError, ex.Message));
                SetFailed();
            }
        }
    }
}
