/*
 * Adds a command that builds the solution, packages the project as a WSP with wspbuilder, and then
 * upgrades the deployed solution from that package through Client.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using System;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Settings;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;
    using ZENRIVAN.WSSDeploy.VSAddin.WSPBuilder;

    internal class UpgradeCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            var cmd = new UpgradeCmd();
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand(
                "UPGRADEWSP",
                "&Upgrade WSP",
                "Upgrade a SharePoint solution from current project",
                "Global::Ctrl+`,N",
                cmd.Execute,
                cmd.Status);

            if (DTEManager.Instance.Menu != null)
            {
                DTEManager.Instance.Menu.AddToCommandBars(cmd.CommandInstance, beginGroup, commandbars);
            }

            return cmd;
        }

        public override void DoExecute()
        {
            WSPBuildTask wspBuild = new WSPBuildTask(
                ProjectPath, 
                string.Format("-BuildWSP true -WSPName {0} -ResetWebServer true", WSPFileName));
            BaseCmd.AddTask(wspBuild);
            // The package task is added before this command's own task, so the upgrade step is
            // queued after the WSP build.
            BaseCmd.AddTask(this);
        }

        public override void DoPreExecute()
        {
            // Build(true) waits for the solution build to finish before this method goes on to the
            // base pre-execute step.
            DTEManager.Instance.Application.Solution.SolutionBuild.Build(true);
            base.DoPreExecute();
        }

        public void TaskExecute()
        {
            try
            {
                Client.Upgrade(null, WSPFullFileName);
                DTEManager.Instance.WriteBuildWindow(string.Format("Upgrade solution '{0}': succeeded", WSPFileName));
                ResultCounter.Succeeded += 1;
            }
            catch (Exception ex)
            {
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Upgrade solution '{0}': error: {1}", WSPFileName, ex.Message));
                ResultCounter.Failed += 1;
            }
        }
    }
}
