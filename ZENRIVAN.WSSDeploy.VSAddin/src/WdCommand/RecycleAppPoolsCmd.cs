/*
 * Menu command that has the remote service recycle application pools, run as a queued task.
 * CopyToGACCmd also queues a new instance of this class ahead of its copy. That instance has no
 * menu command attached, but its TaskExecute works the same because it only uses static state.
 */
using System;
using Microsoft.VisualStudio.CommandBars;
using ZENRIVAN.WSSDeploy.VSAddin.Application;
using ZENRIVAN.WSSDeploy.VSAddin.Menu;
using ZENRIVAN.WSSDeploy.VSAddin.Utils;
using Command = EnvDTE.Command;

namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
	internal class RecycleAppPoolsCmd : BaseCmd, Task
	{
		#region Factory Methods

		public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
		{
			var instance = new RecycleAppPoolsCmd();
			instance.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
				"RECYCLEAPPPOOLS",
				"&Recycle app pools",
				"Recycle app pools",
				"Global::Ctrl+`,R",
				instance.Execute,
				instance.Status);

			if (DTEManager.Instance.Menu != null)
			{
				DTEManager.Instance.Menu.AddToCommandBars(instance.CommandInstance, beginGroup, commandbars);
			}

			return instance;
		}

		#endregion

		public override void DoExecute()
		{
			AddTask(this);
		}

		public void TaskExecute()
		{
			try
			{
				// A failed call is reported with the exception's message and counted, and the
				// exception does not leave this method.
				Client.RecycleAppPools();
				DTEManager.Instance.WriteBuildWindow("Recycle App Pools: succeeded");
				ResultCounter.Succeeded++;
			}
			catch (Exception e)
			{
				DTEManager.Instance.WriteBuildWindow("Recycle App Pools: error: " + e.Message);
				ResultCounter.Failed++;
			}
		}
	}
}
