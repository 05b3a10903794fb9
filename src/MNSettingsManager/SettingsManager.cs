using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using traffic4all.DebugCode;

namespace MNSettingsManager
{
    /// <summary>
    /// Singleton based manager for the independant isolated storage.
    /// 
    /// Use it the following way:
    /// 
    /// string Value;
    /// SettingsManager.Instance.GetValue("RedColor", ref Value);
    /// 
    /// SettingsManager.Instance.AddOrUpdateValue("Size", 19);
    /// </summary>
    public sealed class SettingsManager
    {
        /// <summary>
        /// Created eagerly when the type is first used, so no lock is needed to reach the instance.
        /// </summary>
        private static readonly SettingsManager instance = new SettingsManager();
        private IsolatedStorageSettings isolatedStore;
        private object syncObj = new object ();
        private static string symetricKey = "_/#/_/#/_/#/_/#/";
        private static string iniParam = "5555666677778888";

        /// <summary>
        /// Create an instance or references the already created one.
        /// </summary>
        public static SettingsManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Private constructor for singleton initialization.
        /// </summary>
        private SettingsManager()
        {
            // If application settings cannot be opened, isolatedStore stays null. Every later call
            // then depends on its own exception handling.
            try
            {
                isolatedStore = IsolatedStorageSettings.ApplicationSettings;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Adds or updates the value or object, assigned to the key.
        /// </summary>
        /// <param name="Key">Key under the data is stored</param>
        /// <param name="value">Value or object.</param>
        public bool AddOrUpdateValue(string Key, Object value)
        {
            bool valueChanged = false;

            try
            {
                // If the key exists
                if (isolatedStore[Key] != value)
                {
                    // Update the value
                    isolatedStore[Key] = value;
                    valueChanged = true;
                }
            }
            catch (KeyNotFoundException)
            {
                // Otherwise create the key.
                isolatedStore.Add(Key, value);
                valueChanged = true;
            }
            catch (ArgumentException)
            {
                // Otherwise create the key.
                isolatedStore.Add(Key, value);
                valueChanged = true;
            }
            catch (Exception)
            {
            }

            return valueChanged;
        }

        /// <summary>
        /// Stores the Base64 AES ciphertext instead of the plain value. A null value is stored as
        /// null.
        /// </summary>
        public bool AddOrUpdateValueEncrypt(string Key, string value)
        {
            bool valueChanged = false;
            var cryptedValue = EncryptString(value);
            try
            {
                // If the key exists
                if (isolatedStore[Key] != (object)cryptedValue)
                {
                    // Update the value
                    isolatedStore[Key] = cryptedValue;
                    valueChanged = true;
                }
            }
            catch (KeyNotFoundException)
            {
                // Otherwise create the key.
                isolatedStore.Add(Key, cryptedValue);
                valueChanged = true;
            }
            catch (ArgumentException)
            {
                // Otherwise create the key.
                isolatedStore.Add(Key, cryptedValue);
                valueChanged = true;
            }
            catch (Exception)
            {
            }

            return valueChanged;
        }

        /// <summary>
        /// Gets the current value if the key is stored.
        /// </summary>
        /// <typeparam name="valueType">Type of the value.</typeparam>
        /// <param name="Key">Key for the tracked value.</param>
        /// <param name="value">Variable where you expect to take the value.</param>
        /// <returns></returns>
        public bool GetValue<valueType>(string Key, ref valueType value)
        {
            // Returns false and leaves the ref argument unchanged when the key is absent. This is
            // why callers can pre-fill fields with defaults.
            if (!isolatedStore.Contains(Key))
            {
                return false;
            }

            try
            {
                isolatedStore.TryGetValue<valueType>(Key, out value);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the current value or the default that you specify.
        /// </summary>
        /// <typeparam name="valueType">Vague Type of the value.</typeparam>
        /// <param name="Key">Key for the tracked value.</param>
        /// <param name="defaultValue">Default value of the return value.</param>
        /// <returns></returns>
        public valueType GetValueOrDefault<valueType>(string Key, valueType defaultValue)
        {
            valueType value;

            try
            {
                // Exceptions other than these two propagate to the caller, unlike in GetValue.
                if (!isolatedStore.TryGetValue<valueType>(Key, out value))
                {
                    value = defaultValue;
                }
            }
            catch (KeyNotFoundException)
            {
                value = defaultValue;
            }
            catch (ArgumentException)
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the current value or the default that you specify.
        /// </summary>
        /// <param name="Key">Key for the tracked value.</param>
        /// <param name="defaultValue">Default value of the return value.</param>
        /// <returns></returns>
        public string GetValueOrDefaultDecrypt(string Key, string defaultValue)
        {
            try
            {
                string value;
                if (!isolatedStore.TryGetValue<string>(Key, out value))
                {
                    return defaultValue;
                }
                // Exceptions from Base64 decoding or decryption, such as a FormatException or a
                // CryptographicException, are not caught here.
                return DecryptString(value);
            }
            catch (KeyNotFoundException)
            {

                return defaultValue;
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Whether a speciffic key has a value
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>Whether a speciffic key has a value</returns>
        public bool HasKey(string key)
        {
            try
            {
                return isolatedStore.Contains(key);
            }
            catch
            {
                MnLogger.Instance.Log("Settings read failed", MnLogger.Level.LEVEL_ALL);
                return false;
            }
        }

        /// <summary>
        /// Sets the application settings to be serialized immediately.
        /// Annotation: Just call this function when quit the application.
        /// </summary>
        public void Save()
        {
            try
            {
                isolatedStore.Save();
                MnLogger.Instance.Log("SettingsManager::Save settings", MnLogger.Level.LEVEL_ALL);
            }
            catch (IsolatedStorageException e)
            {
                MnLogger.Instance.Log("Save settings failed with exception: " + e.Message, MnLogger.Level.LEVEL_ALL);
            }
        }

        #region Cryptography

        public string EncryptString(string originalString)
        {
            if (originalString == null)
            {
                return null;
            }

            var cryptoProvider = new AesManaged();
            // The key must decode to 16 UTF-8 bytes and the IV to 16 bytes, matching the 128-bit
            // key size and the AES block size.
            cryptoProvider.KeySize = 128;
            cryptoProvider.Key = Encoding.UTF8.GetBytes(symetricKey);
            cryptoProvider.IV = Encoding.UTF8.GetBytes(iniParam);

            MemoryStream memStream = new MemoryStream();
            CryptoStream cryptStream = new CryptoStream(memStream, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cryptStream);
            sw.Write(originalString);
            sw.Flush();
            // FlushFinalBlock writes the padded last block. Without it the output would be
            // truncated and could not be decrypted.
            cryptStream.FlushFinalBlock();

            sw.Flush();

            // GetBuffer can be longer than the data written, so only Length bytes are encoded.
            string cryptedString = Convert.ToBase64String(memStream.GetBuffer(), 0, (int)memStream.Length);

            return cryptedString;
        }

        /// <summary>
        /// Must use the same key and IV as EncryptString, or decryption fails.
        /// </summary>
        public string DecryptString(string cryptedString)
        {
            if (cryptedString == null)
            {
                return null;
            }

            var cryptoProvider = new AesManaged();
            cryptoProvider.Key = Encoding.UTF8.GetBytes(symetricKey);
            cryptoProvider.IV = Encoding.UTF8.GetBytes(iniParam);

            var memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream cryptStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cryptStream);

            string originalString = sr.ReadToEnd();
            return originalString;
        }

        #endregion
    }
}
