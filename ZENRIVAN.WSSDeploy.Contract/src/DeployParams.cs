/*
 * Data contract for deployment options that Deploy and Uninstall receive along with a package
 * name.
 */
using System;
using System.Runtime.Serialization;

namespace ZENRIVAN.WSSDeploy.Contract
{
    [DataContract(Namespace = "http://vendor.example/WSSDeploy"), Serializable()]
    public class DeployParams
    {
        private bool _WspContainsResources;
        [DataMember]
        public bool WspContainsResources
        {
            get { return _WspContainsResources; }
            set { _WspContainsResources = value; }
        }

        /// <summary>
        /// This is the only place the site URL reaches Deploy and Uninstall.
        /// </summary>
        private string _SandboxSiteUrl;
        [DataMember]
        public string SandboxSiteUrl
        {
            get { return _SandboxSiteUrl; }
            set { _SandboxSiteUrl = value; }
        }

    }
}
