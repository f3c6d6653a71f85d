/*
 * Raised when a reply is an HTML page instead of JSON; the trimmed page text is kept in
 * HtmlContent.
 */
using System;

namespace bralafen.Net
{
    public class HtmlResponseException : Exception
    {
        public string HtmlContent { get; private set; }

		public HtmlResponseException(string message, string htmlContent) : base(message)
        {
			HtmlContent = htmlContent;
        }
	}
}
