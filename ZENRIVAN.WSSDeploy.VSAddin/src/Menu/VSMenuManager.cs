/*
 * Registers the add-in's named commands with the IDE, places them as buttons on command bars, and
 * keeps each command's execute and status delegates under its full name. CreateCommand must run
 * first for a name. Exec and QueryStatus can dispatch only names it has stored, and
 * AddToCommandBars takes the Command it returns.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZENRIVAN.WSSDeploy.VSAddin.Menu
{
    /// <summary>
    /// Called by Exec with no arguments when the IDE runs the command.
    /// </summary>
    public delegate void ExecuteDelegate();

    /// <summary>
    /// Service provider interface
    /// </summary>
    [ComImport]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleServiceProvider
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as the int result instead of turning a failure code
        /// into an exception.
        /// </summary>
        [PreserveSig]
        int QueryService(
            [In]ref Guid guidService, 
            [In]ref Guid riid, 
            [Out, MarshalAs(UnmanagedType.Interface)]out object obj);
    }

    /// <summary>
    /// Creates the add-in's named commands in the IDE, puts them on command bars and keeps each one
    /// with its delegates, so that Connect can route the IDE's Exec and QueryStatus calls.
    /// </summary>
    public class VSMenuManager
    {
        private readonly DTE2 application;
        private readonly AddIn addInInstance;
        private readonly System.Collections.Generic.Dictionary<string, CommandHandle> commands =
            new System.Collections.Generic.Dictionary<string, CommandHandle>();

        public VSMenuManager(DTE2 application, AddIn addInInstance)
        {
            this.application = application;
            this.addInInstance = addInInstance;
        }

        public Command CreateCommand(
            string name, string text, string tooltip, string binding, ExecuteDelegate execute, StatusDelegate status)
        {
            // A command made at an earlier start is still known to the IDE under "ProgID.name".
            string fullName = this.addInInstance.ProgID + "." + name;
            Command command;
            try
            {
                // Commands.Item throws ArgumentException for an unknown name, which sends a
                // first-time command into the creation branch.
                command = this.application.Commands.Item(fullName, -1);
            }
            catch (ArgumentException)
            {
                object[] contextGuids = new object[] { };
                // New commands start supported and enabled, shown as a button with picture and
                // text. The key binding is set only here, so a command that already exists keeps
                // whatever binding it has.
                command = ((Commands2)this.application.Commands).AddNamedCommand2(
                    this.addInInstance, name, text, tooltip, true, 59, ref contextGuids,
                    (int)(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled),
                    (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                command.Bindings = new object[] { binding };
            }

            // Stored even for a command that already existed. A second call with the same name
            // replaces the earlier delegates.
            this.commands[fullName] = new CommandHandle { CommandObject = command, ExecuteMethod = execute, StatusMethod = status };
            return command;
        }

        public void AddToCommandBars(Command command, bool beginGroup, CommandBar[] commandBars)
        {
            foreach (CommandBar commandBar in commandBars)
            {
                // Position Count + 1 appends the button after the bar's existing controls, and
                // BeginGroup puts a separator before it.
                var control = (CommandBarControl)command.AddControl(commandBar, commandBar.Controls.Count + 1);
                control.BeginGroup = beginGroup;
            }
        }

        public bool Exec(string fullName)
        {
            CommandHandle handle;
            // False tells the caller that the name is not one of these commands or has no action,
            // so the call is left unhandled.
            if (!this.commands.TryGetValue(fullName, out handle) || handle.ExecuteMethod == null)
            {
                return false;
            }

            handle.ExecuteMethod();
            return true;
        }

        public bool QueryStatus(string fullName, ref vsCommandStatus status)
        {
            CommandHandle handle;
            if (!this.commands.TryGetValue(fullName, out handle) || handle.StatusMethod == null)
            {
                return false;
            }

            // The passed-in status is replaced only when a handler exists.
            status = handle.StatusMethod();
            return true;
        }
    }

    public delegate vsCommandStatus StatusDelegate();
}
