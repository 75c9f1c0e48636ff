/*
 * Adds a command that copies the selected project item into the 12 hive through Client. The copy
 * runs later as a queued task, and its outcome is written to the Build pane and counted.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using System;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;

    internal class CopyThisTo12HiveCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            var cmd = new CopyThisTo12HiveCmd();
            // The binding is a chord, Ctrl+` followed by T, in the Global scope.
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
                "COPYTHISTO12HIVE",
                "&Copy This to 12 hive",
                "Copy This File to the 12 hive",
                "Global::Ctrl+`,T",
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
            // Only queues the command. The copy itself happens when the queue reaches TaskExecute.
            BaseCmd.AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                // Both checks throw into the catch below, so a missing or misplaced item is
                // reported and counted as a failure rather than raised to the IDE.
                if (string.IsNullOrEmpty(ProjectItemPath))
                {
                    throw new ArgumentException("The project item is not selected");
                }

                if (!ProjectItemIsLocatedAtTwelveFolder)
                {
                    throw new ApplicationException("The project item is not located in Twelve Folder");
                }

                // Copies into the root named "12" from the item's path.
                Client.CopyToRoot("12", ProjectItemPath);
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Copy to 12 hive \"{0}\": succeeded", ProjectItemPath));
                ResultCounter.Succeeded += 1;
            }
            catch (Exception ex)
            {
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Copy to 12 hive \"{0}\": error: {1}", ProjectItemPath, ex.Message));
                ResultCounter.Failed += 1;
            }
        }
    }
}
