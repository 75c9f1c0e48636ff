/*
 * Menu command that copies a project's files into the SharePoint root. Create builds the command,
 * binds its Callback to the command ID in the package's command set, and registers it with the
 * menu service. DoExecute hands the object to AddTask, and TaskExecute performs the copy. If
 * SharePointProjectManager reports root files for the project, they are copied as a list after the
 * assembly-name token is filled in. Otherwise the project's RootFolder is copied from
 * RootFolderPath. Every outcome is written to the output and marked with SetSuccess or SetFailed.
 */
using System;
using System.Collections.Generic;
using ZENRIVAN.WSSDeploy.Client;
using PS_WSSDeploy_Package.Application;
using PS_WSSDeploy_Package.Utils;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Design;

namespace PS_WSSDeploy_Package.WdCommand
{
    class CopyToRootCmd : BaseCmd, Task
    {
        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            CopyToRootCmd cmd = new CopyToRootCmd();
            // Create the command for the menu item.
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidCopyToRootCommand);
            MenuCommand menuItem = new MenuCommand(cmd.Callback, menuCommandId);
            menuCmdService.AddCommand(menuItem);
            // The package does not keep the returned object, but the registered MenuCommand holds
            // the Callback delegate, which keeps the instance alive.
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
                List<RootFile> rootFiles = SharePointProjectManager.GetRootFiles(ProjectName);
                if (rootFiles.Count > 0)
                {
                    // Replacement happens before the copy so that the copied files carry the
                    // project's actual assembly full name.
                    SharePointProjectManager.ReplaceToken(SpFileToken.ProjectAssemblyFullName, ProjectAssemblyFullName, rootFiles);
                    Cc.CopyToRoot(rootFiles);
                    WriteOutput(string.Format(WssDeployResources.CopyToRootCmd_CopyToRootSucceeded, ProjectName));
                }
                else
                {
                    if (string.IsNullOrEmpty(RootFolder))
                    {
                        // Thrown on purpose so that the catch below reports it like any other copy
                        // error and marks the command failed.
                        throw new ApplicationException(string.Format(WssDeployResources.CopyToRootCmd_ProjectNotContainSharePointRootFolder, ProjectName));
                    }
                    else
                    {
                        Cc.CopyToRoot(RootFolder, RootFolderPath);
                        WriteOutput(string.Format(WssDeployResources.CopyToRootCmd_CopyToRootSucceeded, ProjectName));
                    }
                }

                SetSuccess();
            }
            catch (Exception ex)
            {
                // Catches every failure, including one from GetRootFiles or the token replacement,
                // and reports its message instead of letting it escape.
                WriteOutput(string.Format(WssDeployResources.CopyToRootCmd_CopyToRootError, ex.Message));
                SetFailed();
            }
        }
    }
}
