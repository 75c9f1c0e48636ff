/*
 * Exercises the GestioneFiles helper through its Directory and File members on real temporary
 * paths. The tests cover creating nested folders, copying a folder tree with its subfolders, and
 * deleting folders and files, including read-only ones. They also cover setting a file's write and
 * access times to one fixed value and stripping characters from a name.
 */
using System;
using System.IO;
using Xunit;

namespace FunzioniComuni.Tests
{
	public class GestioneFilesTests
	{
		private readonly GestioneFiles files = new GestioneFiles();

		[Fact]
		public void Cartelle_Esistenza_Create_Copy_Delete()
		{
			string root = Temp.Dir();
			string src = Path.Combine(root, "a", "b");
			files.Directory.Create(src);
			Assert.True(files.Directory.TestaEsistenza(src));
			Temp.Write(Path.Combine(src, "sub", "f.txt"), "dati");

			string dest = Path.Combine(root, "copia");
			files.Directory.Copy(src, dest);
			Assert.Equal("dati", File.ReadAllText(Path.Combine(dest, "sub", "f.txt")));
			// Copying a source folder that does not exist is expected to return without throwing
			// and to create nothing at the destination.
			files.Directory.Copy(Path.Combine(root, "manca"), Path.Combine(root, "nulla"));
			Assert.False(files.Directory.TestaEsistenza(Path.Combine(root, "nulla")));

			files.Directory.Delete(Path.Combine(root, "a"));
			Assert.False(files.Directory.TestaEsistenza(src));
			files.Directory.Delete(root);
		}

		[Fact]
		public void File_Esistenza_Delete_AncheSolaLettura()
		{
			string dir = Temp.Dir();
			string plain = Temp.Write(Path.Combine(dir, "a.txt"));
			string readOnly = Temp.Write(Path.Combine(dir, "b.txt"));
			File.SetAttributes(readOnly, FileAttributes.ReadOnly);

			Assert.True(files.File.TestaEsistenza(plain));
			files.File.Delete(plain);
			// The read-only file must still be deleted, and deleting a file that is not there must
			// not throw.
			files.File.Delete(readOnly);
			files.File.Delete(Path.Combine(dir, "manca.txt"));
			Assert.False(files.File.TestaEsistenza(plain));
			Assert.False(files.File.TestaEsistenza(readOnly));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ChangeFileDates_E_GetValidName()
		{
			string file = Temp.Write(Path.Combine(Temp.Dir(), "d.txt"));
			files.File.ChangeFileDates(file);
			var date = new DateTime(2001, 8, 31, 11, 0, 0);
			Assert.Equal(date, File.GetLastWriteTime(file));
			Assert.Equal(date, File.GetLastAccessTime(file));

			// Expected: the spaces at both ends and the characters / : \ and the double quote are
			// dropped, and the letters stay in order.
			Assert.Equal("abcd", files.File.GetValidName(" a/b:c\\\"d "));
		}
	}
}
