/*
 * Proxy kinds with fixed numeric values, which skip 1 to 3.
 */
namespace bralafen.Public
{
    public enum ProxyType
    {
        HTTP = 0,
        SOCKS4 = 4,
        SOCKS5 = 5,
        SOCKS4A = 6
    }
}
