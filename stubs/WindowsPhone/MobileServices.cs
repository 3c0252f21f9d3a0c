// Stand-in of the Azure Mobile Services client (Microsoft.WindowsAzure.MobileServices): only the members
// Battery+ calls. Each table is one JSON file (an array of rows, named after the class) in the service's
// folder, MobileServiceClient.DataFolder (the Emulator's --cloud DIR, or a test's own folder; when unset,
// a folder named after the service url's host under the temp folder). Several phones share that folder,
// so every call reads the file fresh under a lock file and writes it atomically (temp file + move).
// InsertAsync gives the next Id, UpdateAsync and DeleteAsync find the row by Id, and Where(...) then
// ToCollectionAsync() runs the predicate over the stored rows. Calls run on the thread pool, like a network client.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message)
            : base(message)
        {
        }
    }

    public class MobileServiceCollection<TTable, TCollection> : ObservableCollection<TCollection>
    {
        public MobileServiceCollection(IEnumerable<TCollection> items)
            : base(items)
        {
        }
    }

    public interface IMobileServiceTableQuery<T>
    {
        Task<MobileServiceCollection<T, T>> ToCollectionAsync();
    }

    public interface IMobileServiceTable<T>
    {
        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
    }

    public class MobileServiceClient
    {
        /// <summary>The folder that holds the tables; set by the host (Emulator --cloud DIR, or a test).</summary>
        public static string DataFolder { get; set; }

        private readonly string host;

        public MobileServiceClient(string applicationUrl, string applicationKey)
        {
            Uri uri;
            host = Uri.TryCreate(applicationUrl, UriKind.Absolute, out uri) ? uri.Host : "MobileService";
        }

        internal string Folder
        {
            get { return DataFolder ?? Path.Combine(Path.GetTempPath(), host); }
        }

        public IMobileServiceTable<T> GetTable<T>()
        {
            return new MobileServiceTable<T>(this);
        }
    }

    internal class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private static readonly PropertyInfo idProperty = typeof(T).GetProperties()
            .First(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase) && p.PropertyType == typeof(int));
        private static readonly string idName = ((JsonObjectContract)JsonSerializer.CreateDefault().ContractResolver
            .ResolveContract(typeof(T))).Properties.First(p => p.UnderlyingName == idProperty.Name).PropertyName;

        private readonly MobileServiceClient client;

        public MobileServiceTable(MobileServiceClient client)
        {
            this.client = client;
        }

        public Task InsertAsync(T instance)
        {
            return Change(rows =>
            {
                int id = rows.Count == 0 ? 1 : rows.Max(r => (int?)r[idName] ?? 0) + 1;
                idProperty.SetValue(instance, id);
                rows.Add(JObject.FromObject(instance));
            });
        }

        public Task UpdateAsync(T instance)
        {
            return Change(rows => rows[IndexOf(rows, instance)] = JObject.FromObject(instance));
        }

        public Task DeleteAsync(T instance)
        {
            return Change(rows => rows.RemoveAt(IndexOf(rows, instance)));
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new MobileServiceTableQuery<T>(this, predicate.Compile());
        }

        internal Task<List<T>> ReadAsync(Func<T, bool> predicate)
        {
            return PhoneHost.Phone.Dispatcher.Run(() =>
            {
                using (Lock())
                {
                    return Load().Select(r => r.ToObject<T>()).Where(predicate).ToList();
                }
            });
        }

        private int IndexOf(List<JObject> rows, T instance)
        {
            int id = (int)idProperty.GetValue(instance);
            int index = rows.FindIndex(r => ((int?)r[idName] ?? 0) == id);
            if (index < 0)
            {
                throw new MobileServiceInvalidOperationException("The item with id '" + id + "' does not exist in table '" + typeof(T).Name + "'.");
            }
            return index;
        }

        private Task Change(Action<List<JObject>> change)
        {
            return PhoneHost.Phone.Dispatcher.Run(() =>
            {
                using (Lock())
                {
                    List<JObject> rows = Load();
                    change(rows);
                    string path = TablePath(".json");
                    string temp = TablePath(".json." + Guid.NewGuid().ToString("N") + ".tmp");
                    File.WriteAllText(temp, new JArray(rows).ToString(Formatting.Indented));
                    File.Move(temp, path, true);
                }
            });
        }

        private List<JObject> Load()
        {
            string path = TablePath(".json");
            if (!File.Exists(path))
            {
                return new List<JObject>();
            }
            return JArray.Parse(File.ReadAllText(path)).Cast<JObject>().ToList();
        }

        private string TablePath(string extension)
        {
            return Path.Combine(client.Folder, typeof(T).Name + extension);
        }

        // Takes the table's lock file; other phones (processes) wait until it is released.
        private FileStream Lock()
        {
            Directory.CreateDirectory(client.Folder);
            DateTime giveUp = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    return new FileStream(TablePath(".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    if (DateTime.UtcNow > giveUp)
                    {
                        throw new MobileServiceInvalidOperationException("The table '" + typeof(T).Name + "' stays locked.");
                    }
                    Thread.Sleep(10);
                }
            }
        }
    }

    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly MobileServiceTable<T> table;
        private readonly Func<T, bool> predicate;

        public MobileServiceTableQuery(MobileServiceTable<T> table, Func<T, bool> predicate)
        {
            this.table = table;
            this.predicate = predicate;
        }

        public async Task<MobileServiceCollection<T, T>> ToCollectionAsync()
        {
            return new MobileServiceCollection<T, T>(await table.ReadAsync(predicate));
        }
    }
}
