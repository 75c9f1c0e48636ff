using System.ComponentModel.Design;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using ZENRIVAN.WSSDeploy.Client;
using PS_WSSDeploy_Package.Client;
using PS_WSSDeploy_Package.Utils;



namespace PS_WSSDeploy_Package.WdCommand
{
    public interface ICmdResult
    {
        void WriteOutput(string msg);
        void SetSuccess();
        void SetFailed();
    }

    /// <summary>
    /// Command handler
    /// </summary>
    interface IWdCmd
    {
        void Execute();
    }
}
