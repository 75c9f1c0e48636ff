/*
 * Wraps the IDE automation object as one lazily created shared instance that finds the project and
 * project item a command should act on, and writes text to the Build pane of the Output window and
 * to the status bar. The selection properties read the IDE's current state on every get. The
 * Output window and its Build pane are fetched once and then cached. The instance takes its IDE
 * and add-in objects from Connect on first request, so Connect.Application and
 * Connect.AddInInstance must be set before anything reads Instance. It also builds the
 * VSMenuManager that commands register with.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.Application
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using EnvDTE;
    using EnvDTE80;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;

    /// <summary>
    /// Callers reach it only through Instance, since the constructor is private.
    /// </summary>
    public class DTEManager
    {
        private OutputWindow applicationOutputWindow;
        private OutputWindowPane buildWindow;
        private static readonly object instanceLock = new object();
        private static DTEManager instance;

        private DTEManager(DTE2 application, AddIn addInInst)
        {
            this.Application = application;
            this.AddInInstance = addInInst;
            this.Menu = new VSMenuManager(this.Application, this.AddInInstance);
            this.RunningCommand = false;
        }

        public OutputWindow ApplicationOutputWindow
        {
            get
            {
                // The ?? assignment fetches the Output window only while the field is null and
                // stores it, so later reads return the same object.
                return this.applicationOutputWindow ?? 
                    (this.applicationOutputWindow = this.Application.ToolWindows.OutputWindow);
            }

            set
            {
                this.applicationOutputWindow = value;
            }
        }

        public OutputWindowPane BuildWindow
        {
            get
            {
                // The pane is looked up by the name "Build" and then cached. Setting the property
                // to null makes the next read look it up again.
                return this.buildWindow ?? 
                    (this.buildWindow = 
                    this.ApplicationOutputWindow.OutputWindowPanes.Item("Build"));
            }

            set
            {
                this.buildWindow = value;
            }
        }

        public DTE2 Application { get; set; }

        /// <summary>
        /// SelectedItems is indexed from 1, so Item(1) is the first selected node. With nothing
        /// selected the result is null.
        /// </summary>
        public SelectedItem FirstSelectedItem
        {
            get
            {
                SelectedItem selectedItem = null;
                if (this.Application.SelectedItems.Count > 0)
                {
                    selectedItem = this.Application.SelectedItems.Item(1);
                }

                return selectedItem;
            }
        }

        public Project SelectedProject
        {
            get
            {
                return this.GetProject(this.FirstSelectedItem);
            }
        }

        public string SolutionPath
        {
            get
            {
                return this.GetSolutionPath();
            }
        }

        public Project ActiveProject
        {
            get
            {
                return this.GetActiveProject();
            }
        }

        public Project WorkedProject
        {
            get
            {
                return this.GetWorkedProject();
            }
        }

        public ProjectItem WorkedProjectItem
        {
            get
            {
                return this.GetWorkedProjectItem();
            }
        }

        private AddIn AddInInstance { get; set; }

        public VSMenuManager Menu { get; set; }

        public bool RunningCommand { get; set; }

        /// <summary>
        /// The lock makes the null check and the creation one step, so two threads asking at once
        /// still get a single instance.
        /// </summary>
        public static DTEManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return instance ??
                        (instance = new DTEManager(Connect.Application, Connect.AddInInstance));
                }
            }
        }

        /// <summary>
        /// Being an iterator, its null checks run only when enumeration starts. With no solution or
        /// no projects it yields nothing instead of throwing.
        /// </summary>
        public IEnumerable<Project> GetAllProjectOfSolution()
        {
            if (this.Application != null &&
                this.Application.Solution != null &&
                this.Application.Solution.Projects != null)
            {
                foreach (Project project in this.Application.Solution.Projects)
                {
                    yield return project;
                }
            }
        }

        /// <summary>
        /// Clears the Build pane, brings it forward, and then activates the Output window itself,
        /// so the next run's output starts on an empty, visible pane.
        /// </summary>
        public void StartNewBuildWindow()
        {
            this.BuildWindow.Clear();
            this.BuildWindow.Activate();
            this.ApplicationOutputWindow.Parent.Activate();
        }

        /// <summary>
        /// Adds a line break after each call, so one call writes one line. It does nothing when
        /// there is no IDE object.
        /// </summary>
        public void WriteBuildWindow(string text)
        {
            if (this.Application != null)
            {
                this.BuildWindow.OutputString(text + Environment.NewLine);
            }
        }

        public void StatusBar(string message)
        {
            if (this.Application != null)
            {
                this.Application.StatusBar.Text = message;
            }
        }

        public void WriteBuildAndStatusBar(string message)
        {
            this.WriteBuildWindow(message);
            this.StatusBar(message);
        }

        /// <summary>
        /// A selected file or folder yields the project that contains it. A selected project node
        /// has no ProjectItem, so its Project is used. A null item gives null.
        /// </summary>
        private Project GetProject(SelectedItem item)
        {
            Project project = null;
            if (item != null)
            {
                if (item.ProjectItem != null)
                {
                    project = item.ProjectItem.ContainingProject;
                }
                else
                {
                    project = item.Project;
                }
            }

            return project;
        }

        private Project GetActiveProject()
        {
            Project project = null;
            // ActiveSolutionProjects comes back as an object array. Only its first entry is used,
            // and an empty array gives null.
            Array array = (Array)this.Application.ActiveSolutionProjects;
            if (array.Length > 0)
            {
                project = (Project)array.GetValue(0);
            }

            return project;
        }

        private ProjectItem GetSelectedProjectItem()
        {
            ProjectItem selectedItem = null;
            if (this.Application.SelectedItems.Count > 0)
            {
                // Null both when nothing is selected and when the first selected node is not a
                // project item, such as a project node.
                selectedItem = this.Application.SelectedItems.Item(1).ProjectItem;
            }

            return selectedItem;
        }

        /// <summary>
        /// For a FullName of C:\Src\Deploy.sln the result is C:\Src.
        /// </summary>
        private string GetSolutionPath()
        {
            // Returns an empty string when there is no solution object or no solution is open.
            return (this.Application.Solution != null && this.Application.Solution.FullName.Length > 0) ?
                System.IO.Path.GetDirectoryName(this.Application.Solution.FullName) : string.Empty;
        }

        private Project GetWorkedProject()
        {
            string caption = this.Application.ActiveWindow.Caption;
            // While Solution Explorer has focus (caption prefix "Solution Explorer -"), its
            // selection decides. Otherwise the active document's project decides. With no document
            // open, or one of no project, it falls back to the active solution projects.
            if (caption.StartsWith("Solution Explorer -"))
            {
                return this.GetActiveProject();
            }

            Document activeDocument = this.Application.ActiveDocument;
            if (activeDocument != null && activeDocument.ProjectItem != null)
            {
                return activeDocument.ProjectItem.ContainingProject;
            }

            return this.GetActiveProject();
        }

        /// <summary>
        /// Unlike GetWorkedProject, an open document's ProjectItem is returned even when it is
        /// null, as for a file outside any project. The selection fallback applies only when no
        /// document is open.
        /// </summary>
        private ProjectItem GetWorkedProjectItem()
        {
            string caption = this.Application.ActiveWindow.Caption;
            if (caption.StartsWith("Solution Explorer -"))
            {
                return this.GetSelectedProjectItem();
            }

            Document activeDocument = this.Application.ActiveDocument;
            if (activeDocument != null)
            {
                return activeDocument.ProjectItem;
            }

            return this.GetSelectedProjectItem();
        }
    }
}
