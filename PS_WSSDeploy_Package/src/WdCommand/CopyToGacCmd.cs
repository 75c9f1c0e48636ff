/*
 * Implements a menu command that runs the GAC copy actions. Create registers the command's
 * callback with the menu service and returns the instance. When run, DoExecute adds an app pool
 * recycle task first if configured, then this command as a task. TaskExecute passes the GAC folder
 * path to one copy action when that folder exists and, when the target-path setting is on, passes
 * the project's target file to another. Each attempt is reported through WriteOutput and
 * SetSuccess or SetFailed.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using Microsoft.VisualStudio.Shell;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
    internal class CopyToGacCmd : BaseCmd, Task
    {
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            CopyToGacCmd cmd = new CopyToGacCmd();
            CommandID menuCommandID = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, (int)PkgCmdIDList.cmdidCopyToGacCommand);
            MenuCommand menuItem = new MenuCommand(cmd.Callback, menuCommandID);
            menuCmdService.AddCommand(menuItem);
            return cmd;
        }

        public delegate int CopyAction(string path);

        /// <summary>
        /// The recycle task, when configured, is added before this command.
        /// </summary>
        public override void DoExecute()
        {
            if (AppConfig.RecycleAppPoolsBeforeCopyToGAC)
            {
                AddTask(new RecycleAppPoolsCmd());
            }
            AddTask(this);
        }

        public void TaskExecute()
        {
            // Existence is checked once up front; both copy attempts can run, so one execution can
            // report both a success and a failure.
            bool GacExist = Directory.Exists(GACFolderPath);
            string targetPath = ProjectTargetPath;
            bool useTarget = AppConfig.UseTargetPath;
            bool TargetExist = System.IO.File.Exists(targetPath);
            if (GacExist)
            {
                string error = String.Empty;
                int copied = Copy(Cc.CopyToGAC, GACFolderPath, ref error);
                if (copied > 0)
                {
                    WriteOutput(String.Format(WssDeployResources.CopyToGacCmd_CopyToGacCopiedSucceeded, GACFolderPath, copied));
                    SetSuccess();
                }
                else
                {
                    WriteOutput(String.Format(WssDeployResources.CopyToGacCmd_CopyToGacError, GACFolderPath, error));
                    SetFailed();
                }
            }
            else
            {
                // A missing GAC folder is reported as a failure only when the target-path copy is
                // off; otherwise only the target copy reports a result.
                if (!useTarget)
                {
                    WriteOutput(String.Format(WssDeployResources.CopyToGacCmd_CopyToGacError, GACFolderPath, "folder not found"));
                    SetFailed();
                }
            }
            if (useTarget)
            {
                if (TargetExist)
                {
                    string error = String.Empty;
                    int copied = Copy(Cc.CopyTargetToGAC, targetPath, ref error);
                    // A count of zero counts as failure even without an exception, in which case
                    // error stays empty.
                    if (copied > 0)
                    {
                        WriteOutput(String.Format(WssDeployResources.CopyToGacCmd_CopyToGacSucceeded, targetPath));
                        SetSuccess();
                    }
                    else
                    {
                        WriteOutput(String.Format(WssDeployResources.CopyToGacCmd_CopyToGacError, targetPath, error));
                        SetFailed();
                    }
                }
                else
                {
                    WriteOutput(String.Format(WssDeployResources.CopyToGacCmd_CopyToGacError, targetPath, "file not found"));
                    SetFailed();
                }
            }
        }

        /// <summary>
        /// Returns the action's count; an exception is caught, its message stored in errorText and
        /// 0 returned, so callers see any failure as a count of zero.
        /// </summary>
        private static int Copy(CopyAction action, string path, ref string errorText)
        {
            int result = 0;
            try
            {
                result = action(path);
            }
            catch (Exception ex)
            {
                errorText = ex.Message;
            }
            return result;
        }

    }
}
