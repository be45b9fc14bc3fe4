/*
 * Decrypts Base64 tokens and parses the '|'-separated plaintext into typed fields. TokenBase
 * decrypts in its constructor, so PlainText is already set when a subclass constructor splits it.
 * LicenseToken reads a key, a GUID, a level and a trial flag, and reads two tick counts only when
 * the flag is true.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace ComponentArt.Silverlight.UI
{
    // TokenBase has logic for decrypting Tokens embedded within ComponentArt's licensing code
    internal abstract class TokenBase
    {
        private string _token = string.Empty;
        private string _plaintext = string.Empty;
        internal string Token { get { return _token; } }
        internal string PlainText { get { return _plaintext; } }
        internal TokenBase(string token)
        {
            this._token = token;
            // A malformed token throws here, before the derived constructor body runs.
            this._plaintext = StringDecrypt(_token);
        }

        private static Byte[] Decrypt(byte[] cipherData, Byte[] Key, Byte[] IV)
        {
            MemoryStream ms = new MemoryStream(cipherData);
            AesManaged aes = new AesManaged();

            aes.Key = Key;
            aes.IV = IV;

            CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read);

            byte[] decryptedData = new byte[cipherData.Length];

            cs.Read(decryptedData, 0, cipherData.Length);
            cs.Close();

            return decryptedData;
        }

        private static string StringDecrypt(string cipherText)
        {
            string initBase = "TOKEN_PASSPHRASE_PLACEHOLDER";
            byte[] allTokenBytes = Convert.FromBase64String(cipherText);

            byte[] ivBytes = new byte[16];
            // Copies the last 16 bytes into ivBytes; for example, in a 48-byte token, indices 32
            // to 47 map to 0 to 15.
            for (int i = allTokenBytes.Length - ivBytes.Length; i < allTokenBytes.Length; i++)
            {
                ivBytes[i - (allTokenBytes.Length - ivBytes.Length)] = allTokenBytes[i];
            }

            byte[] cipherBytes = new byte[allTokenBytes.Length - ivBytes.Length];

            // The bytes before that trailer are the ciphertext, 32 bytes in the example.
            for (int i = 0; i < allTokenBytes.Length - ivBytes.Length; i++)
            {
                cipherBytes[i] = allTokenBytes[i];
            }

            // The trailer salts the key derivation and is not the AES IV itself. Successive
            // GetBytes calls continue one stream, so the first 32 bytes become the AES-256 key and
            // the next 16 become the IV.
            Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(initBase, ivBytes);

            byte[] plainTextBytes = TokenBase.Decrypt(cipherBytes, derive.GetBytes(32), derive.GetBytes(16));

            // Encoding.Unicode reads the plaintext as UTF-16 little-endian, two bytes per
            // character.
            return Encoding.Unicode.GetString(plainTextBytes, 0, plainTextBytes.Length);
        }
    }

    internal class LicenseToken : TokenBase
    {
        internal string LicenseKey { get { return _licenseKey; } }
        internal Guid LicenseGuid { get { return _licenseGuid; } }
        internal int LicenseLevel { get { return _licenseLevel; } }
        
        private string _licenseKey;
        private Guid _licenseGuid;
        private int _licenseLevel;

        // Trial licensing
        private bool _isTrial;
        private DateTime _trialStart;
        private DateTime _trialEnd;
        public DateTime TrialEnd { get { return _trialEnd; } }
        public DateTime TrialStart { get { return _trialStart; } }
        public bool IsTrial { get { return _isTrial; } }
        public bool IsCurrentTrial { get { return _isTrial && _trialStart <= DateTime.Now && DateTime.Now <= _trialEnd; } }
 
        internal LicenseToken(string token) : base(token)
        {
            // Parts 4 and 5 are read only for trial tokens. int.Parse and bool.Parse throw on
            // malformed text.
            string[] tokenParts = this.PlainText.Split(new char[] { '|' });
            this._licenseKey = tokenParts[0];
            this._licenseGuid = new Guid(tokenParts[1]);
            this._licenseLevel = int.Parse(tokenParts[2]);
            // The assignment inside the condition stores the flag. When it is false, both trial
            // dates keep DateTime's default value.
            if ((this._isTrial = bool.Parse(tokenParts[3])))
            {
                this._trialStart = new DateTime(long.Parse(tokenParts[4]));
                this._trialEnd = new DateTime(long.Parse(tokenParts[5]));
            }
        }     
    }
}
