/*
 * Wraps each operation of a remote deployment service in a one-shot WCF call over net.tcp. A
 * Params object supplies the host, port, optional client certificate and expected DNS identity,
 * and the constructor loads the certificate once. Every public method then goes through
 * ProxyOperation, which builds a fresh binding, endpoint and channel factory from that state, runs
 * a lambda against the proxy, and then closes or aborts the channel and aborts the factory.
 * Operations that carry files read them into byte arrays through FileHelper inside the lambda, so
 * a read failure goes through the same cleanup. RootFile describes one file to copy under a
 * deployment path, optionally with in-memory content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using ZENRIVAN.WSSDeploy.Client.Tools;
using ZENRIVAN.WSSDeploy.Contract;

namespace ZENRIVAN.WSSDeploy.Client
{
    public class WSSDeployClient
    {
        #region Properties

        /// <summary>
        /// Parameters
        /// </summary>
        public class Params
        {
            private string _serverName;
            /// <summary>
            /// Server Name
            /// </summary>
            public string ServerName
            {
                get
                {
                    // Only the exact, case-sensitive value "localhost" is replaced, by the first
                    // address DNS reports for this machine's host name. Any other value, including
                    // null, is returned unchanged.
                    if (_serverName == "localhost")
                    {
                        IPHostEntry addresses = Dns.GetHostEntry(Dns.GetHostName());
                        IPAddress address = addresses.AddressList[0];

                        // an IPv6 address stands in brackets in the endpoint's URI
                        return address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + address + "]" : address.ToString();
                    }

                    return _serverName;
                }
                set { _serverName = value; }
            }
            /// <summary>
            /// Service Port
            /// </summary>
            public string ServicePort { get; set; }
            /// <summary>
            /// Certificate file name(OPTIONAL)
            /// </summary>
            public string CertificateFileName { get; set; }
            /// <summary>
            /// Certificate password
            /// </summary>
            public string CertificateFilePassword { get; set; }
            /// <summary>
            /// Idendity's dns name
            /// </summary>
            public string IdentityDnsName { private get; set; }
            /// <summary>
            /// If IdentityDnsName is empty then it will return ServerName
            /// </summary>
            public string DnsName
            {
                // Because the fallback goes through ServerName, a "localhost" setting makes the
                // expected identity the resolved IP address, bracketed when it is IPv6.
                get { return string.IsNullOrEmpty(IdentityDnsName) ? ServerName : IdentityDnsName; }
            }
        }
        /// <summary>
        /// Service Proxy Parameters
        /// </summary>
        private readonly Params prms;
        /// <summary>
        /// Stays null when no certificate file is configured; null selects the Windows branch of
        /// the binding and a plain endpoint without a DNS identity.
        /// </summary>
        private X509Certificate2 _certificate;
        private X509Certificate2 Certificate
        {
            get { return _certificate; }
            set { _certificate = value; }
        }

        private EndpointAddress EndpointAddress
        {
            get
            {
                string tcpEndpointAddress = "net.tcp://" + prms.ServerName + ":" + prms.ServicePort + "/MyService";
                // With a certificate, the endpoint carries a DNS identity, which WCF matches
                // against the server's certificate during the handshake.
                return Certificate != null ? new EndpointAddress(new Uri(tcpEndpointAddress),
                    EndpointIdentity.CreateDnsIdentity(prms.DnsName), new System.ServiceModel.Channels.AddressHeader[0]) : new EndpointAddress(tcpEndpointAddress);
            }
        }
        private NetTcpBinding NetTcpBinding
        {
            get
            {
                // A new binding is built on each access, so the appSettings limits are re-read for
                // every ProxyOperation call.
                NetTcpBinding binding = new NetTcpBinding
                                                  {
                                                      TransactionFlow = false
                                                  };
                if (Certificate != null)
                {
                    binding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                    binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                    // In certificate mode the transport is encrypted and signed, and the client
                    // authenticates with the certificate attached to the factory in
                    // ProxyOperation.
                    binding.Security.Mode = SecurityMode.Transport;
                }
                else
                {
                    binding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                    binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                    // With the mode set to None, the transport protection level and Windows
                    // credential type set just above are not applied to the connection.
                    binding.Security.Mode = SecurityMode.None;
                }

                binding.MaxReceivedMessageSize = Config.MaxReceivedMessageSize;
                binding.MaxBufferSize = Config.MaxBufferSize;
                binding.MaxBufferPoolSize = Config.MaxBufferPoolSize;

                // Each of the four phases is limited to one minute, so a large upload must finish
                // sending within that time.
                binding.SendTimeout = new TimeSpan(0, 1, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 1, 0);
                binding.OpenTimeout = new TimeSpan(0, 1, 0);
                binding.CloseTimeout = new TimeSpan(0, 1, 0);

                binding.ReaderQuotas.MaxArrayLength = Config.ReaderQuotas_MaxArrayLength;
                return binding;
            }
        }
        #endregion

        /// <summary>
        /// Initializer
        /// </summary>
        /// <param name="_prms"></param>
        public WSSDeployClient(Params _prms)
        {
            // Only the reference is kept, so later changes to the Params object are seen by
            // subsequent calls, since the endpoint is rebuilt on each call.
            prms = _prms;
            try
            {
                if (!string.IsNullOrEmpty(prms.CertificateFileName))
                {
                    // An empty or missing password selects the single-argument constructor;
                    // otherwise the file is opened with the given password.
                    Certificate = string.IsNullOrEmpty(prms.CertificateFilePassword) ? new System.Security.Cryptography.X509Certificates.X509Certificate2(prms.CertificateFileName) :
                                                                                        new System.Security.Cryptography.X509Certificates.X509Certificate2(prms.CertificateFileName, prms.CertificateFilePassword);
                }
            }
            catch (Exception ex)
            {
                // Any load failure is rethrown as a plain Exception whose message is prefixed with
                // "Certificate: ", keeping only the original message.
                throw new Exception(String.Format("Certificate: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Certificate Validator
        /// </summary>
        public class CustomX509CertificateValidator : System.IdentityModel.Selectors.X509CertificateValidator
        {
            public override void Validate(X509Certificate2 certificate)
            { }
        }

        /// <summary>
        /// Invoke service proxy operation
        /// </summary>
        /// <param name="action"></param>
        public void ProxyOperation(Action<IWSSDeployContract> action)
        {
            // Each call gets its own factory and channel; nothing is pooled or reused between
            // operations.
            var factory = new ChannelFactory<IWSSDeployContract>(NetTcpBinding, EndpointAddress);
            if (Certificate != null)
            {
                factory.Credentials.ClientCertificate.Certificate = Certificate;
            }
            
            var proxy = factory.CreateChannel();
            // Records whether the action finished, so the cleanup below can tell a normal return
            // from an exception in flight.
            bool invoked = false;

            try
            {
                action.Invoke(proxy);
                invoked = true;
            }
            finally
            {
                var channel = (ICommunicationObject)proxy;

                // A faulted channel cannot be closed gracefully, so it goes straight to Abort.
                if (channel.State != CommunicationState.Faulted)
                {
                    // after an error, a Close that fails too gives way to the error: the channel is aborted
                    try
                    {
                        // When the action succeeded, the exception filter is false, so a failing
                        // Close propagates to the caller.
                        channel.Close();
                    }
                    catch (Exception) when (!invoked)
                    {
                        channel.Abort();
                    }
                }
                else
                {
                    channel.Abort();
                }
                // the factory's one channel is done with: Abort releases the factory at once (under Mono its Close may hang)
                factory.Abort();
            }
        }

        /// <summary>
        /// 建立解決方案封包
        /// </summary>
        /// <param name="sandboxSiteUrl">沙箱網站URL</param>
        /// <param name="fileName">指定解決方案路徑及檔名</param>
        public void Create(string sandboxSiteUrl, string fileName)
        {
            // The file is read inside the lambda, so a missing file raises its exception after the
            // channel exists and still passes through its cleanup.
            ProxyOperation(proxy =>
            {
                // Read file to array of bytes => This is required because xml serialization doesn't support 
                // serialization arrays of streams
                WSSFile file = new WSSFile
                {
                    Name = System.IO.Path.GetFileName(fileName),
                    Content = System.IO.File.ReadAllBytes(fileName)
                };
                proxy.Create(sandboxSiteUrl, file);
            });
        }
        /// <summary>
        /// Deploy解決方案
        /// </summary>
        /// <param name="fileName">完整檔名，可包含路徑</param>
        /// <param name="deployParams"></param>
        public void Deploy(string fileName, DeployParams deployParams)
        {
            // Only the file name, stripped of its directory, is sent; no file content travels with
            // this call.
            ProxyOperation(proxy => proxy.Deploy(Path.GetFileName(fileName), deployParams));
        }

        /// <summary>
        /// Upgrade解決方案
        /// </summary>
        /// <param name="fileName">解決方案檔名</param>
        public void Upgrade(string sandboxSiteUrl, string fileName)
        {
            ProxyOperation(proxy =>
            {
                // Read file to array of bytes => This is required because xml serialization doesn't support 
                // serialization arrays of streams
                WSSFile file = new WSSFile
                {
                    Name = System.IO.Path.GetFileName(fileName),
                    Content = System.IO.File.ReadAllBytes(fileName)
                };
                // The same read-then-send steps as Create, calling the service's Upgrade with the
                // package bytes.
                proxy.Upgrade(sandboxSiteUrl, file);
            });
        }
        /// <summary>
        /// 解除解決方案安裝
        /// </summary>
        /// <param name="fileName">解決方案檔名</param>
        public void Uninstall(string fileName, DeployParams deployParams)
        {
            // As with Deploy, only the bare file name is passed, along with the same deployment
            // parameters type.
            ProxyOperation(proxy => proxy.Uninstall(Path.GetFileName(fileName), deployParams));
        }
        /// <summary>
        /// 複製檔案至固定目錄(一般為..\sharepoint\config\folder)
        /// </summary>
        /// <param name="sharePointRootFolder">WSPBuilder部署解決方案路徑</param>
        /// <param name="path"></param>
        public void CopyToRoot(string sharePointRootFolder, string path)
        {
            ProxyOperation(proxy =>
            {
                // withPath true names each record by its path below the sharePointRootFolder
                // segment, so the folder layout is kept on the server.
                var files = FileHelper.File2WSSFiles(sharePointRootFolder, path, true);
                proxy.CopyToRoot(files);
            });
        }
        /// <summary>
        /// 複製檔案至固定目錄(一般為..\sharepoint\config\folder)
        /// </summary>
        /// <param name="rootFiles"></param>
        public void CopyToRoot(List<RootFile> rootFiles)
        {
            ProxyOperation(proxy =>
            {
                // Entries whose Path is missing locally are dropped before sending.
                var files = FileHelper.Create(rootFiles);
                proxy.CopyToRoot(files);
            });
        }

        /// <summary>
        /// 複製檔案至C:\WINDOWS\assembly(GAC)
        /// </summary>
        /// <param name="path"></param>
        public int CopyToGAC(string path)
        {
            int itemCount = 0;
            ProxyOperation(proxy =>
            {
                // withPath false names records by bare file name, so the empty root folder is
                // never used for a lookup.
                var files = FileHelper.File2WSSFiles(string.Empty, path, false);
                // An empty folder throws inside the lambda before any service call, and the
                // exception reaches the caller after the channel is cleaned up.
                if (files.Files.Count == 0)
                {
                    throw new Exception(String.Format("Folder '{0}' is empty.", path));
                }
                
                proxy.CopyToGAC(files);
                // The count is written through the closure only after the service call returns, so
                // a failed call never returns a nonzero count.
                itemCount = files.Files.Count;
            });
            return itemCount;
        }

        /// <summary>
        /// 複製檔案至C:\WINDOWS\assembly(GAC)
        /// </summary>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public int CopyTargetToGAC(string targetPath)
        {
            int itemCount = 0;
            ProxyOperation(proxy =>
                               {
                                   // With withPdb true the result holds the target plus its .pdb
                                   // when one sits beside it, so the returned count is 1 or 2.
                                   var files = FileHelper.Target2WSSFiles(targetPath, true);
                                   if (files.Files.Count == 0)
                                   {
                                       throw new Exception(String.Format("Folder '{0}' is empty.", targetPath));
                                   }
                                   
                                   proxy.CopyToGAC(files);
                                   itemCount = files.Files.Count;
                               });
            return itemCount;
        }
        /// <summary>
        /// Copy *.pdb files to remote server
        /// </summary>
        /// <param name="projectTargetFolder"></param>
        /// <param name="serverPdbFolder"></param>
        /// <returns></returns>
        public int CopyPdbTo(string projectTargetFolder, string serverPdbFolder)
        {
            // Both arguments are checked up front, before any channel is built.
            if (projectTargetFolder == null)
                throw new ArgumentNullException("projectTargetFolder");

            if (serverPdbFolder == null)
                throw new ArgumentNullException("serverPdbFolder");
            
            var itemCount = 0;
            ProxyOperation(proxy =>
            {
                var files = FileHelper.TargetPdb2WSSFiles(projectTargetFolder);
                // When the folder has no .pdb files, the service is not called and 0 is returned;
                // the channel is still created and cleaned up.
                if (files.Files.Count > 0)
                {
                    proxy.CopyTo(serverPdbFolder, files);
                    itemCount = files.Files.Count;
                }
            });
            return itemCount;
        }
        /// <summary>
        /// Recyle Web Application's IIS Application Pool
        /// </summary>
        public void RecycleAppPools()
        {
            // Carries no arguments; which pools are recycled is up to the service.
            ProxyOperation(proxy => proxy.RecycleAppPools());
        }
        /// <summary>
        /// 啟動遠程偵錯模擬程式
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        public void StartRemoteDebuggerMonitor(string loginName, string password)
        {
            // Login name and password are passed through as given.
            ProxyOperation(proxy => proxy.StartRemoteDebuggerMonitor(loginName, password));
        }
        /// <summary>
        /// 殺掉遠程偵錯模擬程式
        /// </summary>
        public void KillRemoteDebuggerMonitor()
        {
            ProxyOperation(proxy => proxy.KillRemoteDebuggerMonitor());
        }
        /// <summary>
        /// 建立遠程偵錯使用者
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        public void CreateDebugAccount(string loginName, string password)
        {
            // Credentials are passed through as given.
            ProxyOperation(proxy => proxy.CreateDebugAccount(loginName, password));
        }
        /// <summary>
        /// 取得WSS Farm伺服器列表
        /// </summary>
        /// <returns></returns>
        public string GetFarmServerList()
        {
            // The result is captured by the lambda; if the call throws, the exception propagates
            // and this default is never returned.
            string ret = "";
            ProxyOperation(proxy =>
                               {
                                   ret = proxy.GetFarmServerList();
                               });
            return ret;
        }

        /// <summary>
        /// 取得WSS所有Web Application列表
        /// </summary>
        /// <returns></returns>
        public string GetWebApplicationList()
        {
            string ret = "";
            ProxyOperation(proxy =>
                               {
                                   ret = proxy.GetWebApplicationList();
                               });
            return ret;
        }

        /// <summary>
        /// Only the bare file name is sent along with the site URL.
        /// </summary>
        public bool IsDeployed(string sandboxSiteUrl, string fileName)
        {
            bool ret = false;
            ProxyOperation(proxy =>
            {
                ret = proxy.IsDeployed(sandboxSiteUrl, Path.GetFileName(fileName));
            });
            return ret;
        }
        /// <summary>
        /// Like IsDeployed, this strips the directory from the file name and returns the service's
        /// answer through the captured variable.
        /// </summary>
        public bool IsExists(string sandboxSiteUrl, string fileName)
        {
            bool ret = false;
            ProxyOperation(proxy =>
            {
                ret = proxy.IsExists(sandboxSiteUrl, Path.GetFileName(fileName));
            });
            return ret;
        }
    }

    /// <summary>
    /// RootFile
    /// </summary>
    public class RootFile
    {
        /// <summary>
        /// File's Path
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Deployed Path(.../config/folder)
        /// </summary>
        public string DeploymentPath { get; set; }
        /// <summary>
        /// Content(If it's null then it will read from the file system)
        /// </summary>
        public byte[] Content { get; set; }

        public override string ToString()
        {
            return string.Format("[DeploymentPath:'{0}']", DeploymentPath);
        }
        /// <summary>
        /// Two entries are equal when Path and DeploymentPath match ordinally; Content is ignored,
        /// so the same file with different in-memory bytes counts as equal.
        /// </summary>
        public override bool Equals(object other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            if (other is RootFile)
            {
                RootFile otherFile = other as RootFile;
                return string.Equals(Path, otherFile.Path) && string.Equals(DeploymentPath, otherFile.DeploymentPath);
            }

            return false;
        }
        public override int GetHashCode()
        {
            // Null parts hash as empty strings so that equal entries hash alike. XOR is symmetric,
            // so an entry with its two paths swapped gets the same hash but is not equal.
            return (Path ?? string.Empty).GetHashCode() ^ (DeploymentPath ?? string.Empty).GetHashCode();
        }
    }
}
