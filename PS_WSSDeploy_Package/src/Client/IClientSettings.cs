/*
 * Contract for reading settings: the Config object, plus string lists of farm servers and web
 * applications for a given server name.
 */
using System.Collections.Generic;

namespace PS_WSSDeploy_Package.Client
{
    public interface IClientSettings
    {
        #region Methods

        List<string> GetFarmServerList(string serverName);
        List<string> GetWebApplicationList(string serverName);

        #endregion

        #region Properties

        Settings.Config Config
        {
            get;
        }
        #endregion
    }
}
