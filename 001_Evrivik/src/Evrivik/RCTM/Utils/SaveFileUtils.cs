/*
 * Converts save-file text to gzip-compressed Base64 and back, and splits long strings into
 * numbered dictionary entries. Decompression returns its input unchanged when decoding fails, so
 * uncompressed text passes through. AddPackagesToDictionary chunks the text with SplitByLength and
 * can prefix the chunk count to the first chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zlib;

namespace Evrivik.RCTM.Utils
{
    public class SaveFileUtils
    {
        public static readonly int MAX_NUM_PACKAGES_SUPPORTED = 10;
        /// <summary>
        /// Read buffer shared by every call to DecompressSaveFileString.
        /// </summary>
        private static byte[] buffer = new byte[4096];

        public static string CompressSaveFileString(string input)
        {
            byte[] compressed = Encoding.UTF8.GetBytes(input.Trim());
        
            using (MemoryStream mso = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(mso, CompressionMode.Compress,
                    CompressionLevel.BestCompression))
                {
                    gzip.Write(compressed, 0, compressed.Length);
                }
                // Read only after the using block has disposed the gzip stream, so the compressed
                // output is complete.
                compressed = mso.ToArray();
                return Convert.ToBase64String(compressed);
            }
        }

        public static string DecompressSaveFileString(string input)
        {
            try
            {
                byte[] compressed = Convert.FromBase64String(input.Trim());
                MemoryStream ms = new MemoryStream(compressed);


                using (var gs = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (var mso = new MemoryStream())
                    {
                        int count;

                        // Copies decompressed bytes in chunks of at most 4096 until Read returns
                        // zero.
                        while ((count = gs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            mso.Write(buffer, 0, count);
                        }

                        mso.Seek(0, SeekOrigin.Begin);
                        var sr = new StreamReader(mso);
                        var str = sr.ReadToEnd();
                        return str;
                    }
                }
            }
            catch (Exception)
            {
                // Invalid Base64 or non-gzip data ends up here, so plain text comes back
                // unchanged.
                return input;
            }
        }

        public static bool IsStringCompressed(string input)
        {
            try
            {
                byte[] compressed = Convert.FromBase64String(input.Trim());
                // Only checks that the trimmed input decodes as non-empty Base64; the bytes are
                // not checked for gzip data.
                if (compressed != null && compressed.Length > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        public static List<string> SplitByLength(StringBuilder str, int maxPackageSize)
        {
            List<string> res = new List<string>();
            // A length of 10 with a size of 4 gives chunks starting at 0, 4 and 8, with lengths 4,
            // 4 and 2.
            for (int i = 0; i < str.Length; i += maxPackageSize)
            {
                res.Add(str.ToString(i, Math.Min(maxPackageSize, str.Length - i)));
            }

            return res;
        }

        public static int AddPackagesToDictionary(Dictionary<string, string> dictionary, StringBuilder key,
            StringBuilder str, int maxNumPackagesSupported,
            bool appendNumKeyIntoData, int maxPackageSize)
        {
            if (str.Length == 0)
            {
                return 0;
            }

            List<string> parts = SplitByLength(str, maxPackageSize);

            // When there are as many chunks as the limit or more, nothing is written, but the
            // count is still returned.
            if (parts.Count < maxNumPackagesSupported)
            {
                string basicKey = key.ToString();
                // put number of packages in the first string, so we know how to parse on re-entry
                if (appendNumKeyIntoData)
                {
                    // With three chunks, "abc" becomes "3abc".
                    parts[0] = parts.Count + parts[0];
                }

                for (int i = 0; i < parts.Count; ++i)
                {
                    // Keys are the key text followed by the chunk index, such as key0 and key1;
                    // existing entries are overwritten.
                    dictionary[basicKey + i] = parts[i];
                }
            }

            return parts.Count;
        }
    }
}
