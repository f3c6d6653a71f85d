/*
 * Maps raw proxy type numbers to ProxyType and gives each type a display name. HasValue accepts
 * exactly 0, 4, 5 and 6, the same numbers that ToProxyType maps to HTTP, SOCKS4, SOCKS5 and
 * SOCKS4A. Any other number also maps to HTTP, so HasValue is what tells an unknown number apart
 * from a real HTTP setting.
 */
using System.Collections.Generic;

namespace bralafen.Public
{
	/// <summary>プロキシ種別の列挙に対する拡張 &amp; ユーティリティ</summary>
	public static class ProxyTypeExtend
    {
		/// <summary>任意の値が該当する種別を持っているか</summary>
		/// <param name="proxyTypeValue">判定したい int</param>
		/// <returns>該当する種別を持っているかどうか</returns>
		public static bool HasValue(int proxyTypeValue)
        {
            switch (proxyTypeValue)
            {
                case 0:
                case 4:
                case 5:
                case 6:
					return true;
                default:
					return false;
            }
        }

		/// <summary>任意の値を該当する種別にして返す</summary>
		/// <param name="proxyTypeValue">変換したい int</param>
		/// <returns>種別</returns>
		public static ProxyType ToProxyType(int proxyTypeValue)
        {
            switch (proxyTypeValue)
            {
                case 0:
                    return ProxyType.HTTP;
                case 4:
                    return ProxyType.SOCKS4;
                case 5:
                    return ProxyType.SOCKS5;
                case 6:
                    return ProxyType.SOCKS4A;
                default:
                    return ProxyType.HTTP;
            }
        }

		/// <summary>取り得る種別の一覧を得る</summary>
		/// <returns>種別一覧</returns>
		public static List<ProxyType> GetAll()
        {
            // Listed in the same order as the numbers 0, 4, 5 and 6 map to them in ToProxyType.
            return new List<ProxyType>
            {
                ProxyType.HTTP, ProxyType.SOCKS4, ProxyType.SOCKS5, ProxyType.SOCKS4A
            };
        }

		/// <summary>種別の表示用の名前を得る</summary>
		/// <param name="proxyType">種別</param>
		/// <returns>表示用の名前</returns>
		public static string ToName(this ProxyType proxyType)
        {
            switch (proxyType)
            {
                case ProxyType.HTTP:
                    return "HTTP";
                case ProxyType.SOCKS4:
                    return "SOCKS4";
                case ProxyType.SOCKS5:
                    return "SOCKS5";
                case ProxyType.SOCKS4A:
                    return "SOCKS4A";
                // Reached only for a value outside the four named types, such as an arbitrary int
                // cast to ProxyType; the caller then gets null instead of a name.
                default:
                    return null;
            }
        }
    }

}
