/*
 * Adds a command, bound to Ctrl+` then M, that queues a task. The task starts the remote debugger
 * monitor through Client, using the login and password from the add-in configuration.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Settings;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;

    internal class StartRemoteDebuggerCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            var cmd = new StartRemoteDebuggerCmd();
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
                "STARTREMOTEDEBUGGER",
                "&Start remote debugger",
                "Start remote debugger",
                "Global::Ctrl+`,M",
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
            // The monitor is started later by the queued task, not by the command call itself.
            BaseCmd.AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                Config config = AppConfig;
                Client.StartRemoteDebuggerMonitor(config.RemoteDebuggerLogin, config.RemoteDebuggerPassword);
                DTEManager.Instance.WriteBuildWindow("Start remote debugger: succeeded");
                ResultCounter.Succeeded += 1;
            }
            catch (System.Exception ex)
            {
                // A failure in either call is written to the Build pane and counted, not raised.
                DTEManager.Instance.WriteBuildWindow("Start remote debugger: error: " + ex.Message);
                ResultCounter.Failed += 1;
            }
        }
    }
}
