/*
 * Runs pyftpdlib as a child python3 process, using a script built from the user, home and port
 * fields, so the FTP tests talk to a real server. Start blocks until the port accepts a TCP
 * connection, trying 100 times at 100 ms intervals (about ten seconds) before giving up. Stop
 * kills the process and waits for it to exit, and Dispose also deletes the home folder. Temp makes
 * the scratch folders and files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FunzioniComuni.Tests
{
	/// <summary>
	/// Debian's pyftpdlib on 127.0.0.1, a free port, one user and a temporary home.
	/// </summary>
	public sealed class FtpServer : IDisposable
	{
		public const string User = "utente", Password = "segreta";
		public readonly string Home = Temp.Dir();
		public readonly int Port = FreePort();
		private Process server;
		private string Script => "from pyftpdlib import authorizers, handlers, servers\n" +
			"a = authorizers.DummyAuthorizer(); a.add_user('" + User + "', '" + Password + "', '" + Home + "', perm='elradfmwMT')\n" +
			"handlers.FTPHandler.authorizer = a; handlers.FTPHandler.auth_failed_timeout = 0\n" +
			"servers.FTPServer(('127.0.0.1', " + Port + "), handlers.FTPHandler).serve_forever()";

		public FtpServer()
		{
			Start();
		}

		/// <summary>
		/// Binding to port 0 lets the system choose a free port, which is read back from the local
		/// endpoint and released before the server binds it.
		/// </summary>
		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Fails the test at once if the login is refused; the caller closes the connection.
		/// </summary>
		public GestioneWeb Open()
		{
			var web = new GestioneWeb();
			Xunit.Assert.True(web.ApriFtp("127.0.0.1", User, Password, Port));
			return web;
		}

		/// <summary>Drops every link: the server stops and starts again on the same port.</summary>
		public void Restart()
		{
			Stop();
			Start();
		}

		private void Start()
		{
			var psi = new ProcessStartInfo("/usr/bin/python3", "-c \"" + Script + "\"")
			{
				UseShellExecute = false,
				RedirectStandardError = true,
			};
			server = Process.Start(psi);
			// Standard error is redirected and read asynchronously into an empty handler, so the
			// child never blocks on a full pipe.
			server.ErrorDataReceived += (s, e) => { };
			server.BeginErrorReadLine();
			for(int i = 0; i < 100; i++)
			{
				try
				{
					using(new TcpClient("127.0.0.1", Port))
						return;
				}
				catch(SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new InvalidOperationException("FTP server did not start");
		}

		private void Stop()
		{
			if(!server.HasExited)
				server.Kill();
			server.WaitForExit();
		}

		public void Dispose()
		{
			Stop();
			Directory.Delete(Home, true);
		}
	}

	static class Temp
	{
		public static string Dir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "fc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string Write(string path, string text = "x")
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}
	}
}
