/*
 * Holds a solution's deploy settings, written to and read from wssdeploy.config.xml in a given
 * folder by XmlSerializer. The two passwords are serialized only as byte arrays: their string
 * properties are XmlIgnore and convert through Crypto on every get and set. Loading never throws,
 * because any failure yields a Config with the defaults shown below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PS_WSSDeploy_Package.Utils;

namespace PS_WSSDeploy_Package.Settings
{
    /// <summary>
    /// A web application of the farm and whether the solution goes to it (filled by ComboCheckBox.GetItems).
    /// </summary>
    public class WebAppItem
    {
        public string Name { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// The solution's settings, kept in wssdeploy.config.xml beside the solution; passwords are stored encrypted.
    /// </summary>
    public class Config
    {
        private const string FileName = "wssdeploy.config.xml";
        private static readonly byte[] Key = new byte[16];
        private static readonly byte[] Iv = new byte[16];

        public string ServerName { get; set; } = string.Empty;
        public string ServicePort { get; set; } = "9000";
        public bool UseTargetPath { get; set; } = true;
        public bool RecycleAppPoolsBeforeCopyToGAC { get; set; } = true;
        public string RemoteDebuggerLogin { get; set; } = string.Empty;
        /// <summary>
        /// Serialized form of RemoteDebuggerPassword; null when the password is empty.
        /// </summary>
        public byte[] RemoteDebuggerPasswordData { get; set; }
        public bool UseCertificate { get; set; }
        public string CertificateFileName { get; set; } = string.Empty;
        public byte[] CertificateFilePasswordData { get; set; }
        public string IdentityDnsName { get; set; } = string.Empty;
        public List<WebAppItem> WebApplications { get; set; } = new List<WebAppItem>();

        [XmlIgnore]
        public string RemoteDebuggerPassword
        {
            get { return Decrypt(RemoteDebuggerPasswordData); }
            set { RemoteDebuggerPasswordData = Encrypt(value); }
        }

        [XmlIgnore]
        public string CertificateFilePassword
        {
            get { return Decrypt(CertificateFilePasswordData); }
            set { CertificateFilePasswordData = Encrypt(value); }
        }

        public static Config Values(string path)
        {
            // Every exception, including a malformed file, is caught here and gives defaults. A
            // later Save then replaces that file.
            try
            {
                using (var stream = File.OpenRead(Path.Combine(path, FileName)))
                {
                    return (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return new Config();
            }
        }

        public static bool Exists(string path)
        {
            return File.Exists(Path.Combine(path, FileName));
        }

        public void Save(string path)
        {
            // File.Create overwrites an existing file from the start.
            using (var stream = File.Create(Path.Combine(path, FileName)))
            {
                new XmlSerializer(typeof(Config)).Serialize(stream, this);
            }
        }

        private static byte[] Encrypt(string text)
        {
            // Null or empty text is stored as null, and Decrypt maps null back to string.Empty, so
            // an empty password reads back as "" rather than null.
            return string.IsNullOrEmpty(text) ? null : Crypto.EncryptStringToBytes_AES(text, Key, Iv);
        }

        private static string Decrypt(byte[] data)
        {
            return data == null ? string.Empty : Crypto.DecryptStringFromBytes_AES(data, Key, Iv);
        }
    }
}
