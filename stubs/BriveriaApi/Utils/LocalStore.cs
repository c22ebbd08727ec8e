// Stand-in for the maker's web services: the one small local store that every stand-in answers from. Each
// collection is a JSON file in one folder: the environment variable BRIVERIA_STUB_STORE names it, else the folder
// "BriveriaStubStore" under the user's local data folder. The product list ("products") starts from the data file
// Data/products.json shipped with this library.
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Utils
{
    public static class LocalStore
    {
        public const string FolderVariable = "BRIVERIA_STUB_STORE";

        private static readonly object s_Lock = new object();

        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BriveriaStubStore");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string PathOf(string name)
        {
            return Path.Combine(Folder, name + ".json");
        }

        /// <summary>Reads a collection; a collection never written is an empty object (the product list: the shipped one).</summary>
        public static JObject Load(string name)
        {
            lock (s_Lock)
            {
                string path = PathOf(name);
                if (File.Exists(path))
                {
                    return JObject.Parse(File.ReadAllText(path));
                }
                if (name == "products")
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BriveriaApi.Data.products.json"))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return JObject.Parse(reader.ReadToEnd());
                    }
                }
                return new JObject();
            }
        }

        /// <summary>Reads a data file shipped with this library (Data/&lt;name&gt;.json), as it was shipped.</summary>
        public static JObject ReadShipped(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BriveriaApi.Data." + name + ".json"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        public static void Save(string name, JObject data)
        {
            lock (s_Lock)
            {
                File.WriteAllText(PathOf(name), data.ToString());
            }
        }

        /// <summary>Loads a collection, lets the caller change it and writes it back, under one lock.</summary>
        public static T Update<T>(string name, Func<JObject, T> change)
        {
            lock (s_Lock)
            {
                JObject data = Load(name);
                T result = change(data);
                Save(name, data);
                return result;
            }
        }
    }
}
