/*
 * Menu command that builds and deploys the project's WSP by queueing other commands' tasks instead
 * of doing the work itself. DoExecute queues a BuildCmd only when the WSP file is not yet on disk,
 * and then a CreateCmd followed by a DeployCmd, so creation is queued ahead of deployment.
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
	internal class DeployFullCmd : BaseCmd
	{
		#region Factory Methods

		public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
		{
			var instance = new DeployFullCmd();
			instance.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
				"DEPLOYWSP",
				"&Deploy WSP",
				"Deploy a SharePoint solution from storage",
				"Global::Ctrl+`,D",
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
			// The file is checked when the command is chosen, not when the queued tasks run.
			if (!File.Exists(WSPFullFileName))
			{
				AddTask(new BuildCmd());
			}
			// CreateCmd is queued every time, so the WSP is made again even when the file already
			// exists.
			AddTask(new CreateCmd());
			AddTask(new DeployCmd());
		}

		public void TaskExecute()
		{
			try
			{
				Client.Create(null, WSPFullFileName);
				DTEManager.Instance.WriteBuildWindow(
					string.Format("Create solution '{0}': succeeded", WSPFileName));
				Client.Deploy(WSPFullFileName, new Contract.DeployParams { WspContainsResources = AppConfig.UseAllContentUrls });
				DTEManager.Instance.WriteBuildWindow(
					string.Format("Deploy solution '{0}': succeeded", WSPFileName));
			}
			catch (Exception e)
			{
				DTEManager.Instance.WriteBuildWindow(
					string.Format("Deploy solution '{0}': error: {1}", WSPFileName, e.Message));
			}
		}
	}
}
