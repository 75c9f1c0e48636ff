/*
 * Defines a menu command that stops the remote debugger monitor through Client. Create registers
 * it with its key binding and command bars. DoExecute queues the command itself as its task, and
 * TaskExecute makes the call, writes the outcome to the build window and adds one to either the
 * succeeded or the failed count.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using EnvDTE;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;
    using System;

    internal class KillRemoteDebuggerCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            KillRemoteDebuggerCmd cmd = new KillRemoteDebuggerCmd();
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand("KILLREMOTEDEBUGGER", "&Kill remote debugger", "Kill remote debugger monitor", "Global::Ctrl+`,K", 
                cmd.Execute, cmd.Status);
           
            if (DTEManager.Instance.Menu != null)
            {
                DTEManager.Instance.Menu.AddToCommandBars(cmd.CommandInstance, beginGroup, commandbars);
            }
            return cmd;
        }

        public override void DoExecute()
        {
            // The command implements Task itself, so the queued work is this instance's
            // TaskExecute.
            AddTask(this);
        }

        public void TaskExecute()
        {
            try
            {
                Client.KillRemoteDebuggerMonitor();
                DTEManager.Instance.WriteBuildWindow("Kill remote debugger: succeeded");
                // This is reached only when KillRemoteDebuggerMonitor returns without throwing.
                ResultCounter.Succeeded++;
            }
            catch (Exception ex)
            {
                DTEManager.Instance.WriteBuildWindow("Kill remote debugger: error: " + ex.Message);
                ResultCounter.Failed++;
            }
        }
    }
}
