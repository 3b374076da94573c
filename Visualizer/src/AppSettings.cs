/*
 * Lazily creates one shared instance that keeps a small set of enum-keyed string settings in a
 * config file under the user's roaming application-data folder and tells registered callbacks when
 * a key changes. GetValue returns a caller-supplied default when a key is absent. SetValue and
 * RemoveValue save the file, refresh the appSettings section and then notify that key's observers
 * with the new value, or null after a removal. Observers live only in memory, in per-key lists.
 * Two typed properties wrap the keys: a boolean flag stored as text, and a token string that is
 * removed instead of stored when empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Configuration;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// App Setting class
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor once, even if
        /// Shared is first read from several threads.
        /// </summary>
        private static readonly Lazy<AppSettings> instance =
           new Lazy<AppSettings>(() => new AppSettings());

        /// <summary>
        /// Callbacks per key in registration order; a key gets its list on its first AddObserver
        /// call.
        /// </summary>
        private readonly Dictionary<Keys, List<Action<Keys, string>>> observers;
        private readonly Configuration config;

        /// <summary>
        /// Enum member names become the stored keys through ToString, so renaming a member leaves
        /// its saved value under the old name.
        /// </summary>
        public enum Keys {
            SaveCopyToBRIVERIACloud,
            BRIVERIACloudUserToken
        }
        public static AppSettings Shared => instance.Value;
        private AppSettings()
        {
            observers = new Dictionary<Keys, List<Action<Keys, string>>>();
            String roamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The subfolder is the entry executable's file name without extension, so an
            // executable named Visualizer.exe reads and writes under a Visualizer subfolder.
            string appName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location); //Visualizer

            string appPath = Path.Combine(roamingPath, "DORMETRO", appName, "AppSettings.config");
            
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = appPath;

            config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        public string GetValue(Keys key, string defaultValue = "")
        {
            // Only a missing key yields defaultValue; a stored empty string is returned as it is.
            if (config.AppSettings.Settings[key.ToString()] == null)
            {
                return defaultValue;
            }
            else
            {
                return config.AppSettings.Settings[key.ToString()].Value;
            }

        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(Keys key, string value)
        {
            try
            {
                if (config.AppSettings.Settings[key.ToString()] == null)
                {
                    config.AppSettings.Settings.Add(key.ToString(), value);
                }
                else
                {
                    config.AppSettings.Settings[key.ToString()].Value = value;
                }
                // Observers run only after the save succeeds; if saving or any callback throws,
                // the message goes to the console and the exception is rethrown, and later
                // callbacks for the key do not run.
                config.Save(ConfigurationSaveMode.Modified);
                // Clears ConfigurationManager's cached appSettings section so later reads through
                // ConfigurationManager reload it from disk.
                ConfigurationManager.RefreshSection("appSettings");
                NotifyObservers(key, value);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred while setting configuration value: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes the value.
        /// </summary>
        /// <param name="key">The key.</param>
        public void RemoveValue(Keys key)
        {
            config.AppSettings.Settings.Remove(key.ToString());
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Passing null lets observers tell a removal apart from a stored empty string.
            NotifyObservers(key, null);
        }
        
        /// <summary>
        /// Add a value change observer.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="callback">The call back.</param>
        public void AddObserver(Keys key, Action<Keys, string> callback)
        {
            if (!observers.ContainsKey(key))
            {
                observers[key] = new List<Action<Keys, string>>();
            }
            // The same delegate can be added twice and is then invoked twice; RemoveObserver takes
            // out one occurrence per call, matched by delegate equality, so a new lambda instance
            // never matches an old one.
            observers[key].Add(callback);
        }

        /// <summary>
        /// Remove a value change observer.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="callback">The call back.</param>
        public void RemoveObserver(Keys key, Action<Keys, string> callback)
        {
            if (observers.ContainsKey(key))
            {
                observers[key].Remove(callback);
            }
        }

        private void NotifyObservers(Keys key, string value)
        {
            if (observers.ContainsKey(key))
            {
                foreach (var callback in observers[key])
                {
                    // Callbacks run synchronously on the thread that set or removed the value.
                    callback?.Invoke(key, value);
                }
            }
        }

        public bool SaveCopyToBRIVERIACloud
        {
            get
            {
                // An absent key reads as "False", so the flag defaults to false; stored text is
                // parsed case-insensitively as True or False, and other text throws
                // FormatException.
                return Convert.ToBoolean(GetValue(Keys.SaveCopyToBRIVERIACloud, Convert.ToString(false)));
            }
            set
            {
                SetValue(Keys.SaveCopyToBRIVERIACloud, Convert.ToString(value));
            }
        }

        public string BRIVERIACloudUserToken
        {
            get
            {
                return GetValue(Keys.BRIVERIACloudUserToken, "");
            }
            set
            {
                // Null or empty removes the key, so reads fall back to "" and observers receive
                // null rather than an empty string.
                if (value == null || value.Length == 0)
                {
                    RemoveValue(Keys.BRIVERIACloudUserToken);
                    return;
                }
                SetValue(Keys.BRIVERIACloudUserToken, value);
            }
        }
    }
}
