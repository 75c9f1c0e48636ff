/*
 * Adds the Deploy WSP menu command. Running it queues the command as a task, and that task calls
 * Client.Deploy with the full package path. The outcome is logged by short file name and counted
 * in ResultCounter.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using System;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Settings;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;

    /// <summary>
    /// Deploys the package at WSPFullFileName. The UseAllContentUrls setting is passed straight
    /// through to the client.
    /// </summary>
    internal class DeployCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            var cmd = new DeployCmd();
            // A command the IDE already knows as ProgID.DEPLOYWSP is reused, so the Ctrl+` then D
            // binding is applied only when it is first created.
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
                "DEPLOYWSP",
                "&Deploy WSP",
                "Deploy a SharePoint solution from storage",
                "Global::Ctrl+`,D",
                cmd.Execute,
                cmd.Status);

            if (DTEManager.Instance.Menu != null)
            {
                DTEManager.Instance.Menu.AddToCommandBars(cmd.CommandInstance, beginGroup, commandbars);
            }

            return cmd;
        }

        public override void DoExecute()
        {
            // Only this task is queued; unlike UpgradeCmd, no wspbuilder step runs before
            // deploying.
            BaseCmd.AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                // The client gets WSPFullFileName, while both messages show only WSPFileName.
                Client.Deploy(WSPFullFileName, new Contract.DeployParams { WspContainsResources = AppConfig.UseAllContentUrls });
                DTEManager.Instance.WriteBuildWindow(string.Format("Deploy solution '{0}': succeeded", WSPFileName));
                ResultCounter.Succeeded += 1;
            }
            catch (Exception ex)
            {
                // An exception from the deploy call or the success message is reported here and
                // counted as one failure.
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Deploy solution '{0}': error: {1}", WSPFileName, ex.Message));
                ResultCounter.Failed += 1;
            }
        }
    }
}
