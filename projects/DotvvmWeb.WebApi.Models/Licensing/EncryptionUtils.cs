/*
 * Signs and verifies text with DSA through DSACryptoServiceProvider, passing signatures around as
 * Base64 text. Verify loads its public key XML from an embedded resource, while Sign takes key XML
 * from its caller. Both encode the text as UTF-8, so a signature from Sign verifies only for the
 * same exact string and a key pair matching the embedded public key.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace DotvvmWeb.WebApi.Models.Licensing
{
    public class EncryptionUtils
    {
        public const string ReadMeBeforeHacking = "If you are just decompiling this assembly to remove the license check, we'd really appreciate \r\n" +
            "if you stop and buy the extension from http://www.vendor.example. It's really not THAT EXPENSIVE and we offer discounts to students, startups and \r\n" +
            "educational institutions. Also, everyone who send us one or more nice pull requests, gets a license for free. \r\n" +
            "So there is absolutely no reason for stealing.\r\n" +
            "\r\n" +
            "Building DotVVM was pretty hard and required huge amount of time and money. We spent more than one year to make the 1.0 release and the\r\n" +
            "commercial products help us to get funding to implement new awesome features in DotVVM. \r\n" +
            "\r\n" +
            "We can't make it without your help. \r\n" +
            "John Smith, CEO of PRIRONIA";
        /// <summary>
        /// Returns whether signature, given as Base64, is a valid DSA signature over the UTF-8
        /// bytes of data under the embedded public key; malformed Base64 throws FormatException
        /// instead of returning false.
        /// </summary>
        public static bool Verify(string data, string signature)
        {
            string publicKey = GetPublicKey();
            using (var dsa = new DSACryptoServiceProvider())
            {
                dsa.FromXmlString(publicKey);

                var plain = Encoding.UTF8.GetBytes(data);

                return dsa.VerifyData(plain, Convert.FromBase64String(signature));
            }
        }

        /// <summary>
        /// Reads the whole embedded resource as text; if no resource has that name,
        /// GetManifestResourceStream returns null and the StreamReader constructor throws.
        /// </summary>
        private static string GetPublicKey()
        {
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DotvvmWeb.WebApi.Models.public.xml");

            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }


        /// <summary>
        /// Returns the Base64 DSA signature of the UTF-8 bytes of data; key must be DSA key XML
        /// that includes the private part, since a public-only key cannot sign.
        /// </summary>
        public static string Sign(string data, string key)
        {
            using (var dsa = new DSACryptoServiceProvider())
            {
                dsa.FromXmlString(key);

                var plain = Encoding.UTF8.GetBytes(data);

                return Convert.ToBase64String(dsa.SignData(plain));
            }
        }
    }

}
