/*
 * Holds the package and command-set GUIDs as strings, plus the command-set GUID parsed once for
 * building menu CommandIDs.
 */
using System;

namespace PS_WSSDeploy_Package
{
    static class GuidList
    {
        public const string guidPS_WSSDeploy_PackagePkgString = "c31991b1-6efc-404a-ac5d-2c16d1063816";
        public const string guidPS_WSSDeploy_PackageCmdSetString = "f573397f-6118-481d-93a2-79e49105a060";

        public static readonly Guid guidPS_WSSDeploy_PackageCmdSet = new Guid(guidPS_WSSDeploy_PackageCmdSetString);
    };
}
