using System;
using Microsoft.VisualBasic;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Specialized;

namespace FunzioniComuni
{
	/// <summary>
	/// Folder operations over the connection assigned in GestioneWeb.ApriFtp; MainClass must be set
	/// before any call.
	/// </summary>
	public class DirectoryWebClass
	{
		public EnterpriseDT.Net.Ftp.ExFTPConnection ftpSito = new EnterpriseDT.Net.Ftp.ExFTPConnection();
		public GestioneWeb MainClass;

		/// <summary>
		/// Funzione per testare l'esistenza della cartella nel server FTP
		/// </summary>
		/// <param name="PathWeb">Path della cartella sul server, esempio sito/images/immobili</param>
		/// <param name="CartellaWeb">Nome cartella da testare se esiste</param>
		/// <returns>Restituisce <code>Se la cartella esiste <b>True</b></code>
		/// <para><code>Se la cartella NON esiste <b>False</b></code></para></returns>
		public bool TestaEsistenza(string PathWeb, string CartellaWeb)
		{
			// Only directory entries whose name equals CartellaWeb exactly, with case counting,
			// are matched.
			MainClass.TestaConnessione();
			bool returnValue = false;

			//Lettura directory considerando che siamo alla Root Directory.
			foreach(EnterpriseDT.Net.Ftp.FTPFile dir in ftpSito.GetFileInfos(PathWeb))
			{
				if(dir.Dir == true && dir.Name == CartellaWeb)
				{
					returnValue = true;
					break;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Returns subfolder names of CartellaFind only; plain files are never included.
		/// </summary>
		public StringCollection ListaCartelle(string CartellaFind)
		{
			MainClass.TestaConnessione();
			var returnValue = new StringCollection();
			EnterpriseDT.Net.Ftp.FTPFile[] AllFiles = ftpSito.GetFileInfos(CartellaFind);
			foreach(EnterpriseDT.Net.Ftp.FTPFile fileSito in AllFiles)
			{
				if(fileSito.Dir == true && fileSito.Name.Length > 5)
				{
					//ho messo name.length > 5 perchč la directory Files non deve essere contata ed inoltre non vanno contante directory tipo 2009_292
					returnValue.Add(fileSito.Name);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// A slash is added only when PathWeb is non-empty, e.g. "sito/images" and "x" give
		/// "sito/images/x". An empty PathWeb creates the folder relative to the working directory.
		/// </summary>
		public void Create(string PathWeb, string PercorsoCartella)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			if(this.TestaEsistenza(PathWeb, PercorsoCartella) == false)
			{
				if(PathWeb.Length > 0)
				{
					if(!PathWeb.EndsWith("/"))
					{
						PathWeb += "/";
					}
				}
				ftpSito.CreateDirectory(PathWeb + PercorsoCartella);
			}
		}

		/// <summary>
		/// If "foto" and "foto_1" exist, returns "foto_2". Each probe lists the folder again over
		/// FTP.
		/// </summary>
		public string FindFreePath(string PathWeb, string PercorsoCartella)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Cerco un percorso della directory libero aggiungendo _numerato sino a che non la trovo
			string returnValue = null;
			if(this.TestaEsistenza(PathWeb, PercorsoCartella) == false)
			{
				returnValue = PercorsoCartella;
			}
			else
			{
				string curWebDir = string.Empty;
				for(int iCount = 1; iCount <= 9999; iCount++)
				{
					curWebDir = PercorsoCartella + "_" + iCount;
					if(this.TestaEsistenza(PathWeb, curWebDir) == false)
					{
						returnValue = curWebDir;
						break;
					}
				}
				returnValue = curWebDir;
			}
			return returnValue;
		}

		/// <summary>
		/// Downloads every file recursively, then closes and reopens the connection.
		/// </summary>
		public void Download(string DirectoryLocale, string DirectoryDownload)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Download della directory da FTP a locale
			ftpSito.DownloadMultiple(DirectoryLocale, DirectoryDownload, "*.*", true);

			//Chiudo e riapro la connessione per evitare errori sul caricamento dei file in futuro
			MainClass.Close();
			MainClass.ApriFtp(MainClass.Sito, MainClass.Login, MainClass.Password, MainClass.Port);
		}

		/// <summary>
		/// Walks CartellaUpload segment by segment, creating missing parents. For "a/b/c", it
		/// creates "a" and "a/b", then uploads into "c" only if "c" did not exist. Returns true
		/// after that upload, and false if the target already existed or every upload failed.
		/// </summary>
		public bool Upload(string CartellaLocale, string CartellaUpload, string Wildcard = "*.xml", bool AlsoFilesDir = true)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Upload di tutti gli elementi della CartellaLocale nel percorso CartellaUpload
			//riscrivo la directory con quella locale completa e la quella su ftp
			string FtpParent = string.Empty;
			foreach(string dirFTP in CartellaUpload.Split(new char[] {'/'}))
			{
				// FtpParent gains a trailing slash each step, so the match happens only at the
				// last segment.
				if(FtpParent + dirFTP == CartellaUpload)
				{
					//Sono nello step finale dello split che comunque soddisfa la CartellaLocale
					if(this.TestaEsistenza(FtpParent, dirFTP) == true)
					{
						continue;
						//Hotrovato il path
					}
					else
					{
						//Non ho trovato il path lo creo
						try
						{
							// A recursive pass limited to *.nothing files builds the remote folder
							// tree. The next call uploads Wildcard files into the top level only.
							ftpSito.UploadMultiple(CartellaLocale, FtpParent + dirFTP, "*.nothing", true);
							ftpSito.UploadMultiple(CartellaLocale, dirFTP, Wildcard, false);
							//Uploado tutte le sottocartelle
							DirectoryInfo DirInfo = new DirectoryInfo(CartellaLocale);
							foreach(DirectoryInfo directory in DirInfo.GetDirectories())
							{
								// The "files" subfolder, in any case, is uploaded whole and
								// recursively only when AlsoFilesDir is set. Other subfolders get
								// only Wildcard files, plus one more level of subfolders.
								if(directory.Name.ToLower() == "files")
								{
									if(AlsoFilesDir == true)
									{
										ftpSito.UploadMultiple(directory.FullName, dirFTP + "/" + directory.Name, "*.*", true);
									}
								}
								else
								{
									ftpSito.UploadMultiple(directory.FullName, dirFTP + "/" + directory.Name, Wildcard, false);
								}
								if(directory.Name.ToLower() != "files" || AlsoFilesDir == true)
								{
									ftpSito.ChangeWorkingDirectory(directory.Name);
									DirectoryInfo DirInfoSub = new DirectoryInfo(directory.FullName);
									foreach(DirectoryInfo SubDirectory in DirInfoSub.GetDirectories())
									{
										ftpSito.UploadMultiple(SubDirectory.FullName, SubDirectory.Name, Wildcard, false);
									}
								}
								// Resets the working directory after ChangeWorkingDirectory above
								// moved into the subfolder.
								ftpSito.ChangeWorkingDirectory("/" + FtpParent);
							}
							//SOLO UPLOAD FILES XML DIRECTORY PRINCIPALE
							return true;
						}
						catch (Exception ex)
						{
							continue;
						}
					}
				}
				else
				{
					//Creo sempre la directory in webftp se non esiste meglio del settimo cielo!!!!
					this.Create(FtpParent, dirFTP);
				}
				FtpParent += dirFTP + "/";
			}

			return false;
		}

		/// <summary>
		/// An empty folder is removed directly and a non-empty one as a whole tree. A missing
		/// folder does nothing, and errors are swallowed.
		/// </summary>
		public void Delete(string PathWeb, string PercorsoCartella)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Elimino la cartella e le relative sottocartelle
			if(this.TestaEsistenza(PathWeb, PercorsoCartella) == true)
			{
				try
				{
					if(ftpSito.GetFileInfos(PathWeb + "/" + PercorsoCartella).Length == 0)
					{
						ftpSito.DeleteDirectory(PathWeb + "/" + PercorsoCartella);
					}
					else
					{
						ftpSito.DeleteDirectoryTree(PathWeb + "/" + PercorsoCartella);
					}
				}
				catch (Exception ex)
				{
				}
			}

		}

	}
}
