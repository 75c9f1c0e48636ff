/*
 * Serves as the add-in's entry point for the IDE. On each connection it stores the DTE2 and AddIn
 * in static properties, and on the first connection in the process it creates the commands.
 * Project-level commands go on the project and solution context menus, and the single-item copy
 * goes on the item and folder menus. The IDE's QueryStatus and Exec calls are passed to
 * DTEManager's Menu by command name.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin
{
    using System;
    using EnvDTE;
    using EnvDTE80;
    using Extensibility;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.WdCommand;

    /// <summary>
    /// The add-in's start, loaded by the IDE: keeps the IDE's DTE2 and AddIn for DTEManager, creates the
    /// commands on the IDE's command bars and routes the IDE's Exec and QueryStatus calls to them.
    /// </summary>
    public class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// Process-wide, so commands are created on the first OnConnection only.
        /// </summary>
        private static bool commandsCreated;

        public static DTE2 Application { get; private set; }

        public static AddIn AddInInstance { get; private set; }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application = (DTE2)application;
            AddInInstance = (AddIn)addInInst;
            // On a later connection, only Application and AddInInstance are refreshed; they are
            // set before this check so the newest instances are always stored.
            if (commandsCreated)
            {
                return;
            }

            commandsCreated = true;
            var bars = (CommandBars)Application.CommandBars;
            CommandBar[] projectBars = { bars[VSMenuConstants.ProjectContextMenu.Name], bars[VSMenuConstants.SolutionContextMenu.Name] };
            CommandBar[] itemBars = { bars["Item"], bars[VSMenuConstants.FolderContextMenu.Name] };

            BuildCmd.Create(true, projectBars);
            CreateCmd.Create(false, projectBars);
            DeployFullCmd.Create(false, projectBars);
            UpgradeCmd.Create(false, projectBars);
            UninstallCmd.Create(false, projectBars);
            CopyTo12HiveCmd.Create(true, projectBars);
            CopyThisTo12HiveCmd.Create(true, itemBars);
            CopyToGACCmd.Create(false, projectBars);
            RecycleAppPoolsCmd.Create(true, projectBars);
            StartRemoteDebuggerCmd.Create(true, projectBars);
            KillRemoteDebuggerCmd.Create(false, projectBars);
            SettingsCmd.Create(true, projectBars);
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
            // Status is forwarded only when the IDE asks for no text; otherwise statusOption is
            // left as it came.
            if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                DTEManager.Instance.Menu.QueryStatus(cmdName, ref statusOption);
            }
        }

        public void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled)
        {
            // Because of the short-circuit, Menu.Exec is called only for the DoDefault option; for
            // any other option, handled is false.
            handled = executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault && DTEManager.Instance.Menu.Exec(cmdName);
        }
    }
}
