// Stands in for the Visual Studio IDE's automation model (DTE2): a solution folder on disk (solution file, its
// projects, their files), the selection, active window and document, the Output window's Build pane, the status
// bar, named commands and command bars. Only the members that the add-in and the package call are answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio
{
    /// <summary>
    /// Builds the DTE2 object graph once in the constructor from the .sln file and each project
    /// file it names, while Selection, Commands, Bars, ActiveDocument, the active window caption
    /// and the Build pane text stay in plain fields that callers set and read. The member tables
    /// read those fields through delegates made with F, so later changes show through the DTE2.
    /// </summary>
    public class Ide
    {
        public static readonly string[] BarNames = { "Menu Bar", "Tools", "Build", "Project", "Solution", "Item", "Folder" };

        public readonly DTE2 Dte;
        public readonly string SolutionFile;
        public readonly List<Project> Projects = new List<Project>();
        public readonly List<SelectedItem> Selection = new List<SelectedItem>();
        public readonly List<Command> Commands = new List<Command>();
        public readonly Dictionary<string, List<Command>> Bars = new Dictionary<string, List<Command>>(StringComparer.OrdinalIgnoreCase);
        public string ActiveWindowCaption;
        public Document ActiveDocument;
        public int SolutionBuilds;
        private readonly StringBuilder buildPane = new StringBuilder();
        private readonly StatusBar statusBar = Stand.Of<StatusBar>("get_Text", string.Empty, "Clear", null);

        public static Func<object[], object> F(Func<object[], object> member)
        {
            return member;
        }

        /// <param name="solution">A solution folder or .sln file; null or a folder without one: no solution open.</param>
        public Ide(string solution)
        {
            SolutionFile = solution == null ? string.Empty
                : Directory.Exists(solution) ? Directory.GetFiles(solution, "*.sln").FirstOrDefault() ?? string.Empty
                : Path.GetFullPath(solution);
            string solutionDir = SolutionFile.Length > 0 ? Path.GetDirectoryName(SolutionFile) : string.Empty;
            if (SolutionFile.Length > 0)
            {
                foreach (Match m in Regex.Matches(File.ReadAllText(SolutionFile), "Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\",\\s*\"([^\"]*)\""))
                {
                    string file = Path.GetFullPath(Path.Combine(solutionDir, m.Groups[2].Value.Replace('\\', Path.DirectorySeparatorChar)));
                    if (File.Exists(file)) Projects.Add(MakeProject(m.Groups[1].Value, file));
                }
            }

            foreach (string name in BarNames) Bars[name] = new List<Command>();
            ActiveWindowCaption = "Solution Explorer - " + Path.GetFileNameWithoutExtension(SolutionFile);

            var pane = Stand.Of<OutputWindowPane>("get_Name", "Build", "Activate", null,
                "Clear", F(a => { lock (buildPane) buildPane.Clear(); return null; }),
                "OutputString", F(a => { lock (buildPane) buildPane.Append((string)a[0]); return null; }));
            var outputWindow = Stand.Of<OutputWindow>(
                "get_OutputWindowPanes", Stand.Of<OutputWindowPanes>("Item", F(a => "Build".Equals(a[0]) ? pane : throw new ArgumentException("No pane " + a[0]))),
                "get_Parent", Stand.Of<Window>("get_Caption", "Output", "Activate", null));
            var projects = Stand.Of<Projects>("get_Count", Projects.Count, "Item", F(a => Projects[(int)a[0] - 1]),
                "GetEnumerator", F(a => Projects.GetEnumerator()));
            var solutionObject = Stand.Of<Solution>("get_FullName", SolutionFile, "get_IsOpen", SolutionFile.Length > 0,
                "get_Projects", projects, "get_Count", Projects.Count,
                "get_SolutionBuild", Stand.Of<SolutionBuild>("Build", F(a => SolutionBuilds++)));
            var selectedItems = Stand.Of<SelectedItems>("get_Count", F(a => Selection.Count), "Item", F(a => Selection[(int)a[0] - 1]),
                "GetEnumerator", F(a => Selection.GetEnumerator()));
            var commands = Stand.Of<Commands2>(
                "Item", F(a => Commands.FirstOrDefault(c => c.Name == (string)a[0]) ?? throw new ArgumentException("No command " + a[0])),
                "AddNamedCommand2", F(a => AddCommand(((AddIn)a[0]).ProgID + "." + a[1], (string)a[2], (string)a[3])),
                "get_Count", F(a => Commands.Count), "GetEnumerator", F(a => Commands.GetEnumerator()));
            var commandBars = Stand.Of<CommandBars>("get_Item", F(a => Bars.ContainsKey((string)a[0]) ? MakeBar((string)a[0]) : throw new ArgumentException("No command bar " + a[0])));

            Dte = Stand.Of<DTE2>("get_Name", "Microsoft Visual Studio (stand-in)", "get_Version", "9.0",
                "get_Solution", solutionObject, "get_ToolWindows", Stand.Of<ToolWindows>("get_OutputWindow", outputWindow),
                "get_StatusBar", statusBar, "get_SelectedItems", selectedItems, "get_Commands", commands, "get_CommandBars", commandBars,
                "get_ActiveSolutionProjects", F(a => ActiveSolutionProjects()),
                "get_ActiveWindow", F(a => Stand.Of<Window>("get_Caption", ActiveWindowCaption)),
                "get_ActiveDocument", F(a => ActiveDocument));
        }

        public string SolutionDir => SolutionFile.Length > 0 ? Path.GetDirectoryName(SolutionFile) : Directory.GetCurrentDirectory();

        public string BuildPane
        {
            get { lock (buildPane) return buildPane.ToString(); }
        }

        public string StatusBarText => statusBar.Text;

        public AddIn MakeAddIn(string progId, object connect)
        {
            return Stand.Of<AddIn>("get_ProgID", progId, "get_Name", progId, "get_Object", connect, "get_Connected", true, "get_DTE", Dte);
        }

        /// <summary>Selects a project (its file or folder) or a file or folder of a project, as a click in Solution Explorer.</summary>
        public void Select(string path)
        {
            string full = FullPath(path);
            Project project = Projects.FirstOrDefault(p => p.FullName == full || Path.GetDirectoryName(p.FullName) == full);
            Selection.Add(project != null
                ? Stand.Of<SelectedItem>("get_Name", project.Name, "get_Project", project, "get_ProjectItem", null)
                : Stand.Of<SelectedItem>("get_Name", Path.GetFileName(full), "get_Project", null, "get_ProjectItem", Item(full)));
        }

        /// <summary>Opens a file as the active document, its editor the active window; a file of no project has no project item.</summary>
        public void OpenDocument(string path)
        {
            string full = FullPath(path);
            ActiveDocument = Stand.Of<Document>("get_FullName", full, "get_Name", Path.GetFileName(full), "get_ProjectItem", ProjectOf(full) != null ? Item(full) : null);
            ActiveWindowCaption = Path.GetFileName(full);
        }

        private Project ProjectOf(string full)
        {
            // Any file under a project's folder counts as that project's item, listed in the
            // project file or not, and the first such project wins; Visual Studio only has items
            // for files the project includes.
            return Projects.FirstOrDefault(p => full.StartsWith(Path.GetDirectoryName(p.FullName) + Path.DirectorySeparatorChar));
        }

        public ProjectItem Item(string full)
        {
            Project project = ProjectOf(full)
                ?? throw new ArgumentException(full + " is in no project of the solution");
            return Stand.Of<ProjectItem>("get_Name", Path.GetFileName(full), "get_FileCount", (short)1, "get_FileNames", F(a => full),
                "get_ContainingProject", project);
        }

        /// <summary>The bar whose control runs the command, or null when no menu shows it.</summary>
        public string MenuOf(string commandName)
        {
            return Bars.Where(b => b.Value.Any(c => c.Name == commandName)).Select(b => b.Key).FirstOrDefault();
        }

        private string FullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(SolutionDir, path)).TrimEnd(Path.DirectorySeparatorChar);
        }

        private object[] ActiveSolutionProjects()
        {
            return Selection.Select(s => s.Project ?? s.ProjectItem.ContainingProject).Distinct().Cast<object>().ToArray();
        }

        private Command AddCommand(string name, string text, string tooltip)
        {
            Command command = null;
            command = Stand.Of<Command>("get_Name", name, "get_LocalizedName", text, "get_IsAvailable", true,
                "AddControl", F(a =>
                {
                    Bars[((CommandBar)a[0]).Name].Add(command);
                    return Stand.Of<CommandBarControl>("get_Caption", text, "get_TooltipText", tooltip);
                }));
            Commands.Add(command);
            return command;
        }

        private CommandBar MakeBar(string name)
        {
            return Stand.Of<CommandBar>("get_Name", name, "get_Controls", Stand.Of<CommandBarControls>("get_Count", F(a => Bars[name].Count)));
        }

        private static Project MakeProject(string name, string file)
        {
            string xml = File.ReadAllText(file);
            Func<string, string> tag = t => Regex.Match(xml, "<" + t + ">([^<]*)</" + t + ">") is var m && m.Success ? m.Groups[1].Value : null;
            string outputPath = (tag("OutputPath") ?? "bin\\Debug\\").Replace('\\', Path.DirectorySeparatorChar);
            string outputFile = (tag("AssemblyName") ?? name) + ((tag("OutputType") ?? "Library") == "Library" ? ".dll" : ".exe");
            // The active configuration is always Debug, with OutputPath taken from the first
            // OutputPath element of the project file regardless of its condition, where Visual
            // Studio uses the configuration chosen for the solution.
            var configuration = Stand.Of<Configuration>("get_ConfigurationName", "Debug", "get_Properties", Properties("OutputPath", outputPath));
            return Stand.Of<Project>("get_Name", name, "get_FullName", file, "get_FileName", file,
                "get_Properties", Properties("FullPath", Path.GetDirectoryName(file) + Path.DirectorySeparatorChar, "OutputFileName", outputFile),
                "get_ConfigurationManager", Stand.Of<ConfigurationManager>("get_ActiveConfiguration", configuration));
        }

        private static Properties Properties(params string[] pairs)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) values[pairs[i]] = pairs[i + 1];
            return Stand.Of<Properties>("Item", F(a => values.ContainsKey((string)a[0])
                ? Stand.Of<Property>("get_Name", a[0], "get_Value", values[(string)a[0]])
                : throw new ArgumentException("No property " + a[0])));
        }
    }
}
