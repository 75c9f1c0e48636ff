/*
 * Adds the menu command that builds the current project and packages it as a WSP file. The path
 * depends on IsSharePointProject. SharePoint projects are packaged with BuildPackage. Other
 * projects are compiled in DoPreExecute, then a WSPBuildTask is run with WSPBuilder arguments.
 * TaskExecute runs the same steps on its own, starting with Build, and records success or failure.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.Shell;
using PS_WSSDeploy_Package.Utils;
using PS_WSSDeploy_Package.WSPBuilder;

namespace PS_WSSDeploy_Package.WdCommand
{
    class BuildCmd : BaseCmd, Task
    {
        #region 工厂方法
        /**//// <summary>
        /// 初始化命令
        /// </summary>
        public static BaseCmd Create(OleMenuCommandService menuCmdService)
        {
            // The returned instance is the handler: clicks on the build command id reach its
            // inherited Callback.
            BuildCmd cmd = new BuildCmd();

            CommandID menuCommandID = new CommandID(GuidList.guidPS_WSSDeploy_PackageCmdSet, 
                (int)PkgCmdIDList.cmdidBuildCommand);
            MenuCommand menuItem = new MenuCommand(
                new EventHandler(cmd.Callback), menuCommandID );
            menuCmdService.AddCommand( menuItem );

            return cmd;
        }
        #endregion

        #region 重载方法

        public override void DoExecute()
        {
            // SharePoint projects need no WSPBuilder arguments, so they are packaged right away.
            if (IsSharePointProject)
            {
                BuildPackage();
            }
            else
            {
                // Example: WSPFileName "A.wsp" and ProjectTargetPath "C:\p\bin\A.dll" with
                // UseTargetPath off give -BuildWSP true -WSPName "A.wsp"  -Excludepaths
                // "C:\p\bin", with two spaces before -Excludepaths.
                StringBuilder buildArgs = new StringBuilder(
                    string.Format("-BuildWSP true -WSPName \"{0}\" ", WSPFileName));
                // Unless UseTargetPath is set, the folder of the target assembly is passed as an
                // exclude path.
                if (!AppConfig.UseTargetPath)
                {   
                    buildArgs.Append(
                        string.Format(@" -Excludepaths ""{0}""", Path.GetDirectoryName(ProjectTargetPath)));
                }

                AddTask(new WSPBuildTask(ProjectPath, buildArgs.ToString()));
            }
        }


        /**//// <summary>
        /// 检查是否存在配置信息
        /// </summary>
        public override bool DoCheckExistConfig()
        {
            // Building needs no stored settings, so this check always passes.
            return true;
        }

        /**//// <summary>
        /// 执行前处理
        /// </summary>
        public override void DoPreExecute()
        {
            if (!IsSharePointProject)
            {
                // Only non-SharePoint projects are compiled here, before the base pre-processing
                // runs.
                Build();
            }

            base.DoPreExecute();
        }

        /**//// <summary>
        /// 执行后处理
        /// </summary>
        public override void DoPostExecute()
        {
            if (!IsSharePointProject)
            {
                // SharePoint projects skip the base post-processing.
                base.DoPostExecute();
            }
        }

        #endregion

        #region Task 成员

        public void TaskExecute()
        {
            try
            {
                // Unlike DoExecute, this path compiles the project itself before packaging.
                Build();

                if (IsSharePointProject)
                {
                    BuildPackage();
                    SetSuccess();
                }
                else
                {
                    StringBuilder buildArgs = new StringBuilder(
                        string.Format("-BuildWSP true -WSPName \"{0}\" ", WSPFileName));
                    if (!AppConfig.UseTargetPath)
                    {
                        buildArgs.Append(
                            string.Format(@" -Excludepaths ""{0}""", Path.GetDirectoryName(ProjectTargetPath)));
                    }

                    WSPBuildTask task = new WSPBuildTask(ProjectPath, buildArgs.ToString());
                    // WSPBuildTask counts its own success or failure.
                    task.TaskExecute();
                }
            }
            catch (Exception ex)
            {
                // An exception from Build, BuildPackage or the WSPBuildTask is reported with the
                // file name and message, and counted as a failure.
                WriteOutput(string.Format(WssDeployResources.BuildCmd_BuildError, WSPFileName, ex.Message));
                SetFailed();
            }
        }
        #endregion
    }
}
