// Stand-in for the phone's IsolatedStorageSettings: one dictionary per app, kept in memory as the same
// objects, written by Save() with DataContractSerializer to "__ApplicationSettings" in the app's isolated
// store and read back at first use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Only the indexer, Contains, TryGetValue and Save are offered, whereas the phone's class is a
    /// full dictionary with Add, Remove, Clear, Keys, Values and Count.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static readonly object Gate = new object();
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values;

        IsolatedStorageSettings(Dictionary<string, object> values) { this.values = values; }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { lock (Gate) return applicationSettings ?? (applicationSettings = new IsolatedStorageSettings(Read())); }
        }

        /// <summary>Forgets the values in memory, as when the app starts again.</summary>
        internal static void Restart() { lock (Gate) applicationSettings = null; }

        public object this[string key]
        {
            get { lock (Gate) return values[key]; }
            set { lock (Gate) values[key] = value; }
        }

        public bool Contains(string key) { lock (Gate) return values.ContainsKey(key); }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (Gate)
            {
                object found;
                bool ok = values.TryGetValue(key, out found) && found is T;
                value = ok ? (T)found : default(T);
                return ok;
            }
        }

        public void Save()
        {
            lock (Gate)
            {
                var types = values.Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var writer = XmlWriter.Create(store.CreateFile(FileName), new XmlWriterSettings { CloseOutput = true }))
                {
                    writer.WriteStartElement("Settings");
                    writer.WriteAttributeString("types", string.Join("|", types.Select(t => t.AssemblyQualifiedName)));
                    new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(writer, values);
                    writer.WriteEndElement();
                }
            }
        }

        static Dictionary<string, object> Read()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return new Dictionary<string, object>();
                using (var reader = XmlReader.Create(store.OpenFile(FileName, FileMode.Open), new XmlReaderSettings { CloseInput = true }))
                {
                    reader.MoveToContent();
                    var types = reader.GetAttribute("types").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(n => Type.GetType(n, true));
                    reader.ReadStartElement("Settings");
                    return (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types).ReadObject(reader);
                }
            }
        }
    }
}
