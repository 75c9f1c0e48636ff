/*
 * Keeps per-server deployment settings in an XML file named wssdeploy.config.xml under a given
 * folder, read and written with XmlSerializer. Create loads that file, or falls back to a config
 * holding one default ServerInfo, and keeps the full path so that Save rewrites the same file.
 * Setting ActiveServerName picks the matching entry from ServerList, and each read-only property
 * of Config reads through that entry, with a fallback value while none has been picked. Both
 * passwords are stored as AES-encrypted bytes, using the static key and iv on Config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ZENRIVAN.WSSDeploy.VSAddin.Settings
{
	using Utils = PS_WSSDeploy_Package.Utils;

	[Serializable]
	public class ServerInfo
	{
		public string ServerName { get; set; }
		public string ServicePort { get; set; }
		public bool UseTargetPath { get; set; }
		public bool UseAllContentUrls { get; set; }
		public string RemoteDebuggerLogin { get; set; }
		/// <summary>
		/// Holds the bytes made by SetRemoteDebuggerPassword; null means no password is set.
		/// </summary>
		public byte[] RemoteDebuggerPassword { get; set; }
		public bool RecycleAppPoolsBeforeCopyToGAC { get; set; }
		public bool UseCertificate { get; set; }
		public string CertificateFileName { get; set; }
		public byte[] CertificateFilePassword { get; set; }
		public string IdentityDnsName { get; set; }

		/// <summary>
		/// Defaults used both for a brand-new config and when no entry matches the active name:
		/// port 9000, target path on, all content URLs on, recycling before the GAC copy on, and no
		/// certificate. The login and both password byte arrays stay null.
		/// </summary>
		public ServerInfo()
		{
			ServerName = string.Empty;
			ServicePort = "9000";
			UseTargetPath = true;
			UseAllContentUrls = true;
			RecycleAppPoolsBeforeCopyToGAC = true;
			UseCertificate = false;
			CertificateFileName = string.Empty;
			IdentityDnsName = string.Empty;
		}

		/// <summary>
		/// Null bytes return an empty string without calling Crypto. Otherwise the bytes are
		/// decrypted with Config.key and Config.iv, and a null or empty result also becomes an
		/// empty string, so callers never get null back.
		/// </summary>
		public string GetRemoteDebuggerPassword()
		{
			if (RemoteDebuggerPassword == null) return string.Empty;

			var password = Utils.Crypto.DecryptStringFromBytes_AES(RemoteDebuggerPassword, Config.key, Config.iv);
			return string.IsNullOrEmpty(password) ? string.Empty : password;
		}

		/// <summary>
		/// A null or empty password is stored as null rather than encrypted, so it comes back from
		/// GetRemoteDebuggerPassword as an empty string.
		/// </summary>
		public void SetRemoteDebuggerPassword(string password)
		{
			RemoteDebuggerPassword = string.IsNullOrEmpty(password) ? null : Utils.Crypto.EncryptStringToBytes_AES(password, Config.key, Config.iv);
		}

		/// <summary>
		/// Uses the same scheme as the remote debugger password, applied to the certificate file
		/// password.
		/// </summary>
		public string GetCertificateFilePassword()
		{
			if (CertificateFilePassword == null) return string.Empty;

			var password = Utils.Crypto.DecryptStringFromBytes_AES(CertificateFilePassword, Config.key, Config.iv);
			return string.IsNullOrEmpty(password) ? string.Empty : password;
		}

		public void SetCertificateFilePassword(string password)
		{
			CertificateFilePassword = string.IsNullOrEmpty(password) ? null : Utils.Crypto.EncryptStringToBytes_AES(password, Config.key, Config.iv);
		}
	}

	public class Config
	{
		private const string fileName = "wssdeploy.config.xml";
		private string fullFileName;

		/// <summary>
		/// Static fields are not written by XmlSerializer, so these bytes never appear in the file.
		/// The same values must be used to encrypt and decrypt, so changing them leaves passwords
		/// already saved unreadable.
		/// </summary>
		public static byte[] key = new byte[16];
		public static byte[] iv = new byte[16];

		/// <summary>
		/// Holds the entry matched by ActiveServerName and is refreshed only by that setter.
		/// Replacing or adding entries in ServerList afterwards does not change it until the name
		/// is set again.
		/// </summary>
		private ServerInfo activeServerInfo;
		private string _activeServerName;

		public string ServerName
		{
			// The fallback text appears only while no name has ever been set. GetActiveServerInfo
			// never returns null, so after any assignment to ActiveServerName these fallbacks are
			// not reached.
			get { return activeServerInfo != null ? activeServerInfo.ServerName : "Invalid server name"; }
		}

		public string ServicePort
		{
			get { return activeServerInfo != null ? activeServerInfo.ServicePort : "Invalid server port"; }
		}

		public bool UseTargetPath
		{
			get { return activeServerInfo != null ? activeServerInfo.UseTargetPath : false; }
		}

		public bool UseAllContentUrls
		{
			get { return activeServerInfo != null ? activeServerInfo.UseAllContentUrls : false; }
		}

		public string RemoteDebuggerLogin
		{
			get { return activeServerInfo != null ? activeServerInfo.RemoteDebuggerLogin : string.Empty; }
		}

		public string RemoteDebuggerPassword
		{
			get { return activeServerInfo != null ? activeServerInfo.GetRemoteDebuggerPassword() : string.Empty; }
		}

		/// <summary>
		/// Unlike the other flags, this one falls back to true, which matches the ServerInfo
		/// default.
		/// </summary>
		public bool RecycleAppPoolsBeforeCopyToGAC
		{
			get { return activeServerInfo != null ? activeServerInfo.RecycleAppPoolsBeforeCopyToGAC : true; }
		}

		public bool UseCertificate
		{
			get { return activeServerInfo != null ? activeServerInfo.UseCertificate : false; }
		}

		public string CertificateFileName
		{
			get { return activeServerInfo != null ? activeServerInfo.CertificateFileName : string.Empty; }
		}

		public string CertificateFilePassword
		{
			get { return activeServerInfo != null ? activeServerInfo.GetCertificateFilePassword() : string.Empty; }
		}

		public string IdentityDnsName
		{
			get { return activeServerInfo != null ? activeServerInfo.IdentityDnsName : string.Empty; }
		}

		#region Factory Methods

		/// <summary>
		/// Reads the file anew on each call, so every caller, such as BaseCmd.AppConfig, gets a
		/// fresh instance rather than a shared one.
		/// </summary>
		public static Config Values(string configPath)
		{
			return Create(configPath);
		}

		#endregion

		#region Properties

		public List<ServerInfo> ServerList { get; set; }

		public string ActiveServerName
		{
			get { return _activeServerName; }
			set
			{
				// The lookup runs at the moment the setter runs, so during deserialization it sees
				// whatever ServerList holds at that point.
				_activeServerName = value;
				activeServerInfo = GetActiveServerInfo();
			}
		}

		#endregion

		#region Constructors

		private Config()
		{
			ServerList = new List<ServerInfo>();
		}

		#endregion

		#region Methods

		private static Config NewConfig()
		{
			var config = new Config();

			// The default entry has an empty ServerName, and selecting by that empty name finds it
			// as the first match.
			var item = new ServerInfo();
			config.ServerList.Add(item);
			config.ActiveServerName = item.ServerName;

			return config;
		}

		public static Config Create(string path)
		{
			Config config;
			string configFileName = Path.Combine(path, fileName);
			try
			{
				// FileMode.Open throws when the file is missing. That case, like malformed XML,
				// ends in the catch and yields the default config.
				using (var stream = new FileStream(configFileName, FileMode.Open))
				{
					var xmlSerializer = new XmlSerializer(typeof (Config));
					config = (Config) xmlSerializer.Deserialize(stream);
				}
			}
			catch
			{
				config = NewConfig();
			}

			// This is set after either branch because the private field is not serialized, and
			// Save depends on it.
			config.fullFileName = configFileName;
			return config;
		}

		public void Save()
		{
			// FileMode.Create creates the file or truncates it, so the whole config is rewritten
			// to the path recorded by Create.
			using (var stream = new FileStream(fullFileName, FileMode.Create))
			{
				var xmlSerializer = new XmlSerializer(typeof (Config));
				xmlSerializer.Serialize(stream, this);
			}
		}

		private ServerInfo GetActiveServerInfo()
		{
			// Returns the first entry whose name equals ActiveServerName exactly, so duplicate
			// names resolve to the earliest one. When none matches, a fresh default ServerInfo is
			// returned, and it is not added to ServerList.
			foreach (var item in ServerList)
			{
				if (item.ServerName == ActiveServerName)
				{
					return item;
				}
			}
			return new ServerInfo();
		}

		/// <summary>
		/// Only checks that the file is present, not that it parses; Create covers a bad file by
		/// falling back to defaults.
		/// </summary>
		public static bool Exists(string projectPath)
		{
			return File.Exists(Path.Combine(projectPath, fileName));
		}

		#endregion
	}
}
