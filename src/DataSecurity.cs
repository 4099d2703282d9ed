/*
 * Encrypts and decrypts strings with a symmetric cipher through one process-wide instance. One of
 * the InitializeDataSecurity overloads must run first. It takes the key and IV as ASCII text, or
 * reads them through the SecurityData adaptor, and creates the default SymmetricAlgorithm. Encrypt
 * then turns UTF-8 text into Base64 ciphertext, and Decrypt reverses it. Both log any failure,
 * including use before initialization, and return an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QBSearchIndexer
{
    internal class DataSecurity
    {
        private byte[] IV;
        private byte[] key;
        private SymmetricAlgorithm algorithm;

        private static DataSecurity _instance;
        /// <summary>
        /// Created on first access and kept for the process, so a key set through it applies to
        /// every caller.
        /// </summary>
        public static DataSecurity Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataSecurity();
                }
                return _instance;
            }
        }

        public void InitializeDataSecurity(string key, string iv)
        {
            try
            {
                // Each character becomes one byte, so the key and IV lengths must be sizes the
                // algorithm accepts. Otherwise CreateEncryptor or CreateDecryptor throws inside
                // Encrypt or Decrypt.
                this.key = Encoding.ASCII.GetBytes(key);
                this.IV = Encoding.ASCII.GetBytes(iv);
                // Only the algorithm object is kept here; the key and IV are passed in on every
                // encrypt or decrypt call.
                algorithm = SymmetricAlgorithm.Create();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in InitializeDataSecurity(key,iv) of DataSecurity");
                Logger.Log(ex);
                throw ex;
            }
        }

        public void InitializeDataSecurity()
        {
            IDataAdaptor adaptor = null;
            try
            {
                adaptor = DataAdaptorFactory.GetAdaptorType(AdaptorTypes.SecurityData);
                // If the command returns false, nothing is set and any earlier key stays in place.
                if (adaptor.ExecuteCommand())
                {
                    var data = (SecurityDataDoc)adaptor.ReadData();
                    InitializeDataSecurity(data.key, data.IV);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in InitializeDataSecurity of DataSecurity");
                Logger.Log(ex);
                throw ex;
            }
            finally
            {
                if (adaptor != null)
                {
                    // The adaptor is closed on both success and failure.
                    adaptor.Close();
                }
            }
        }

        public String Encrypt(String source)
        {
            string result = string.Empty;
            try
            {
                byte[] bin = Encoding.UTF8.GetBytes(source);
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, algorithm.CreateEncryptor(key, IV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bin, 0, bin.Length);
                        // Closing the crypto stream writes the final padded block, which must
                        // reach the memory stream before ToArray reads it.
                        cryptoStream.Close();
                    }
                    result = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in Encrypt of DataSecurity");
                Logger.Log(ex);
            }

            return result;
        }

        public String Decrypt(String source)
        {
            string result = string.Empty;
            try
            {
                // Input must be Base64 produced by Encrypt. Invalid Base64 or a wrong key ends in
                // the catch and returns an empty string.
                byte[] bin = Convert.FromBase64String(source);
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, algorithm.CreateDecryptor(key, IV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bin, 0, bin.Length);
                        // The ciphertext is written through a decrypting stream, so the memory
                        // stream ends up holding the plaintext bytes.
                        cryptoStream.Close();
                    }
                    result = Encoding.UTF8.GetString(memoryStream.ToArray());
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in Decrypt of DataSecurity");
                Logger.Log(ex);
            }

            return result;
        }
    }
}
