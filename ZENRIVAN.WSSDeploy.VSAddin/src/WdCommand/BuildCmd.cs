/*
 * Defines a menu command that builds a WSP package for the current project. Create registers the
 * command with its key binding and, when a menu exists, adds it to the given command bars. On the
 * menu path, DoPreExecute builds the solution before the base pre-step, and DoExecute queues a
 * WSPBuildTask with the argument string. TaskExecute instead does the solution build and the WSP
 * build in a single call and records any failure in ResultCounter.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WdCommand
{
    using EnvDTE;
    using Microsoft.VisualStudio.CommandBars;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Menu;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;
    using ZENRIVAN.WSSDeploy.VSAddin.WSPBuilder;
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    internal class BuildCmd : BaseCmd, Task
    {
        public static BaseCmd Create(bool beginGroup, CommandBar[] commandbars)
        {
            BuildCmd cmd = new BuildCmd();
            // CreateCommand receives this instance's Execute and Status methods, so the registered
            // command calls back into this object.
            cmd.CommandInstance = DTEManager.Instance.Menu.CreateCommand("BUILDWSP", "&Build WSP", "Build WSP file from current project", "Global::Ctrl+`,B",
                cmd.Execute, cmd.Status);
           
            if (DTEManager.Instance.Menu != null)
            {
                DTEManager.Instance.Menu.AddToCommandBars(cmd.CommandInstance, beginGroup, commandbars);
            }
            return cmd;
        }

        public override void DoExecute()
        {
            // With WSPFileName "a.wsp" and UseTargetPath false, this gives -BuildWSP true
            // -WSPName "a.wsp"  -Excludepaths followed by the quoted target directory.
            StringBuilder sb = new StringBuilder(string.Format("-BuildWSP true -WSPName \"{0}\" ", WSPFileName));
            // When the target path is not used, the directory of the project's build output goes
            // after -Excludepaths.
            if (!AppConfig.UseTargetPath)
                sb.Append(string.Format(" -Excludepaths \"{0}\"", Path.GetDirectoryName(ProjectTargetPath)));
            AddTask(new WSPBuildTask(ProjectPath, sb.ToString()));
        }

        /// <summary>
        /// Reports the config check as passing unconditionally.
        /// </summary>
        public override bool DoCheckExistConfig()
        {
            return true;
        }

        public override void DoPreExecute()
        {
            // Build(true) waits for the solution build to finish before the base pre-step runs, so
            // the WSP step works on fresh output.
            DTEManager.Instance.Application.Solution.SolutionBuild.Build(true);
            base.DoPreExecute();
        }

        public void TaskExecute()
        {
            try
            {
                DTEManager.Instance.Application.Solution.SolutionBuild.Build(true);
                // This is the same argument string DoExecute builds, so a change to one must be
                // copied to the other.
                StringBuilder sb = new StringBuilder(string.Format("-BuildWSP true -WSPName \"{0}\" ", WSPFileName));
                if (!AppConfig.UseTargetPath)
                    sb.Append(string.Format(" -Excludepaths \"{0}\"", Path.GetDirectoryName(ProjectTargetPath)));
                WSPBuildTask wspBuild = new WSPBuildTask(ProjectPath, sb.ToString());
                // WSPBuildTask counts its own success or failure.
                wspBuild.TaskExecute();
            }
            catch (Exception ex)
            {
                DTEManager.Instance.WriteBuildWindow(string.Format("Build WSP file '{0}': error: {1}", WSPFileName, ex.Message));
                // An exception from the solution build, or from creating or running the WSP task,
                // ends here and counts as one failure.
                ResultCounter.Failed++;
            }
        }
    }
}
