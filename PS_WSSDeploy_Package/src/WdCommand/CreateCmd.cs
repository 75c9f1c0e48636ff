/*
 * Adds the WSP solution file as a task. The work happens in TaskExecute, which calls Cc.Create on
 * the full WSP path and reports the result.
 */
using System;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
    class CreateCmd : BaseCmd, Task
    {
        public override void DoExecute()
        {
            AddTask(this);
        }

        #region Task 成员

        public void TaskExecute()
        {
            try
            {
                Cc.Create(WSPFullFileName);
                WriteOutput(string.Format(WssDeployResources.CreateCmd_AddSolutionSucceeded, WSPFileName));
                SetSuccess();
            }
            catch (Exception ex)
            {
                // Any exception is turned into an error message with its text and a failure.
                WriteOutput(string.Format(WssDeployResources.CreateCmd_AddSolutionError, WSPFileName, ex.Message));
                SetFailed();
            }
        }

        #endregion
    }
}
