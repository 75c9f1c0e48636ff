/*
 * Builds a solution under a fresh temp folder with a plain project and a SharePoint-style project.
 * It then writes the package config aimed at a free loopback port and starts the deploy server
 * executable under mono on that port, waiting until it logs "Listening". Run launches the IDE
 * executable with --package, --solution and an optional --select, and returns its combined stdout
 * and stderr. Tests can rewrite the solution and config between runs with Write and WriteConfig.
 * Dispose kills the server and deletes the whole folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;

namespace VSPackage.Tests
{
    /// <summary>
    /// A solution on disk with a plain project (12 and GAC folders) and a SharePoint project, its settings pointing at
    /// the deploy service stand-in started on a free loopback port; runs package commands through the stand-in IDE.
    /// </summary>
    public sealed class PackageFixture : IDisposable
    {
        /// <summary>
        /// The folder holding the test assembly; both executables are started from it and it is
        /// their working folder.
        /// </summary>
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(PackageFixture).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// Replacing the digits 1 and 4 means the fixture's own folder name cannot contain "12" or
        /// "14".
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "vspkg-" + Guid.NewGuid().ToString("N").Replace("1", "x").Replace("4", "y"));
        public readonly string Solution;
        public readonly string ServerFolder;
        public readonly int Port;
        private readonly Process server;
        private readonly StringBuilder serverLog = new StringBuilder();
        /// <summary>
        /// Static, so every fixture uses the same id. It links Shop's csproj item, the feature's
        /// projectItemReference and the spdata folder.
        /// </summary>
        public static readonly Guid PageId = Guid.NewGuid();

        public PackageFixture(bool selectWebApplication = true)
        {
            Solution = Path.Combine(Root, "Sol");
            ServerFolder = Path.Combine(Root, "Server");
            Directory.CreateDirectory(ServerFolder);
            // Two project entries with the same project type GUID, one for Plain and one for Shop.
            Write("Sol.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Plain\", \"Plain\\Plain.csproj\", \"{A}\"\nEndProject\n" +
                             "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Shop\", \"Shop\\Shop.csproj\", \"{B}\"\nEndProject\n");
            Write("Plain/Plain.csproj", "<Project><PropertyGroup><AssemblyName>Plain</AssemblyName><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup></Project>");
            Write("Plain/12/TEMPLATE/LAYOUTS/Plain/page.aspx", "plain page");
            Write("Plain/12/TEMPLATE/LAYOUTS/Plain/other.aspx", "other page");
            Write("Plain/Readme.txt", "not in the root folder");
            // Plain's GAC folder gets Lib.dll, and its OutputPath bin\Debug gets Plain.dll, the
            // inputs CopyToGac sends.
            MakeAssembly("Lib", Path.Combine(Solution, "Plain", "GAC"));
            MakeAssembly("Plain", Path.Combine(Solution, "Plain", "bin", "Debug"));
            Write("Shop/Shop.csproj", "<Project><PropertyGroup><AssemblyName>Shop</AssemblyName><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>" +
                                      "<ItemGroup><None Include=\"Page\\SharePointProjectItem.spdata\"><SharePointProjectItemId>{" + PageId + "}</SharePointProjectItemId></None></ItemGroup></Project>");
            Write("Shop/Package/Package.package", "<package name=\"ShopPackage\" />");
            Write("Shop/Features/Feat/Feat.feature", "<feature><projectItems><projectItemReference itemId=\"" + PageId + "\" /></projectItems></feature>");
            // page.aspx targets Layouts\Shop\ as a template file and Elements.xml targets Page\ as
            // an element manifest. The tests expect these under root/Template/Layouts/Shop and
            // root/Template/Features/Feat/Page.
            Write("Shop/Page/SharePointProjectItem.spdata", "<ProjectItem><Files><ProjectItemFile Source=\"page.aspx\" Target=\"Layouts\\Shop\\\" Type=\"TemplateFile\" />" +
                                                           "<ProjectItemFile Source=\"Elements.xml\" Target=\"Page\\\" Type=\"ElementManifest\" /></Files></ProjectItem>");
            Write("Shop/Page/page.aspx", "<%@ Assembly Name=\"$SharePoint.Project.AssemblyFullName$\" %>");
            Write("Shop/Page/Elements.xml", "<Elements />");
            MakeAssembly("Shop", Path.Combine(Solution, "Shop", "bin", "Debug"));

            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WriteConfig(selectWebApplication);
            // The server is given its port, its folder, and semicolon-separated farm servers and
            // web applications; the settings test reads both lists back.
            server = Start("WSSDeployServer.exe", Port + " \"" + ServerFolder + "\" FarmServers=127.0.0.1;farm-two WebApplications=http://one;http://two", serverLog);
            // Polls the log every 100 ms, up to about 10 seconds, for "Listening", and carries on
            // even if that never appears.
            for (int i = 0; i < 100 && !ServerLog.Contains("Listening"); i++) Thread.Sleep(100);
        }

        public string ServerLog
        {
            // Locked because the output handlers append from other threads.
            get { lock (serverLog) return serverLog.ToString(); }
        }

        public string ConfigFile => Path.Combine(Solution, "wssdeploy.config.xml");

        public void WriteConfig(bool selectWebApplication, bool useTargetPath = true)
        {
            Write("wssdeploy.config.xml", "<Config><ServerName>127.0.0.1</ServerName><ServicePort>" + Port + "</ServicePort>" +
                                          "<UseTargetPath>" + (useTargetPath ? "true" : "false") + "</UseTargetPath><RemoteDebuggerLogin>debugger</RemoteDebuggerLogin>" +
                                          "<WebApplications><WebAppItem><Name>http://one</Name><Selected>" + (selectWebApplication ? "true" : "false") +
                                          "</Selected></WebAppItem></WebApplications></Config>");
        }

        public void Write(string relative, string text)
        {
            string path = Path.Combine(Solution, relative);
            // Creates any missing folders so nested relative paths can be written directly.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>Runs the stand-in IDE with the package on the solution, the given path selected; returns its output.</summary>
        public string Run(string select, params string[] commands)
        {
            var output = new StringBuilder();
            // Commands are joined with spaces and not quoted, so each must be a single token.
            string args = "--package --solution \"" + Solution + "\"" + (select != null ? " --select \"" + select + "\"" : "") + " " + string.Join(" ", commands);
            using (var ide = Start("VisualStudio.exe", args, output))
            {
                // The IDE gets two minutes before it is killed.
                if (!ide.WaitForExit(120000)) ide.Kill();
                // After the timed wait, the parameterless WaitForExit also waits for the
                // redirected output to drain, so the returned text is complete.
                ide.WaitForExit();
            }

            lock (output) return output.ToString();
        }

        private static Process Start(string exe, string args, StringBuilder output)
        {
            // Both executables run under mono, taking the path from Bin and the caller's
            // arguments.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Bin
            };
            var process = new Process { StartInfo = info };
            // A null Data marks the end of a stream and is skipped; both streams share one buffer
            // in the order lines arrive.
            DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += add;
            process.ErrorDataReceived += add;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void MakeAssembly(string name, string folder)
        {
            Directory.CreateDirectory(folder);
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name) { Version = new Version(1, 0, 0, 0) }, AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(name, name + ".dll");
            builder.Save(name + ".dll");
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException if the server has already exited. A failed
            // folder delete is ignored, so cleanup never fails a test.
            try { server.Kill(); } catch (InvalidOperationException) { }
            server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
