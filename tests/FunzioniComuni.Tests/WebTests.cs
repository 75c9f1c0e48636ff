using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace FunzioniComuni.Tests
{
	public class WebTests
	{
		[Fact]
		public void GetHeader_PresenteEAssente()
		{
			int port = FtpServer.FreePort();
			using(var http = new HttpListener())
			{
				http.Prefixes.Add($"http://127.0.0.1:{port}/");
				http.Start();
				var server = Task.Run(() =>
				{
					for(int i = 0; i < 4; i++)
					{
						var ctx = http.GetContext();
						ctx.Response.AddHeader("X-Versione", " 2.1.0 ");
						ctx.Response.Close();
					}
				});
				var web = new GestioneWeb();
				Assert.Equal("2.1.0", web.GetHeader($"127.0.0.1:{port}\\setup", "X-Versione"));
				// each answer is closed, so further calls to the same host get a connection
				Assert.Equal("2.1.0", web.GetHeader($"127.0.0.1:{port}/setup", "X-Versione"));
				Assert.Equal("2.1.0", web.GetHeader($"127.0.0.1:{port}/setup", "X-Versione"));
				Assert.Equal("", web.GetHeader($"http://127.0.0.1:{port}/setup", "X-Mancante"));
				server.Wait(5000);
			}
		}

		/// <summary>A secure link goes as it is to its host: the first byte there opens a TLS handshake.</summary>
		[Fact]
		public void GetHeader_Https_AlSuoHost()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			try
			{
				var primo = Task.Run(() => { using(var c = tcp.AcceptTcpClient()) return c.GetStream().ReadByte(); });
				new GestioneWeb().GetHeader($"https://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/setup", "X-Versione");
				Assert.True(primo.Wait(5000));
				Assert.Equal(0x16, primo.Result);
			}
			finally
			{
				tcp.Stop();
			}
		}

		[Fact]
		public void WebSiteIsAvailable_ReteChiusa_False()
		{
			Assert.False(new GestioneWeb().WebSiteIsAvailable());
		}
	}
}
