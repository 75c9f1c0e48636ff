/*
 * Adds the menu command that starts the remote debugger monitor. Create binds the command to the
 * instance's inherited Callback. DoExecute only passes the instance to AddTask. TaskExecute calls
 * Cc.StartRemoteDebuggerMonitor and records success or failure.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
    class StartRemoteDebuggerCmd : BaseCmd, Task
    {
        #region 工厂方法
        /**//// <summary>
        /// 初始化命令
        /// </summary>
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            StartRemoteDebuggerCmd cmd = new StartRemoteDebuggerCmd();

            CommandID menuCommandID = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, 
                (int)PkgCmdIDList.cmdidStartRemoteDebuggerCommand);
            MenuCommand menuItem = new MenuCommand(
                new EventHandler(cmd.Callback), menuCommandID );
            menuCmdService.AddCommand( menuItem );

            return cmd;
        }
        #endregion

        #region 重载方法

        public override void DoExecute()
        {
            // The instance is its own task, so the call to Cc happens only when TaskExecute runs.
            AddTask(this);
        }
        #endregion

        #region Task 成员

        public void TaskExecute()
        {
            try
            {
                Cc.StartRemoteDebuggerMonitor();
                WriteOutput(WssDeployResources.StartRemoteDebuggerCmd_StartDebuggerSucceeded);
                SetSuccess();
            }
            catch (Exception ex)
            {
                // Errors are caught and reported with their message, then marked as a failure.
                WriteOutput(string.Format(WssDeployResources.StartRemoteDebuggerCmd_StartDebuggerError, ex.Message));
                SetFailed();
            }
        } 
        #endregion
    }
}
