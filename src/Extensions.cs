using System;
using System.Text.RegularExpressions;

namespace bralafen
{
    internal static class Extensions
    {
        /// <summary>
        /// Hides a secret for the log, keeping only its length.
        /// </summary>
        public static string Masked(this string value)
        {
            return new string('*', value.Length);
        }

        /// <summary>
        /// The CN value of a distinguished name: "CN=Foo CA, O=Bar" gives "Foo CA". Null when it
        /// has no CN.
        /// </summary>
        public static string? CN(this string distinguishedName)
        {
            var match = Regex.Match(distinguishedName, @"(?:^|[,;])\s*CN=(""(?:[^""]|"""")*""|[^,;]*)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return null;
            }
            var value = match.Groups[1].Value.Trim();
            return value.StartsWith("\"") ? value.Substring(1, value.Length - 2).Replace("\"\"", "\"") : value;
        }

        /// <summary>
        /// The exception at the end of the InnerException chain.
        /// </summary>
        public static Exception GetInnermostException(this Exception exception)
        {
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }
    }
}
