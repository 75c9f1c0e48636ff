/*
 * Menu command that copies assemblies to the GAC on the remote server, optionally after recycling
 * application pools. DoExecute queues a RecycleAppPoolsCmd first when the settings ask for it,
 * then queues this object as a task. When the task runs, it copies the project's GAC folder and,
 * if UseTargetPath is on, the project's build output. Each result is logged to the build window
 * and counted in ResultCounter.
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
	internal class CopyToGACCmd : BaseCmd, Task
	{
		/// <summary>
		/// Takes a path and returns how many items were copied; both client copy methods used below
		/// fit this shape.
		/// </summary>
		public delegate int CopyAction(string path);

		#region Factory Methods

		public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
		{
			var instance = new CopyToGACCmd();
			instance.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
				"COPYTOGAC",
				"&Copy to GAC",
				"Copy the files to the GAC",
				"Global::Ctrl+`,G",
				instance.Execute,
				instance.Status);

			if (DTEManager.Instance != null)
			{
				DTEManager.Instance.Menu.AddToCommandBars(instance.CommandInstance, beginGroup, commandbars);
			}

			return instance;
		}

		#endregion

		public override void DoExecute()
		{
			if (AppConfig.RecycleAppPoolsBeforeCopyToGAC)
			{
				AddTask(new RecycleAppPoolsCmd());
			}
			AddTask(this);
		}

		public void TaskExecute()
		{
			var gacDirectoryExist = Directory.Exists(GACFolderPath);

			var targetFullFileName = ProjectTargetPath;
			var useTargetPath = AppConfig.UseTargetPath;
			var targetFileExist = File.Exists(targetFullFileName);

			// Outcomes: if the GAC folder exists, it is copied. If it is absent and UseTargetPath
			// is off, one failure is counted. If it is absent and UseTargetPath is on, nothing is
			// done here, because the target copy below takes over.
			if (gacDirectoryExist)
			{
				string exceptionText;
				var copiedCount = Copy(Client.CopyToGAC, GACFolderPath, out exceptionText);

				// A count of zero counts as a failure even when no exception was thrown, and in
				// that case the logged error text is empty.
				if (copiedCount > 0)
				{
					DTEManager.Instance.WriteBuildWindow(
						string.Format("Copy to GAC \"{0}\": succeeded ({1} copied)", GACFolderPath, copiedCount));
					ResultCounter.Succeeded++;
				}
				else
				{
					DTEManager.Instance.WriteBuildWindow(
						string.Format("Copy to GAC \"{0}\": error: {1}", GACFolderPath, exceptionText));
					ResultCounter.Failed++;
				}
			}
			else if (!useTargetPath)
			{
				DTEManager.Instance.WriteBuildWindow(
					string.Format("Copy to GAC \"{0}\": error: folder not found", GACFolderPath));
				ResultCounter.Failed++;
			}

			if (useTargetPath)
			{
				if (targetFileExist)
				{
					string exceptionText;
					var copiedCount = Copy(Client.CopyTargetToGAC, targetFullFileName, out exceptionText);

					if (copiedCount > 0)
					{
						DTEManager.Instance.WriteBuildWindow(
							string.Format("Copy to GAC \"{0}\": succeeded", targetFullFileName));
						ResultCounter.Succeeded++;
					}
					else
					{
						DTEManager.Instance.WriteBuildWindow(
							string.Format("Copy to GAC \"{0}\": error: {1}", targetFullFileName, exceptionText));
						ResultCounter.Failed++;
					}
				}
				else
				{
					DTEManager.Instance.WriteBuildWindow(
						string.Format("Copy to GAC \"{0}\": error: file not found", targetFullFileName));
					ResultCounter.Failed++;
				}
			}
		}

		/// <summary>
		/// Turns any exception from the action into a count of 0 plus the exception's message, so
		/// TaskExecute judges success by the count alone.
		/// </summary>
		private int Copy(CopyAction action, string path, out string errorText)
		{
			var copiedCount = 0;
			errorText = string.Empty;

			try
			{
				copiedCount = action(path);
			}
			catch (Exception e)
			{
				errorText = e.Message;
			}

			return copiedCount;
		}
	}
}
