// Stands in for the server-side deploy service that runs on a SharePoint server: hosts IWSSDeployContract
// at net.tcp://127.0.0.1:<port>/MyService (security None) and works on a local folder instead of a farm.
// Usage: mono WSSDeployServer.exe [port (9000)] [work folder (current folder)] [FarmServers=a;b] [WebApplications=u1;u2]
// Settings may also stand in <work folder>/WSSDeployServer.ini as Key=Value lines; arguments win.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using ZENRIVAN.WSSDeploy.Contract;

namespace WSSDeployServer
{
    class Program
    {
        static int Main(string[] args)
        {
            // WCF dispatches on the thread pool, to which Mono adds threads slowly on a busy machine.
            ThreadPool.SetMinThreads(32, 32);
            var positional = new List<string>();
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var argSettings = new List<string>();
            foreach (var arg in args)
            {
                if (arg.Contains("=")) argSettings.Add(arg); else positional.Add(arg);
            }
            int port = positional.Count > 0 ? int.Parse(positional[0]) : 9000;
            string workFolder = Path.GetFullPath(positional.Count > 1 ? positional[1] : ".");
            Directory.CreateDirectory(workFolder);
            string iniFile = Path.Combine(workFolder, "WSSDeployServer.ini");
            var lines = new List<string>(File.Exists(iniFile) ? File.ReadAllLines(iniFile) : new string[0]);
            lines.AddRange(argSettings);
            foreach (var line in lines)
            {
                int i = line.IndexOf('=');
                if (i > 0) settings[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }

            var service = new WSSDeployService(workFolder, settings);
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            string address = "net.tcp://127.0.0.1:" + port + "/MyService";
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IWSSDeployContract), binding, address);
            host.Open();
            // Mono's listener can miss the wake-up for a connection that arrives while it starts to wait, and then
            // leaves it unanswered until another connection arrives: a bare connection each half second is that one.
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                    try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); } catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("Listening on {0} (work folder {1})", address, workFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
