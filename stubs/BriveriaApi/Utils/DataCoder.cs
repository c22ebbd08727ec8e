// Stand-in for the maker's web-API library (BriveriaApi): the coder of the plug-in's per-account cache files.
// The format: the UTF-8 bytes (or the raw bytes) XOR-ed with the UTF-8 bytes of the key (the account id), then
// Base64 for file contents, or lower-case hex for file and folder names (Base64 may hold '/').
using System;
using System.Text;

namespace BriveriaApi.Utils
{
    public static class DataCoder
    {
        /// <summary>Codes a text; base64 false gives a hex form usable as a file name.</summary>
        public static string Coder(string data, string key, bool base64)
        {
            return Coder(Encoding.UTF8.GetBytes(data), key, base64);
        }

        public static string Coder(byte[] data, string key, bool base64)
        {
            byte[] coded = Xor(data, key);
            if (base64)
            {
                return Convert.ToBase64String(coded);
            }
            StringBuilder hex = new StringBuilder(coded.Length * 2);
            foreach (byte b in coded)
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }

        /// <summary>Reads back a text written by Coder(..., true).</summary>
        public static string Decoder(string data, string key)
        {
            return Encoding.UTF8.GetString(DecoderArray(data, key));
        }

        /// <summary>Reads back the bytes written by Coder(..., true).</summary>
        public static byte[] DecoderArray(string data, string key)
        {
            return Xor(Convert.FromBase64String(data), key);
        }

        private static byte[] Xor(byte[] data, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? string.Empty);
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = keyBytes.Length == 0 ? data[i] : (byte)(data[i] ^ keyBytes[i % keyBytes.Length]);
            }
            return result;
        }
    }
}
