/*
 * Wraps the remote deploy service for the commands. Each operation builds a new WSSDeployClient
 * from the Config loaded out of the solution folder at construction. Create, Deploy, Uninstall and
 * Upgrade run once per web application marked Selected in that Config, and throw before any call
 * when none is marked. The other operations go only to Config.ServerName. The farm lookups take a
 * server name of their own and turn the returned delimited text into a list. Deploy reports each
 * solution it had to add through the ICmdResult given at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZENRIVAN.WSSDeploy.Client;
using ZENRIVAN.WSSDeploy.Contract;
using PS_WSSDeploy_Package.Settings;
using PS_WSSDeploy_Package.WdCommand;

namespace PS_WSSDeploy_Package.Client
{
    /// <summary>
    /// The deploy service as the commands see it: WSSDeployClient set up from the solution's Config; solutions go to
    /// the web applications chosen in the settings.
    /// </summary>
    public class ClientContext : IClientContext, IClientSettings
    {
        private readonly ICmdResult _cmdResult;

        public ClientContext(string solutionPath, ICmdResult cmdResult)
        {
            SolutionPath = solutionPath;
            _cmdResult = cmdResult;
            // Config.Values returns a default Config when the file is missing or can't be read, so
            // construction does not fail for lack of settings.
            Config = Config.Values(solutionPath);
        }

        public string SolutionPath { get; }

        public Config Config { get; }

        /// <summary>
        /// Every read builds a new client from the current Config values. Create, Uninstall and
        /// Upgrade therefore make one client per web application, while Deploy reads it once into a
        /// local. Changes to the Config object after construction, such as SettingForm writing
        /// ServicePort, are seen on the next read.
        /// </summary>
        private WSSDeployClient Client => CreateClient(Config.ServerName);

        private WSSDeployClient CreateClient(string serverName)
        {
            return new WSSDeployClient(new WSSDeployClient.Params
            {
                ServerName = serverName,
                ServicePort = Config.ServicePort,
                CertificateFileName = Config.UseCertificate ? Config.CertificateFileName : string.Empty,
                CertificateFilePassword = Config.CertificateFilePassword,
                IdentityDnsName = Config.IdentityDnsName
            });
        }

        private List<string> SelectedWebApplications
        {
            get
            {
                // Example: items {A, ticked}, {B, not ticked}, {C, ticked} give ["A", "C"]. An
                // empty result throws here, so no per-web-application operation starts.
                var urls = Config.WebApplications.Where(item => item.Selected).Select(item => item.Name).ToList();
                if (urls.Count == 0)
                {
                    throw new ApplicationException(WssDeployResources.ClientContext_NotSelectWebApplication);
                }

                return urls;
            }
        }

        public void Create(string fileName)
        {
            foreach (var url in SelectedWebApplications)
            {
                Client.Create(url, fileName);
            }
        }

        public void Deploy(string fileName)
        {
            var client = Client;
            foreach (var url in SelectedWebApplications)
            {
                // A web application without the solution gets it added first, with a message, and
                // then deploys it. For one that already has it, the add step is skipped and only
                // Deploy runs.
                if (!client.IsExists(url, fileName))
                {
                    client.Create(url, fileName);
                    _cmdResult.WriteOutput(string.Format(WssDeployResources.CreateCmd_AddSolutionSucceeded, Path.GetFileName(fileName)));
                }

                client.Deploy(fileName, new DeployParams { SandboxSiteUrl = url });
            }
        }

        public void Uninstall(string fileName)
        {
            foreach (var url in SelectedWebApplications)
            {
                Client.Uninstall(fileName, new DeployParams { SandboxSiteUrl = url });
            }
        }

        public void Upgrade(string fileName)
        {
            foreach (var url in SelectedWebApplications)
            {
                Client.Upgrade(url, fileName);
            }
        }

        public void CopyToRoot(string sharePointRootFolder, string path)
        {
            Client.CopyToRoot(sharePointRootFolder, path);
        }

        public void CopyToRoot(List<RootFile> rootFiles)
        {
            Client.CopyToRoot(rootFiles);
        }

        public int CopyToGAC(string path)
        {
            return Client.CopyToGAC(path);
        }

        public int CopyTargetToGAC(string targetPath)
        {
            return Client.CopyTargetToGAC(targetPath);
        }

        public void RecycleAppPools()
        {
            Client.RecycleAppPools();
        }

        public void StartRemoteDebuggerMonitor()
        {
            Client.StartRemoteDebuggerMonitor(Config.RemoteDebuggerLogin, Config.RemoteDebuggerPassword);
        }

        public void KillRemoteDebuggerMonitor()
        {
            Client.KillRemoteDebuggerMonitor();
        }

        public void CreateDebugAccount()
        {
            Client.CreateDebugAccount(Config.RemoteDebuggerLogin, Config.RemoteDebuggerPassword);
        }

        public List<string> GetFarmServerList(string serverName)
        {
            // The server name comes from the caller rather than Config.ServerName, so an unsaved
            // name can be queried. The port and certificate settings still come from Config.
            return Split(CreateClient(serverName).GetFarmServerList());
        }

        public List<string> GetWebApplicationList(string serverName)
        {
            return Split(CreateClient(serverName).GetWebApplicationList());
        }

        private static List<string> Split(string list)
        {
            return (list ?? string.Empty).Split(new[] { ';', ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
        }
    }
}
