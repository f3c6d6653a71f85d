/*
 * Pairs a byte count with a pointer to unmanaged memory holding those bytes.
 */
using System;

namespace bralafen.IO
{
    public struct CRYPT_INTEGER_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
}
