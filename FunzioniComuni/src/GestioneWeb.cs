/*
 * Holds one FTP connection and the credentials used to reopen it, and shares that connection with
 * the directory and file helpers exposed by Directory and File. ApriFtp must run first: it
 * connects, stores the credentials and wires both helpers to this object. Later operations call
 * TestaConnessione, which reconnects with the stored credentials when the link has dropped.
 */
using System;
using Microsoft.VisualBasic;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Net;

namespace FunzioniComuni
{
	public class GestioneWeb
	{
		private EnterpriseDT.Net.Ftp.ExFTPConnection ftpSito = new EnterpriseDT.Net.Ftp.ExFTPConnection();
		private string _Sito;
		private string _Login;
		private string _Password;
		private int _Port;
		private bool _IsInizialized = false;
		private DirectoryWebClass _Directory = new DirectoryWebClass();
		private FileWebClass _File = new FileWebClass();

		public GestioneWeb()
		{

		}

		/// <summary>
		/// Returns false instead of throwing when Connect fails, but the credentials are still
		/// stored and the helpers wired on the first call.
		/// </summary>
		public bool ApriFtp(string Sito, string Login, string Password, int Port = 21)
		{
			bool returnValue = false;

			ftpSito.LicenseOwner = "LICENSE_OWNER";
			ftpSito.LicenseKey = "LICENSE_KEY";

			if(ftpSito.ServerAddress != Sito)
			{
				ftpSito.ServerAddress = Sito;
			}
			// A zero or negative port falls back to 21.
			if(Port > 0)
			{
				if(ftpSito.ServerPort != Port)
				{
					ftpSito.ServerPort = Port;
				}
			}
			else
			{
				if(ftpSito.ServerPort != 21)
				{
					ftpSito.ServerPort = 21;
				}
			}
			if(ftpSito.UserName != Login)
			{
				ftpSito.UserName = Login;
			}
			if(ftpSito.Password != Password)
			{
				ftpSito.Password = Password;
			}
			try
			{
				ftpSito.Connect();
				returnValue = true;
			}
			catch (Exception ex)
			{
				returnValue = false;
			}


			//Setto le variabili di classe che sono utilizzate successivamente.
			if(!(IsInizialized))
			{
				this.Sito = Sito;
				this.Login = Login;
				this.Password = Password;
				this.Port = Port;

				_Directory.ftpSito = ftpSito;
				_Directory.MainClass = this;

				_File.ftpSito = ftpSito;
				_File.MainClass = this;

				IsInizialized = true;
			}

			return returnValue;
		}

		/// <summary>
		/// The result of ApriFtp is ignored here, so a failed reconnect surfaces only when the
		/// caller's next FTP command fails.
		/// </summary>
		public void TestaConnessione()
		{
			if(ftpSito.IsConnected == false)
			{
				this.ApriFtp(Sito, Login, Password, Port);
			}
		}

		/// <summary>
		/// Dispose runs only when connected, and a new connection takes the disposed one's place.
		/// IsInizialized is reset so the next ApriFtp stores credentials again and wires the helpers.
		/// </summary>
		public void Close()
		{
			if(ftpSito.IsConnected)
			{
				ftpSito.Close();
				ftpSito.Dispose();
				ftpSito = new EnterpriseDT.Net.Ftp.ExFTPConnection();
			}
			IsInizialized = false;
		}

		/// <summary>
		/// Only checks that a fixed host name resolves through DNS; any lookup error gives false.
		/// </summary>
		public bool WebSiteIsAvailable()
		{
			try
			{
				Dns.GetHostEntry("www.sitoweb.example");
				return true;
			}
			catch
			{
				return false;
			}
		}

		public string GetHeader(string linkText, string Header)
		{
			string valoreReturn = string.Empty;
			try
			{
				string Sito = linkText;
				if(!Sito.StartsWith("http://") && !Sito.StartsWith("https://"))
				{
					Sito = "http://" + linkText;
				}
				WebRequest wRequest = WebRequest.Create(new Uri(Sito.Replace(@"\", "/")));
				wRequest.Timeout = 10000;
				using(WebResponse wResponse = wRequest.GetResponse())
					valoreReturn = wResponse.Headers.Get(Header).ToString().Trim();
			}
			catch (Exception ex)
			{
				valoreReturn = string.Empty;
			}
			return valoreReturn;
		}

		public string Sito
		{
			get
			{
				return _Sito;
			}

			set
			{
				if(value != _Sito)
				{
					_Sito = value;
				}
			}
		}

		public string Login
		{
			get
			{
				return _Login;
			}

			set
			{
				if(value != _Login)
				{
					_Login = value;
				}
			}
		}

		public string Password
		{
			get
			{
				return _Password;
			}

			set
			{
				if(value != _Password)
				{
					_Password = value;
				}
			}
		}

		public int Port
		{
			get
			{
				return _Port;
			}

			set
			{
				_Port = value;
			}
		}

		private bool IsInizialized
		{
			get
			{
				return _IsInizialized;
			}

			set
			{
				if(value != _IsInizialized)
				{
					_IsInizialized = value;
				}
			}
		}


		/// <summary>
		/// Before the first ApriFtp this helper has no MainClass, so its methods cannot run yet.
		/// </summary>
		public DirectoryWebClass Directory
		{
			get
			{
				return _Directory;
			}
		}

		public FileWebClass File
		{
			get
			{
				return _File;
			}
		}
	}
}
