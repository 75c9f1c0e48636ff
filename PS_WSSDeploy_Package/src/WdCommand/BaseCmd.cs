/*
 * Provides the shared base for Visual Studio menu commands that act on the project picked in the
 * IDE. Execute copies the worked project and item from DTEManager into static fields, and every
 * static path property reads those fields, so most of them throw InvalidDataException until a
 * project has been captured. When a project exists and a configuration is found or accepted in the
 * settings dialog, Execute resets the static result counter and then runs DoPreExecute, DoExecute
 * and DoPostExecute in that order. Subclasses put their work on one static TaskQueue that all
 * commands share and report outcomes through ICmdResult, and DoPostExecute queues a task that
 * writes the totals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using EnvDTE;

using Microsoft.VisualStudio.Shell;

using ZENRIVAN.WSSDeploy.Client;

using PS_WSSDeploy_Package.Application;
using PS_WSSDeploy_Package.Client;
using PS_WSSDeploy_Package.Settings;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.WdCommand
{
	public abstract class BaseCmd: IWdCmd, ICmdResult
	{
		/// <summary>
		/// All commands and subclasses share this one queue, and Execute clears it at the start of
		/// each run, so tasks still queued from an earlier command are dropped.
		/// </summary>
		private static readonly TaskQueue _TaskQueue = new TaskQueue();  

		/// <summary>
		/// Only Execute sets this, and because it is static, every command sees the project of
		/// whichever command ran last.
		/// </summary>
		private static Project CurrentProject { get; set; }

		private static ProjectItem CurrentProjectItem { get; set; }

		/// <summary>
		/// ClearResultCounter sets both counts back to zero at the start of a run, and SetSuccess
		/// and SetFailed add to them.
		/// </summary>
		public static CommandResultCounter ResultCounter { get; set; } = new CommandResultCounter();

		/// <summary>
		/// Each access builds a new ClientContext and passes this command as the sink for output
		/// and results.
		/// </summary>
		protected ClientContext Cc => new ClientContext(SolutionPath, this);

		public static string ProjectName
		{
			get
			{
				if (CurrentProject == null)
				{
					throw new InvalidDataException(WssDeployResources.BaseCmd_CommandProjectIsNull);
				}

			    return CurrentProject.Name;
			}
		}

		public static string ProjectFullName
		{
			get
			{
                if (CurrentProject == null)
                {
                    throw new InvalidDataException(WssDeployResources.BaseCmd_CommandProjectIsNull);
                }

                return CurrentProject.FullName;
			}
		}

        public static string ProjectPath
		{
			get
			{
                if (CurrentProject == null)
                {
                    throw new InvalidDataException(WssDeployResources.BaseCmd_CommandProjectIsNull);
                }

                return Path.GetDirectoryName(CurrentProject.FullName);
			}
		}
		
        public static string SolutionPath => DTEManager.Instance.SolutionPath;

	    /// <summary>
	    /// Unlike the project properties, this one returns an empty string when no item is worked
	    /// instead of throwing, and it uses only the item's first file name.
	    /// </summary>
	    public static string ProjectItemPath
		{
			get
			{
                if (CurrentProjectItem != null)
                {
                    return CurrentProjectItem.FileNames[0];
                }
                return string.Empty;
			}
		}

		/// <summary>
		/// The list is empty when there is no current project item, even if items are selected in
		/// the IDE; otherwise each selected item is wrapped.
		/// </summary>
		public static List<WdProjectItem> SelectedWdProjectItems
		{
			get
			{
				var wdProjectItems = new List<WdProjectItem>();
                if (CurrentProjectItem != null)
                {
                    var selectedProjectItems = DTEManager.Instance.GetSelectedProjectItems();
                    foreach (var projectItem in selectedProjectItems)
                    {
                        wdProjectItems.Add(new WdProjectItem(projectItem));
                    }
                }

                return wdProjectItems;
			}
		}

	    /// <summary>
	    /// Joins the output folder with the OutputFileName property, so a folder ending in
	    /// bin\Debug and the name MyLib.dll give a path ending in bin\Debug\MyLib.dll.
	    /// </summary>
	    public static string ProjectTargetPath
		{
			get
			{
                var projectOutputPath = (string)CurrentProject.Properties.Item("OutputFileName").Value;
                return Path.Combine(ProjectTargetFolder, projectOutputPath);
			}
		}

	    /// <summary>
	    /// Path.Combine returns the configuration's OutputPath by itself when that path is rooted,
	    /// and otherwise resolves it under the project folder.
	    /// </summary>
	    public static string ProjectTargetFolder
		{
			get
			{
                if (CurrentProject == null)
                {
                    throw new InvalidDataException(WssDeployResources.BaseCmd_CommandProjectIsNull);
                }

                var activeConfiguration = CurrentProject.ConfigurationManager.ActiveConfiguration;
                if (activeConfiguration == null)
                {
                    throw new InvalidDataException(WssDeployResources.BaseCmd_ActiveConfigurationIsNull);
                }

                var projectFullPath = (string)CurrentProject.Properties.Item("FullPath").Value;
                var configurationOutputPath = (string)activeConfiguration.Properties.Item("OutputPath").Value;
                return Path.Combine(projectFullPath, configurationOutputPath);
			}
		}

		/// <summary>
		/// Reads the assembly identity from the built file on disk, so the project has to be built
		/// first, or AssemblyName.GetAssemblyName throws.
		/// </summary>
		public static string ProjectAssemblyFullName
		{
			get
			{
				var assemblyName = AssemblyName.GetAssemblyName(ProjectTargetPath);
				return assemblyName.FullName;
			}
		}

        /// <summary>
        /// SharePoint projects take the name from SharePointProjectManager, and other projects use
        /// the project name plus the WspExt constant.
        /// </summary>
        public static string WSPFileName
		{
			get
			{
                if (IsSharePointProject)
                {
                    return SharePointProjectManager.GetWspName(ProjectFullName);
                }

                return ProjectName + Utils.Constants.WspExt;
			}
		}

        protected static string WSPFullFileName
		{
			get
			{
                if (IsSharePointProject)
                {
                    return SharePointProjectManager.GetWspFullPath(ProjectFullName);
                }

                return Path.Combine(ProjectPath, WSPFileName);
			}
		}

		/// <summary>
		/// Root12Name is tested first, so it wins when both folders exist, and an empty result
		/// makes the root-folder checks below return false.
		/// </summary>
		protected static string RootFolder
		{
			get
			{
				if (Directory.Exists(Path.Combine(ProjectPath, Utils.Constants.Root12Name )))
					return Utils.Constants.Root12Name;
				if (Directory.Exists(Path.Combine(ProjectPath, Utils.Constants.Root14Name ) ))
					return Utils.Constants.Root14Name;
				return "";
			}
		}

        protected static string RootFolderPath => Path.Combine(ProjectPath, RootFolder);

	    protected static string GACFolderPath => Path.Combine(ProjectPath, "GAC");

	    protected static string BuildHeader
		{
			get { return string.Format(WssDeployResources.BaseCmd_WSSDeployStarted, ProjectName, AppConfig.ServerName); }
		}

        protected static Config AppConfig => Config.Values(SolutionPath);

	    /// <summary>
	    /// The root name has to appear as a whole path segment between separators, so a folder
	    /// whose name only begins with the root name does not match.
	    /// </summary>
	    protected static bool ProjectItemIsLocatedAtRootFolder
		{
			get
			{
                return !string.IsNullOrEmpty(RootFolder) && ProjectItemPath.Contains($"{Path.DirectorySeparatorChar}{RootFolder}{Path.DirectorySeparatorChar}");
			}
		}
		
		protected static bool IsLocatedAtRootFolder(string projectItemPath)
		{
            return !string.IsNullOrEmpty(RootFolder) && projectItemPath.Contains($"{Path.DirectorySeparatorChar}{RootFolder}{Path.DirectorySeparatorChar}");
		}

		/// <summary>
		/// Expects a path that contains the root segment, as IsLocatedAtRootFolder tests.
		/// DeploymentPath is whatever follows the first match, so a path like
		/// C:\P\&lt;root&gt;\TEMPLATE\a.xml gives TEMPLATE\a.xml.
		/// </summary>
		protected static RootFile GetRootFile(string projectItemFullPath)
		{
			var rootSegment = $"{Path.DirectorySeparatorChar}{RootFolder}{Path.DirectorySeparatorChar}";
			var rootFile = new RootFile
				       {
					       Path = projectItemFullPath,
					       DeploymentPath = projectItemFullPath.Substring(projectItemFullPath.IndexOf(rootSegment) + rootSegment.Length),
				       };
			return rootFile;
		}

		protected static bool IsSharePointProject => SharePointProjectManager.IsSharePointProject(ProjectFullName);

	    protected static void AddTask(PS_WSSDeploy_Package.Utils.Task task)
		{
			_TaskQueue.Enqueue(task);
		}

		private static void ClearAllTasks()
		{
			_TaskQueue.Clear();
		}

		protected static void ClearResultCounter()
		{
			ResultCounter.Succeeded = 0;
			ResultCounter.Failed = 0;
		}

		protected void Callback(object sender, EventArgs e)
		{
			this.Execute();
		}

		public virtual void Execute()
		{
			ClearAllTasks();

			CurrentProject = DTEManager.Instance.WorkedProject;
			CurrentProjectItem = DTEManager.Instance.WorkedProjectItem;
			// With no usable project, it opens a fresh build window and reports, and none of the
			// Do steps run.
			if (CurrentProject == null || CurrentProject.FullName.Length == 0)
			{
				DTEManager.Instance.StartNewBuildWindow();
				this.WriteOutput( WssDeployResources.BaseCmd_NotSelectedWorkingProject);
			}
			else if (CurrentProject.FullName.Length > 0 && this.DoCheckExistConfig())
			{
				// The counter is reset before the steps run, so the result task queued in
				// DoPostExecute reports only this run.
				ClearResultCounter();
				DoPreExecute();
				DoExecute();
				DoPostExecute();
			}
		}

		/// <summary>
		/// If the solution has no saved configuration, the settings dialog is shown, and the
		/// command goes on only when the user closes it with OK.
		/// </summary>
		public virtual bool DoCheckExistConfig()
		{
		    if (Config.Exists(SolutionPath))
		    {
		        return true;
		    }

		    var settingFrom = new SettingForm(Cc);
		    return DialogResult.OK == settingFrom.ShowDialog();
		}

        public abstract void DoExecute();

        public virtual void DoPreExecute()
		{
            DTEManager.Instance.StartNewBuildWindow();
            DTEManager.Instance.WriteBuildWindow(BuildHeader);
		}

		public virtual void DoPostExecute()
		{
			// This task is queued after whatever DoExecute added, so it comes after that work in
			// the queue.
			AddTask(new WriteResultTask());
		}

		protected virtual vsCommandStatus Status()
		{
			// While no solution is open, the command is shown as supported but disabled.
			var status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusNinched;
		    if (DTEManager.Instance.Application.Solution.IsOpen)
		    {
		        status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
		    }

		    return status;
		}
	
		protected void Build()
		{
			// Passing true makes the call wait until the build finishes before returning.
			DTEManager.Instance.Application.Solution.SolutionBuild.Build(true);
		}
        protected void BuildPackage()
        {
            SharePointProjectManager.BuildPackage(ProjectFullName);
        }

		public void WriteOutput(string msg)
		{
            DTEManager.Instance.WriteBuildWindow(msg);
		}

		public void SetSuccess()
		{
			ResultCounter.Succeeded++;
		}


		public void SetFailed()
		{
            ResultCounter.Failed++;
		}

        /// <summary>
        /// The counter is read when the task runs, not when it is queued, so it shows the totals at
        /// that moment.
        /// </summary>
        private class WriteResultTask : PS_WSSDeploy_Package.Utils.Task
        {
            public void TaskExecute()
            {
                var counter = ResultCounter;
                DTEManager.Instance.WriteBuildWindow(string.Format(WssDeployResources.BaseCmd_RunSucceeded, counter.Succeeded, counter.Failed));
            }
        }
    }

    /// <summary>
    /// BaseCmd implements this and passes itself to ClientContext, which gives the client a way to
    /// write messages and count results.
    /// </summary>
    public interface ICmdResult
    {
        void WriteOutput(string msg);
        void SetSuccess();
        void SetFailed();
    }

    /// <summary>
    /// Command handler
    /// </summary>
    interface IWdCmd
    {
        void Execute();
    }
}
