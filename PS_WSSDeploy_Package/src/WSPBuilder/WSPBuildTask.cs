using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PS_WSSDeploy_Package.Application;
using PS_WSSDeploy_Package.Utils;
using PS_WSSDeploy_Package.WdCommand;

namespace PS_WSSDeploy_Package.WSPBuilder
{
    /// <summary>
    /// Builds the project's .wsp with wspbuilder.exe (beside the package assembly) in the project folder; its output
    /// goes to the Build pane and the run is counted like the add-in's build task.
    /// </summary>
    internal class WSPBuildTask : Task
    {
        private readonly string _projectPath;
        private readonly string _arguments;

        public WSPBuildTask(string projectPath, string arguments)
        {
            _projectPath = projectPath;
            _arguments = arguments;
        }

        public void TaskExecute()
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "wspbuilder.exe"),
                    Arguments = _arguments,
                    WorkingDirectory = _projectPath,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(startInfo))
                {
                    // The error stream is read meanwhile, so that the tool never waits on a full pipe.
                    var error = process.StandardError.ReadToEndAsync();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        if (line.Length > 0) DTEManager.Instance.WriteBuildWindow(line);
                    }

                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new ApplicationException(error.Result.Trim());
                    }
                }

                BaseCmd.ResultCounter.Succeeded++;
            }
            catch (Exception ex)
            {
                DTEManager.Instance.WriteBuildWindow(string.Format(WssDeployResources.BuildCmd_BuildError, BaseCmd.WSPFileName, ex.Message));
                BaseCmd.ResultCounter.Failed++;
            }
        }
    }
}
