/*
 * Static conversions between byte arrays, JSON tokens, text encodings and a timestamp string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace SystemTrayApp
{
    public class Helper
    {
        public static byte[] ConvertUTF8ToEUCKR(byte[] utf8bytes)
        {
            string msguni = Encoding.UTF8.GetString(utf8bytes);
            // Re-encodes the decoded text with code page 51949; characters it cannot represent go
            // through the encoder's fallback.
            byte[] euckrbytearray = Encoding.GetEncoding(51949).GetBytes(msguni);
            return euckrbytearray;
        }

        public static string getCurrentDateTime()
        {
            DateTime t = DateTime.Now;
            return String.Format("{0:yyyy-MM-dd HH:mm:ss}", t);
        }

        public static byte[] ConvertJSBufToBytes(Dictionary<string, byte> jsBuf)
        {
            // Bytes follow the dictionary's enumeration order; the keys are neither parsed nor
            // sorted.
            byte[] bytes = new byte[jsBuf.Values.Count];
            jsBuf.Values.CopyTo(bytes, 0);
            return bytes;
        }
        public static JObject[] ConvertStringCmdToJson(JToken cmd)
        {
            return cmd.ToObject<JObject[]>();
        }

        public static byte[] ConvertStringCmdToBytes(JToken cmd) {
            if (cmd == null)
            {
                // A null command yields 1024 zero bytes rather than an empty array.
                return new byte[1024];
            }
            int[] intBytes = cmd.ToObject<int[]>();
            byte[] bytes = new byte[intBytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                // The cast keeps only the low 8 bits, e.g. 300 becomes 44 and -1 becomes 255.
                bytes[i] = (byte)intBytes[i];
            }
            return bytes;
        }
    }
}
