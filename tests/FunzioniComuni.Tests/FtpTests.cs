/*
 * Tests GestioneWeb's folder and file operations against one FtpServer, which IClassFixture shares
 * across the whole class. The server's home is a local folder, so the tests set up remote state
 * and check results by touching that folder directly through Remote. The calls under test use
 * paths relative to the FTP root. Each test opens its own connection and works under its own top
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FunzioniComuni.Tests
{
	public class FtpTests : IClassFixture<FtpServer>
	{
		private readonly FtpServer ftp;

		public FtpTests(FtpServer ftp)
		{
			this.ftp = ftp;
		}

		private string Remote(string path) => Path.Combine(ftp.Home, path);

		[Fact]
		public void Cartelle_Esistenza_Lista_Create_FindFreePath()
		{
			var web = ftp.Open();
			web.Directory.Create("", "sito");
			web.Directory.Create("sito", "immagini");
			web.Directory.Create("sito/immagini", "foto");
			web.Directory.Create("sito/immagini", "foto_1");
			Temp.Write(Remote("sito/immagini/archivio.xml"));
			Directory.CreateDirectory(Remote("sito/immagini/files"));

			Assert.True(Directory.Exists(Remote("sito/immagini/foto_1")));
			Assert.True(web.Directory.TestaEsistenza("sito/immagini", "foto"));
			// Existence checks are case-sensitive and count only folders, not files with the same
			// name.
			Assert.False(web.Directory.TestaEsistenza("sito/immagini", "Foto"));
			Assert.False(web.Directory.TestaEsistenza("sito/immagini", "archivio.xml"));
			Assert.Equal(new[] { "foto_1" }, web.Directory.ListaCartelle("sito/immagini").Cast<string>());
			// foto and foto_1 are taken, so the next free name is foto_2; a name not yet in use
			// comes back unchanged.
			Assert.Equal("foto_2", web.Directory.FindFreePath("sito/immagini", "foto"));
			Assert.Equal("video", web.Directory.FindFreePath("sito/immagini", "video"));
			web.Close();
		}

		[Fact]
		public void Cartelle_Upload_Download_Delete()
		{
			string local = Temp.Dir();
			Temp.Write(Path.Combine(local, "a.xml"));
			Temp.Write(Path.Combine(local, "b.txt"));
			Temp.Write(Path.Combine(local, "files", "foto.jpg"));
			Temp.Write(Path.Combine(local, "altro", "c.xml"));
			Temp.Write(Path.Combine(local, "altro", "sub", "d.xml"));

			var web = ftp.Open();
			// With the last argument true, the *.xml filter applies in the root and in ordinary
			// subfolders at any depth, while the files subfolder is uploaded whole, as foto.jpg
			// shows. The missing remote path is created.
			Assert.True(web.Directory.Upload(local, "up/uno/conFiles", "*.xml", true));
			Assert.True(File.Exists(Remote("up/uno/conFiles/a.xml")));
			Assert.False(File.Exists(Remote("up/uno/conFiles/b.txt")));
			Assert.True(File.Exists(Remote("up/uno/conFiles/files/foto.jpg")));
			Assert.True(File.Exists(Remote("up/uno/conFiles/altro/c.xml")));
			Assert.True(File.Exists(Remote("up/uno/conFiles/altro/sub/d.xml")));
			web.Close();

			web = ftp.Open();
			// With false, the files subfolder is left out.
			Assert.True(web.Directory.Upload(local, "up/uno/senzaFiles", "*.xml", false));
			Assert.True(File.Exists(Remote("up/uno/senzaFiles/a.xml")));
			Assert.False(File.Exists(Remote("up/uno/senzaFiles/files/foto.jpg")));
			web.Close();

			web = ftp.Open();
			// Uploading onto a remote folder that already exists returns false.
			Assert.False(web.Directory.Upload(local, "up/uno/conFiles", "*.xml", true));

			string back = Path.Combine(Temp.Dir(), "scaricata");
			// The local target does not exist yet; Download creates it and rebuilds the remote
			// subfolders inside it.
			web.Directory.Download(back, "up/uno/conFiles");
			Assert.True(File.Exists(Path.Combine(back, "a.xml")));
			Assert.True(File.Exists(Path.Combine(back, "altro", "sub", "d.xml")));

			Directory.CreateDirectory(Remote("up/vuota"));
			// Delete removes both an empty folder and one holding files and subfolders, and leaves
			// the sibling senzaFiles in place.
			web.Directory.Delete("up", "vuota");
			web.Directory.Delete("up/uno", "conFiles");
			Assert.False(Directory.Exists(Remote("up/vuota")));
			Assert.False(Directory.Exists(Remote("up/uno/conFiles")));
			Assert.True(Directory.Exists(Remote("up/uno/senzaFiles")));
			web.Close();
		}

		[Fact]
		public void File_Upload_Elenco_Download_Delete()
		{
			string local = Temp.Write(Path.Combine(Temp.Dir(), "doc.txt"), "contenuto");
			Directory.CreateDirectory(Remote("documenti/sotto"));
			var web = ftp.Open();

			web.File.Upload(local, "documenti/doc.txt");
			Assert.Equal("contenuto", File.ReadAllText(Remote("documenti/doc.txt")));
			var data = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			// The modification time is set in UTC on the server's file, so LastUpdate can be
			// compared exactly.
			File.SetLastWriteTimeUtc(Remote("documenti/doc.txt"), data);

			Assert.True(web.File.TestaEsistenza("documenti", "doc.txt"));
			Assert.False(web.File.TestaEsistenza("documenti", "altro.txt"));
			// ListaFiles also returns the subfolder sotto, whereas GetListaFiles returns only the
			// file.
			Assert.Equal(new[] { "doc.txt", "sotto" }, web.File.ListaFiles("documenti").Cast<string>().OrderBy(n => n));
			var lista = web.File.GetListaFiles("documenti");
			Assert.Equal("doc.txt", Assert.Single(lista).FileName);
			Assert.Equal(data, lista[0].LastUpdate);

			string back = Path.Combine(Temp.Dir(), "copia.txt");
			web.File.Download(back, "documenti/doc.txt");
			Assert.Equal("contenuto", File.ReadAllText(back));

			web.File.Delete("documenti/doc.txt");
			Assert.False(File.Exists(Remote("documenti/doc.txt")));
			web.Close();
		}

		[Fact]
		public void TestaConnessione_RiapreDopoCadutaDelServer()
		{
			Directory.CreateDirectory(Remote("riconnessione/dentro"));
			var web = ftp.Open();
			// The restart drops the open connection, so this call succeeds only if TestaEsistenza
			// reconnects on its own.
			ftp.Restart();
			Assert.True(web.Directory.TestaEsistenza("riconnessione", "dentro"));
			web.Close();
		}

		[Fact]
		public void ApriFtp_PasswordErrata_False()
		{
			// A refused login gives false instead of an exception.
			Assert.False(new GestioneWeb().ApriFtp("127.0.0.1", FtpServer.User, "sbagliata", ftp.Port));
		}
	}
}
