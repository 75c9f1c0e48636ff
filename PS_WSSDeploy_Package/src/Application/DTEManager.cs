/*
 * Wraps the Visual Studio automation object (DTE2) as one shared, lazily created instance, and
 * answers questions about the current solution, the selection, the active project and the active
 * document. It also writes to the Build pane of the Output window and to the status bar. The first
 * read of Instance fetches the DTE service from the shell and caches it; later reads reuse it. The
 * Output window and the Build pane are looked up on first use and then cached. DTE collections are
 * 1-based, so the first selected item is Item(1).
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;
using EnvDTE80;
using EnvDTE;
using System.Collections;
using System.IO;

namespace PS_WSSDeploy_Package.Application
{
    public class DTEManager
    {
        /// <summary>
        /// Guards the first creation of the instance so that two threads cannot each build their
        /// own DTEManager.
        /// </summary>
        private static readonly object lockFlag = new object();

        private OutputWindow applicationOutputWindow;
        private OutputWindowPane buildWindow;
        private static DTEManager instance;

        public DTE2 Application { get; set; }

        /// <summary>
        /// Private so that Instance is the only way to get an object.
        /// </summary>
        private DTEManager(DTE2 application)
        {
            Application = application;
        }

        public static DTEManager Instance
        {
            get
            {
                // The lock is taken on every read, not only on the first one, so later reads also
                // wait briefly for it.
                lock (lockFlag)
                {
                    if (instance == null)
                    {
                        // If the shell's DTE object is not a DTE2, this returns null and the
                        // instance is cached with a null Application. WriteBuildWindow and
                        // StatusBar check for that case.
                        var application = GetDTE2();
                        instance = new DTEManager(application);
                        return instance;
                    }

                    return instance;
                }
            }
        }

        private static DTE2 GetDTE2()
        {
            var dte = (DTE)Package.GetGlobalService(typeof(DTE));
            // The 'as' cast gives null instead of throwing when the object does not implement
            // DTE2.
            var dte2 = dte as DTE2;

            return dte2;
        }

        public OutputWindow ApplicationOutputWindow
        {
            // Fetched on first read and cached. Setting it to null makes the next read fetch it
            // again.
            get { return applicationOutputWindow ?? (applicationOutputWindow = Application.ToolWindows.OutputWindow); }
            set { applicationOutputWindow = value; }
        }

        public OutputWindowPane BuildWindow
        {
            // The pane is found by its name the first time and reused afterwards; assigning null
            // forces a new lookup.
            get { return buildWindow ?? (buildWindow = ApplicationOutputWindow.OutputWindowPanes.Item("Build")); }
            set { buildWindow = value; }
        }

        public SelectedItem FirstSelectedItem
        {
            get
            {
                SelectedItem item = null;

                // An empty selection leaves the result null rather than indexing into an empty
                // collection.
                if (Application.SelectedItems.Count > 0)
                {
                    item = Application.SelectedItems.Item(1);
                }

                return item;
            }
        }

        public Project SelectedProject
        {
            get { return GetProject(FirstSelectedItem); }
        }

        /// <summary>
        /// A selected file or folder carries a ProjectItem, so its containing project is used. A
        /// selected project node has no ProjectItem, so item.Project is used. A null item gives
        /// null.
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

        public string SolutionPath
        {
            get { return GetSolutionPath(); }
        }

        private string GetSolutionPath()
        {
            // Returns empty when there is no solution or its FullName is empty, for example an
            // unsaved solution. Otherwise it returns the folder, so "C:\Src\App.sln" gives
            // "C:\Src".
            return Application.Solution != null && Application.Solution.FullName.Length > 0 ? Path.GetDirectoryName(Application.Solution.FullName) : string.Empty;
        }

        public Project ActiveProject
        {
            get { return GetActiveProject(); }
        }

        private Project GetActiveProject()
        {
            Project project = null;

            // ActiveSolutionProjects comes back as a plain object holding an array. Only its first
            // element is used, and an empty array gives null.
            var arrayForCast = (Array)Application.ActiveSolutionProjects;
            if (arrayForCast.Length > 0)
            {
                project = (Project)arrayForCast.GetValue(0);
            }

            return project;
        }

        public Project WorkedProject
        {
            get { return GetWorkedProject(); }
        }

        public ProjectItem WorkedProjectItem
        {
            get { return GetWorkedProjectItem(); }
        }

        /// <summary>
        /// When Solution Explorer has focus, the selection decides the project. Otherwise the
        /// active document's project is used, and if there is no document or it has no ProjectItem,
        /// it falls back to the active project.
        /// </summary>
        private Project GetWorkedProject()
        {
            var caption = Application.ActiveWindow.Caption;
            if (caption.StartsWith("Solution Explorer"))
            {
                return GetActiveProject();
            }

            var doc = Application.ActiveDocument;
            if (doc != null && doc.ProjectItem != null) return doc.ProjectItem.ContainingProject;

            return GetActiveProject();
        }

        /// <summary>
        /// Same focus rule as GetWorkedProject, except that an open document's ProjectItem is
        /// returned as is, even when that is null.
        /// </summary>
        private ProjectItem GetWorkedProjectItem()
        {
            var caption = Application.ActiveWindow.Caption;
            if (caption.StartsWith("Solution Explorer"))
            {
                return GetSelectedProjectItem();
            }

            var doc = Application.ActiveDocument;
            if (doc != null) return doc.ProjectItem;

            return GetSelectedProjectItem();
        }

        private ProjectItem GetSelectedProjectItem()
        {
            ProjectItem projectItem = null;

            if (Application.SelectedItems.Count > 0)
            {
                var item = Application.SelectedItems.Item(1);
                projectItem = item.ProjectItem;
            }

            return projectItem;
        }

        /// <summary>
        /// Loops from 1 to Count inclusive because the collection is 1-based. Selected project or
        /// solution nodes add null entries, since they have no ProjectItem.
        /// </summary>
        public List<ProjectItem> GetSelectedProjectItems()
        {
            var result = new List<ProjectItem>();

            for (var i = 1; i <= Application.SelectedItems.Count; i++)
            {
                var item = Application.SelectedItems.Item(i);
                result.Add(item.ProjectItem);
            }

            return result;
        }

        /// <summary>
        /// Runs as an iterator, so the null checks happen only when enumeration starts. It yields
        /// nothing if any link in the chain is null.
        /// </summary>
        public IEnumerable<Project> GetAllProjectOfSolution()
        {
            if (Application != null && Application.Solution != null && Application.Solution.Projects != null)
            {
                foreach (Project item in Application.Solution.Projects)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Activates the Build pane first, then the Output tool window that holds it, so that pane
        /// is the one shown.
        /// </summary>
        public void StartNewBuildWindow()
        {
            BuildWindow.Activate();
            ApplicationOutputWindow.Parent.Activate();
        }

        public void WriteBuildWindow(string text)
        {
            if (Application != null)
            {
                // Appends a newline so that each call appears on its own line in the pane.
                BuildWindow.OutputString(text + Environment.NewLine);
            }
        }

        public void StatusBar(string message)
        {
            if (Application != null) Application.StatusBar.Text = message;
        }

        /// <summary>
        /// Sends the same text to both places. The status bar keeps only the latest message, while
        /// the pane keeps a history.
        /// </summary>
        public void WriteBuildAndStatusBar(string message)
        {
            WriteBuildWindow(message);
            StatusBar(message);
        }
    }
}
