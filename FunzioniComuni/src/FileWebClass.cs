using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace FunzioniComuni
{
	/// <summary>
	/// File operations over the connection assigned in GestioneWeb.ApriFtp; MainClass must be set
	/// before any call.
	/// </summary>
	public class FileWebClass
	{
		public EnterpriseDT.Net.Ftp.ExFTPConnection ftpSito = new EnterpriseDT.Net.Ftp.ExFTPConnection();
		public GestioneWeb MainClass;

		/// <summary>
		/// Funzione che permette di testare l'esistenza di un file nel server FTP
		/// </summary>
		/// <param name="CartellaFind">Percorso della cartella dove lanciare il test dell'esistenza del file</param>
		/// <param name="FileName">Nome del file</param>
		public bool TestaEsistenza(string CartellaFind, string FileName)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			bool returnValue = false;
			EnterpriseDT.Net.Ftp.FTPFile[] AllFiles = ftpSito.GetFileInfos(CartellaFind);
			for(int i = 0; i <= AllFiles.Length - 1; i++)
			{
				if(AllFiles[i].Name == FileName)
				{
					returnValue = true;
					break;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Folder names are returned together with file names.
		/// </summary>
		public StringCollection ListaFiles(string CartellaFind)
		{
			MainClass.TestaConnessione();
			StringCollection returnValue = new StringCollection();
			EnterpriseDT.Net.Ftp.FTPFile[] AllFiles = ftpSito.GetFileInfos(CartellaFind);
			foreach(EnterpriseDT.Net.Ftp.FTPFile fileSito in AllFiles)
			{
				returnValue.Add(fileSito.Name);
			}
			return returnValue;
		}

		/// <summary>
		/// Unlike ListaFiles, this skips folders and keeps each file's modification time.
		/// </summary>
		public List<FtpFileClass> GetListaFiles(string CartellaFind)
		{
			MainClass.TestaConnessione();
			List<FtpFileClass> returnValue = new List<FtpFileClass>();
			EnterpriseDT.Net.Ftp.FTPFile[] AllFiles = ftpSito.GetFileInfos(CartellaFind);
			foreach(EnterpriseDT.Net.Ftp.FTPFile fileSito in AllFiles)
			{
				if(fileSito.Dir == false)
				{
					FtpFileClass newFile = new FtpFileClass();
					newFile.FileName = fileSito.Name;
					newFile.LastUpdate = fileSito.LastModified;
					returnValue.Add(newFile);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Arguments are the local path first, then the remote path.
		/// </summary>
		public void Download(string FileLocale, string FileDownload)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Download dell'immagine da FTP a locale
			ftpSito.DownloadFile(FileLocale, FileDownload);
		}

		/// <summary>
		/// Arguments are the local path first, then the remote path; the remote file is written at
		/// FileUpload.
		/// </summary>
		public void Upload(string FileLocale, string FileUpload)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Upload della'immagine da locale a FTP
			ftpSito.UploadFile(FileLocale, FileUpload);
		}

		public void Delete(string FileDelete)
		{
			//FAccio il test in maniera sicura del collegamento
			MainClass.TestaConnessione();

			//Elimino il file dalla directory del server
			ftpSito.DeleteFile(FileDelete);
		}


	}
}
