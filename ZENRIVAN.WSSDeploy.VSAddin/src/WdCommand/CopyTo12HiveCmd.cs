/*
 * Adds a menu command that doesn't copy anything when clicked. Execute queues the command as a
 * task, and when that task runs, TaskExecute copies TwelveFolderPath into the "12" root through
 * Client. The outcome goes to the Build pane and adds one to either ResultCounter.Succeeded or
 * Failed.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using System;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;

    /// <summary>
    /// Copies the project's whole Twelve folder (TwelveFolderPath) into the 12 hive.
    /// </summary>
    internal class CopyTo12HiveCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            var cmd = new CopyTo12HiveCmd();
            // CreateCommand reuses a command the IDE already knows as ProgID.COPYTO12HIVE, so the
            // Ctrl+` then C binding is set only the first time. The stored Execute and Status
            // delegates let the menu manager route the IDE's calls back to this instance.
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
                "COPYTO12HIVE",
                "&Copy to 12 hive",
                "Copy the files to the 12 hive",
                "Global::Ctrl+`,C",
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
            // The copy is deferred: this command joins BaseCmd's task list, and TaskExecute runs
            // later.
            BaseCmd.AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                // The same path is echoed in both the success and the error message, so the Build
                // pane shows which folder was attempted.
                Client.CopyToRoot("12", TwelveFolderPath);
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Copy to 12 hive \"{0}\": succeeded", TwelveFolderPath));
                ResultCounter.Succeeded += 1;
            }
            catch (Exception ex)
            {
                // An exception from the copy or the success message ends up here and is counted as
                // one failure.
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Copy to 12 hive \"{0}\": error: {1}", TwelveFolderPath, ex.Message));
                ResultCounter.Failed += 1;
            }
        }
    }
}
