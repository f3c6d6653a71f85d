/*
 * Shows a modal confirmation dialog whose OK and Cancel captions are supplied by the caller.
 * ShowConfirm fills in the texts and turns ShowDialog's result into OK or Cancel.
 */
using System.Windows;
using bralafen.Logs;

namespace bralafen.Controls
{
    /// <summary>
    /// ボタンの文言を指定できる確認ダイアログ
    /// </summary>
    public partial class ButtonTextCustomizableMessageBox : Window
    {
        private ButtonTextCustomizableMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>確認ダイアログを表示する</summary>
        /// <returns>OK ボタンなら MessageBoxResult.OK、それ以外は MessageBoxResult.Cancel</returns>
        public static MessageBoxResult ShowConfirm(string message, string title, string okText, string cancelText)
        {
            var box = new ButtonTextCustomizableMessageBox() { Title = title };
            box.MessageTextBlock.Text = message;
            box.OkButton.Content = okText;
            box.CancelButton.Content = cancelText;
            // Only OnClickOkButton sets DialogResult to true, so any other way of closing the
            // dialog gives Cancel.
            return box.ShowDialog() == true ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            D.WriteLine("ButtonTextCustomizableMessageBox#OnClickOkButton()");
            // Setting DialogResult on a window opened with ShowDialog closes it.
            DialogResult = true;
        }
    }
}
