// Stand-in of System.IO.IsolatedStorage.IsolatedStorageSettings: the app's settings dictionary, kept by
// Save() in a file of the user's isolated storage (the real .NET store), read back at the next start.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";

        /// <summary>As the phone's serializer runs no constructor, a saved list replaces the one a constructor fills.</summary>
        private static readonly JsonSerializerSettings replace = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
        private static IsolatedStorageSettings current;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (current == null) current = Load();
                return current;
            }
        }

        /// <summary>Host: a new start of the app reads the settings anew from storage, into the same object,
        /// since the app's static fields that hold it are not made anew.</summary>
        internal static void Reset()
        {
            if (current == null) return;
            IsolatedStorageSettings saved = Load();
            current.Clear();
            foreach (var entry in saved) current[entry.Key] = entry.Value;
        }

        private static IsolatedStorageSettings Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return new IsolatedStorageSettings();
                var settings = new IsolatedStorageSettings();
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                {
                    // Each value is kept with its type, so that it comes back as what was saved.
                    var saved = JsonConvert.DeserializeObject<Dictionary<string, KeyValuePair<string, string>>>(reader.ReadToEnd());
                    foreach (var entry in saved)
                    {
                        Type type = FindType(entry.Value.Key);
                        if (type != null) settings[entry.Key] = JsonConvert.DeserializeObject(entry.Value.Value, type, replace);
                    }
                }
                return settings;
            }
        }

        private static Type FindType(string fullName)
        {
            Type type = Type.GetType(fullName);
            if (type != null) return type;
            foreach (Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName);
                if (type != null) return type;
            }
            return null;
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            bool has = base.TryGetValue(key, out found) && found is T;
            value = has ? (T)found : default(T);
            return has;
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
            {
                var saved = new Dictionary<string, KeyValuePair<string, string>>();
                foreach (var entry in this)
                    if (entry.Value != null)
                        saved[entry.Key] = new KeyValuePair<string, string>(entry.Value.GetType().FullName, JsonConvert.SerializeObject(entry.Value));
                writer.Write(JsonConvert.SerializeObject(saved));
            }
        }
    }
}
