// Stand-in for the phone platform: IsolatedStorageSettings, the app's key/value settings. Kept in memory and
// written to the real isolated storage on Save() with the DataContractSerializer, so that typed values (the
// app's own classes included) come back after a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Holds one settings dictionary, shared by all callers and loaded lazily from the file on
    /// first access to ApplicationSettings. Save writes the assembly-qualified name of each
    /// distinct runtime type among the non-null values, one per line, then a blank line, then the
    /// dictionary as XML. Load reads the names up to that blank line and hands them to the
    /// serializer as known types.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                    applicationSettings = new IsolatedStorageSettings(Load());
                return applicationSettings;
            }
        }

        /// <summary>Forgets the values in memory, as a new start of the app does; the next use reads the saved file.</summary>
        public static void Reset()
        {
            applicationSettings = null;
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public int Count { get { return values.Count; } }
        public ICollection<string> Keys { get { return values.Keys; } }

        public void Add(string key, object value) { values.Add(key, value); }
        public bool Contains(string key) { return values.ContainsKey(key); }
        public bool Remove(string key) { return values.Remove(key); }
        public void Clear() { values.Clear(); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            List<Type> types = values.Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(FileName))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (Type type in types)
                    writer.WriteLine(type.AssemblyQualifiedName);
                writer.WriteLine();
                writer.Flush();
                using (XmlWriter xml = XmlWriter.Create(writer))
                    new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(xml, values);
            }
        }

        private static Dictionary<string, object> Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return new Dictionary<string, object>();
                using (Stream stream = store.OpenFile(FileName, FileMode.Open))
                using (StreamReader reader = new StreamReader(stream))
                {
                    List<Type> types = new List<Type>();
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        types.Add(Type.GetType(line, true));
                    using (XmlReader xml = XmlReader.Create(reader))
                        return (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types).ReadObject(xml);
                }
            }
        }
    }
}
