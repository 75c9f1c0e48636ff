/*
 * Starts the deploy server under mono on a free loopback port and blocks until the server reports
 * that it is listening. Lines from both stdout and stderr are collected into one list, which
 * Output joins for assertions and error messages. Dispose stops the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeployClient.Tests
{
    /// <summary>
    /// Starts stubs/WSSDeployServer (WSSDeployServer.exe beside the test assembly, through a ProjectReference)
    /// with mono on a free port of 127.0.0.1, waits for its "Listening on" line and keeps its console lines.
    /// Another test project may link this file (Compile Include ... Link) and reference the stub's project.
    /// </summary>
    public sealed class DeployServerProcess : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Written by the reader threads of both streams and read by Output, so every access takes
        /// a lock on the list itself.
        /// </summary>
        private readonly List<string> output = new List<string>();

        public int Port { get; }
        public string WorkFolder { get; }

        public DeployServerProcess(string workFolder, params string[] settings)
        {
            // Binding port 0 lets the OS pick a free port; the listener is stopped again so the
            // server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WorkFolder = workFolder;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WSSDeployServer.exe");
            // Builds a command line such as "<exe>" 40123 "<workFolder>" "FarmServers=SP1;SP2".
            // Quoting each setting keeps semicolons and spaces inside a single argument.
            string args = "\"" + exe + "\" " + Port + " \"" + workFolder + "\"";
            foreach (var setting in settings)
                args += " \"" + setting + "\"";
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", args)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            // Set by the stdout handler on the first line starting with "Listening on"; the
            // constructor waits on it before returning.
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                // A null line marks the end of the stream.
                if (e.Data == null) return;
                lock (output) output.Add(e.Data);
                if (e.Data.StartsWith("Listening on")) ready.Set();
            };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The server gets up to 60 seconds to start. On timeout it is killed, and the
            // exception carries everything it printed.
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new Exception("WSSDeployServer did not start: " + Output);
            }
        }

        /// <summary>Console lines written so far.</summary>
        public string Output
        {
            get { lock (output) return string.Join(Environment.NewLine, output); }
        }

        public void Dispose()
        {
            // HasExited and Kill throw InvalidOperationException when no running process is
            // attached; catching it lets Dispose end quietly in that case.
            try { if (!process.HasExited) process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }
}
