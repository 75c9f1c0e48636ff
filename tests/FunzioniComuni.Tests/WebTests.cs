using System.Net;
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
					for(int i = 0; i < 2; i++)
					{
						var ctx = http.GetContext();
						ctx.Response.AddHeader("X-Versione", " 2.1.0 ");
						ctx.Response.Close();
					}
				});
				var web = new GestioneWeb();
				Assert.Equal("2.1.0", web.GetHeader($"127.0.0.1:{port}\\setup", "X-Versione"));
				Assert.Equal("", web.GetHeader($"http://127.0.0.1:{port}/setup", "X-Mancante"));
				server.Wait(5000);
			}
		}

		[Fact]
		public void WebSiteIsAvailable_ReteChiusa_False()
		{
			Assert.False(new GestioneWeb().WebSiteIsAvailable());
		}
	}
}
