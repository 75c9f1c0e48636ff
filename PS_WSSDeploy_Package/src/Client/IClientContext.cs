/*
 * Contract for the operations the commands run through Cc: create, deploy, uninstall and upgrade
 * by file name, copying to the root folder and the GAC, app pool recycling, and remote debugger
 * control.
 */
using System.Collections.Generic;
using ZENRIVAN.WSSDeploy.Client;

namespace PS_WSSDeploy_Package.Client
{
    public interface IClientContext
    {
        void Create(string fileName);
        void Deploy(string fileName);
        void Uninstall(string fileName);
        void Upgrade(string fileName);
        void CopyToRoot(string sharePointRootFolder, string path);
        /// <summary>
        /// Takes a prepared list; CopyToRootCmd passes one after replacing its tokens.
        /// </summary>
        void CopyToRoot(List<RootFile> rootFiles);
        int CopyToGAC(string path);
        int CopyTargetToGAC(string targetPath);
        void RecycleAppPools();
        void StartRemoteDebuggerMonitor();
        void KillRemoteDebuggerMonitor();
        void CreateDebugAccount();
    }
}
