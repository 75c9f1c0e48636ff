/*
 * Deploys the package file named by WSPFullFileName through Cc when run as a task. Success or
 * failure goes to the output along with the short file name, and the outcome is marked with
 * SetSuccess or SetFailed.
 */
using System;
using PS_WSSDeploy_Package.Utils;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Design;
using ZENRIVAN.WSSDeploy.Client;

namespace PS_WSSDeploy_Package.WdCommand
{
    class DeployCmd : BaseCmd, Task
    {
        public override void DoExecute()
        {
            AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                Cc.Deploy(WSPFullFileName);
                WriteOutput(string.Format(WssDeployResources.DeployFullCmd_DeploySolutionSucceeded, WSPFileName));
                SetSuccess();
            }
            catch (ApplicationException aEx)
            {
                WriteOutput(string.Format(WssDeployResources.DeployFullCmd_DeploySolutionError, WSPFileName, aEx.Message));
                SetFailed();
            }
            catch (Exception ex)
            {
                WriteOutput(string.Format(WssDeployResources.DeployFullCmd_DeploySolutionError, WSPFileName, ex.Message));
                SetFailed();
            }
        }
    }
}
