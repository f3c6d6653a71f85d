/*
 * Carries the description and raw HTML content of an error response as a plain object. It raises
 * no change notifications, so bindings read the values once.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace bralafen.Data
{
    internal class HtmlResponseErrorViewModel
    {
        public string Description { get; set; } = string.Empty;
        public string HtmlContent { get; set; } = string.Empty;

        public HtmlResponseErrorViewModel(string description, string htmlContent)
        {
            this.Description = description;
            this.HtmlContent = htmlContent;
        }
    }
}
