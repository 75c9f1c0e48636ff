/*
 * Runs the deploy client against one server process and checks both the client's answers and the
 * files that reach the server's work folder. ServerFixture starts the server and hands out clients
 * bound to its port. Its Local method writes input files under a client folder, and Remote reads
 * back what arrived on the server side. Every test class joins the "server" collection, so xUnit
 * builds the fixture once, shares it across the classes, runs them one after another and disposes
 * the server at the end. Because the work folder is shared, each test uses its own file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using ZENRIVAN.WSSDeploy.Client;
using ZENRIVAN.WSSDeploy.Contract;

namespace DeployClient.Tests
{
    /// <summary>
    /// Holds one server and the folder tree both sides use: inputs are written under Folder/client
    /// and the server works in Folder/server.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// A fixed path, so it is deleted on every fixture start; files from an earlier run would
        /// otherwise already be in place and could satisfy the checks.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "DeployClientTests");
        public readonly DeployServerProcess Server;

        public ServerFixture()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            // The two settings go to the server as command-line arguments; the farm-server and
            // web-application tests expect exactly these values back.
            Server = new DeployServerProcess(Path.Combine(Folder, "server"),
                "FarmServers=SP1;SP2", "WebApplications=http://sp1/;http://sp1:8080/");
        }

        public WSSDeployClient Client()
        {
            // Each call builds a new client for the loopback address and the fixture's port, with
            // no certificate file set.
            return new WSSDeployClient(new WSSDeployClient.Params { ServerName = "127.0.0.1", ServicePort = Server.Port.ToString() });
        }

        /// <summary>Writes a file under the client's folder and gives its full path.</summary>
        public string Local(string relativePath, string text)
        {
            // Creates any missing folders first, so nested paths such as
            // "v12proj/12/ISAPI/web.config" can be written in one call.
            string path = Path.Combine(Folder, "client", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string Remote(string relativePath)
        {
            // Returns null rather than throwing when nothing arrived, so tests can assert that a
            // file was not sent.
            string path = Path.Combine(Server.WorkFolder, relativePath);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// ICollectionFixture makes xUnit share a single ServerFixture among all classes tagged
    /// [Collection("server")]; tests in one collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    [Collection("server")]
    public class SolutionTests
    {
        private readonly ServerFixture f;
        public SolutionTests(ServerFixture f) { this.f = f; }

        /// <summary>
        /// One package goes through its whole life in order, and each step's answer depends on the
        /// step before. Create stores it on the server under its bare file name ("bin/Demo.wsp"
        /// becomes "Demo.wsp"). Deploy flips IsDeployed. Upgrade replaces the stored content, and
        /// Uninstall flips IsDeployed back.
        /// </summary>
        [Fact]
        public void CreateDeployUpgradeUninstall_AnswersFollowWhatWasSent()
        {
            var client = f.Client();
            string wsp = f.Local("bin/Demo.wsp", "version 1");
            // An empty sandbox URL is passed to both Deploy and Uninstall.
            var prms = new DeployParams { SandboxSiteUrl = "" };
            Assert.False(client.IsExists("", wsp));

            client.Create("", wsp);
            Assert.Equal("version 1", f.Remote("Demo.wsp"));
            Assert.True(client.IsExists("", wsp));
            Assert.False(client.IsDeployed("", wsp));

            client.Deploy(wsp, prms);
            Assert.True(client.IsDeployed("", wsp));

            // The local file is rewritten so the upgraded content can be told apart from the first
            // upload.
            File.WriteAllText(wsp, "version 2");
            client.Upgrade("", wsp);
            Assert.Equal("version 2", f.Remote("Demo.wsp"));

            client.Uninstall(wsp, prms);
            Assert.False(client.IsDeployed("", wsp));
            // A name never sent answers false, so IsExists does more than report that the server
            // holds some package.
            Assert.False(client.IsExists("", "Other.wsp"));
        }
    }

    [Collection("server")]
    public class CopyToRootTests
    {
        private readonly ServerFixture f;
        public CopyToRootTests(ServerFixture f) { this.f = f; }

        [Fact]
        public void Folder_KeepsPathsUnderTheRootAndSkipsSvn()
        {
            string root = Path.GetDirectoryName(f.Local("v12proj/12/TEMPLATE/FEATURES/Feat/feature.xml", "feature"));
            f.Local("v12proj/12/TEMPLATE/FEATURES/Feat/.svn/entries", "svn");
            f.Local("v12proj/12/ISAPI/web.config", "config");

            // Paths are cut at the "12" folder:
            // client/v12proj/12/TEMPLATE/FEATURES/Feat/feature.xml arrives as
            // root/TEMPLATE/FEATURES/Feat/feature.xml, and the .svn folder beside it is not sent.
            f.Client().CopyToRoot("12", Path.Combine(f.Folder, "client", "v12proj", "12"));

            Assert.Equal("feature", f.Remote("root/TEMPLATE/FEATURES/Feat/feature.xml"));
            Assert.Equal("config", f.Remote("root/ISAPI/web.config"));
            Assert.False(Directory.Exists(Path.Combine(f.Server.WorkFolder, "root/TEMPLATE/FEATURES/Feat/.svn")));
        }

        [Fact]
        public void SingleFile_KeepsItsPath()
        {
            string file = f.Local("single/12/TEMPLATE/LAYOUTS/page.aspx", "page");
            // A single file given by its own path is cut at the same "12" segment, keeping
            // TEMPLATE/LAYOUTS below root.
            f.Client().CopyToRoot("12", file);
            Assert.Equal("page", f.Remote("root/TEMPLATE/LAYOUTS/page.aspx"));
        }

        [Fact]
        public void RootFiles_SendContentOrTheFileAndSkipMissingOnes()
        {
            string onDisk = f.Local("rootfiles/a.js", "from disk");
            string withContent = f.Local("rootfiles/b.js", "stale");
            // Three cases in one call. a.js is read from disk. b.js sends its Content bytes
            // ("edited") in place of the "stale" text on disk. c.js names a file that does not
            // exist and is skipped without an exception. The backslashed deployment paths arrive
            // as folders below root.
            f.Client().CopyToRoot(new List<RootFile>
            {
                new RootFile { Path = onDisk, DeploymentPath = "TEMPLATE\\LAYOUTS\\Demo\\a.js" },
                new RootFile { Path = withContent, DeploymentPath = "TEMPLATE\\LAYOUTS\\Demo\\b.js", Content = Encoding.UTF8.GetBytes("edited") },
                new RootFile { Path = onDisk + ".missing", DeploymentPath = "TEMPLATE\\LAYOUTS\\Demo\\c.js" }
            });
            Assert.Equal("from disk", f.Remote("root/TEMPLATE/LAYOUTS/Demo/a.js"));
            Assert.Equal("edited", f.Remote("root/TEMPLATE/LAYOUTS/Demo/b.js"));
            Assert.Null(f.Remote("root/TEMPLATE/LAYOUTS/Demo/c.js"));
        }
    }

    [Collection("server")]
    public class CopyToGacTests
    {
        private readonly ServerFixture f;
        public CopyToGacTests(ServerFixture f) { this.f = f; }

        [Fact]
        public void Folder_SendsEveryFile()
        {
            string gac = Path.GetDirectoryName(f.Local("GAC/One.dll", "one"));
            f.Local("GAC/Two.dll", "two");
            // The return value is the number of files sent: two files in the folder give 2, and
            // both land under gac/.
            Assert.Equal(2, f.Client().CopyToGAC(gac));
            Assert.Equal("one", f.Remote("gac/One.dll"));
            Assert.Equal("two", f.Remote("gac/Two.dll"));
        }

        [Fact]
        public void EmptyFolder_Fails()
        {
            string empty = Path.Combine(f.Folder, "client", "EmptyGAC");
            Directory.CreateDirectory(empty);
            // A folder with no files throws a plain Exception, and the message quotes the folder
            // path.
            var ex = Assert.Throws<Exception>(() => f.Client().CopyToGAC(empty));
            Assert.Equal(string.Format("Folder '{0}' is empty.", empty), ex.Message);
        }

        [Fact]
        public void Target_SendsItsPdbWhenThere()
        {
            string withPdb = f.Local("target/With.dll", "with");
            f.Local("target/With.pdb", "with pdb");
            string withoutPdb = f.Local("target/Without.dll", "without");
            var client = f.Client();

            // A .pdb with the same base name beside the assembly is sent as well, so the count is
            // 2 for With.dll and 1 for Without.dll. A path that does not exist throws
            // FileNotFoundException.
            Assert.Equal(2, client.CopyTargetToGAC(withPdb));
            Assert.Equal("with pdb", f.Remote("gac/With.pdb"));
            Assert.Equal(1, client.CopyTargetToGAC(withoutPdb));
            Assert.Equal("without", f.Remote("gac/Without.dll"));
            Assert.Throws<FileNotFoundException>(() => client.CopyTargetToGAC(withoutPdb + ".missing"));
        }
    }

    [Collection("server")]
    public class CopyPdbToTests
    {
        private readonly ServerFixture f;
        public CopyPdbToTests(ServerFixture f) { this.f = f; }

        [Fact]
        public void SendsOnlyPdbFilesToThePath()
        {
            string folder = Path.GetDirectoryName(f.Local("pdb/Lib.pdb", "symbols"));
            f.Local("pdb/Lib.dll", "code");
            // Only .pdb files are sent, so the count is 1. The target C:\Symbols shows up in the
            // server's work folder as C/Symbols.
            Assert.Equal(1, f.Client().CopyPdbTo(folder, "C:\\Symbols"));
            Assert.Equal("symbols", f.Remote("C/Symbols/Lib.pdb"));
            Assert.Null(f.Remote("C/Symbols/Lib.dll"));
        }

        [Fact]
        public void NullArguments_Fail()
        {
            // Either argument being null throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => f.Client().CopyPdbTo(null, "C:\\Symbols"));
            Assert.Throws<ArgumentNullException>(() => f.Client().CopyPdbTo(f.Folder, null));
        }
    }

    [Collection("server")]
    public class ServerTaskTests
    {
        private readonly ServerFixture f;
        public ServerTaskTests(ServerFixture f) { this.f = f; }

        [Fact]
        public void RecycleAndDebuggerCalls_ReachTheServer()
        {
            var client = f.Client();
            client.RecycleAppPools();
            client.CreateDebugAccount("debugger", "secret");
            client.StartRemoteDebuggerMonitor("debugger", "secret");
            client.KillRemoteDebuggerMonitor();
            // the server's console lines reach the test a moment after the replies
            for (int i = 0; i < 50 && !f.Server.Output.Contains("KillRemoteDebuggerMonitor"); i++) System.Threading.Thread.Sleep(100);
            string log = f.Server.Output;
            Assert.Contains("RecycleAppPools", log);
            Assert.Contains("CreateDebugAccount debugger", log);
            Assert.Contains("StartRemoteDebuggerMonitor as debugger", log);
            Assert.Contains("KillRemoteDebuggerMonitor", log);
        }

        [Fact]
        public void FarmServersAndWebApplications_ComeFromTheServerSettings()
        {
            var client = f.Client();
            // Both lists come back as the exact strings given to the server at startup.
            Assert.Equal("SP1;SP2", client.GetFarmServerList());
            Assert.Equal("http://sp1/;http://sp1:8080/", client.GetWebApplicationList());
        }

        [Fact]
        public void MissingCertificate_FailsInTheConstructor()
        {
            // A certificate file name that does not exist makes the constructor throw an Exception
            // whose message starts with "Certificate:".
            var ex = Assert.Throws<Exception>(() => new WSSDeployClient(new WSSDeployClient.Params
            {
                ServerName = "127.0.0.1", ServicePort = f.Server.Port.ToString(), CertificateFileName = Path.Combine(f.Folder, "none.pfx")
            }));
            Assert.StartsWith("Certificate:", ex.Message);
        }
    }
}
