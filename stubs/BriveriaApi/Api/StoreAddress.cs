// Stand-in for the maker's web-API library (BriveriaApi): the address at which the stand-in services hand out files
// of the local store (the product images). http://localhost/briveria-store/<path> names the file <path> of the store
// folder; this library answers such a request itself, in-process, from that file (WebRequest.RegisterPrefix), so
// nothing goes over the network. A file the store lacks starts as the one shipped with this library (Data/<path>).
using System;
using System.IO;
using System.Net;
using BriveriaApi.Utils;

namespace BriveriaApi.Api
{
    internal static class StoreAddress
    {
        public const string Prefix = "http://localhost/briveria-store/";

        static StoreAddress()
        {
            WebRequest.RegisterPrefix(Prefix, new StoreFileRequestCreator());
        }

        /// <summary>The address of a file of the store folder, given by its path in the folder (e.g. images/X.png).</summary>
        public static string Of(string relativePath)
        {
            return Prefix + relativePath;
        }

        private class StoreFileRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                string relativePath = Uri.UnescapeDataString(uri.AbsolutePath).Substring(new Uri(Prefix).AbsolutePath.Length);
                string path = Path.Combine(LocalStore.Folder, relativePath.Replace('/', Path.DirectorySeparatorChar));
                if (!File.Exists(path))
                {
                    using (Stream shipped = typeof(StoreAddress).Assembly.GetManifestResourceStream("BriveriaApi.Data." + relativePath.Replace('/', '.')))
                    {
                        if (shipped != null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            using (FileStream file = File.Create(path))
                            {
                                shipped.CopyTo(file);
                            }
                        }
                    }
                }
                return WebRequest.Create(new Uri(path));
            }
        }
    }
}
