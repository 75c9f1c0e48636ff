/*
 * Defines the WCF operations a client calls on the deployment service. Packages travel as WSSFile
 * or are named by string, file batches travel as WSSFiles, and options travel as DeployParams.
 */
using System.ServiceModel;

namespace ZENRIVAN.WSSDeploy.Contract
{
    [ServiceContract(Namespace = "http://vendor.example/WSSDeploy")]
    public interface IWSSDeployContract
    {
        /// <summary>
        /// No operation sets IsOneWay, so even void calls block until the service replies, and
        /// service faults reach the caller.
        /// </summary>
        [OperationContract]
        void Create(string sandboxSiteUrl, WSSFile wsp);
        /// <summary>
        /// Create and Upgrade carry the package bytes with a site URL, while Deploy and Uninstall
        /// identify the package only by name.
        /// </summary>
        [OperationContract]
        void Deploy(string wspName, DeployParams prms);
        [OperationContract]
        void Upgrade(string sandboxSiteUrl, WSSFile wsp);
        [OperationContract]
        void Uninstall(string wspName, DeployParams prms);
        [OperationContract]
        void CopyToRoot(WSSFiles files);
        [OperationContract]
        void CopyToGAC(WSSFiles files);
        [OperationContract]
        void RecycleAppPools();
        [OperationContract]
        void StartRemoteDebuggerMonitor(string loginName, string password);
        [OperationContract]
        void KillRemoteDebuggerMonitor();
        [OperationContract]
        void CreateDebugAccount(string loginName, string password);
        [OperationContract]
        string GetFarmServerList();
        [OperationContract]
        string GetWebApplicationList();
        [OperationContract]
        bool IsDeployed(string sandboxSiteUrl, string wspName);
        [OperationContract]
        bool IsExists(string sandboxSiteUrl, string wspName);
        [OperationContract]
        void CopyTo(string path, WSSFiles files);
    }
}
