/*
 * Common base for the add-in's menu commands. Execute records the project and item that the host
 * is working on, makes sure a settings file exists, and then runs pre-execute, the subclass's
 * DoExecute and post-execute in that order. Subclasses mostly enqueue Task objects into one static
 * queue shared by all commands, and post-execute then adds a WriteResultTask. Project paths, the
 * WSP name and a new WSSDeployClient are all worked out on demand from the recorded project and
 * from the settings file in the solution folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using ZENRIVAN.WSSDeploy.Client;
using ZENRIVAN.WSSDeploy.VSAddin.Application;
using ZENRIVAN.WSSDeploy.VSAddin.Menu;
using ZENRIVAN.WSSDeploy.VSAddin.Settings;
using ZENRIVAN.WSSDeploy.VSAddin.Utils;
using Command = EnvDTE.Command;

namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
	public abstract class BaseCmd : IWdCmd
	{
		#region Private Fields

		/// <summary>
		/// Static, so all commands share one queue; Execute clears it before a command queues its
		/// own tasks.
		/// </summary>
		private static readonly TaskQueue taskQueue = new TaskQueue();

		#endregion

		#region Properties

		protected Command CommandInstance { get; set; }
		protected CommandBarControl CommandControl { get; set; }
		/// <summary>
		/// Static and overwritten by each Execute, so the path properties below reflect the command
		/// that ran most recently.
		/// </summary>
		private static Project CurrentProject { get; set; }
		private static ProjectItem CurrentProjectItem { get; set; }
		public static CommandResultCounter ResultCounter { get; set; }

		protected static WSSDeployClient Client
		{
			get
			{
				// Builds a new client on every access from the current settings. The certificate
				// file name is blanked when UseCertificate is off, but the certificate password is
				// passed either way.
				return new WSSDeployClient(new ZENRIVAN.WSSDeploy.Client.WSSDeployClient.Params
				                           	{
				                           		ServerName = AppConfig.ServerName,
				                           		ServicePort = AppConfig.ServicePort,
				                           		CertificateFileName = AppConfig.UseCertificate ? AppConfig.CertificateFileName : string.Empty,
				                           		CertificateFilePassword = AppConfig.CertificateFilePassword,
				                           		IdentityDnsName = AppConfig.IdentityDnsName
				                           	});
			}
		}

		public static string ProjectName
		{
			get
			{
				if (CurrentProject == null) throw new InvalidDataException("Command project is null");
				return CurrentProject.Name;
			}
		}

		public static string ProjectPath
		{
			get
			{
				if (CurrentProject == null) throw new InvalidDataException("Command project is null");
				return Path.GetDirectoryName(CurrentProject.FullName);
			}
		}

		public static string SolutionPath
		{
			get { return DTEManager.Instance.SolutionPath; }
		}

		public static string ProjectItemPath
		{
			get
			{
				if (CurrentProjectItem != null)
				{
					// Only the item's first file name is used.
					return CurrentProjectItem.FileNames[0];
				}
				return string.Empty;
			}
		}

		public static string ProjectTargetPath
		{
			get
			{
				if (CurrentProject == null) throw new InvalidDataException("Command project is null");

				var configuration = CurrentProject.ConfigurationManager.ActiveConfiguration;
				if (configuration == null) throw new InvalidDataException("ActiveConfiguration is null");

				// Example: FullPath C:\Proj\, OutputPath bin\Debug\ and OutputFileName My.dll
				// combine to C:\Proj\bin\Debug\My.dll.
				var projectPath = (string) CurrentProject.Properties.Item("FullPath").Value;
				var outputPath = (string) configuration.Properties.Item("OutputPath").Value;
				var outputFileName = (string) CurrentProject.Properties.Item("OutputFileName").Value;

				return Path.Combine(Path.Combine(projectPath, outputPath), outputFileName);
			}
		}

		public static string WSPFileName
		{
			get { return ProjectName + ".wsp"; }
		}

		protected static string WSPFullFileName
		{
			get { return Path.Combine(ProjectPath, WSPFileName); }
		}

		protected static string TwelveFolderPath
		{
			get { return Path.Combine(ProjectPath, "12"); }
		}

		protected static string GACFolderPath
		{
			get { return Path.Combine(ProjectPath, "GAC"); }
		}

		protected static bool ProjectItemIsLocatedAtTwelveFolder
		{
			// Matches a folder named exactly 12 anywhere in the item path, such as
			// ...\12\TEMPLATE\x.aspx. An empty ProjectItemPath gives false.
			get { return ProjectItemPath.Contains(Path.DirectorySeparatorChar + "12" + Path.DirectorySeparatorChar); }
		}

		protected static string BuildHeader
		{
			get { return string.Format("------ WSSDeploy started: Project: {0}, Remote server: {1} ------", ProjectName, AppConfig.ServerName); }
		}

		protected static Config AppConfig
		{
			// Each access loads the file again through Config.Values, so one command may read it
			// several times and will see edits made in between.
			get { return Config.Values(SolutionPath); }
		}

		#endregion

		#region Constructors

		static BaseCmd()
		{
			ResultCounter = new CommandResultCounter();
		}

		#endregion

		#region Methods

		protected static void AddTask(Task task)
		{
			taskQueue.Enqueue(task);
		}

		private static void ClearAllTasks()
		{
			taskQueue.Clear();
		}

		protected static void ClearResultCounter()
		{
			ResultCounter.Succeeded = 0;
			ResultCounter.Failed = 0;
		}

		public virtual void Execute()
		{
			// Clearing first drops any tasks still queued from an earlier command.
			ClearAllTasks();

			CurrentProject = DTEManager.Instance.WorkedProject;
			CurrentProjectItem = DTEManager.Instance.WorkedProjectItem;

			// Nothing runs, not even the build window header, if there is no project, the project
			// has an empty path, or the user cancels the settings dialog.
			if (CurrentProject != null &&
			    CurrentProject.FullName.Length > 0 &&
			    DoCheckExistConfig())
			{
				ClearResultCounter();
				DoPreExecute();
				DoExecute();
				DoPostExecute();
			}
		}

		public abstract void DoExecute();

		public virtual bool DoCheckExistConfig()
		{
			// The dialog is shown only when the file is missing, and the command goes on only if
			// the user closes it with OK.
			if (!Config.Exists(SolutionPath))
			{
				var form = new SettingForm(SolutionPath);
				return DialogResult.OK == form.ShowDialog();
			}
			return true;
		}

		public virtual void DoPreExecute()
		{
			DTEManager.Instance.StartNewBuildWindow();
			DTEManager.Instance.WriteBuildWindow(BuildHeader);
		}

		public virtual void DoPostExecute()
		{
			// Added after the tasks DoExecute queued.
			AddTask(new WriteResultTask());
		}

		protected virtual vsCommandStatus Status()
		{
			// Without an open solution the command is reported as supported but not enabled; with
			// a solution open it is enabled.
			var status = vsCommandStatus.vsCommandStatusNinched | vsCommandStatus.vsCommandStatusSupported;

			if (DTEManager.Instance.Application.Solution.IsOpen)
			{
				status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
			}

			return status;
		}

		#endregion
	}
}
