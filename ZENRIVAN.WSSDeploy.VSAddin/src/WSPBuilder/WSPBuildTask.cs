/*
 * Runs wspbuilder.exe, found next to the add-in assembly, in a project folder with given arguments
 * as a task, and copies its standard output to the IDE's Build pane. A non-zero exit code turns
 * the tool's error output into an error line. Each run adds one to either the shared success count
 * or the shared failure count.
 */
namespace ZENRIVAN.WSSDeploy.VSAddin.WSPBuilder
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using ZENRIVAN.WSSDeploy.VSAddin.Application;
    using ZENRIVAN.WSSDeploy.VSAddin.Utils;
    using ZENRIVAN.WSSDeploy.VSAddin.WdCommand;

    internal class WSPBuildTask : Task
    {
        private string _wspBuilderPath;

        public WSPBuildTask(string projectPath, string arguments)
        {
            this.ProjectPath = projectPath;
            this.Arguments = arguments;
        }

        private string Arguments { get; set; }

        private string ProjectPath { get; set; }

        private string WSPBuilderPath
        {
            get
            {
                // Computed once per task as the executing assembly's folder plus a trailing
                // backslash. For C:\Tools\Addin.dll that is C:\Tools\, so the exe path becomes
                // C:\Tools\wspbuilder.exe.
                if (_wspBuilderPath == null)
                {
                    _wspBuilderPath =
                        string.Format("{0}\\", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                }

                return _wspBuilderPath;
            }
        }

        public void TaskExecute()
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = this.WSPBuilderPath + "wspbuilder.exe",
                    Arguments = this.Arguments,
                    WorkingDirectory = this.ProjectPath,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };

                using Process process = new Process { StartInfo = processStartInfo };
                if (!process.Start())
                {
                    throw new Exception("Unable to start WSPBuilder.exe process.");
                }

                // The error stream is read meanwhile, so that the tool never waits on a full pipe.
                var error = process.StandardError.ReadToEndAsync();

                while (!process.HasExited)
                {
                    // ReadLine blocks until a line or the end of the stream arrives, so the loop
                    // forwards output as it comes. Empty lines are dropped.
                    var line = process.StandardOutput.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        DTEManager.Instance.WriteBuildWindow(line);
                    }

                    System.Threading.Thread.Sleep(100);
                }

                // Writes whatever output was still unread when the process exited, as one block.
                DTEManager.Instance.WriteBuildWindow(process.StandardOutput.ReadToEnd());
                if (process.ExitCode != 0)
                {
                    // Result waits until the error stream has been read to the end. Its trimmed
                    // text becomes the message written below.
                    throw new Exception(error.Result.Trim());
                }

                // counting success
                BaseCmd.ResultCounter.Succeeded += 1;
            }
            catch (Exception ex)
            {
                // A failed start and a non-zero exit both end here, and the message is prefixed
                // with the WSP file name.
                DTEManager.Instance.WriteBuildWindow(
                    string.Format("Build WSP file '{0}': error: {1}", BaseCmd.WSPFileName, ex.Message));

                // counting error
                BaseCmd.ResultCounter.Failed += 1;
            }
        }
    }
}
