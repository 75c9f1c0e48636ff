/*
 * Extends the base install by adding the add-in assembly's folder as a value under the Visual
 * Studio 9.0 LookInFolders automation key, in the Wow6432Node view of HKLM. Uninstall removes that
 * value again. The folder is taken from the AssemblyPath parameter of the install context.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using Microsoft.Win32;

    [RunInstaller(true)]
    public class VSAddinInstaller : Installer
    {
        // Required designer variable.
        private IContainer components = null;

        public VSAddinInstaller()
        {
            this.InitializeComponent();
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            // The value is added after the base install completes. On uninstall it is deleted
            // before the base uninstall runs.
            this.CreateRegisterValueFor64();
        }

        public override void Uninstall(IDictionary savedState)
        {
            this.DeleteRegisterValueFor64();
            base.Uninstall(savedState);
        }

        private void CreateRegisterValueFor64()
        {
            try
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\9.0\\AutomationOptions\\LookInFolders", true);
                // The value name is the directory, for example C:\Tools for an AssemblyPath of
                // C:\Tools\Addin.dll, and its data is empty.
                string assemblyDirectory = Path.GetDirectoryName(this.Context.Parameters["AssemblyPath"]);
                registryKey.SetValue(assemblyDirectory, string.Empty);
            }
            catch (Exception ex)
            {
                // Any error here, including a missing key (OpenSubKey then returns null), is only
                // logged, so Install itself does not throw from this step.
                this.Context.LogMessage("Error " + ex.Message);
            }
        }

        private void DeleteRegisterValueFor64()
        {
            try
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\9.0\\AutomationOptions\\LookInFolders", true);
                string assemblyDirectory = Path.GetDirectoryName(this.Context.Parameters["AssemblyPath"]);
                // DeleteValue throws when no value of that name exists. The catch logs that, and
                // the uninstall goes on.
                registryKey.DeleteValue(assemblyDirectory);
            }
            catch (Exception ex)
            {
                this.Context.LogMessage("Error " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
