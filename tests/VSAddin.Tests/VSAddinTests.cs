/*
 * End-to-end tests of the deploy add-in. Each test builds a Workspace from the sample solution
 * with a built assembly, its pdb and a GAC assembly, and starts a deploy service process in its
 * own folder. It then runs add-in commands through VisualStudio.exe and asserts on the console
 * output and on the files found in the service's work folder. CommandTests runs each command set
 * as a separate process, and TaskQueueTests checks ordering in the add-in's task queue.
 * InProcessTests calls the IDE entry point inside the test process to fill the settings dialog,
 * and also runs the installer against the registry.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeployClient.Tests;
using Microsoft.Win32;
using Xunit;
using Gate = System.Threading.ManualResetEvent;
using ZENRIVAN.WSSDeploy.VSAddin;
using ZENRIVAN.WSSDeploy.VSAddin.Settings;

// The add-in keeps its DTE statically and each test starts the stand-ins: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSAddin.Tests
{
    /// <summary>
    /// Each test copies the sample solution of the stand-in IDE, starts the deploy service stand-in and runs add-in
    /// commands through the stand-in IDE (a mono process: the add-in keeps its DTE and task queue statically).
    /// </summary>
    public sealed class Workspace : IDisposable
    {
        /// <summary>
        /// The test output folder, from which VisualStudio.exe, wspbuilder.exe and the add-in
        /// assembly are taken.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Solution;
        public readonly string Project;
        public readonly DeployServerProcess Server;

        public Workspace(string name, bool withSettings = true, bool recycleBeforeGac = true)
        {
            // The root is named per test and deleted first, so each test needs a name of its own
            // and a run is not affected by an earlier run's files.
            string root = Path.Combine(Path.GetTempPath(), "VSAddinTests", name);
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Solution = Path.Combine(root, "solution");
            Project = Path.Combine(Solution, "Sample");
            // The sample solution is looked up five levels above the output folder, under
            // stubs/VisualStudio.
            Copy(Path.Combine(Bin, "..", "..", "..", "..", "..", "stubs", "VisualStudio", "Sample"), Solution);
            // A built assembly with its pdb, and an assembly in the GAC folder.
            Directory.CreateDirectory(Path.Combine(Project, "bin", "Debug"));
            Directory.CreateDirectory(Path.Combine(Project, "GAC"));
            // wspbuilder.exe is copied only to have a real assembly file. Sample.dll and
            // Helper.dll are copies of it, and the pdb holds a short text.
            File.Copy(Path.Combine(Bin, "wspbuilder.exe"), Path.Combine(Project, "bin", "Debug", "Sample.dll"));
            File.WriteAllText(Path.Combine(Project, "bin", "Debug", "Sample.pdb"), "pdb");
            File.Copy(Path.Combine(Bin, "wspbuilder.exe"), Path.Combine(Project, "GAC", "Helper.dll"));
            // The service works in its own folder under the root. Its port is read back below for
            // the settings.
            Server = new DeployServerProcess(Path.Combine(root, "server"));
            // With withSettings false, no config is saved, which lets the settings test see the
            // dialog on a first run.
            if (!withSettings) return;
            // The first server entry of a new config gets the service endpoint, the recycle choice
            // and the debugger login and password. It is then made active and saved beside the
            // solution.
            Config config = Config.Create(Solution);
            ServerInfo info = config.ServerList[0];
            info.ServerName = "127.0.0.1";
            info.ServicePort = Server.Port.ToString();
            info.RecycleAppPoolsBeforeCopyToGAC = recycleBeforeGac;
            info.RemoteDebuggerLogin = "debugger";
            info.SetRemoteDebuggerPassword("s3cret");
            config.ActiveServerName = info.ServerName;
            config.Save();
        }

        private static void Copy(string from, string to)
        {
            // Paths are mapped by replacing the source prefix. Folders are created before files,
            // so every file has its parent.
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to));
        }

        /// <summary>Runs the stand-in IDE on the solution; gives its console output.</summary>
        public string Ide(params string[] args)
        {
            // Each argument is quoted. The solution goes with --solution before the commands,
            // which run in the given order within one process.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "VisualStudio.exe") + "\" --solution \"" + Solution + "\" " +
                string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                // stderr is read asynchronously while stdout is read to the end, so a full stderr
                // pipe cannot block the process and hang the test.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the stand-in IDE did not end");
                // Every run is appended to ide.log beside the solution, which keeps the output for
                // inspecting a failure.
                File.AppendAllText(Path.Combine(Solution, "..", "ide.log"), output + error.Result);
                return output + error.Result;
            }
        }

        /// <summary>
        /// Paths are relative to the service's work folder, where the checks expect the files the
        /// service wrote.
        /// </summary>
        public bool OnServer(string path)
        {
            return File.Exists(Path.Combine(Server.WorkFolder, path));
        }

        /// <summary>
        /// Only the service is stopped. The workspace folder remains until the next run with the
        /// same name deletes it.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class CommandTests
    {
        /// <summary>
        /// The summary line the IDE prints after a run, with the counts of succeeded and failed
        /// commands.
        /// </summary>
        private static string Run(int succeeded, int failed)
        {
            return string.Format("========== Run: {0} succeeded, {1} failed ==========", succeeded, failed);
        }

        [Fact]
        public void BuildWsp_PacksTwelveAndGacWithManifest()
        {
            using (var w = new Workspace("build"))
            {
                string output = w.Ide("BUILDWSP");
                Assert.Contains(Run(1, 0), output);
                string wsp = Path.Combine(w.Project, "Sample.wsp");
                Assert.True(File.Exists(wsp), output);
                // gcab lists the cabinet, which confirms the wsp holds the manifest, the page of
                // the 12 folder under its mapped path, and the GAC assembly.
                var list = Process.Start(new ProcessStartInfo("gcab", "-l \"" + wsp + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
                string content = list.StandardOutput.ReadToEnd();
                Assert.Contains("manifest.xml", content);
                Assert.Contains("LAYOUTS\\Sample\\hello.aspx", content);
                Assert.Contains("Helper.dll", content);
            }
        }

        [Fact]
        public void BuildWsp_ToolFailingWithMuchErrorOutput_CountsAFailure()
        {
            using (var w = new Workspace("buildfail"))
            {
                // The add-in assembly is copied into a folder of its own next to a wspbuilder.exe
                // that is a shell script, and the IDE loads that copy with --addin.
                string addIn = Path.Combine(w.Solution, "..", "addin", "ZENRIVAN.WSSDeploy.VSAddin.dll"), tool = Path.Combine(w.Solution, "..", "addin", "wspbuilder.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(addIn));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENRIVAN.WSSDeploy.VSAddin.dll"), addIn);
                // The script writes 100000 characters to stderr and then its last line, and exits
                // with 2. The output must show that line straight before a failed count, so large
                // error output must neither hang the run nor lose its end.
                File.WriteAllText(tool, "#!/bin/sh\nhead -c 100000 /dev/zero | tr '\\0' e >&2\necho no manifest >&2\nexit 2\n");
                Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
                string output = w.Ide("--addin", addIn, "BUILDWSP");
                Assert.Contains("eeeno manifest" + Environment.NewLine + Run(0, 1), output);
            }
        }

        [Fact]
        public void CreateSolution_SendsTheBuiltWsp()
        {
            using (var w = new Workspace("create"))
            {
                // Both commands run in one IDE session, and the second sends the wsp that the
                // first built.
                string output = w.Ide("BUILDWSP", "CREATEWSP");
                Assert.Contains("Create solution 'Sample.wsp': succeeded" + Environment.NewLine + Run(1, 0), output);
                Assert.True(w.OnServer("Sample.wsp"));
            }
        }

        [Fact]
        public void Deploy_BuildsTheMissingWspThenCreatesAndDeploys()
        {
            using (var w = new Workspace("deploy"))
            {
                string output = w.Ide("DEPLOYWSP");
                Assert.Contains("Sample.wsp created", output);
                // Three successes: the missing wsp is built, then the solution is created, then it
                // is deployed.
                Assert.Contains("Deploy solution 'Sample.wsp': succeeded" + Environment.NewLine + Run(3, 0), output);
                Assert.True(w.OnServer("Sample.wsp.deployed"));
                Assert.Contains("Deploy Sample.wsp resources True", w.Server.Output);
            }
        }

        [Fact]
        public void Upgrade_RebuildsAndSendsTheWsp()
        {
            using (var w = new Workspace("upgrade"))
            {
                // The first upgrade fails because nothing is deployed yet. After deploying, the
                // second one succeeds.
                string output = w.Ide("UPGRADEWSP", "DEPLOYWSP", "UPGRADEWSP");
                Assert.Contains("Upgrade solution 'Sample.wsp': error:", output);
                // The output is cut at its last status bar block, so the second upgrade's result,
                // counted as two successes, must be the last thing printed before it.
                Assert.EndsWith("Upgrade solution 'Sample.wsp': succeeded" + Environment.NewLine + Run(2, 0), output.Substring(0, output.LastIndexOf(Environment.NewLine + "------ Status bar")));
                Assert.Contains("Upgrade Sample.wsp", w.Server.Output);
            }
        }

        [Fact]
        public void Uninstall_FailsWhenNotThereAndRetractsADeployedWsp()
        {
            using (var w = new Workspace("uninstall"))
            {
                // The first uninstall fails because nothing is deployed. After deploying, the
                // retraction succeeds and removes the deployed marker.
                string output = w.Ide("UNINSTALLWSP", "DEPLOYWSP", "UNINSTALLWSP");
                Assert.Contains("Uninstall solution 'Sample.wsp': error:", output);
                Assert.Contains(Run(0, 1), output);
                Assert.Contains("Uninstall solution 'Sample.wsp': succeeded" + Environment.NewLine + Run(1, 0), output);
                Assert.False(w.OnServer("Sample.wsp.deployed"));
            }
        }

        [Fact]
        public void CopyTo12Hive_CopiesTheTwelveFolderUnderTheRoot()
        {
            using (var w = new Workspace("copy12"))
            {
                Assert.Contains(Run(1, 0), w.Ide("COPYTO12HIVE"));
                // The project's 12 folder is mirrored under root on the service, keeping its
                // TEMPLATE subtree.
                Assert.True(w.OnServer("root/TEMPLATE/LAYOUTS/Sample/hello.aspx"));
                Assert.True(w.OnServer("root/TEMPLATE/FEATURES/SampleFeature/feature.xml"));
            }
        }

        [Fact]
        public void CopyThisTo12Hive_CopiesAnItemInsideTwelveAndRefusesOneOutside()
        {
            using (var w = new Workspace("copythis"))
            {
                // An item under the 12 folder, chosen with --select, is copied on its own, without
                // the rest of that folder. A file outside the 12 folder, opened with --document,
                // is refused and counted as a failure.
                string inside = w.Ide("--select", "Sample/12/TEMPLATE/LAYOUTS/Sample/hello.aspx", "COPYTHISTO12HIVE");
                Assert.Contains(Run(1, 0), inside);
                Assert.True(w.OnServer("root/TEMPLATE/LAYOUTS/Sample/hello.aspx"));
                Assert.False(w.OnServer("root/TEMPLATE/FEATURES/SampleFeature/feature.xml"));

                string outside = w.Ide("--document", "Sample/Class1.cs", "COPYTHISTO12HIVE");
                Assert.Contains("Class1.cs\": error: The project item is not located in Twelve Folder", outside);
                Assert.Contains(Run(0, 1), outside);
            }
        }

        [Fact]
        public void CopyToGac_CopiesGacFolderAndTargetWithPdb_RecyclingFirstWhenSet()
        {
            using (var w = new Workspace("gac"))
            {
                string output = w.Ide("COPYTOGAC");
                // With recycling set, the recycle result is printed straight before the copy and
                // counted with it: three successes against two without.
                Assert.Contains("Recycle App Pools: succeeded" + Environment.NewLine + "Copy to GAC", output);
                Assert.Contains(Run(3, 0), output);
                Assert.True(w.OnServer("gac/Helper.dll") && w.OnServer("gac/Sample.dll") && w.OnServer("gac/Sample.pdb"));
            }

            using (var w = new Workspace("gacnorecycle", recycleBeforeGac: false))
            {
                string output = w.Ide("COPYTOGAC");
                Assert.DoesNotContain("Recycle", output);
                Assert.Contains(Run(2, 0), output);
            }
        }

        [Fact]
        public void RecycleAppPools_ReachesTheService_AlsoFromAFileOfNoProject()
        {
            using (var w = new Workspace("recycle"))
            {
                Assert.Contains("Recycle App Pools: succeeded" + Environment.NewLine + Run(1, 0), w.Ide("RECYCLEAPPPOOLS"));
                Assert.Contains("RecycleAppPools", w.Server.Output);
                File.WriteAllText(Path.Combine(w.Solution, "notes.txt"), "notes");
                Assert.Contains(Run(1, 0), w.Ide("--document", "notes.txt", "RECYCLEAPPPOOLS"));
            }
        }

        [Fact]
        public void RemoteDebugger_StartsWithTheSettingsLoginAndIsKilled()
        {
            using (var w = new Workspace("debugger"))
            {
                string output = w.Ide("STARTREMOTEDEBUGGER", "KILLREMOTEDEBUGGER");
                Assert.Contains("Start remote debugger: succeeded", output);
                Assert.Contains("Kill remote debugger: succeeded", output);
                Assert.Contains("StartRemoteDebuggerMonitor as debugger", w.Server.Output);
                Assert.Contains("KillRemoteDebuggerMonitor", w.Server.Output);
            }
        }

        [Fact]
        public void QueryStatus_EnabledOnlyWhileASolutionIsOpen()
        {
            using (var w = new Workspace("status"))
            {
                Assert.Contains("RECYCLEAPPPOOLS (Project menu): enabled", w.Ide("RECYCLEAPPPOOLS"));
                File.Delete(Path.Combine(w.Solution, "Sample.sln"));
                string output = w.Ide("RECYCLEAPPPOOLS");
                Assert.Contains("RECYCLEAPPPOOLS (Project menu): disabled", output);
                // The disabled command must not reach the service, so exactly one recycle line
                // remains, from the first run.
                Assert.Single(w.Server.Output.Split('\n'), line => line.Contains("RecycleAppPools"));
            }
        }
    }

    public class TaskQueueTests
    {
        /// <summary>
        /// Step wraps an Action so a test can put any code in the queue.
        /// </summary>
        private class Step : ZENRIVAN.WSSDeploy.VSAddin.Utils.Task
        {
            public Action Run;

            public void TaskExecute() => Run();
        }

        [Fact]
        public void ATaskEnqueuedAfterClear_WaitsForTheRunningOne()
        {
            var queue = new ZENRIVAN.WSSDeploy.VSAddin.Utils.TaskQueue();
            Gate started = new Gate(false), release = new Gate(false), next = new Gate(false);
            queue.Enqueue(new Step { Run = () => { started.Set(); release.WaitOne(); } });
            Assert.True(started.WaitOne(10000));
            // Clear drops pending tasks but not the running one. A task enqueued afterwards must
            // not start until the running one ends.
            queue.Clear();
            queue.Enqueue(new Step { Run = () => next.Set() });
            // One second without the gate being set shows that the second task is waiting.
            Assert.False(next.WaitOne(1000));
            release.Set();
            Assert.True(next.WaitOne(10000));
        }
    }

    /// <summary>Runs the stand-in IDE inside the test process (once: the add-in's DTE is static) to answer its dialogs.</summary>
    public class InProcessTests
    {
        [Fact]
        public void Settings_OpenFirstWithoutSettings_SaveEncryptedAndReadBack()
        {
            // Without saved settings, the first command opens the settings dialog before running.
            using (var w = new Workspace("settings", withSettings: false))
            {
                int dialogs = 0;
                string shown = null;
                // The timer ticks while a dialog's modal loop runs on this thread. On the first
                // dialog it fills in the values and accepts. When SETTINGS opens the dialog again,
                // it records what is shown and cancels.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<SettingForm>().FirstOrDefault();
                    if (form == null || !form.Visible) return;
                    // Controls are found by name anywhere inside the form, including nested
                    // containers.
                    Func<string, Control> field = name => form.Controls.Find(name, true)[0];
                    if (dialogs++ == 0)
                    {
                        field("serverName").Text = "127.0.0.1";
                        field("servicePort").Text = w.Server.Port.ToString();
                        field("remoteDebuggerLogin").Text = "debugger";
                        field("remoteDebuggerPassword").Text = "s3cret";
                        ((Button)form.AcceptButton).PerformClick();
                    }
                    else
                    {
                        shown = field("serverName").Text + ":" + field("servicePort").Text + " " + field("remoteDebuggerPassword").Text;
                        ((Button)form.CancelButton).PerformClick();
                    }
                };
                timer.Start();
                TextWriter console = Console.Out;
                var output = new StringWriter();
                // Console output is captured to check the command result and restored in finally.
                Console.SetOut(output);
                int failures;
                try
                {
                    failures = VisualStudio.Program.RunAddIn(new[] { "--solution", w.Solution, "RECYCLEAPPPOOLS", "SETTINGS" });
                }
                finally
                {
                    Console.SetOut(console);
                    timer.Dispose();
                }

                Assert.Equal(0, failures);
                Assert.Contains("Recycle App Pools: succeeded", output.ToString());
                Assert.Equal("127.0.0.1:" + w.Server.Port + " s3cret", shown);
                // The password must not appear as plain text in the saved config file, yet Config
                // must read it back.
                Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(w.Solution, "wssdeploy.config.xml")));
                Assert.Equal("s3cret", Config.Create(w.Solution).RemoteDebuggerPassword);
            }
        }

        [Fact]
        public void Installer_AddsAndRemovesTheAddInFolderUnderLookInFolders()
        {
            // Makes sure the registry key the installer writes under exists before installing.
            VisualStudio.Program.CreateLookInFoldersKey();
            string assembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENRIVAN.WSSDeploy.VSAddin.dll");
            // The installer takes the add-in path from its context parameters and registers the
            // folder as a value name under LookInFolders. Uninstall removes that value.
            var installer = new VSAddinInstaller { Context = new System.Configuration.Install.InstallContext() };
            installer.Context.Parameters["AssemblyPath"] = assembly;
            Func<string[]> values = () =>
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VisualStudio.Program.LookInFolders)) return key.GetValueNames();
            };
            installer.Install(new Hashtable());
            Assert.Contains(Path.GetDirectoryName(assembly), values());
            installer.Uninstall(new Hashtable());
            Assert.DoesNotContain(Path.GetDirectoryName(assembly), values());
        }
    }
}
