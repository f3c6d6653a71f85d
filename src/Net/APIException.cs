/*
 * Carries the error object from a server reply so that callers can look up its message by code.
 */
using System;

namespace bralafen.Net
{
    /// <summary>API の呼び出しで何らかの失敗があった場合に発生する{正常系とは違う}例外</summary>
    internal class APIException : Exception
    {
        public ErrorCode ErrorCode { get; private set; }

        public APIException(ErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }
    }
}
