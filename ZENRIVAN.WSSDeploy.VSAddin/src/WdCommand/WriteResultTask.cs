/*
 * Writes the totals of succeeded and failed tasks to the Build pane as one summary line.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using ZENRIVAN.WSSDeploy.VSAddin.Application;

    using ZENRIVAN.WSSDeploy.VSAddin.Utils;

    /// <summary>
    /// Write result
    /// </summary>
    internal class WriteResultTask : Task
    {
        public void TaskExecute()
        {
            CommandResultCounter resultCounter = BaseCmd.ResultCounter;
            // For 2 successes and 1 failure this writes: ========== Run: 2 succeeded, 1 failed
            // ==========
            DTEManager.Instance.WriteBuildWindow(
                string.Format(
                @"========== Run: {0} succeeded, {1} failed ==========",
                resultCounter.Succeeded,
                resultCounter.Failed));
        }
    }
}
