using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace Analytics
{
    /// <summary>
    /// Static facade over the application's isolated store; every load, save and delete takes the
    /// same type-wide lock.
    /// </summary>
    class IsolatedStorageHelper
    {
        private const bool Enabled = true;
        private static IsolatedStorageHelper instance = new IsolatedStorageHelper();
        private IsolatedStorageFile FileSystem { get; set; }

        private IsolatedStorageHelper()
        {
            FileSystem = IsolatedStorageFile.GetUserStoreForApplication();
        }

        public static void EnsureDirectory(string directory)
        {
            if (!instance.FileSystem.DirectoryExists(directory))
            {
                Logger.Log(StringLookup.Get(3180) + directory);
                instance.FileSystem.CreateDirectory(directory);
            }
        }

        public static string[] ListFiles(string directory)
        {
            return ListFiles(directory, null);
        }

        public static string[] ListFiles(string directory, string prefix)
        {
            // Makes sure the separator is there before the existence check and before the search
            // suffix is added.
            if (directory != null && !directory.EndsWith(StringLookup.Get(3215)))
                directory += StringLookup.Get(3215);

            // A missing directory yields an empty array, never null, so callers can iterate the
            // result directly.
            if (!instance.FileSystem.DirectoryExists(directory))
                return new string[] { };

            directory += StringLookup.Get(3218);

            IEnumerable<string> files = string.IsNullOrEmpty(directory)
                ? instance.FileSystem.GetFileNames()
                : instance.FileSystem.GetFileNames(directory);

            if (!string.IsNullOrEmpty(prefix))
                files = from name in files where name.StartsWith(prefix) select name;

            // Sorting fixes the order in which LoadAll returns items, since the store does not
            // promise one.
            var sorted = files.OrderBy(name => name).ToArray();

            Logger.Log(
                    StringLookup.Get(3221) + sorted.Count() +
                    StringLookup.Get(3268) + string.Join(StringLookup.Get(3285), sorted));

            return sorted;
        }

        public static T Load<T>(string fileName)
            where T : IReportSerializable
        {
            return Load<T>(null, fileName);
        }

        public static T Load<T>(string directory, string fileName)
            where T : IReportSerializable
        {
            // Locking on the type serializes file access across all callers in this process.
            // LoadAll already holds this lock when it calls in here, and Monitor locks are
            // reentrant.
            lock (typeof(IsolatedStorageHelper))
            {
                // Only null skips the prefix, so an empty directory still gets the separator
                // prepended. Save and Delete treat empty as the root.
                if (directory != null)
                    fileName = directory + StringLookup.Get(3215) + fileName;

                // A missing file is not an error and returns default(T).
                if (!instance.FileSystem.FileExists(fileName))
                    return default(T);

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open, instance.FileSystem))
                {
                    return ReadObject<T>(stream);
                }
            }
        }

        public static System.Collections.Generic.List<T> LoadAll<T>(string directory, string prefix)
            where T : IReportSerializable
        {
            lock (typeof(IsolatedStorageHelper))
            {
                System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();

                var fileNames = ListFiles(directory, prefix);

                // Files that are missing or fail to parse come back as null and are skipped, so
                // the list can be shorter than the file listing.
                foreach (var fileName in fileNames)
                {
                    var item = Load<T>(directory, fileName);
                    if (item != null)
                        result.Add(item);
                }

                return result;
            }
        }

        public static byte[] ReadFileBytes(string fileName)
        {
            return ReadFileBytes(null, fileName);
        }

        public static byte[] ReadFileBytes(string directory, string fileName)
        {
            lock (typeof(IsolatedStorageHelper))
            {
                if (directory != null)
                    fileName = directory + StringLookup.Get(3215) + fileName;

                if (!instance.FileSystem.FileExists(fileName))
                    return null;

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open, instance.FileSystem))
                {
                    if (stream == null)
                        return null;

                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // Reads the whole file in one call, so the length must fit in an int.
                        return reader.ReadBytes((int)stream.Length);
                    }
                }
            }
        }

        public static T Deserialize<T>(byte[] data)
            where T : IReportSerializable
        {
            // A null array makes the MemoryStream constructor throw; that exception is not caught
            // here.
            using (MemoryStream stream = new MemoryStream(data))
            {
                return ReadObject<T>(stream);
            }
        }

        /// <summary>
        /// Shared by file and in-memory loads. T needs a public parameterless constructor for
        /// Activator.
        /// </summary>
        private static T ReadObject<T>(Stream stream) where T : IReportSerializable
        {
            if (stream == null)
            {
                return default(T);
            }

            try
            {
                T item = Activator.CreateInstance<T>();
                item.ReadFromStream(new ReportStreamReader(stream));
                return item;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogLevel.Error, StringLookup.Get(3288) + ex.StackTrace);
                return default(T);
            }
        }

        public static void Save(string fileName, IReportSerializable value)
        {
            Save(null, fileName, value);
        }

        public static void Save(string directory, string fileName, IReportSerializable value)
        {
            lock (typeof(IsolatedStorageHelper))
            {
                Logger.Log(StringLookup.Get(3405) + fileName + StringLookup.Get(3436) + directory);

                if (!string.IsNullOrEmpty(directory))
                    fileName = directory + StringLookup.Get(3215) + fileName;

                // Saving null means delete; a file that does not exist is ignored.
                if (value == null)
                {
                    if (instance.FileSystem.FileExists(fileName))
                        instance.FileSystem.DeleteFile(fileName);
                }
                else
                {
                    // FileMode.Create truncates an existing file, so the previous contents are
                    // lost before the write starts.
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Create, instance.FileSystem))
                    {
                        try
                        {
                            value.WriteToStream(new ReportStreamWriter(stream));
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(Logger.LogLevel.Error, StringLookup.Get(3451) + ex.StackTrace);
                        }
                    }
                }
            }
        }

        public static void Delete(string fileName)
        {
            Delete(null, fileName);
        }

        public static void Delete(string directory, string fileName)
        {
            lock (typeof(IsolatedStorageHelper))
            {
                Logger.Log(StringLookup.Get(3554) + fileName + StringLookup.Get(3436) + directory);

                if (!string.IsNullOrEmpty(directory))
                    fileName = directory + StringLookup.Get(3215) + fileName;

                // Deleting a file that does not exist does nothing.
                if (instance.FileSystem.FileExists(fileName))
                    instance.FileSystem.DeleteFile(fileName);
            }
        }

    }
}
