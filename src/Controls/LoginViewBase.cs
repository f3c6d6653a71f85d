using System;
using System.Windows;
using System.Windows.Controls;
using bralafen.Data;
using bralafen.Logs;
using bralafen.Net;
using bralafen.Public;

namespace bralafen.Controls
{
    /// <summary>
    /// What the password view and the SAML view share: the view model, the main window, the
    /// session of the mounted drive, the settings dialog and the announcement.
    /// </summary>
    public abstract class LoginViewBase : UserControl
    {
        protected MainViewModel ViewModel => DataContext as MainViewModel;

        /// <summary>
        /// The application's main window. A view is not inside it yet when its DataContextChanged
        /// runs, so Window.GetWindow would give null there.
        /// </summary>
        protected MainWindow MainWindow => (MainWindow)Application.Current.MainWindow;

        public string ArrayId { get; protected set; }
        public string JsessionId { get; protected set; }

        /// <summary>ログインしたユーザーIDを取得する</summary>
        public abstract string GetUserId();

        /// <summary>ログインする。SAML のビューはページからログインする。</summary>
        public virtual void Login()
        {
            D.WriteLine($"{GetType().Name}#Login()");
        }

        /// <summary>
        /// 設定画面を表示する。OK なら設定を保存し、UseSaml に合うビューがウィンドウに表示される。
        /// </summary>
        protected void ShowSettingWindow(SettingData data, bool useCertificate, bool isLoggedIn)
        {
            D.WriteLine($"LoginViewBase#ShowSettingWindow(data={data}, useCertificate={useCertificate}, isLoggedIn={isLoggedIn})");
            var window = new SettingWindow(data.Clone(), useCertificate, isLoggedIn)
            {
                Owner = MainWindow
            };
            if (window.ShowDialog() == true)
            {
                ViewModel.Setting = window.Result;
                API.ResetUrl(ViewModel.Setting.SiteUrl);
                MainWindow.SavePreference();
                MainWindow.ResetViews();
            }
        }

        /// <summary>未読のお知らせがあれば表示する</summary>
        protected void ShowAnnouncementIf()
        {
            YassfsDll.GetAnnouncement(false, out string message, out long modified);
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            var window = new AnnouncementWindow(message, DateTimeOffset.FromUnixTimeSeconds(modified).LocalDateTime)
            {
                Owner = MainWindow
            };
            window.ShowDialog();
            if (window.ShouldMark)
            {
                YassfsDll.MarkReadCurrentAnnouncement();
            }
        }
    }
}
