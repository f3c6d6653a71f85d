using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using bralafen.Data;
using bralafen.IO;
using bralafen.Logs;
using bralafen.Public;

namespace bralafen.Controls
{
    /// <summary>
    /// The login window. It holds the password view and the SAML view; the one that matches
    /// Setting.UseSaml puts itself in ChildContent when it is handed the view model.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly LoginView loginView;
        private SamlLoginView samlLoginView;

        /// <summary>ログアウトした時に発生するイベント</summary>
        public event EventHandler LoggedOut;

        private MainViewModel ViewModel => (MainViewModel)DataContext;

        /// <summary>表示中のビュー</summary>
        public object ChildContent
        {
            get => ChildContentControl.Content;
            set => ChildContentControl.Content = value;
        }

        private LoginViewBase ShownView => (LoginViewBase)ChildContent;

        public MainWindow(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            loginView = new LoginView();
            ResetViews();
        }

        /// <summary>
        /// Hands the view model to both views again, so that the one matching Setting.UseSaml
        /// takes the window.
        /// </summary>
        public void ResetViews()
        {
            // SamlLoginView disposes its WebView when unloaded, so one that has left the window
            // can't be shown again.
            if (samlLoginView?.IsLoaded != true)
            {
                samlLoginView = new SamlLoginView();
            }
            foreach (LoginViewBase view in new LoginViewBase[] { loginView, samlLoginView })
            {
                view.DataContext = null;
                view.DataContext = ViewModel;
            }
        }

        public void SetMinSize(double width, double height)
        {
            MinWidth = width;
            MinHeight = height;
        }

        /// <summary>ログイン画面を表示する</summary>
        public void ShowLoginView()
        {
            D.WriteLine("MainWindow#ShowLoginView()");
            Show();
            Activate();
        }

        /// <summary>マウントしたドライブをエクスプローラーで開く</summary>
        public void OpenDrive()
        {
            D.WriteLine($"MainWindow#OpenDrive(drive={ViewModel.Setting.Drive})");
            Process.Start("explorer.exe", ViewModel.Setting.Drive);
        }

        /// <summary>設定を user_settings.ini とレジストリに保存する</summary>
        public void SavePreference()
        {
            var vm = ViewModel;
            var s = vm.Setting;
            UserSettingIO.Save(new UserSetting()
            {
                CorpId = vm.CorporateId,
                UserId = vm.UserId,
                Password = vm.Password,
                MountPoint = s.Drive,
                UseProxy = s.UseProxy,
                ProxyHost = s.ProxyHost,
                ProxyPort = s.ProxyPort,
                ProxyTypeValue = s.ProxyTypeValue,
                ProxyUserName = s.ProxyUserName,
                ProxyPassword = s.ProxyPassword,
                ProxyExcludedHost = s.ProxyExcludedHost,
                OutputLog = s.IsOutputLog,
                AutoClearCache = s.IsAutoClearCache,
                SavePassword = s.IsSavePassword,
                AutoLogin = s.IsAutoLogin,
                SamlEnabled = s.UseSaml,
                SamlCorpId = s.SamlCorporateId,
                UseSubSite = !s.UseMainSite,
                SiteDomain = s.SiteDomain,
                UseCert = vm.UseCertificate,
                CertIssuer = vm.CertIssuer,
                CertSerialNumber = vm.CertSerialNumber,
            });
            // RegistrySettingIO.Save throws on a null value.
            RegistrySettingIO.Save(new RegistrySetting()
            {
                BaseUrl = s.SiteUrl,
                Language = Yassfs.Language ?? "",
                CorpId = (s.UseSaml ? s.SamlCorporateId : vm.CorporateId) ?? "",
                UserId = ShownView.GetUserId() ?? "",
                MountPoint = s.Drive ?? "",
                ArrayId = ShownView.ArrayId ?? "",
                JsessionId = ShownView.JsessionId ?? "",
            });
        }

        /// <summary>ログアウトする</summary>
        public async Task Logout()
        {
            D.WriteLine("MainWindow#Logout()");
            if (ViewModel.Setting.UseSaml)
            {
                // Before LoggedOut, which clears the values that the script sends.
                await samlLoginView.CallJsSamlLogout();
            }
            YassfsDll.Unmount();
            ViewModel.IsLoggedIn = false;
            LoggedOut?.Invoke(this, EventArgs.Empty);
            RegistrySettingIO.RemoveAll();
            ShowLoginView();
        }
    }
}
