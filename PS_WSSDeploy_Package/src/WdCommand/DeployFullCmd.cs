/*
 * Registers a menu command that deploys the project's WSP package. When run, it queues a build
 * task only if the package file is missing, then queues the app-pool recycle and deploy tasks.
 * TaskExecute sends the package file through a ClientContext and writes either success or the
 * exception message to the build window.
 */
using System;
using System.ComponentModel.Design;
using System.IO;

using Microsoft.VisualStudio.Shell;

using PS_WSSDeploy_Package.Client;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
	class DeployFullCmd : BaseCmd
	{
		public static BaseCmd Create(OleMenuCommandService menuCmdService)
		{
			var command = new DeployFullCmd();
			// Binds Callback to this command ID, so choosing the menu item runs BaseCmd.Execute.
			var menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidDeployCommand);
			var menuItem = new MenuCommand(command.Callback, menuCommandId);

			menuCmdService.AddCommand(menuItem);

			return command;
		}

		public override void DoExecute()
		{
			// The path checked depends on IsSharePointProject, the same way WSPFullFileName
			// chooses its location.
			if ( ! File.Exists( WSPFullFileName ) )
			{
				AddTask(new BuildCmd());
			}
			AddTask(new RecycleAppPoolsCmd());
			AddTask( new DeployCmd() );
		}
        
        public void TaskExecute()
        {
            try
            {
                // Any exception is caught and written to the output but not rethrown or counted,
                // so a failure appears only as a message.
                Cc.Deploy(WSPFullFileName);
                WriteOutput(string.Format(WssDeployResources.DeployFullCmd_DeploySolutionSucceeded, WSPFileName));
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.DeployFullCmd_DeploySolutionError, WSPFileName, ex.Message));
            }
        }

	}
}
