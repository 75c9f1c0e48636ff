// Stands in for the Visual Studio IDE as a console program: opens a solution folder, loads the add-in as the IDE
// does (its Connect class through IDTExtensibility2), runs the named commands as if picked from their menu, waits
// for the add-in's task queue and prints the Build pane and the status bar after each command.
// Usage: mono VisualStudio.exe [--solution FOLDER|SLN] [--select PATH]... [--document PATH] [--window CAPTION]
//                              [--addin DLL] COMMAND...   (COMMAND: BUILDWSP, DEPLOYWSP, SETTINGS...)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;

namespace VisualStudio
{
    public static partial class Program
    {
        public const string LookInFolders = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\9.0\\AutomationOptions\\LookInFolders";

        static partial void RunPackage(string[] args, ref bool handled, ref int exitCode);

        [STAThread]
        public static int Main(string[] args)
        {
            // The commands' tasks and the WCF calls they make share the thread pool; an IDE process has threads to
            // spare, while Mono adds none to a busy machine's pool, so a small one starves them.
            System.Threading.ThreadPool.SetMinThreads(32, 32);
            bool handled = false;
            int exitCode = 0;
            RunPackage(args, ref handled, ref exitCode);
            return handled ? exitCode : RunAddIn(args);
        }

        /// <summary>The key an installed IDE has, where add-in installers add their folder.</summary>
        public static void CreateLookInFoldersKey()
        {
            Registry.LocalMachine.CreateSubKey(LookInFolders).Close();
        }

        public static int RunAddIn(string[] args)
        {
            string solution = null, document = null, window = null;
            string addInFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENRIVAN.WSSDeploy.VSAddin.dll");
            var selected = new List<string>();
            var commands = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--solution": solution = args[++i]; break;
                    case "--select": selected.Add(args[++i]); break;
                    case "--document": document = args[++i]; break;
                    case "--window": window = args[++i]; break;
                    case "--addin": addInFile = Path.GetFullPath(args[++i]); break;
                    default: commands.Add(args[i]); break;
                }
            }

            CreateLookInFoldersKey();
            var ide = new Ide(solution);
            selected.ForEach(ide.Select);
            if (ide.Selection.Count == 0 && ide.Projects.Count > 0) ide.Select(Path.GetDirectoryName(ide.Projects[0].FullName));
            if (document != null) ide.OpenDocument(document);
            if (window != null) ide.ActiveWindowCaption = window;

            Assembly assembly = Assembly.LoadFrom(addInFile);
            Type connectType = assembly.GetTypes().First(t => typeof(IDTExtensibility2).IsAssignableFrom(t));
            object connect = Activator.CreateInstance(connectType);
            Array custom = new object[0];
            ((IDTExtensibility2)connect).OnConnection(ide.Dte, ext_ConnectMode.ext_cm_Startup, ide.MakeAddIn(connectType.FullName, connect), ref custom);
            Console.WriteLine("Solution: {0} ({1} project(s)); add-in {2}: {3} command(s)",
                ide.SolutionFile.Length > 0 ? ide.SolutionFile : "(none)", ide.Projects.Count, connectType.FullName, ide.Commands.Count);

            var target = (IDTCommandTarget)connect;
            int failures = 0;
            foreach (string name in commands)
            {
                string fullName = name.Contains(".") ? name : connectType.FullName + "." + name;
                string menu = ide.MenuOf(fullName);
                if (menu == null)
                {
                    Console.WriteLine("{0}: on no menu", name);
                    failures++;
                    continue;
                }

                var status = vsCommandStatus.vsCommandStatusUnsupported;
                object text = null;
                target.QueryStatus(fullName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
                Console.WriteLine("{0} ({1} menu): {2}", name, menu, (status & vsCommandStatus.vsCommandStatusEnabled) != 0 ? "enabled" : "disabled");
                if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                {
                    failures++;
                    continue;
                }

                object variantIn = null, variantOut = null;
                bool handled = false;
                target.Exec(fullName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled);
                WaitForTaskQueues(assembly, TimeSpan.FromMinutes(5));
                Console.WriteLine("------ Build pane ------");
                Console.Write(ide.BuildPane);
                Console.WriteLine("------ Status bar: {0}", ide.StatusBarText);
                if (!handled) failures++;
            }

            ((IDTExtensibility2)connect).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            return failures;
        }

        /// <summary>Waits until every static TaskQueue of the assembly has run all its tasks.</summary>
        public static void WaitForTaskQueues(Assembly assembly, TimeSpan timeout)
        {
            var queues = assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => f.FieldType.Name == "TaskQueue").Select(f => f.GetValue(null)).Where(q => q != null)
                .Select(q => q.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(q)).OfType<ICollection>().First())
                .ToList();
            DateTime end = DateTime.Now + timeout;
            while (queues.Any(q => q.Count > 0) && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(50);
            }
        }
    }
}
