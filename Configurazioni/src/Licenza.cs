using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Configurazioni
{
    /// <summary>
    /// The licence of this machine. The request code names the machine; a key is the vendor's RSA signature
    /// (SHA-256) over that code, written in hexadecimal. Only the public key is here: no key can be made from it.
    /// </summary>
    public class Licenza
    {
        private const string ChiavePubblica = "<RSAKeyValue><Modulus>xkEDHzqokFSqNsdt9vdSVa+rCniqImGc5HGtP7Dimzz84kqEczKMMKTrAk5pIy2oJaCsK5BjFwtXLD9apcaZtgHMf62WYRKcJPB+WCpmRHFYLqj+WKtqpj8FSG3WDEnWFezej2pQdjCnONtNEq+BnNkvRSJRuW2IJqRtMu+byRU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>The code of this machine that a request sends to the vendor.</summary>
        public string CodiceRichiesta { get; private set; } = string.Empty;

        private static string CodiceMacchina()
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant() + "|" + Environment.UserName.ToUpperInvariant()));
                return string.Concat(hash.Take(8).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>Prepares the request code for a test licence.</summary>
        public void GeneraChiaveLicenzaTest()
        {
            CodiceRichiesta = CodiceMacchina();
        }

        /// <summary>True only for a key signed by the vendor for this machine's code.</summary>
        public bool TestaLicenza(string chiave)
        {
            try
            {
                chiave = (chiave ?? string.Empty).Trim();
                if (chiave.Length == 0 || chiave.Length % 2 != 0)
                    return false;
                var firma = Enumerable.Range(0, chiave.Length / 2).Select(i => Convert.ToByte(chiave.Substring(i * 2, 2), 16)).ToArray();
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(ChiavePubblica);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(CodiceMacchina()), CryptoConfig.MapNameToOID("SHA256"), firma);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
