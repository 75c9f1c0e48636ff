// Stands in for the server-side deploy service: solutions are kept as files in the work folder, deployment is a
// marker file beside them, copies land under the work folder, the rest is written on the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using ZENRIVAN.WSSDeploy.Contract;

namespace WSSDeployServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WSSDeployService : IWSSDeployContract
    {
        private readonly string workFolder;
        private readonly Dictionary<string, string> settings;

        public WSSDeployService(string workFolder, Dictionary<string, string> settings)
        {
            this.workFolder = workFolder;
            this.settings = settings;
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + string.Format(format, args));
        }

        private string SolutionPath(string wspName)
        {
            return Path.Combine(workFolder, Path.GetFileName(wspName));
        }

        private string RequireSolution(string wspName)
        {
            string path = SolutionPath(wspName);
            if (!File.Exists(path))
                throw new FaultException(string.Format("Solution '{0}' does not exist.", wspName));
            return path;
        }

        private void WriteFiles(string folder, WSSFiles files)
        {
            foreach (var file in files.Files)
            {
                string target = Path.Combine(folder, file.Name.Replace('\\', '/').TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, file.Content);
                Log("  {0} ({1} bytes)", target, file.Content.Length);
            }
        }

        public void Create(string sandboxSiteUrl, WSSFile wsp)
        {
            Log("Create {0} ({1} bytes) sandbox '{2}'", wsp.Name, wsp.Content.Length, sandboxSiteUrl);
            File.WriteAllBytes(SolutionPath(wsp.Name), wsp.Content);
        }

        public void Upgrade(string sandboxSiteUrl, WSSFile wsp)
        {
            Log("Upgrade {0} ({1} bytes) sandbox '{2}'", wsp.Name, wsp.Content.Length, sandboxSiteUrl);
            File.WriteAllBytes(RequireSolution(wsp.Name), wsp.Content);
        }

        public void Deploy(string wspName, DeployParams prms)
        {
            Log("Deploy {0} resources {1} sandbox '{2}'", wspName, prms?.WspContainsResources, prms?.SandboxSiteUrl);
            File.WriteAllText(RequireSolution(wspName) + ".deployed", DateTime.Now.ToString("s"));
        }

        public void Uninstall(string wspName, DeployParams prms)
        {
            Log("Uninstall {0} sandbox '{1}'", wspName, prms?.SandboxSiteUrl);
            File.Delete(RequireSolution(wspName) + ".deployed");
        }

        public bool IsExists(string sandboxSiteUrl, string wspName)
        {
            return File.Exists(SolutionPath(wspName));
        }

        public bool IsDeployed(string sandboxSiteUrl, string wspName)
        {
            return File.Exists(SolutionPath(wspName) + ".deployed");
        }

        public void CopyToRoot(WSSFiles files)
        {
            Log("CopyToRoot {0} file(s)", files.Files.Count);
            WriteFiles(Path.Combine(workFolder, "root"), files);
        }

        public void CopyToGAC(WSSFiles files)
        {
            Log("CopyToGAC {0} file(s)", files.Files.Count);
            WriteFiles(Path.Combine(workFolder, "gac"), files);
        }

        public void CopyTo(string path, WSSFiles files)
        {
            Log("CopyTo {0}: {1} file(s)", path, files.Files.Count);
            WriteFiles(Path.Combine(workFolder, path.Replace(":", "").Replace('\\', '/').TrimStart('/')), files);
        }

        public void RecycleAppPools()
        {
            // This only logs. No application pool is recycled, unlike the service on a SharePoint
            // server.
            Log("RecycleAppPools");
        }

        /// <summary>
        /// The password is ignored and no remote debugger monitor is started. Only the login name
        /// is logged.
        /// </summary>
        public void StartRemoteDebuggerMonitor(string loginName, string password)
        {
            Log("StartRemoteDebuggerMonitor as {0}", loginName);
        }

        public void KillRemoteDebuggerMonitor()
        {
            Log("KillRemoteDebuggerMonitor");
        }

        /// <summary>
        /// No account is created and the password is ignored. The call only logs the login name.
        /// </summary>
        public void CreateDebugAccount(string loginName, string password)
        {
            Log("CreateDebugAccount {0}", loginName);
        }

        /// <summary>
        /// The list is the FarmServers setting as given, or empty when it is not set. No farm is
        /// asked.
        /// </summary>
        public string GetFarmServerList()
        {
            Log("GetFarmServerList");
            return settings.TryGetValue("FarmServers", out var value) ? value : "";
        }

        public string GetWebApplicationList()
        {
            Log("GetWebApplicationList");
            return settings.TryGetValue("WebApplications", out var value) ? value : "";
        }
    }
}
