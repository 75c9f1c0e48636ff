/*
 * Numeric command IDs. Each one is paired with the command-set GUID to form a menu CommandID, so
 * its value must match the ID declared for the same command in the menu resource, or the menu item
 * will not reach its handler.
 */
namespace PS_WSSDeploy_Package
{
    static class PkgCmdIDList
    {
        public const uint cmdidBuildCommand = 0x104;
        public const uint cmdidDeployCommand = 0x105;
        public const uint cmdidUninstallCommand = 0x106;
        public const uint cmdidUpgradeCommand = 0x107;
        public const uint cmdidCopyToRootCommand = 0x108;
        public const uint cmdidCopyThisToRootCommand = 0x109;
        public const uint cmdidCopyToGacCommand = 0x10A;
        public const uint cmdidRecycleAppPoolsCommand = 0x10B;
        public const uint cmdidStartRemoteDebuggerCommand = 0x10C;
        public const uint cmdidKillRemoteDebuggerCommand = 0x10D;
        public const uint cmdidSettingsCommand = 0x10E;
    }
}
