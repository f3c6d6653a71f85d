/*
 * Starts the application by creating its directories and taking the language from the registry. It
 * then loads the stored user settings into the MainViewModel that the window and the tray handlers
 * share, points API at the configured site, and shows MainWindow. The tray menu's events are
 * routed to window methods, and failures from the drive and help actions are shown in an error box
 * through Run. OnExit unmounts the drive when logged in, then disposes API and the tray manager.
 */
using System;
using System.Diagnostics;
using System.Windows;
using bralafen.Controls;
using bralafen.Data;
using bralafen.Forms;
using bralafen.IO;
using bralafen.Logs;
using bralafen.Net;
using bralafen.Public;

namespace bralafen
{
    /// <summary>
    /// The start: loads the settings, shows the login window and puts the icon in the tray.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until OnStartup builds it, which is why OnExit reads it with a
        /// null-conditional.
        /// </summary>
        private MainViewModel viewModel;
        private MainWindow window;
        private NotifyIconManager notifyIconManager;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            D.WriteLine("App#OnStartup()");
            Paths.CreateDirectories();
            // A language stored in the registry wins; a null there keeps the current value, "ja"
            // by default.
            Yassfs.Language = RegistrySettingIO.Load().Language ?? Yassfs.Language;

            var setting = UserSettingIO.Load();
            // A null setting gives a MainViewModel with its own defaults instead of the mapped
            // stored values.
            viewModel = setting == null ? new MainViewModel() : ToViewModel(setting);
            // LoginViewBase.ShowSettingWindow calls ResetUrl again whenever the settings dialog is
            // confirmed.
            API.ResetUrl(viewModel.Setting.SiteUrl);

            window = new MainWindow(viewModel);
            window.IsVisibleChanged += OnIsVisibleChangedMainWindow;
            // For auto-login, the login waits until the window has rendered its content, because
            // the handler calls Login on the view shown in ChildContent.
            if (viewModel.Setting.IsAutoLogin)
            {
                window.ContentRendered += OnContentRenderedMainWindow;
            }
            window.Show();

            var icon = GetResourceStream(new Uri("pack://application:,,,/Resources/bralafen.ico")).Stream;
            notifyIconManager = new NotifyIconManager(this, icon) { MainWindow = window };
            notifyIconManager.ClickTrayIcon += (s, a) => window.ShowLoginView();
            notifyIconManager.RequestOpenLogin += (s, a) => window.ShowLoginView();
            // Run catches failures such as Process.Start throwing, so they appear as an error box
            // and do not escape the event handler.
            notifyIconManager.RequestOpenDrive += (s, a) => Run(window.OpenDrive);
            notifyIconManager.RequestHelp += (s, a) => Run(() => Process.Start(viewModel.Setting.SiteMainUrl + "v2/help"));
            // The box shows the application version and the DLL's version string on two lines,
            // under the TXT_VERSION title.
            notifyIconManager.RequestVersion += (s, a) => MessageBox.Show(
                $"{Yassfs.Version}\n{YassfsDll.GetVersionString()}", (string)FindResource("TXT_VERSION"));
            notifyIconManager.RequestLogout += OnRequestLogout;
            notifyIconManager.RequestShutdown += (s, a) => Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            D.WriteLine("App#OnExit()");
            // Uses == true because IsLoggedIn on a null viewModel is null, not false.
            if (viewModel?.IsLoggedIn == true)
            {
                YassfsDll.Unmount();
            }
            API.Dispose();
            notifyIconManager?.Dispose();
            base.OnExit(e);
        }

        private static MainViewModel ToViewModel(UserSetting setting)
        {
            // Mirrors MainWindow.SavePreference in reverse: the stored UseSubSite flag is inverted
            // into UseMainSite, and a missing password becomes "".
            return new MainViewModel()
            {
                CorporateId = setting.CorpId,
                UserId = setting.UserId,
                Password = setting.Password ?? "",
                UseCertificate = setting.UseCert,
                CertIssuer = setting.CertIssuer,
                CertSerialNumber = setting.CertSerialNumber,
                Setting = new SettingData()
                {
                    UseProxy = setting.UseProxy,
                    ProxyTypeValue = setting.ProxyTypeValue,
                    ProxyHost = setting.ProxyHost,
                    ProxyPort = setting.ProxyPort,
                    ProxyUserName = setting.ProxyUserName,
                    ProxyPassword = setting.ProxyPassword,
                    ProxyExcludedHost = setting.ProxyExcludedHost,
                    IsAutoClearCache = setting.AutoClearCache,
                    IsSavePassword = setting.SavePassword,
                    IsAutoLogin = setting.AutoLogin,
                    Drive = setting.MountPoint,
                    IsOutputLog = setting.OutputLog,
                    UseMainSite = !setting.UseSubSite,
                    SiteDomain = setting.SiteDomain,
                    UseSaml = setting.SamlEnabled,
                    SamlCorporateId = setting.SamlCorpId,
                },
            };
        }

        /// <summary>
        /// Shows any exception from the action in a message box owned by the main window instead of
        /// letting it leave the tray event handler.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                YassfsMessageBox.CreateInstance(window).ShowError(ex);
            }
        }

        /// <summary>自動ログイン: ビューが読み込まれてからログインする</summary>
        private void OnContentRenderedMainWindow(object sender, EventArgs e)
        {
            D.WriteLine("App#OnContentRenderedMainWindow() > auto login");
            // Unsubscribes first, so the auto-login runs once and not on later renders.
            window.ContentRendered -= OnContentRenderedMainWindow;
            ((LoginViewBase)window.ChildContent).Login();
        }

        /// <summary>ログイン後にウィンドウがタスクトレイに入った事を知らせる</summary>
        private void OnIsVisibleChangedMainWindow(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The tooltip appears only when the window is hidden while a session is mounted, not
            // when it is shown again or hidden after logout.
            if (!window.IsVisible && viewModel.IsLoggedIn)
            {
                notifyIconManager?.ShowTooltip((string)FindResource("TXT_TRAY_LOGGED_IN_MSG"));
            }
        }

        /// <summary>
        /// Exceptions thrown from an async void handler can't be caught by the tray code that
        /// raised the event, so they are caught and shown here.
        /// </summary>
        private async void OnRequestLogout(object sender, EventArgs e)
        {
            D.WriteLine("App#OnRequestLogout()");
            try
            {
                await window.Logout();
            }
            catch (Exception ex)
            {
                YassfsMessageBox.CreateInstance(window).ShowError(ex);
            }
        }
    }
}
