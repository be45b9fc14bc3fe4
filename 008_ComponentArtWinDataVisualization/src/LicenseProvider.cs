/*
 * Answers licence questions for a product Guid from two sources. The first is tokens embedded as a
 * resource file in a loaded assembly. The second is a single legacy trial date range stored in the
 * local machine registry. Each source is loaded lazily and cached in a static field. Every token
 * is a Base64 string holding AES ciphertext with its 16-byte IV appended. TokenBase decrypts it to
 * a '|'-separated plaintext, which each subclass parses in its constructor. Load and parse
 * failures are swallowed, so callers get an empty token list, a null range, MinValue or false
 * instead of an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization
{
    public class LicenseProvider
    {
        /// <summary>
        /// GetFileTokens never returns null, so after the first call the result is fixed for the
        /// life of the process, even when it is empty.
        /// </summary>
        private static LicenseTokens _tokens = null;

        private static LicenseTokens GetTokens()
        {
            if (_tokens == null)
            {
                _tokens = GetFileTokens();
            }

            return _tokens;
        }

        /// <summary>
        /// GetDateRangeToken returns null when nothing usable is stored, so the registry is read
        /// again on every later call until a range is found.
        /// </summary>
        private static DateRangeToken _dates = null;

        /// <summary>
        /// Gets the trial expiration date. In cases of of error, it should return DateTime.MinValue, or indicatate expiration 
        /// </summary>
        public static DateTime GetTrialExpirationDate(Guid guid)
        {
            LicenseTokens tokens = GetTokens();
            LicenseToken token;
            if (tokens != null)
            {
                // Only a trial that is current right now counts. An expired or future trial token
                // falls through to the legacy registry range.
                token = tokens.GetTrialToken(guid);
                if (token != null)
                    return token.TrialEnd;
            }
           
            // global trial check for backwards compatibility

            var range = GetTrialDateRange();

            if (range != null)
            {
                // Returns the range end whether or not the range is current. Comparing it with the
                // clock is left to the caller.
                return range.End;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Determines whether this instance is licensed.
        /// </summary>
        /// <returns></returns>
        public static bool IsLicensed(Guid guid, LicenseLevel level)
        {
            bool licensed = false;

            try
            {
                LicenseTokens tokens = GetTokens();

                // With no tokens loaded, the answer is false, and the registry trial range is
                // never consulted.
                if (tokens.Count() > 0)
                {
                    LicenseLevel ll = tokens.GetLicenseLevel(guid);

                    // Licensed when the requested level and the token level share at least one
                    // bit.
                    if (((int)level & (int)ll) > 0)
                    {
                        licensed = true;
                    }

                    // INTERIM - return as validated if trial pass if valid
                    if (GetTrialDateRange() != null && GetTrialDateRange().IsCurrent)
                    {
                        // A current registry trial range grants access at any requested level, but
                        // only when at least one token was loaded.
                        return true;
                    }
                }
            }
            catch
            {
                // do nothing
            }

            return licensed;
        }

        private static LicenseTokens GetFileTokens()
        {
            LicenseTokens filetokens = new LicenseTokens();

            try
            {
                string sLicFile = "ComponentArt.Win.DataVisualization.lic";

                // Application.Current is null outside a WPF application. The outer catch then
                // applies and an empty list is returned.
                Assembly asm = Application.Current.GetType().Assembly;

                var names = asm.GetManifestResourceNames();
                // A substring match allows for the namespace prefix on manifest resource names.
                // The first matching name wins.
                string resource = names.FirstOrDefault(x => x.Contains(sLicFile));

                if (resource == null)
                {
                    try
                    {
                        var asms = AppDomain.CurrentDomain.GetAssemblies();
                        foreach (var asm_ in asms)
                        {
                            // The search covers every assembly loaded in the AppDomain. asm is
                            // reassigned so that the stream below is opened from the assembly that
                            // matched.
                            asm = asm_;
                            names = asm.GetManifestResourceNames();
                            resource = names.FirstOrDefault(x => x.Contains(sLicFile));
                            if (resource != null)
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (resource != null)
                {
                    using (Stream licstream = asm.GetManifestResourceStream(resource))
                    {
                        XmlDocument licfile = new XmlDocument();
                        // No resolver, so DTDs and external entities referenced by the file are
                        // never fetched.
                        licfile.XmlResolver = null;
                        licfile.Load(licstream);

                        // load the content
                        foreach (XmlNode node in licfile.SelectNodes("/tokens/token"))
                        {
                            // The constructor decrypts and parses the token. If one token throws,
                            // loading stops, and the tokens added before it are kept.
                            var token = new LicenseToken(node.InnerText);
                            filetokens.Add(token);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return filetokens;
        }


        private static DateRangeToken GetDateRangeToken()
        {
            DateRangeToken token = null;

            try
            {
                RegistryKey root = Registry.LocalMachine;
                // The key is opened read-only. Its value is looked up under a name equal to the
                // subkey path string.
                using (root = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ComponentArt\UI\2010.2"))
                {
                    if (root != null)
                    {
                        object s = root.GetValue(@"SOFTWARE\ComponentArt\UI\2010.2");
                        if (s != null)
                        {
                            // load the token from the encrypted string
                            token = new DateRangeToken(s as string);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return token;
        }

        private static DateRangeToken GetTrialDateRange()
        {
            if (_dates == null)
            {
                _dates = GetDateRangeToken();
            }

            return _dates;
        }
    }


    internal class LicenseTokens : List<LicenseToken>
    {
        internal LicenseLevel GetLicenseLevel(Guid guid)
        {
            LicenseLevel level = LicenseLevel.Unlicensed;

            // check for licensed tokens
            var licensed = this.Where(x => x.LicenseGuid == guid && !x.IsTrial);
            // Non-trial tokens for this Guid take precedence over trial tokens.
            if (licensed.Count() > 0)
            {
                // The highest level among them decides: 10 maps to InTrial, 1 maps to
                // NonEnterprise, and any other value stays Unlicensed.
                int max = licensed.Max(x => x.LicenseLevel);
                if (max == 10)
                {
                    level = LicenseLevel.InTrial;
                }
                else if(max == 1)
                {
                    level = LicenseLevel.NonEnterprise;
                }
            }
            else
            {
                // check for trial tokens
                if (this.Any(x => x.LicenseGuid == guid && x.IsCurrentTrial))
                {
                    level = LicenseLevel.InTrial;
                }
                else if (this.Any(x => x.LicenseGuid == guid && x.IsTrial))
                {
                    level = LicenseLevel.ExpiredTrial;
                }
            }

            return level;
        }

        internal bool HasTrial(Guid guid)
        {
            return this.Any(x => x.LicenseGuid == guid && x.IsCurrentTrial);
        }

        internal LicenseToken GetTrialToken(Guid guid)
        {
            // Returns the first current trial token in file order, or null.
            return this.FirstOrDefault(x => x.LicenseGuid == guid && x.IsCurrentTrial);
        }
    }

    /// <summary>
    /// Represents a encrypted license token
    /// </summary>
    internal abstract class TokenBase
    {
        /// <summary>
        /// Subclasses parse PlainText in their own constructors, which run after this base
        /// constructor has decrypted the token. A malformed token therefore throws out of
        /// construction.
        /// </summary>
        private string _token = string.Empty;
        internal string Token
        {
            get { return _token; }
        }

        private string _plaintext = string.Empty;
        internal string PlainText
        {
            get { return _plaintext; }
        }

        internal TokenBase(string token)
        {
            _token = token;

            // decrypt the string
            _plaintext = StringDecrypt(_token);
        }

        private static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // AesManaged defaults to CBC mode with PKCS7 padding.
            MemoryStream ms = new MemoryStream(cipherData);
            AesManaged aes = new AesManaged();
            aes.Key = Key;
            aes.IV = IV;

            CryptoStream cs = new CryptoStream(ms,
               aes.CreateDecryptor(), CryptoStreamMode.Read);

            // The buffer is sized to the ciphertext, which is never shorter than the plaintext.
            // Bytes past the decrypted data stay zero and decode as trailing NUL characters.
            byte[] plainTextData = new byte[cipherData.Length];
            cs.Read(plainTextData, 0, cipherData.Length);

            cs.Close();

            return plainTextData;
        }

        private static string StringDecrypt(string cipherText)
        {
            // decrypt key, should be the same as the that used by the encrypting client
            string str = "LICENSE_KEY_PLACEHOLDER";

            // The decoded bytes are ciphertext followed by the 16-byte IV. For example, 48 decoded
            // bytes give ciphertext at 0..31 and the IV at 32..47.
            byte[] cipherData = Convert.FromBase64String(cipherText);
            // IV was appended, so we parse it back out
            byte[] IV = new byte[16];
            for (int i = cipherData.Length - IV.Length; i < cipherData.Length; ++i)
            {
                IV[i - (cipherData.Length - IV.Length)] = cipherData[i];
            }

            // The rest was encrypted data, so we recover that as well
            byte[] cipherDataCopy = new byte[cipherData.Length - IV.Length];
            for (int i = 0; i < cipherData.Length - IV.Length; ++i)
            {
                cipherDataCopy[i] = cipherData[i];
            }

            // PBKDF2 uses the appended IV as salt. The first 32 derived bytes form the AES-256
            // key, and the next 16 derived bytes, not the appended IV, serve as the decryption IV.
            Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(str, IV);

            byte[] plaintext = Decrypt(cipherDataCopy, k1.GetBytes(32), k1.GetBytes(16));

            // The plaintext is UTF-16 little-endian.
            return UnicodeEncoding.Unicode.GetString(plaintext, 0, plaintext.Length);
        }
    }

    /// <summary>
    /// Represents legacy date range token, used for global trial
    /// </summary>
    internal class DateRangeToken : TokenBase
    {
        private DateTime _start;
        internal DateTime Start
        {
            get { return _start; }
        }
        
        private DateTime _end;
        internal DateTime End
        {
            get { return _end; }
        }

        internal DateRangeToken(string token)
            : base(token)
        {
            // The plaintext is "start|end", each part a count of DateTime ticks. Missing or
            // non-numeric parts throw, and GetDateRangeToken turns that into null.
            string[] tokenparse = this.PlainText.Split('|');

            _start = new DateTime(long.Parse(tokenparse[0]));
            _end = new DateTime(long.Parse(tokenparse[1]));
        }

        internal bool IsCurrent
        {
            // Both bounds are inclusive and compared against local time.
            get { return _start <= DateTime.Now && DateTime.Now <= _end; }
        }
    }

    internal class LicenseToken : TokenBase
    {
        private string _licenseKey;
        private Guid _licenseGuid;
        private int _licenseLevel;
        private bool _isTrial;
        private DateTime _trialStart;
        private DateTime _trialEnd;

        public DateTime TrialEnd
        {
            get { return _trialEnd; }
        }

        public DateTime TrialStart
        {
            get { return _trialStart; }
        }

        public bool IsTrial
        {
            get { return _isTrial; }
        }

        public bool IsCurrentTrial
        {
            get 
            {
                // An inclusive window on local time. A non-trial token is never a current trial.
                return _isTrial && (_trialStart <= DateTime.Now && DateTime.Now <= _trialEnd);
            }
        }

        internal string LicenseKey
        {
            get { return _licenseKey; }
        }

        internal Guid LicenseGuid
        {
            get { return _licenseGuid; }
        }

        internal int LicenseLevel
        {
            get { return _licenseLevel; }
        }


        internal LicenseToken(string token)
            : base(token)
        {
            // The fields are key|guid|level|isTrial|trialStart|trialEnd. Trial tokens need all
            // six, and other tokens need the first four, or indexing throws.
            string[] tokenparse = this.PlainText.Split('|');

            _licenseKey = tokenparse[0];
            _licenseGuid = new Guid(tokenparse[1]);
            _licenseLevel = int.Parse(tokenparse[2]);
            _isTrial = bool.Parse(tokenparse[3]);

            // For non-trial tokens, both trial dates stay DateTime.MinValue.
            if (_isTrial)
            {
                // we have trial date info
                _trialStart = new DateTime(long.Parse(tokenparse[4]));
                _trialEnd = new DateTime(long.Parse(tokenparse[5]));
            }
        }
    }
}
