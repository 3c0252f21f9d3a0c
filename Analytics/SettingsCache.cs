/*
 * Keeps key/value settings in the application's isolated storage settings, with a static in-memory
 * dictionary in front of them. SetValue writes to storage and saves only when something changed,
 * then refreshes the dictionary. GetValue answers from the dictionary when it can. Otherwise it
 * reads storage or falls back to the caller's default, and caches whatever it returns. Access to
 * the dictionary is guarded by locking on it, while calls to storage are not locked.
 */
using System;
using System.Runtime.Serialization.Json;
using System.IO.IsolatedStorage;
using System.Collections.Generic;

namespace Analytics
{
    class SettingsCache
    {
        static readonly IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Shared by all callers, and every read and write of it happens inside lock (cache).
        /// </summary>
        static readonly Dictionary<string, object> cache = new Dictionary<string, object>();
		
		public static void SetValue(String key, Object value){
			
			bool changed = false;
            try
            {
                if (appSettings.Contains(key))
                {
                    // This compares object references, so a value counts as unchanged only when it
                    // is the same object that is already stored.
                    if (appSettings[key] != value)
                    {
                      appSettings[key] = value;
                      changed = true;
                    }
                }
				else
                {
                    appSettings.Add(key, value);
                    changed = true;
                }
                
            }
            catch (KeyNotFoundException)
            {
                appSettings.Add(key, value);
                changed = true;
            }
            catch (ArgumentException)
            {
                appSettings.Add(key, value);
                changed = true;
            }		
			
			// Nothing new was stored, so both the save and the cache update are skipped.
			if (!changed)
				return;

            Save();

            UpdateValue(key, value);
		}
		
		
        /// <summary>
        /// Retrieves a settings value using caching.
        /// </summary>
        /// <typeparam name="Result">Expected value, if any</typeparam>
        public static Result GetValue<Result>(String key, Result defaultValue){
			object cached = null;
			
			//first grab the value from cache
			bool found;
			lock (cache) found = cache.TryGetValue(key, out cached);
			if (!found)
            {
                try
                {
                    if (appSettings.Contains(key))
                    {
                        // The stored object is cast to Result here, and a type mismatch is not
                        // caught by the handlers below.
                        cached = (Result)appSettings[key];
                    }
                    else
                    {
                        cached = defaultValue;
                    }
                }
                catch (KeyNotFoundException)
                {
                    cached = defaultValue;
                }
                catch (ArgumentException)
                {
                    cached = defaultValue;
                }
				
				// A missing key's default is cached as well, so later calls for that key return
				// this first default until SetValue stores a value.
				UpdateValue(key, cached);
			}
			else
            {
                return (Result)cached;
            }
			
			return (Result)cached;			
		}
		

        /// <summary>
        /// Adds or updates the key/value in the cache.
        /// </summary>
        static void UpdateValue(String key, object value)
        {
            lock (cache)
            {
                if (cache.ContainsKey(key))
                {
                    cache[key] = value;
                }
                else
                {
                   cache.Add(key, value);
                }
            }
        }


        /// <summary>
        /// Saves application settings.
        /// </summary>
        static void Save()
        {
            // Writes the current settings to isolated storage. SetValue calls it only after a
            // change.
            appSettings.Save();
        }
    }
}
