/*
 * Takes an HtmlResponseException and binds its message and the raw HTML it carried to the window
 * through HtmlResponseErrorViewModel.
 */
using System.Windows;
using bralafen.Data;
using bralafen.Net;

namespace bralafen.Controls
{
    /// <summary>
    /// JSON の代わりに HTML が返された時に、説明と受け取ったページを表示する
    /// </summary>
    public partial class HtmlResponseErrorWindow : Window
    {
        public HtmlResponseErrorWindow(HtmlResponseException exception)
        {
            InitializeComponent();
            DataContext = new HtmlResponseErrorViewModel(exception.Message, exception.HtmlContent);
        }
    }
}
