/*
 * Runs the one-time password step for a session that the mount left waiting. On load, it copies
 * the YassfsDll session's jsessionid and arrayid into API, so both the mail request and the
 * activation act on that session. A successful activation closes the dialog with DialogResult
 * true. A mismatch or an expired code shows an error, clears the input and keeps the dialog open.
 */
using System;
using System.Windows;
using bralafen.Data;
using bralafen.Logs;
using bralafen.Net;
using bralafen.Public;

namespace bralafen.Controls
{
    /// <summary>
    /// ワンタイムパスワード入力ダイアログ。マウントが -10003 を返した時に LoginView が開く。
    /// </summary>
    public partial class OneTimePasswordInputWindow : Window
    {
        /// <summary>
        /// One message box owned by this window serves every error and notice it shows.
        /// </summary>
        private readonly YassfsMessageBox messageBox;

        private OneTimePasswordInputViewModel ViewModel => (OneTimePasswordInputViewModel)DataContext;

        public OneTimePasswordInputWindow()
        {
            InitializeComponent();
            messageBox = YassfsMessageBox.CreateInstance(this);
            DataContext = new OneTimePasswordInputViewModel();
        }

        /// <summary>ワンタイムパスワードを待っているセッションを API に渡す</summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            D.WriteLine("OneTimePasswordInputWindow#OnLoaded()");
            // This must run before either button's API call; otherwise API would send another
            // session's identifiers or none.
            YassfsDll.GetSessionInfo(out string jsessionId, out string arrayId);
            API.SetSessionInfo(jsessionId, arrayId);
            Password1TextBox.Focus();
        }

        /// <summary>ワンタイムパスワードをメールで送る</summary>
        private async void OnClickSendMailButton(object sender, RoutedEventArgs e)
        {
            D.WriteLine("OneTimePasswordInputWindow#OnClickSendMailButton()");
            try
            {
                await API.SendOneTimePasswordMail();
                messageBox.ShowOkByResource("TXT_OTP_MAIL_SENT_MSG", "TXT_OTP_TITLE");
            }
            catch (Exception ex)
            {
                messageBox.ShowError(ex);
            }
        }

        /// <summary>入力されたワンタイムパスワードでセッションを有効にする</summary>
        private async void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            D.WriteLine("OneTimePasswordInputWindow#OnClickOkButton()");
            try
            {
                switch (await API.ActivateSessionWithOneTimePassword(ViewModel.Password))
                {
                    case API.ActivateResult.Success:
                        // Closing with true tells the caller that opened the dialog with
                        // ShowDialog that the session is now active.
                        DialogResult = true;
                        break;
                    case API.ActivateResult.Mismatch:
                        messageBox.ShowErrorByResource("TXT_OTP_MISMATCH_MSG");
                        // The input is cleared so the user types a fresh code; the window stays
                        // open for another try.
                        ViewModel.ClearPasswords();
                        break;
                    case API.ActivateResult.Expired:
                        messageBox.ShowErrorByResource("TXT_OTP_EXPIRED_MSG");
                        ViewModel.ClearPasswords();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Network and server failures are reported without closing the dialog, so the user
                // can retry or request a new mail.
                messageBox.ShowError(ex);
            }
        }
    }
}
