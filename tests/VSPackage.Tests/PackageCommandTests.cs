/*
 * Most tests build a fresh PackageFixture, run one or more package commands in a separate IDE
 * process with a project, folder or file selected, and check three things: the returned console
 * text, the files that appear under the server's folder, and the server's own log. Commands given
 * together in one Run share a process, so later commands see what earlier ones did, and the
 * closing summary line counts all their steps. One test drives the task queue directly. The
 * settings test runs the IDE in-process on an STA thread and works the dialog through a polling
 * timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using VIBlend.WinForms.Controls;
using Xunit;

namespace VSPackage.Tests
{
    /// <summary>The package's menu commands, run through the stand-in IDE against the deploy service stand-in.</summary>
    public class PackageCommandTests
    {
        /// <summary>
        /// Resolves a path under the folder handed to the server at startup, where the assertions
        /// look for received packages, ".deployed" markers and the root and gac copies.
        /// </summary>
        private static string ServerFile(PackageFixture f, string relative) => Path.Combine(f.ServerFolder, relative);

        [Fact]
        public void Build_makes_the_wsp_with_wspbuilder_or_the_sharepoint_package_build()
        {
            using (var f = new PackageFixture())
            {
                // The output is passed as the assertion message, so a failure shows what the IDE
                // printed.
                string plain = f.Run("Plain", "Build");
                Assert.True(File.Exists(Path.Combine(f.Solution, "Plain", "Plain.wsp")), plain);
                // The output also carries a status-bar section after the build pane. Splitting on
                // that header and taking the first part checks that the pane itself ends with the
                // summary, not merely that the text appears somewhere.
                Assert.EndsWith("Succeeded: 1, failed: 0.", plain.Split(new[] { "------ Status bar" }, StringSplitOptions.None)[0].Trim());

                string shop = f.Run("Shop", "Build");
                Assert.True(File.Exists(Path.Combine(f.Solution, "Shop", "bin", "Debug", "ShopPackage.wsp")), shop);
            }
        }

        [Fact]
        public void Deploy_builds_the_missing_wsp_recycles_adds_and_deploys_it()
        {
            using (var f = new PackageFixture())
            {
                // No Plain.wsp exists before this Deploy, so the command has to produce it before
                // sending it; the summary counts three successful steps for this single command.
                string output = f.Run("Plain", "Deploy");
                Assert.True(File.Exists(ServerFile(f, "Plain.wsp.deployed")), output);
                Assert.True(File.Exists(Path.Combine(f.Solution, "Plain", "Plain.wsp")));
                Assert.Contains("Recycle application pools succeeded.", output);
                Assert.Contains("Deploy solution package `Plain.wsp` succeeded.", output);
                Assert.Contains("Succeeded: 3, failed: 0.", output);
                Assert.Contains("Deploy Plain.wsp resources False sandbox 'http://one'", f.ServerLog);
            }
        }

        [Fact]
        public void Upgrade_sends_the_new_wsp_and_fails_for_a_solution_the_server_lacks()
        {
            using (var f = new PackageFixture())
            {
                // Deploy runs first in the same process, so the server already holds
                // ShopPackage.wsp when Upgrade sends the new one.
                string output = f.Run("Shop", "Deploy", "Upgrade");
                Assert.Contains("Upgrade solution package `ShopPackage.wsp` succeeded.", output);

                // Last, as the service stand-in under Mono may stall calls that follow a fault.
                File.Delete(ServerFile(f, "ShopPackage.wsp"));
                // With the server's copy deleted, the server no longer has the solution, so
                // Upgrade reports an error and the summary shows one failed step.
                string missing = f.Run("Shop", "Upgrade");
                Assert.Contains("Upgrade solution package `ShopPackage.wsp` error.", missing);
                Assert.Contains("Succeeded: 0, failed: 1.", missing);
                Assert.Contains("Upgrade ShopPackage.wsp", f.ServerLog);
            }
        }

        [Fact]
        public void Uninstall_retracts_the_deployed_solution()
        {
            using (var f = new PackageFixture())
            {
                // Deploying first leaves the .deployed marker on the server; Uninstall passes only
                // if it removes that marker.
                f.Run("Plain", "Deploy");
                Assert.True(File.Exists(ServerFile(f, "Plain.wsp.deployed")));
                string output = f.Run("Plain", "Uninstall");
                Assert.Contains("Uninstall solution package `Plain.wsp` succeeded.", output);
                Assert.False(File.Exists(ServerFile(f, "Plain.wsp.deployed")));
            }
        }

        [Fact]
        public void Deploy_without_a_chosen_web_application_says_so()
        {
            using (var f = new PackageFixture(selectWebApplication: false))
            {
                string output = f.Run("Plain", "Deploy");
                Assert.Contains("Not selected web application.", output);
                Assert.False(File.Exists(ServerFile(f, "Plain.wsp.deployed")));
            }
        }

        [Fact]
        public void CopyToRoot_copies_sharepoint_files_with_the_assembly_name_and_the_plain_12_folder()
        {
            using (var f = new PackageFixture())
            {
                string shop = f.Run("Shop", "CopyToRoot");
                string page = ServerFile(f, "root/Template/Layouts/Shop/page.aspx");
                Assert.True(File.Exists(page), shop + f.ServerLog);
                Assert.Equal("<%@ Assembly Name=\"Shop, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null\" %>", File.ReadAllText(page));
                Assert.True(File.Exists(ServerFile(f, "root/Template/Features/Feat/Page/Elements.xml")));
                Assert.Contains("<%@ Assembly Name=\"$SharePoint.Project.AssemblyFullName$\" %>", File.ReadAllText(Path.Combine(f.Solution, "Shop", "Page", "page.aspx")));

                // Plain's files come from its 12 folder and keep that folder's casing
                // (TEMPLATE/LAYOUTS), unlike Shop's Template/Layouts targets.
                string plain = f.Run("Plain", "CopyToRoot");
                Assert.Equal("plain page", File.ReadAllText(ServerFile(f, "root/TEMPLATE/LAYOUTS/Plain/page.aspx")));
                Assert.Contains("Succeeded: 1, failed: 0.", plain);
            }
        }

        [Fact]
        public void CopyThisToRoot_copies_only_the_selected_items_and_refuses_items_outside_the_root_folder()
        {
            using (var f = new PackageFixture())
            {
                // Selecting one file copies only that file; its sibling other.aspx must not reach
                // the server.
                string plain = f.Run("Plain/12/TEMPLATE/LAYOUTS/Plain/page.aspx", "CopyThisToRoot");
                Assert.Contains("Copy to root file: page.aspx succeeded.", plain);
                Assert.True(File.Exists(ServerFile(f, "root/TEMPLATE/LAYOUTS/Plain/page.aspx")));
                Assert.False(File.Exists(ServerFile(f, "root/TEMPLATE/LAYOUTS/Plain/other.aspx")));

                // Readme.txt sits in the project folder, outside the 12 folder, so it has no place
                // under root and counts as one failed step.
                string outside = f.Run("Plain/Readme.txt", "CopyThisToRoot");
                Assert.Contains("Error copy to root file: Readme.txt.", outside);
                Assert.Contains("Succeeded: 0, failed: 1.", outside);

                // Selecting a SharePoint item folder copies its files with the assembly token
                // replaced, as the whole-project copy does.
                f.Run("Shop/Page", "CopyThisToRoot");
                Assert.Contains("Shop, Version=1.0.0.0", File.ReadAllText(ServerFile(f, "root/Template/Layouts/Shop/page.aspx")));

                // With the project selected too, the copy fails; the next command still runs.
                Assert.Contains("Recycle application pools succeeded.", f.Run("Plain/12/TEMPLATE/LAYOUTS/Plain/page.aspx", "--select", "Plain", "CopyThisToRoot", "RecycleAppPools"));
            }
        }

        [Fact]
        public void CopyThisToRoot_finds_the_root_folder_below_a_folder_named_with_its_digits()
        {
            using (var f = new PackageFixture())
            {
                // Replaces the solution with a single project whose name contains the digits 12.
                // The selected file must still map through the 12 folder below it to
                // root/TEMPLATE/LAYOUTS/w.aspx.
                f.Write("Sol.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Web2012\", \"Web2012\\Web2012.csproj\", \"{C}\"\nEndProject\n");
                f.Write("Web2012/Web2012.csproj", "<Project />");
                f.Write("Web2012/12/TEMPLATE/LAYOUTS/w.aspx", "w");
                string output = f.Run("Web2012/12/TEMPLATE/LAYOUTS/w.aspx", "CopyThisToRoot");
                Assert.True(File.Exists(ServerFile(f, "root/TEMPLATE/LAYOUTS/w.aspx")), output + f.ServerLog);
            }
        }

        [Fact]
        public void A_task_enqueued_after_Clear_waits_for_the_running_one()
        {
            var queue = new PS_WSSDeploy_Package.Utils.TaskQueue();
            ManualResetEvent started = new ManualResetEvent(false), release = new ManualResetEvent(false), next = new ManualResetEvent(false);
            // The first task signals that it has started, then blocks until release is set, so it
            // is still running when Clear is called.
            queue.Enqueue(new Step(() => { started.Set(); release.WaitOne(); }));
            Assert.True(started.WaitOne(10000));
            queue.Clear();
            queue.Enqueue(new Step(() => next.Set()));
            // For a full second while the first task is blocked, the task enqueued after Clear
            // must not run; it may run only once the first one finishes.
            Assert.False(next.WaitOne(1000));
            release.Set();
            Assert.True(next.WaitOne(10000));
        }

        /// <summary>
        /// Wraps a lambda as a queue task, so the test can see when the queue runs each one.
        /// </summary>
        private class Step : PS_WSSDeploy_Package.Utils.Task
        {
            private readonly Action run;

            public Step(Action run) => this.run = run;

            public void TaskExecute() => run();
        }

        [Fact]
        public void CopyToGac_recycles_first_then_copies_the_gac_folder_and_the_target_assembly()
        {
            using (var f = new PackageFixture())
            {
                // Lib.dll comes from Plain's GAC folder and Plain.dll from its bin\Debug output;
                // both must land in the server's gac folder.
                string output = f.Run("Plain", "CopyToGac");
                Assert.True(File.Exists(ServerFile(f, "gac/Lib.dll")), output);
                Assert.True(File.Exists(ServerFile(f, "gac/Plain.dll")));
                // The recycle message must come before the first "Copy to GAC" text in the output.
                Assert.True(output.IndexOf("Recycle application pools succeeded.") < output.IndexOf("Copy to GAC"), output);
                Assert.Contains("Succeeded: 3, failed: 0.", output);

                // Shop has no GAC folder, so that copy fails with "folder not found". With
                // UseTargetPath false, Shop.dll from bin\Debug is not copied either, leaving one
                // success and one failure.
                f.WriteConfig(true, useTargetPath: false);
                string shop = f.Run("Shop", "CopyToGac");
                Assert.Contains("Copy assembly " + Path.Combine(f.Solution, "Shop", "GAC") + " to GAC error. Message: folder not found", shop);
                Assert.Contains("Succeeded: 1, failed: 1.", shop);
                Assert.False(File.Exists(ServerFile(f, "gac/Shop.dll")));
            }
        }

        [Fact]
        public void RecycleAppPools_recycles_on_the_server()
        {
            using (var f = new PackageFixture())
            {
                string output = f.Run("Plain", "0x10B");
                Assert.Contains("Recycle application pools succeeded.", output);
                Assert.Contains("RecycleAppPools", f.ServerLog);
            }
        }

        [Fact]
        public void Remote_debugger_monitor_starts_with_the_stored_login_and_is_killed()
        {
            using (var f = new PackageFixture())
            {
                // Both commands run in one IDE process. The server log shows the start made with
                // the RemoteDebuggerLogin value, "debugger", from the fixture's config.
                string output = f.Run("Plain", "StartRemoteDebugger", "KillRemoteDebugger");
                Assert.Contains("Remote debugger has been started.", output);
                Assert.Contains("Remote debugger has been stopped.", output);
                Assert.Contains("StartRemoteDebuggerMonitor as debugger", f.ServerLog);
                Assert.Contains("KillRemoteDebuggerMonitor", f.ServerLog);
            }
        }

        [Fact]
        public void Without_a_selected_project_the_build_pane_says_so()
        {
            using (var f = new PackageFixture())
            {
                // A null selection leaves out --select, so no working project is set and no deploy
                // reaches the server.
                string output = f.Run(null, "Deploy");
                Assert.Contains("Not selected working project.", output);
                Assert.DoesNotContain("Deploy Plain.wsp", f.ServerLog);
            }
        }

        [Fact]
        public void Settings_lists_the_farm_from_the_server_and_saves_the_choice()
        {
            using (var f = new PackageFixture())
            {
                // Set on the timer's thread and read only after Join has returned.
                string[] farm = null;
                bool reopenedChecked = false;
                int shown = 0;
                // WinForms dialogs and their timer need an STA thread with a message loop; Main
                // supplies the loop while the dialog is open.
                var thread = new Thread(() =>
                {
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        // Looks the form up by type name and visibility, since the test has no
                        // reference to the form instance.
                        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "SettingForm" && x.Visible);
                        var list = form == null ? null : Find<vCheckedListBox>(form);
                        // Waits until the list has loaded both web applications from the server
                        // before touching the dialog.
                        if (list == null || list.Items.Count < 2) return;
                        var server = (ComboBox)form.Controls.Find("serverName", true)[0];
                        // The first time the dialog is seen loaded, the test records the farm
                        // list, swaps which application is checked and presses OK. The second
                        // time, it checks what was saved and presses Cancel.
                        if (shown++ == 0)
                        {
                            // The server combo box lists the FarmServers that the fixture passed
                            // to the server.
                            farm = server.Items.Cast<string>().ToArray();
                            list.Items.First(i => i.Text == "http://two").IsChecked = true;
                            list.Items.First(i => i.Text == "http://one").IsChecked = false;
                            ((Button)form.Controls.Find("ok", true)[0]).PerformClick();
                        }
                        else
                        {
                            reopenedChecked = list.Items.Single(i => i.IsChecked).Text == "http://two";
                            ((Button)form.Controls.Find("cancel", true)[0]).PerformClick();
                        }
                    };
                    timer.Start();
                    // Passing "Settings" twice opens the dialog twice in one run. Main returns
                    // after both openings are closed, and then the timer is disposed.
                    VisualStudio.Program.Main(new[] { "--package", "--solution", f.Solution, "--select", "Plain", "Settings", "Settings" });
                    timer.Dispose();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Assert.True(thread.Join(60000));

                Assert.Equal(new[] { "127.0.0.1", "farm-two" }, farm);
                // ToDictionary throws on a duplicate name, so each web application must appear
                // once in the saved config.
                var apps = XDocument.Load(f.ConfigFile).Descendants("WebAppItem").ToDictionary(x => x.Element("Name").Value, x => x.Element("Selected").Value);
                Assert.Equal("true", apps["http://two"]);
                Assert.Equal("false", apps["http://one"]);
                Assert.True(reopenedChecked);
            }
        }

        /// <summary>
        /// Searches child controls depth-first and returns the first match in Controls order, or
        /// null when no descendant has type T.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T found) return found;
                var inner = Find<T>(child);
                if (inner != null) return inner;
            }

            return null;
        }
    }
}
