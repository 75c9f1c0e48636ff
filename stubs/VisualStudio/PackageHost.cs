// Stands in for the Visual Studio IDE loading a VS package (--package): sites it with a service provider serving
// the DTE, the menu command service and the SharePoint project service over the solution folder, lets it
// initialize, then invokes its menu commands by command ID (a number, or the name in the package's PkgCmdIDList:
// Build, Deploy, Uninstall, Upgrade, CopyToRoot, CopyThisToRoot, CopyToGac, RecycleAppPools,
// StartRemoteDebugger, KillRemoteDebugger, Settings), waiting for its task queue and printing the Build pane.
// Usage: mono VisualStudio.exe --package [--package-file DLL] [--solution FOLDER|SLN] [--select PATH]...
//                              [--document PATH] [--window CAPTION] COMMAND...
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EnvDTE;
using Microsoft.VisualStudio.SharePoint;
using Microsoft.VisualStudio.Shell;

namespace VisualStudio
{
    public static partial class Program
    {
        static partial void RunPackage(string[] args, ref bool handled, ref int exitCode)
        {
            if (!args.Contains("--package")) return;
            handled = true;
            exitCode = PackageHost.Run(args);
        }
    }

    public static class PackageHost
    {
        private class ServiceProvider : IServiceProvider
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            public object GetService(Type serviceType)
            {
                object service;
                return Services.TryGetValue(serviceType, out service) ? service : null;
            }
        }

        public static int Run(string[] args)
        {
            string solution = null, document = null, window = null;
            string packageFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PS_WSSDeploy_Package.dll");
            var selected = new List<string>();
            var commands = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--package": break;
                    case "--package-file": packageFile = Path.GetFullPath(args[++i]); break;
                    case "--solution": solution = args[++i]; break;
                    case "--select": selected.Add(args[++i]); break;
                    case "--document": document = args[++i]; break;
                    case "--window": window = args[++i]; break;
                    default: commands.Add(args[i]); break;
                }
            }

            // The shell assemblies come with the IDE: a package asking for them gets the stand-in's.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                new AssemblyName(e.Name).Name.StartsWith("Microsoft.VisualStudio.Shell", StringComparison.Ordinal) ? typeof(Package).Assembly : null;

            var ide = new Ide(solution);
            selected.ForEach(ide.Select);
            if (document != null) ide.OpenDocument(document);
            if (window != null) ide.ActiveWindowCaption = window;

            var provider = new ServiceProvider();
            var menuCommands = new OleMenuCommandService(provider);
            provider.Services[typeof(DTE)] = ide.Dte;
            provider.Services[typeof(IMenuCommandService)] = menuCommands;
            provider.Services[typeof(ISharePointProjectService)] = new SharePointProjectService(ide.SolutionDir);

            Assembly assembly = Assembly.LoadFrom(packageFile);
            Type packageType = assembly.GetTypes().First(t => typeof(Package).IsAssignableFrom(t) && !t.IsAbstract);
            var package = (Package)Activator.CreateInstance(packageType);
            package.SetSite(provider);
            Guid commandSet = assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => f.FieldType == typeof(Guid) && f.Name.EndsWith("CmdSet")).Select(f => (Guid)f.GetValue(null)).First();
            Console.WriteLine("Solution: {0} ({1} project(s)); package {2} initialized",
                ide.SolutionFile.Length > 0 ? ide.SolutionFile : "(none)", ide.Projects.Count, packageType.FullName);

            int failures = 0;
            foreach (string name in commands)
            {
                MenuCommand command = menuCommands.FindCommand(new CommandID(commandSet, CommandId(assembly, name)));
                if (command == null)
                {
                    Console.WriteLine("{0}: no such command", name);
                    failures++;
                    continue;
                }

                Console.WriteLine("{0} (0x{1:X}): invoked", name, command.CommandID.ID);
                command.Invoke();
                Program.WaitForTaskQueues(assembly, TimeSpan.FromMinutes(5));
                Console.WriteLine("------ Build pane ------");
                Console.Write(ide.BuildPane);
                Console.WriteLine("------ Status bar: {0}", ide.StatusBarText);
            }

            return failures;
        }

        /// <summary>A number (0x10B or 267), or a name looked up as cmdid{name}Command in the package's PkgCmdIDList.</summary>
        private static int CommandId(Assembly assembly, string name)
        {
            int id;
            if (name.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(2), NumberStyles.HexNumber, null, out id)) return id;
            if (int.TryParse(name, out id)) return id;
            FieldInfo field = assembly.GetTypes().Where(t => t.Name == "PkgCmdIDList").SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(f => string.Equals(f.Name, "cmdid" + name + "Command", StringComparison.OrdinalIgnoreCase));
            return field == null ? -1 : Convert.ToInt32(field.GetValue(null));
        }
    }
}
