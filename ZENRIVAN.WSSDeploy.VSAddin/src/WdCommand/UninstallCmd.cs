/*
 * Menu command that queues itself and, in TaskExecute, asks the server client to uninstall the
 * package at WSPFullFileName, passing UseAllContentUrls as WspContainsResources and counting one
 * success or failure.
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
    /// Retracts and removes the package at WSPFullFileName, using the UseAllContentUrls setting.
    /// </summary>
    internal class UninstallCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            var cmd = new UninstallCmd();
            // Registers the command under Ctrl+` then U, with Execute and Status as its callbacks.
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
                    "UNINSTALLWSP",
                    "&Uninstall WSP",
                    "Uninstall a SharePoint solution in storage",
                    "Global::Ctrl+`,U",
                    cmd.Execute,
                    cmd.Status);

            if (DTEManager.Instance.Menu != null)
            {
                DTEManager.Instance.Menu.AddToCommandBars(cmd.CommandInstance, beginGroup, commandbars);
            }

            return cmd;
        }

        /// <summary>
        /// Nothing happens here beyond queuing; the server call waits for TaskExecute.
        /// </summary>
        public override void DoExecute()
        {
            BaseCmd.AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                // On success, one line goes to the Build pane and the success tally rises by one.
                Client.Uninstall(WSPFullFileName, new Contract.DeployParams { WspContainsResources = AppConfig.UseAllContentUrls });
                DTEManager.Instance.WriteBuildWindow(string.Format("Uninstall solution '{0}': succeeded", WSPFileName));
                ResultCounter.Succeeded += 1;
            }
            catch (Exception ex)
            {
                // Any exception from the client, the settings read or the success line ends up
                // here: its message goes to the Build pane and one failure is counted.
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Uninstall solution '{0}': error: {1}", WSPFileName, ex.Message));
                ResultCounter.Failed += 1;
            }
        }
    }
}
