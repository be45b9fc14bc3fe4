using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using System.IO;

namespace IECaptWCF
{
    /// <summary>
    /// A very simple encryption class, providing 3DES string encryption
    /// </summary>
    public class SimpleEncryption
    {
        private static string ENCRYPT_REQUEST = "ENCRYPT:";
        private static string ENCRYPTED_STRING = "ENCRYPTED:";

        /// <summary>
        /// TripleDESCryptoServiceProvider
        /// </summary>
        private TripleDESCryptoServiceProvider _des;

        /// <summary>
        /// Constructor. Uses the configured secret key as initializer
        /// </summary>
        public SimpleEncryption()
            : this(ConfigurationSettings.AppSettings["secretkey"])
        {
        }

        /// <summary>
        /// Constructor. Creates the provider and derives the key
        /// </summary>
        /// <param name="initializer"></param>
        public SimpleEncryption(string initializer)
        {
            // new instance
            _des = new TripleDESCryptoServiceProvider();

            // initialization vector for cbc mode
            _des.IV = new byte[8];

            // initialize key
            SetKeyFromString(initializer);
        }

        /// <summary>
        /// Encrypt a string using TripleDESCryptoServiceProvider
        /// </summary>
        /// <param name="key">Value the initialization vector is derived from</param>
        /// <param name="plainText">Text to encrypt</param>
        /// <returns></returns>

        public string Encrypt(string key, string plainText)
        {
            // allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext
            SetInitializationVectorFromString(key);

            //get plaintext into byte[]
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(plainText);

            //encrypt to memory stream

            MemoryStream ms = new MemoryStream(plainText.Length * 2);
            using (CryptoStream cs = new CryptoStream(
                ms,
                _des.CreateEncryptor(),
                CryptoStreamMode.Write))
            {
                cs.Write(buffer, 0, buffer.Length);
                cs.FlushFinalBlock();

                // return the base-64 encoding of the encrypted bytes
                return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        /// <summary>
        /// Decrypt a string using TripleDESCryptoServiceProvider
        /// </summary>
        /// <param name="key">Value the initialization vector is derived from</param>
        /// <param name="encryptedText">Encrypted string</param>
        /// <returns></returns>
        public String Decrypt(String key, String encryptedText)
        {
            // set initialization vector
            SetInitializationVectorFromString(key);

            // take base-64 encoded string and decode into binary array
            byte[] buffer = Convert.FromBase64String(encryptedText);

            //decrypt to memory stream
            MemoryStream ms = new MemoryStream(encryptedText.Length * 2);
            using (CryptoStream cs = new CryptoStream(
                ms,
                _des.CreateDecryptor(),
                CryptoStreamMode.Write))
            {
                cs.Write(buffer, 0, buffer.Length);
                cs.FlushFinalBlock();

                //get bytes from buffer
                return System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        /// <summary>
        /// Returns true if the encryted text has the encypted flag at the beginning
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Boolean IsEncrypted(String val)
        {
            return (val.StartsWith(ENCRYPTED_STRING));
        }

        /// <summary>
        /// Returns true if the string has the encypt request flag at the beginning
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Boolean IsEncryptRequest(String val)
        {
            return (val.StartsWith(ENCRYPT_REQUEST));
        }

        /// <summary>
        /// Checks the encrypted code, and decrypts the value if the encrypt flag is found
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public String ClearText(String key, String val)
        {
            if (IsEncryptRequest(val))
            {
                return val.Substring(ENCRYPT_REQUEST.Length);
            }
            else if (IsEncrypted(val))
            {
                return Decrypt(key, val.Substring(ENCRYPTED_STRING.Length));
            }
            else
            {
                return val;
            }
        }

        /// <summary>
        /// Returns an encrypted value for the given text
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public String EncryptedText(String key, String val)
        {
            return ENCRYPTED_STRING + Encrypt(key, val);
        }

        #region Private method to set key and initialization vector

        /// <summary>
        /// Initialization vector is a string of 8 bytes derived from the given key,
        /// so that different keys give a different ciphertext for the same message.
        /// </summary>
        /// <param name="key"></param>
        private void SetInitializationVectorFromString(String key)
        {
            // get bytes
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] md5hash = new MD5CryptoServiceProvider().ComputeHash(keyBytes);
            int cnt = md5hash.Length;

            // hold 8 byte buffer
            byte[] buffer = new byte[8];

            //copy as much data as possible
            for (int i = 0; i < 8; i++)
            {
                buffer[i] = (i < cnt) ? md5hash[i] : (byte)i;
            }

            _des.IV = buffer;
        }

        /// <summary>
        /// Set key routine. The input val serves as a "Password" input, and the encryption
        /// key gets generated from it.
        /// </summary>
        /// <param name="key"></param>
        private void SetKeyFromString(String key)
        {
            // derive the password.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, new byte[] { });

            // get actual TDes key, and use it. Don't use the IV (last arg)
            // because it is set per message.
            _des.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
        }
        #endregion

    }
}
