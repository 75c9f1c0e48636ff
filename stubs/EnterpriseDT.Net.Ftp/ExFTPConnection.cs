// Stands in for edtFTPnet's ExFTPConnection (EnterpriseDT.Net.Ftp), which is not served: only the members that
// FunzioniComuni calls, doing real FTP by handing on to FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FluentFTP;

namespace EnterpriseDT.Net.Ftp
{
	/// <summary>
	/// One FTP connection. Paths without a leading slash are relative to the working directory.
	/// UploadMultiple and DownloadMultiple step into the remote folder and step back up once,
	/// so they end in the parent of the folder they were given.
	/// </summary>
	public class ExFTPConnection : IDisposable
	{
		private FtpClient client;

		public string LicenseOwner { get; set; }
		public string LicenseKey { get; set; }
		public string ServerAddress { get; set; }
		public int ServerPort { get; set; } = 21;
		public string UserName { get; set; }
		public string Password { get; set; }

		/// <summary>
		/// Asks the server (NOOP), so a link the server has dropped reads as not connected; a dropped
		/// link gives no answer, hence the short wait.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if(client == null || !client.IsConnected)
				{
					return false;
				}
				int readTimeout = client.Config.ReadTimeout;
				client.Config.ReadTimeout = 2000;
				try
				{
					return client.IsStillConnected(2000);
				}
				finally
				{
					client.Config.ReadTimeout = readTimeout;
				}
			}
		}

		public void Connect()
		{
			Dispose();
			client = new FtpClient(ServerAddress, UserName, Password, ServerPort);
			client.Config.SanitizeTraversal = false;
			client.Connect();
		}

		public void Close()
		{
			client?.Disconnect();
		}

		public void Dispose()
		{
			client?.Dispose();
			client = null;
		}

		public FTPFile[] GetFileInfos(string directory)
		{
			var result = new List<FTPFile>();
			foreach(FtpListItem item in client.GetListing(string.IsNullOrEmpty(directory) ? client.GetWorkingDirectory() : directory))
			{
				result.Add(new FTPFile(item.Name, item.Type == FtpObjectType.Directory, item.Modified));
			}
			return result.ToArray();
		}

		public void ChangeWorkingDirectory(string directory)
		{
			client.SetWorkingDirectory(directory);
		}

		/// <summary>
		/// Creates the folder and any missing parents.
		/// </summary>
		public void CreateDirectory(string directory)
		{
			client.CreateDirectory(directory);
		}

		/// <summary>
		/// Removes an empty folder; the server refuses a folder that is not empty.
		/// </summary>
		public void DeleteDirectory(string directory)
		{
			Check(client.Execute("RMD " + directory));
		}

		public void DeleteDirectoryTree(string directory)
		{
			client.DeleteDirectory(directory);
		}

		public void DeleteFile(string remoteFile)
		{
			client.DeleteFile(remoteFile);
		}

		public void UploadFile(string localPath, string remoteFile)
		{
			if(client.UploadFile(localPath, remoteFile, FtpRemoteExists.Overwrite) == FtpStatus.Failed)
			{
				throw new IOException("Upload failed: " + remoteFile);
			}
		}

		public void DownloadFile(string localPath, string remoteFile)
		{
			if(client.DownloadFile(localPath, remoteFile, FtpLocalExists.Overwrite) == FtpStatus.Failed)
			{
				throw new IOException("Download failed: " + remoteFile);
			}
		}

		/// <summary>
		/// Sends the local folder's files that match the wildcard into the remote folder, created when
		/// missing; with recursive, the subfolders too, whether or not they hold matching files.
		/// </summary>
		public void UploadMultiple(string localDir, string remoteDir, string wildcard, bool recursive)
		{
			client.CreateDirectory(remoteDir);
			client.SetWorkingDirectory(remoteDir);
			foreach(string file in Directory.GetFiles(localDir, wildcard))
			{
				UploadFile(file, Path.GetFileName(file));
			}
			if(recursive)
			{
				foreach(string dir in Directory.GetDirectories(localDir))
				{
					UploadMultiple(dir, Path.GetFileName(dir), wildcard, true);
				}
			}
			client.SetWorkingDirectory("..");
		}

		/// <summary>
		/// Fetches the remote folder's matching files into the local folder, created when missing;
		/// with recursive, its subfolders too.
		/// </summary>
		public void DownloadMultiple(string localDir, string remoteDir, string wildcard, bool recursive)
		{
			Directory.CreateDirectory(localDir);
			client.SetWorkingDirectory(remoteDir);
			var mask = new Regex("^" + Regex.Escape(wildcard == "*.*" ? "*" : wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
			foreach(FTPFile item in GetFileInfos(null))
			{
				if(!item.Dir && mask.IsMatch(item.Name))
				{
					DownloadFile(Path.Combine(localDir, item.Name), item.Name);
				}
				else if(item.Dir && recursive)
				{
					DownloadMultiple(Path.Combine(localDir, item.Name), item.Name, wildcard, true);
				}
			}
			client.SetWorkingDirectory("..");
		}

		private static void Check(FtpReply reply)
		{
			if(!reply.Success)
			{
				throw new IOException(reply.Code + " " + reply.Message);
			}
		}
	}

	/// <summary>
	/// One entry of a remote folder listing.
	/// </summary>
	public class FTPFile
	{
		public FTPFile(string name, bool dir, DateTime lastModified)
		{
			Name = name;
			Dir = dir;
			LastModified = lastModified;
		}

		public string Name { get; }
		public bool Dir { get; }
		public DateTime LastModified { get; }
	}
}
