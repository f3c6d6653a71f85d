/*
 * Writes the settings file line by line in UTF-8, replacing any existing file. It is meant for a
 * using block so that Dispose flushes and closes it. Values go out as key=value lines that
 * IniFileReader reads back. The certificate issuer is encoded by crypt32 into X.500 name bytes,
 * and the serial number hex string is byte-reversed and parsed. Both are written in the escaped
 * @ByteArray(...) form that IniFileReader decodes.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace bralafen.IO
{
    internal class IniFileWriter : IDisposable
    {
        #region NativeMethods
        private class NativeMethods
        {
            /// <summary>
            /// SetLastError lets Marshal.GetLastWin32Error report the failure code after a zero
            /// return.
            /// </summary>
            [DllImport("crypt32.dll", EntryPoint = "CertStrToNameW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int CertStrToName(
               [In] uint certEncodingType,
               [In] string x500,
               [In] uint strType,
               [In][Optional] IntPtr reserved,
               [Out] Byte[] encoded,
               [In, Out] ref uint encodedLen,
               [Out, Optional] StringBuilder error);
        }
        #endregion
        private StreamWriter? Writer { get; set; }

        public IniFileWriter(string path)
        {
            // The false argument truncates an existing file, so every save rewrites all settings.
            this.Writer = new StreamWriter(path, false, Encoding.UTF8);
        }

        public void WriteSection(string section)
        {
            // After Dispose the writer is null, and every write silently does nothing.
            this.Writer?.WriteLine("[" + section + "]");
        }

        public void WriteString(string key, string? value)
        {
            // A null value writes "key=" with nothing after it, which IniFileReader reads back as
            // an empty string.
            this.Writer?.WriteLine(key + "=" + value);
        }

        public void WriteInt(string key, int value)
        {
            this.WriteString(key, value.ToString());
        }

        public void WriteBool(string key, bool value)
        {
            this.WriteString(key, value ? "true" : "false");
        }

        public void WriteCertIssuer(string? certIssuer)
        {
            if (string.IsNullOrEmpty(certIssuer))
            {
                return;
            }
            // Encodes into a 1024-byte buffer. On success the API sets beforeEncodedLen to the
            // number of bytes actually produced, and only that prefix is kept.
            var beforeEncoded = new byte[1024];
            var beforeEncodedLen = (uint)beforeEncoded.Length;
            var error = new StringBuilder();
            int res = NativeMethods.CertStrToName(
                 1, // X509_ASN_ENCODING=1,
                 certIssuer,
                 3, // CERT_X500_NAME_STR=3 / 下記の値を足し合わせていく
                 // => 256 CERT_NAME_STR_SEMICOLON_FLAG
                 // => 16384 CERT_NAME_STR_REVERSE_FLAG
                 // => 524288 CERT_NAME_STR_CRLF_FLAG
                 IntPtr.Zero,
                 beforeEncoded,
                 ref beforeEncodedLen,
                 error);
            // A zero result means the name could not be encoded, and the exception carries the
            // Win32 error code.
            if (res == 0)
            {
                int errCode = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("発行者名の変換に失敗しました。[{0}]", errCode));
            }
            var encoded = new byte[beforeEncodedLen];
            Array.Copy(beforeEncoded, encoded, beforeEncodedLen);

            this.WriteByteArray(IniFileKeys.CertIssuer, encoded);
        }

        public void WriteCertSerialNumber(string? serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            // "AB01" is reversed to "01AB" and parsed to {0x01, 0xAB}, the inverse of
            // IniFileReader.ReadCertSerialNumber.
            this.WriteByteArray(IniFileKeys.CertSerialNumber, ToByteArraySN(this.ReverseForSN(serialNumber)));
        }

        private byte[]? ToByteArraySN(string? s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            var cb = s.Length / 2;
            var bytes = new byte[cb];
            for (var i = 0; i < cb; i++)
            {
                bytes[i] = Byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            return bytes;
        }

        private void WriteByteArray(string key, byte[]? bytes)
        {
            // Null or empty input writes no line at all, so the key is absent and the reader
            // returns null for it.
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            var s = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Control characters, including 0x7F to 0x9F, become two-digit \x escapes; every
                // other byte is written as the character with the same code.
                if (Char.IsControl((char)b))
                {
                    s.Append(string.Format("\\x{0:X2}", b));
                }
                else
                {
                    s.Append((char)b);
                }
            }
            this.WriteString(key, string.Format("@ByteArray({0})", s));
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
                sb.Append(s.Substring((len - i - 1) * 2, 2));
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            Writer?.Dispose();
            Writer = null;
        }
    }
}
