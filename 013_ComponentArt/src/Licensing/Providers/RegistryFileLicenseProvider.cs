using System;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml;
using System.Web;

namespace ComponentArt.Licensing.Providers
{

    /// <summary>
    /// Looks up encrypted licence tokens in the registry first and then in a file in the
    /// application's bin folder.
    /// </summary>
    public class RegistryFileLicenseProvider : LicenseProvider
    {

        private string registryRoot = @"SOFTWARE\ComponentArt\Web.UI for ASP.NET\2.0";
        private string registryTokensNode = "Tokens";
        private string licenseFileName = "ComponentArt.Web.UI.lic";

        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type,
          object instance, bool allowExceptions)
        {

            // The designer is always licensed, with an empty key, and no token is checked.
            if (context.UsageMode == LicenseUsageMode.Designtime)
            {
                return new License(this, "");
            }
            string key = "";
            string[] tokens = getTokenStringArrayFromRegistry();

            bool foundLicenseToken = findLicenseToken(tokens, ref key, type);

            // The licence file is read only when no registry token matches the component.
            if (!foundLicenseToken)
            {
                tokens = getTokenStringArrayFromFile();
                foundLicenseToken = findLicenseToken(tokens, ref key, type);
            }

            if (foundLicenseToken)
            {
                return new License(this, key);
            }

            // Null means no licence was found in either source.
            return null;
        }

        private string[] getTokenStringArrayFromFile()
        {
            try
            {
                HttpContext context = HttpContext.Current;
                XmlDocument doc = new XmlDocument();
                // Relies on HttpContext.Current, so outside a request this fails and the catch
                // returns null.
                doc.Load(context.Request.MapPath("~/bin/" + licenseFileName));
                // Each child of the document's first node is expected to hold one token as its
                // first child's text value.
                string[] retVal = new string[doc.ChildNodes[0].ChildNodes.Count];
                int i = 0;
                foreach (XmlNode xn in doc.ChildNodes[0].ChildNodes)
                {
                    retVal[i] = xn.ChildNodes[0].Value;
                    ++i;
                }
                return retVal;
            }
            catch
            {
                return null;
            }
        }

        private string[] getTokenStringArrayFromRegistry()
        {
            try
            {
                RegistryKey rkRoot = Registry.LocalMachine.OpenSubKey(registryRoot);
                if (rkRoot != null)
                {
                    // If the value is missing, an empty array is returned, so no match is found
                    // and the file is tried next.
                    return (string[])rkRoot.GetValue(registryTokensNode, new string[0]);
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        private bool findLicenseToken(string[] tokens, ref string key, Type type)
        {
            
            // Null means the source could not be read, which counts the same as finding no
            // matching token.
            if (tokens == null)
            {
                return false;
            }

            bool foundLicenseToken = false;
           
            foreach (string ts in tokens)
            {
                // A token that is not valid Base64 or fails to decrypt throws here, and nothing in
                // this method catches it.
                TokenEncoding.TokenItem token = TokenEncoding.TokenDecrypt(ts);
                // The comparison ignores case. The loop does not stop at a match, so when several
                // tokens match, the key of the last one is kept.
                if (token.LicenseGuid.ToUpper() == type.GUID.ToString().ToUpper())
                {
                    foundLicenseToken = true;
                    key = token.LicenseKey;
                }
            }

            return foundLicenseToken;
        }

    }

    public class License : System.ComponentModel.License
    {

        RegistryFileLicenseProvider owner;
        private string key;

        public License(RegistryFileLicenseProvider owner, string key)
        {
            this.owner = owner;
            this.key = key;
        }

        public override string LicenseKey
        {
            get
            {
                return key;
            }
        }

        public override void Dispose()
        {
        }

    }

    /// <summary>
    /// Decrypts licence tokens into a key and a GUID string.
    /// </summary>
    public class TokenEncoding
    {

        public struct TokenItem
        {
            public string LicenseKey;
            public string LicenseGuid;
        }

        public static TokenItem TokenDecrypt(string cipherText)
        {
            TokenItem token = new TokenItem();

            // get password
            string password = "<TOKEN_PASSWORD>";

            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // split into IV and data
            byte[] IVBytes = new byte[16];
            // The last 16 bytes of the decoded token are the IV and everything before them is the
            // cipher data, so a 48-byte token gives 32 data bytes and a 16-byte IV. A token
            // shorter than 16 bytes throws here.
            for (int i = cipherBytes.Length - IVBytes.Length; i < cipherBytes.Length; i++)
            {
                IVBytes[i - (cipherBytes.Length - IVBytes.Length)] = cipherBytes[i];
            }

            byte[] dataBytes = new byte[cipherBytes.Length - IVBytes.Length];
            for (int i = 0; i < (cipherBytes.Length - IVBytes.Length); i++)
            {
                dataBytes[i] = cipherBytes[i];
            }

            // The IV bytes also serve as the derivation salt. The 32-byte key must be read before
            // the 16-byte IV, because each GetBytes call continues the same derived stream and
            // swapping them changes both values.
            PasswordDeriveBytes words = new PasswordDeriveBytes(password, IVBytes);
            byte[] decryptedBytes = Decrypt(dataBytes, words.GetBytes(32), words.GetBytes(16));

            string resultString = Encoding.Unicode.GetString(decryptedBytes);
            // The plaintext is UTF-16 text of the form "key|guid". Text without a '|' makes the
            // read of result[1] throw.
            string[] result = resultString.Split("|".ToCharArray());
            token.LicenseKey = result[0];
            token.LicenseGuid = result[1];
            return token;

        }

        static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream that is going to accept the
            // decrypted bytes
            MemoryStream memoryStream = new MemoryStream();

            // Create a symmetric algorithm.
            Rijndael alg = Rijndael.Create();

            // Now set the key and the IV.
            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream through which we are going to be
            // pumping our data.
            // CryptoStreamMode.Write means that we are going to be
            // writing data to the stream and the output will be written
            // in the MemoryStream we have provided.
            CryptoStream cryptoStream =
               new CryptoStream(memoryStream,
               alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Write the data and make it do the decryption
            cryptoStream.Write(cipherData, 0, cipherData.Length);

            // Close the crypto stream (or do FlushFinalBlock).
            // This will tell it that we have done our decryption
            // and there is no more data coming in,
            // and it is now a good time to remove the padding
            // and finalize the decryption process.
            cryptoStream.Close();

            // Now get the decrypted data from the MemoryStream.
            byte[] decryptedData = memoryStream.ToArray();

            return decryptedData;
        }

    }
}
