/*
 * Reads a flat key=value settings file into memory once and answers typed lookups from those
 * lines. Section headers are kept as lines but never match a lookup, so keys are found regardless
 * of section. Besides strings, ints and booleans, it decodes encrypted passwords and two
 * certificate fields stored in an @ByteArray(...) form. The issuer bytes become an X.500 name
 * through crypt32, and the serial number bytes become a hex string with the byte order reversed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace bralafen.IO
{
    internal class IniFileReader
    {
        private string[] Lines { get; set; }

        /// <summary>
        /// Reads UTF-8 and drops empty lines. The file must exist.
        /// </summary>
        public IniFileReader(string path)
        {
            using (var sr = new StreamReader(path, Encoding.UTF8))
            {
                var lines = new List<string>();
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        lines.Add(line);
                    }
                }

                this.Lines = lines.ToArray();
            }
        }

        public string ReadString(string key, string defaultValue = "")
        {
            var exp = key + "=";
            // The first line starting with "key=" wins, and later duplicates are ignored. A line
            // "key=" with nothing after it yields an empty string, not the default.
            var line = this.Lines.Where(kv => kv.StartsWith(exp)).FirstOrDefault();
            return string.IsNullOrEmpty(line) ? defaultValue : line.Substring(exp.Length);
        }

        public int ReadInt(string key, int defaultValue = 0)
        {
            // Missing or non-numeric values, such as "abc" or an empty string, give the default.
            return int.TryParse(this.ReadString(key), out int value) ? value : defaultValue;
        }

        public bool ReadBool(string key)
        {
            // Case-insensitive, so "True" and "TRUE" count; anything else, including a missing
            // key, is false.
            return this.ReadString(key).ToLower() == "true";
        }

        public string? ReadPassword(string key)
        {
            // The null default means a missing key hands null to Decrypt rather than an empty
            // string.
            return Public.Encryption.Decrypt(this.ReadString(key, null));
        }

        public string? ReadCertIssuer()
        {
            var data = this.ReadByteArray(IniFileKeys.CertIssuer);
            if (data == null)
            {
                return null;
            }

            // Copies the bytes to unmanaged memory and wraps them in a CRYPT_INTEGER_BLOB, the
            // pointer-and-length structure CertNameToStr expects. Both blocks are freed after the
            // call.
            var blob = new CRYPT_INTEGER_BLOB() { cbData = (uint)data.Length };
            var size = Marshal.SizeOf(typeof(byte)) * data.Length;
            var pData = Marshal.AllocCoTaskMem(size);
            Marshal.Copy(data, 0, pData, size);
            blob.pbData = pData;

            var pBlob = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CRYPT_INTEGER_BLOB)));
            Marshal.StructureToPtr(blob, pBlob, false);

            var name = new StringBuilder(256);
            NativeMethods.CertNameToStr(
                1, // X509_ASN_ENCODING=1,
                pBlob, // _In_ DATA_BLOB *pName,
                3, // CERT_X500_NAME_STR=3 / 下記の値を足し合わせていく
                // => 256 CERT_NAME_STR_SEMICOLON_FLAG
                // => 16384 CERT_NAME_STR_REVERSE_FLAG
                // => 524288 CERT_NAME_STR_CRLF_FLAG
                name, // _Out_writes_(csz) LPTSTR psz,
                Convert.ToUInt32(name.Capacity)); // _In_range_(>, 0) DWORD csz
            Marshal.FreeCoTaskMem(pBlob);
            Marshal.FreeCoTaskMem(pData);

            return name.ToString();
        }
        public string? ReadCertSerialNumber()
        {
            var data = this.ReadByteArray(IniFileKeys.CertSerialNumber);
            // Bytes {0x01, 0xAB} become "01AB" and then "AB01"; a missing or empty value yields
            // null.
            return this.ReverseForSN(this.FromByteArraySN(data));
        }

        private string PaddingForEscapeHex(string str)
        {
            bool IsHex(char e)
            {
                return ('0' <= e) && (e <= '9') ||
                    ('a' <= e) && (e <= 'f') ||
                    ('A' <= e) && (e <= 'F');
            }
            var sb = new StringBuilder();
            var len = str.Length;
            for (var i = 0; i < len; i++)
            {
                // Regex.Unescape needs exactly two hex digits after \x, so a single digit is
                // padded: "a\x5z" becomes "a\x05z", and a trailing "\x5" becomes "\x05". Two-digit
                // escapes pass through unchanged.
                if (str[i] == '\\' && i + 3 <= len && str[i + 1] == 'x' && IsHex(str[i + 2]))
                {
                    if (i + 3 == len || !IsHex(str[i + 3]))
                    {
                        sb.Append("\\x0").Append(str[i + 2]);
                        i += 2;
                        continue;
                    }
                }
                sb.Append(str[i]);
            }
            return sb.ToString();
        }
        private byte[]? ReadByteArray(string key)
        {
            var s = this.ReadString(key);
            // "@ByteArray()" is twelve characters, so a value of twelve or fewer characters has no
            // payload and returns null.
            if (s == null || s.Length <= 12)
            {
                return null;
            }

            if (s.StartsWith("\""))
            {
                s = s.Substring(1);
            }
            if (s.EndsWith("\""))
            {
                s = s.Substring(0, s.Length - 1);
            }
            if (!s.StartsWith("@ByteArray(") || !s.EndsWith(")"))
            {
                return null;
            }

            // Index 11 is just past "@ByteArray(", and end is the last index before the closing
            // parenthesis, so the substring is exactly the payload.
            var start = 11;
            var end = s.Length - 2;
            var src = Regex.Unescape(PaddingForEscapeHex(s.Substring(start, end - start + 1)));
            // Each unescaped character is narrowed to its low byte, so characters 0 to 255 map
            // back to the byte values they stand for.
            return src.Select(c => ((byte)c)).ToArray();
        }

        private string? FromByteArraySN(byte[]? bytes)
        {
            if (bytes == null)
            {
                return null;
            }
            var s = new StringBuilder();
            foreach (byte b in bytes)
            {
                s.Append(string.Format("{0:X2}", b));
            }
            return s.ToString();
        }

        private string? ReverseForSN(string? s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            var len = s.Length / 2;
            var sb = new StringBuilder();
            for (var i = 0; i < len; i++)
            {
                // Walks the hex pairs from last to first. An odd trailing digit is dropped, so
                // "ABC" gives "AB".
                sb.Append(s.Substring((len - i - 1) * 2, 2));
            }
            return sb.ToString();
        }
        #region NativeMethods
        private class NativeMethods
        {
            [DllImport("crypt32.dll", EntryPoint = "CertNameToStrW", CharSet = CharSet.Unicode)]
            public static extern uint CertNameToStr(
                uint dwCertEncodingType, // _In_ DWORD dwCertEncodingType,
                IntPtr pName, // _In_ DATA_BLOB *pName,
                uint dwStrType, // _In_ DWORD dwStrType,
                StringBuilder psz, // _Out_writes_(csz) LPTSTR psz,
                uint csz); // _In_range_(>, 0) DWORD csz
        }
        #endregion
    }
}
