/*
 * Registers a menu command that copies the items selected in the Solution Explorer to the
 * SharePoint root on the server. Running it only queues the command through AddTask; TaskExecute
 * does the copy. A SharePoint project sends its items' deployment files in one call. A plain
 * project requires each item to sit under the root folder, then copies folders whole and files one
 * by one. Success or failure is written with all item names joined.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using ZENRIVAN.WSSDeploy.Client;
using PS_WSSDeploy_Package.Application;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
    /// <summary>
    /// Copies the items selected in the Solution Explorer to the SharePoint root: their deployment files in a
    /// SharePoint project, their place under the 12/14 folder in a plain project.
    /// </summary>
    class CopyThisToRootCmd : BaseCmd, Task
    {
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            // The command's Callback is bound to this command ID in the menu service, and the
            // returned instance is kept by the caller.
            CopyThisToRootCmd cmd = new CopyThisToRootCmd();
            CommandID menuCommandId = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidCopyThisToRootCommand);
            menuCmdService.AddCommand(new MenuCommand(cmd.Callback, menuCommandId));
            return cmd;
        }

        public override void DoExecute()
        {
            AddTask(this);
        }

        public void TaskExecute()
        {
            var items = SelectedWdProjectItems;
            // The names are joined before the try so both messages can name the items, e.g.
            // "elements.xml, Images".
            var names = string.Join(", ", items.Select(item => item.Name));
            try
            {
                // An empty selection is reported as a failure, not skipped.
                if (items.Count == 0)
                {
                    throw new ApplicationException(WssDeployResources.CopyThisToRootCmd_ProjectIsNotSelected);
                }

                if (IsSharePointProject)
                {
                    List<RootFile> rootFiles = SharePointProjectManager.GetRootFilesForWdItems(items);
                    // The project assembly token in the files is replaced by its full name before
                    // anything is sent.
                    SharePointProjectManager.ReplaceToken(SpFileToken.ProjectAssemblyFullName, ProjectAssemblyFullName, rootFiles);
                    Cc.CopyToRoot(rootFiles);
                }
                else
                {
                    foreach (var item in items)
                    {
                        // The first item outside the root folder stops the loop, and items before
                        // it have already been copied.
                        if (!IsLocatedAtRootFolder(item.FullPath))
                        {
                            throw new ApplicationException(string.Format(WssDeployResources.CopyThisToRootCmd_ProjectIsNotLocatedInSharePointRoot, item.Name));
                        }

                        if (Directory.Exists(item.FullPath))
                        {
                            Cc.CopyToRoot(RootFolder, item.FullPath);
                        }
                        else
                        {
                            Cc.CopyToRoot(new List<RootFile> { GetRootFile(item.FullPath) });
                        }
                    }
                }

                WriteOutput(string.Format(WssDeployResources.CopyThisToRootCmd_CopyToRootItemSucceeded, names));
                SetSuccess();
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.CopyThisToRootCmd_CopyToRootItemError, names, ex.Message));
                SetFailed();
            }
        }
    }
}
