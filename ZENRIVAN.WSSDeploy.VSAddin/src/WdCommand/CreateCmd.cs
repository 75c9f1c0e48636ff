/*
 * Menu command that has the remote service build the project's WSP file, run as a queued task,
 * with the result written to the build window and counted in ResultCounter.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.CommandBars;
using ZENRIVAN.WSSDeploy.VSAddin.Application;
using ZENRIVAN.WSSDeploy.VSAddin.Menu;
using ZENRIVAN.WSSDeploy.VSAddin.Utils;
using Command = EnvDTE.Command;

namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
	internal class CreateCmd : BaseCmd, Task
	{
		#region Factory Methods

		public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
		{
			var instance = new CreateCmd();
			instance.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
				"CREATEWSP",
				"&Create WSP",
				"Create a SharePoint solution from storage",
				"Global::Ctrl+`,Z",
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
				// The output goes to ProjectName.wsp in the project folder, so a project MyFeature
				// yields MyFeature.wsp beside its project file. Any exception is reported and
				// counted as a failure instead of leaving the method.
				Client.Create(null, WSPFullFileName);
				DTEManager.Instance.WriteBuildWindow(
					string.Format("Create solution '{0}': succeeded", WSPFileName));
				ResultCounter.Succeeded++;
			}
			catch (Exception e)
			{
				DTEManager.Instance.WriteBuildWindow(
					string.Format("Create solution '{0}': error: {1}", WSPFileName, e.Message));
				ResultCounter.Failed++;
			}
		}
	}
}
