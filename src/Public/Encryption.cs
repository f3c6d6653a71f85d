/*
 * Turns strings into printable ciphertext and back, using native encryption in YassfsDll with a
 * fixed built-in key. Encrypt converts text to Shift_JIS bytes and encrypts them with a fresh
 * random 16-byte IV. It then percent-encodes the result so that every byte becomes printable
 * ASCII. Decrypt undoes the percent-encoding and decrypts without an IV argument. Both return null
 * for null or empty input and whenever the native call fails.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using static System.BitConverter;
using static System.Text.Encoding;

namespace bralafen.Public
{
    /// <summary>暗号化に関する処理</summary>
    public class Encryption
    {
        /// <summary>初期ベクトルのサイズ(バイト)</summary>
        const int IV_SIZE = 16;

        /// <summary>文字列とバイトの変換に使用するエンコーディング</summary>
        static readonly Encoding encoding = GetEncoding("Shift_JIS");

        /// <summary>暗号化に使用する共通鍵</summary>
        static readonly byte[] CRYPTO_KEY_BYTES = encoding.GetBytes("<CRYPTO_KEY_16B>");

        /// <summary>コンストラクタ</summary>
        private Encryption() {}

        /// <summary>文字列を暗号化する</summary>
        /// <param name="str">暗号化したい文字列</param>
        /// <returns>暗号化した文字列</returns>
        public static string Encrypt(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;

            // 初期ベクトルを生成
            YassfsDll.SetRandomBytes(out byte[] iv, IV_SIZE);
            
            // Characters outside Shift_JIS are replaced by the encoding's fallback here, so they
            // do not come back unchanged from Decrypt.
            byte[] srcBytes = StringToByteArray(str);
            // 暗号化
            if (YassfsDll.EncryptBytes(out byte[] dstBytes, srcBytes, CRYPTO_KEY_BYTES, iv) < 0 || dstBytes == null) return null;
            // バイトの特定の配列だけエスケープして文字列に変換
            return ByteArrayToString(ToPercentEncoding(dstBytes));
        }

        /// <summary>文字列を復号化する</summary>
        /// <param name="str">復号化したい文字列</param>
        /// <returns>復号化した文字列</returns>
        public static string Decrypt(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;

            // % を元の文字に戻してからバイトに変換
			byte[] srcBytes = FromPercentEncoding(StringToByteArray(str));
            // 復号化
            if (YassfsDll.DecryptBytes(out byte[] dstBytes, srcBytes, CRYPTO_KEY_BYTES) < 0 || dstBytes == null) return null;
            // バイトを文字列に変換
            return ByteArrayToString(dstBytes);
        }
        
        /// <summary>バイトを文字列に変換する</summary>
        /// <param name="bytes">変換したいバイト</param>
        /// <returns>変換した文字列</returns>
        static string ByteArrayToString(byte[] bytes) { return encoding.GetString(bytes); }

        /// <summary>文字列をバイトに変換する</summary>
        /// <param name="str">変換したい文字列</param>
        /// <returns>変換したバイト</returns>
        static byte[] StringToByteArray(string str) { return encoding.GetBytes(str); }

        /// <summary>Percent Encoding されたバイト列を変換する</summary>
        /// <param name="bytes">変換したいバイト列</param>
        /// <returns>Percent Encoding されていないバイト列</returns>
        private static byte[] FromPercentEncoding(byte[] bytes)
        {
            if (bytes == null) return null;

            // Decoded output is never longer than the input, since each %XX collapses to one byte.
            var result = new byte[bytes.Length];
            int outIndex = 0;

			int i = 0;
			int length = bytes.Length;
			// k grows by one per loop turn, and each turn writes exactly one output byte, so k
			// ends equal to outIndex.
			int k = 0;

			while (i < length)
			{
				byte c1 = bytes[i];

				// A percent sign is decoded only when two more bytes follow it; otherwise it is
				// copied as is.
				if (c1 == '%' && i + 2 < length)
				{
					char h1 = (char)bytes[++i];
					char h2 = (char)bytes[++i];

					// Hex digits of either case become their values, e.g. "%2f" gives (2 << 4) |
					// 15 = 0x2F.
					if (h1 >= '0' && h1 <= '9') h1 = (char)(h1 - '0');
					else if (h1 >= 'a' && h1 <= 'f') h1 = (char)(h1 - 'a' + 10);
					else if (h1 >= 'A' && h1 <= 'F') h1 = (char)(h1 - 'A' + 10);

					if (h2 >= '0' && h2 <= '9') h2 = (char)(h2 - '0');
					else if (h2 >= 'a' && h2 <= 'f') h2 = (char)(h2 - 'a' + 10);
					else if (h2 >= 'A' && h2 <= 'F') h2 = (char)(h2 - 'A' + 10);

					result[outIndex++] = (byte)((h1 << 4) | h2);
				}
				else
				{
					result[outIndex++] = c1;
				}

				i++;
				k++;
			}

			// Trims the unused tail, e.g. the 5 input bytes "a%2Fb" leave 3 output bytes: 'a',
			// 0x2F, 'b'.
			if (k != length) Array.Resize(ref result, k);
            

            return result;
        }

		/// <summary>Percent Encoding されたバイト列を作る</summary>
		/// <param name="bytes">Percent Encoding で変換するバイト列</param>
		/// <returns>Percentencoding されたバイト列</returns>
		private static byte[] ToPercentEncoding(byte[] bytes, byte[] exclude = null, byte[] include = null)
        {
            // Null and empty arrays count as holding nothing.
            bool contains(byte[] view, byte x) => (view != null && view.Length != 0 && view.Any(v => v == x));
            char toHexUpper(int value) => "0123456789ABCDEF".ElementAt(value & 15);

			if (bytes == null) return null;

			// Worst case, every byte becomes three (4 bytes reserve 12); the array is cut to the
			// written length afterwards.
			var result = new byte[bytes.Length * 3];
			var index = 0;

			foreach (var x in bytes)
			{
				// Kept literally: ASCII letters, digits, "-", ".", "_", "~" and any byte in
				// exclude. A byte in include is always escaped, and "%" is escaped even if
				// excluded, so decoding stays unambiguous.
				if (x != (byte)'%' &&
					(
						(x >= (byte)'a' && x <= (byte)'z') ||
						(x >= (byte)'A' && x <= (byte)'Z') ||
						(x >= (byte)'0' && x <= (byte)'9') ||
						x == '-' ||
						x == '.' ||
						x == '_' ||
						x == '~' ||
						contains(exclude, x)
					) &&
					!contains(include, x)
				)
				{
					result[index++] = x;
				}
				else
				{
					result[index++] = (byte)'%';
					// Upper-case hex for each nibble, e.g. byte 0xC8 gives "%C8".
					result[index++] = (byte)toHexUpper((x & 0xF0) >> 4);
					result[index++] = (byte)toHexUpper(x & 0x0F);
				}
			}
			Array.Resize(ref result, index);

			return result;
		}
	}
}
