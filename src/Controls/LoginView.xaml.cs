/*
 * Provides the login screen: it lists the current user's personal certificates, checks the entered
 * credentials, and mounts the network drive through the YassfsDll calls. OnLoaded builds the
 * certificate list and restores the password, and OnUnloaded disposes the certificates again.
 * Login runs StartMount (cache, proxy, client certificate, Init) and then Mount, with extra rounds
 * for certificate-derived IDs and one-time passwords. OnLoggedIn and OnLoginFailed then update
 * ViewModel and MainWindow. The library reports problems through OnErrorHandlerYassfs and
 * OnWarningHandlerYassfs, which move all UI work onto the dispatcher. SetEnabledLoginField keeps
 * the input controls consistent with the login state and the certificate mode.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using bralafen.Data;
using bralafen.Logs;
using bralafen.Net;
using bralafen.Public;

namespace bralafen.Controls
{
    /// <summary>
    /// LoginView.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginView : LoginViewBase
    {
        /// <summary>
        /// Created in OnLoaded, so every handler that reports an error depends on the view having
        /// been loaded first.
        /// </summary>
        private YassfsMessageBox messageBox;
        /// <summary>
        /// Keeps the delegate given to YassfsDll.Init referenced by this view while the library may
        /// call it; it is cleared on logout.
        /// </summary>
        private YassfsDll.ErrorHandler errorHandler;
        /// <summary>
        /// Store prefix set in OnLoaded, e.g. "CurrentUser\My\". CallYassfsInit appends the
        /// selected certificate's lower-case thumbprint to it.
        /// </summary>
        private string storePath;

        /// <summary>
        /// ユーザーIDを取得する
        /// </summary>
        /// <return>認証情報からユーザーIDを取得。認証情報が無い場合、空文字列を返却。</return>
        public override String GetUserId()
        {
            // In certificate mode this value is filled from the PKI info during Login, so it is
            // only meaningful after a login attempt.
            return ViewModel.UserId;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginView() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ロード処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Must run before anything below can report an error through messageBox.
            messageBox = YassfsMessageBox.CreateInstance(this);

            // Paired with the removal in OnUnloaded, so a view that is loaded again does not get a
            // second subscription.
            MainWindow.LoggedOut += OnLoggedOut;

            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                // OpenExistingOnly makes Open throw instead of creating the store, and that
                // exception leaves OnLoaded.
                store.Open(OpenFlags.OpenExistingOnly);

                // 保存先ディレクトリ
                this.storePath = string.Format(@"{0}\{1}\", store.Location, store.Name);

                // 証明書リスト作成（先頭には選択しない状態のダミーを入れておく）
                List<ClientCertificate> certList = new List<ClientCertificate>
                {
                    new ClientCertificate((String)this.FindResource("TXT_SELECT_CERT_MSG"))
                };
                // Store certificates start at list index 1, because index 0 is the placeholder
                // entry meaning "nothing selected".
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    D.WriteLine(String.Format("Cert SerialNumber={0}, Subject={1}, Issuer={2}, HasPrivateKey={3}",
                        cert.SerialNumber, cert.Subject, cert.Issuer, cert.HasPrivateKey));
                    certList.Add(new ClientCertificate(cert));
                }
                // Each ClientCertificate in this list owns an X509Certificate2 that OnUnloaded
                // disposes.
                ViewModel.Certificates = certList;

                // 選択Index設定（-1のとき0にする）
                int findIndex = certList.FindIndex(1,
                    c => (c.IssuerCN == ViewModel.CertIssuerCN)
                    && (c.SerialNumber == ViewModel.CertSerialNumber));
                // FindIndex starts at 1 so the placeholder can never match. If the saved issuer
                // and serial match the third store certificate, the index is 3; if nothing
                // matches, the index is 0, the placeholder.
                ViewModel.CertificateIndex = (findIndex == -1) ? 0 : findIndex;
                D.WriteLine(String.Format("Selected Index={0}", ViewModel.CertificateIndex));
            }

            // パスワード再設定
            UserPasswordBox.Password = ViewModel.Password;

            // ログインフィールドの有効関係を設定
            SetEnabledLoginField();
        }

        /// <summary>
        /// アンロード処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MainWindow.LoggedOut -= OnLoggedOut;
            // The ViewModel is read once into a local and null-checked, because the DataContext
            // may already be gone when the view unloads.
            MainViewModel model = ViewModel;
            if ((model != null) && (model.Certificates != null))
            {
                foreach (ClientCertificate cert in model.Certificates)
                {
                    // The placeholder entry may have no certificate, hence the null-conditional
                    // call.
                    cert.Certificate?.Dispose();
                }
                // The list is emptied so that no disposed certificate stays reachable; the next
                // Loaded builds a fresh list.
                model.Certificates.Clear();
            }
        }

        /// <summary>ログアウト時処理</summary>
        private void OnLoggedOut(object sender, EventArgs e)
        {
            D.WriteLine("LoginView#OnLoggedOut()");

            // Drops the session identifiers and the callback reference set during the last
            // successful login.
            ArrayId = null;
            JsessionId = null;
            errorHandler = null;

            // When ViewModel or Setting is null the comparison gives null, not false, so nothing
            // is changed.
            if (ViewModel?.Setting?.UseSaml == false)
            {
                // ログインフィールドの有効関係を設定
                SetEnabledLoginField();
            }
        }
        
        /// <summary>
        /// DataContext変更時処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the non-SAML flow installs this view as the main window content; a null
            // ViewModel or Setting skips it.
            if (ViewModel?.Setting?.UseSaml == false)
            {
                // MainWindow
                MainWindow.ChildContent = this;
                MainWindow.SetMinSize(MinWidth, MinHeight);

                // 入力状態設定
                SetEnabledLoginField();
            }
        }

        /// <summary>証明書認証ON時処理</summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnCheckedUseCertificateCheckBox(object sender, RoutedEventArgs e)
        {
            try
            {
                // 項目クリア
                ViewModel.CorporateId = "";
                // Typed credentials are discarded because in certificate mode Login fills the
                // corporate and user IDs from the PKI info.
                ViewModel.UserId = "";
                ViewModel.Password = "";
                UserPasswordBox.Clear();

                // 項目有効・無効制御
                CertificateComboBox.IsEnabled = true;
                // Matches the certificate-mode case of SetEnabledLoginField.
                CorporateIdTextBox.IsEnabled = false;
                UserIdTextBox.IsEnabled = false;
                UserPasswordBox.IsEnabled = false;

                // 接続先が変更された場合は、入力された接続先を初期化
                if (!CaldarelSites.IsValid(ViewModel.Setting.SiteDomain, true))
                {
                    // The domain is checked with certificate mode on, and if it is not valid it is
                    // replaced by a default. API.ResetUrl is called with the new site URL so later
                    // calls use it.
                    ViewModel.Setting.SiteDomain = CaldarelSites.GetDefaultDomain(!ViewModel.Setting.UseMainSite, true, false);
                    API.ResetUrl(ViewModel.Setting.SiteUrl);
                }
            }
            catch (Exception ex)
            {
                messageBox.ShowError(ex.GetInnermostException());
            }
        }

        /// <summary>証明書認証OFF時処理</summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnUncheckedUseCertificateCheckBox(object sender, RoutedEventArgs e)
        {
            try
            {
                //項目有効・無効制御
                CertificateComboBox.IsEnabled = false;
                // Matches the password-mode case of SetEnabledLoginField.
                CorporateIdTextBox.IsEnabled = true;
                UserIdTextBox.IsEnabled = true;
                UserPasswordBox.IsEnabled = true;

                // 接続先が変更された場合は、入力された接続先を初期化
                if (!CaldarelSites.IsValid(ViewModel.Setting.SiteDomain, false))
                {
                    // Same check as in the checked handler, but with certificate mode off.
                    ViewModel.Setting.SiteDomain = CaldarelSites.GetDefaultDomain(!ViewModel.Setting.UseMainSite, false, false);
                    API.ResetUrl(ViewModel.Setting.SiteUrl);
                }
            }
            catch (Exception ex)
            {
                messageBox.ShowError(ex.GetInnermostException());
            }
        }

        /// <summary>
        /// パスワード再設定ボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnClickPasswordResetButton(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the reset page with the system's default handler; any failure is shown,
                // not rethrown.
                System.Diagnostics.Process.Start(ViewModel.Setting.SiteMainUrl + "v2/request_reset");
            }
            catch (Exception ex)
            {
                messageBox.ShowError(ex);
            }
        }

        /// <summary>
        /// パスワード変更時処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnPasswordChangedUserPasswordBox(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so the value is copied into the ViewModel
            // on every change; OnLoaded copies it back.
            ViewModel.Password = UserPasswordBox.Password;
        }

        /// <summary>
        /// 設定ボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnClickSettingButton(object sender, RoutedEventArgs e)
        {
            try
            {
                // The certificate flag and the login state are passed so the settings window can
                // reflect the current mode.
                ShowSettingWindow(ViewModel.Setting,
                    ViewModel.UseCertificate, ViewModel.IsLoggedIn);
            }
            catch (Exception ex)
            {
                messageBox.ShowError(ex);
            }
        }

        /// <summary>
        /// ログインボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnClickLoginButton(object sender, RoutedEventArgs e)
        {
            // Only the fields of the active mode are checked; the password is never required here.
            if (ViewModel.UseCertificate)
            {
                // 証明書未選択入力エラー
                if ((ViewModel.CertificateIndex <= 0) || (ViewModel.Certificates.Count <= ViewModel.CertificateIndex))
                {
                    // A valid choice lies between 1 and Count-1. Index 0 is the placeholder, and
                    // an index past the end is treated as no choice.
                    messageBox.ShowErrorByResource("TXT_NOT_SELECT_CERT_MSG");
                    return;
                }
            }
            else
            {
                // 法人ID、未入力エラー
                if (string.IsNullOrEmpty(ViewModel.CorporateId))
                {
                    // The message is the field label resource followed by the "not entered"
                    // resource.
                    messageBox.ShowError(string.Format("{0}{1}",
                            this.FindResource("TXT_CORP_ID"), this.FindResource("TXT_NOT_INPUT_MSG")));
                    return;
                }
                // ユーザーID、未入力エラー
                if (string.IsNullOrEmpty(ViewModel.UserId))
                {
                    messageBox.ShowError(string.Format("{0}{1}",
                            this.FindResource("TXT_USER_ID"), this.FindResource("TXT_NOT_INPUT_MSG")));
                    return;
                }
            }

            // Login is public and can also be called without these input checks.
            Login();
        }

        /// <summary>ログインする</summary>
        public override void Login()
        {
            D.WriteLine("LoginView#Login()");

            // Saved so the finally block can restore it on every path, including the early return
            // after the PKI step.
            Cursor cursorOld = this.Cursor;

            try
            {
                // マウスカーソルを砂時計へ
                this.Cursor = Cursors.Wait;

                // 選択証明書情報を抽出
                if ((0 < ViewModel.CertificateIndex)
                    && (ViewModel.CertificateIndex < ViewModel.Certificates.Count))
                {
                    // The issuer and serial are written into the ViewModel so the same certificate
                    // can be preselected by OnLoaded next time.
                    ClientCertificate cert = ViewModel.Certificates[ViewModel.CertificateIndex];
                    ViewModel.CertIssuer = cert.Issuer;
                    ViewModel.CertSerialNumber = cert.SerialNumber;
                    D.WriteLine("Selected CertIssuer=" + ViewModel.CertIssuer
                        + ", CertSerialNumber=" + ViewModel.CertSerialNumber);
                }
                else
                {
                    // Without a valid selection, stale certificate data is cleared.
                    ViewModel.CertIssuer = null;
                    ViewModel.CertSerialNumber = null;
                }

                // 0 means the library was initialised; any other value skips the mount and goes to
                // OnLoginFailed.
                int status = StartMount();

                if (status == 0)
                {
                    // The PKI lookup runs only while the password box is disabled. After a remote
                    // password request enables it, the next attempt skips this block and mounts
                    // with the stored IDs plus the typed password.
                    if ((ViewModel.CertificateIndex > 0)
                        && ViewModel.UseCertificate && !UserPasswordBox.IsEnabled)
                    {
                        string pkiCorporateId, pkiUserId;
                        bool needRemote;
                        // A failing status here skips the mount and goes to OnLoginFailed.
                        status = YassfsDll.GetPKIInfo(out pkiCorporateId, out pkiUserId, out needRemote);
                        if (status == 0)
                        {
                            // Any NUL characters are removed before the IDs are stored and
                            // passed to Mount.
                            ViewModel.CorporateId = pkiCorporateId.Replace("\0", String.Empty);
                            // The pkiCorporateId line above applies the same removal of NUL
                            // characters.
                            ViewModel.UserId = pkiUserId.Replace("\0", String.Empty);
                            if (needRemote)
                            {
                                // The password box is enabled so the user can type the password
                                // the certificate account needs. OnLoginFailed then shows the
                                // password-missing message for 0x457.
                                UserPasswordBox.IsEnabled = true;
                                OnLoginFailed(0x457); // エラーコード1111
                                return;
                            }
                        }
                    }

                    string drive = ViewModel.Setting.Drive;
                    string corporateId = ViewModel.CorporateId;
                    string userId = ViewModel.UserId;
                    string password = ViewModel.Password;
                    // Each value is read into a local first, so the same drive letter is reused if
                    // a one-time password activation follows.
                    status = YassfsDll.Mount(drive, corporateId, userId, password, YassfsDll.MountType.NETWORK, false);
                    if (status == 0)
                    {
                        // ログイン成功
                        string jsessionId = "";
                        string arrayId = "";
                        // The session and array IDs are available only after a successful mount.
                        YassfsDll.GetSessionInfo(out jsessionId, out arrayId);
                        OnLoggedIn(jsessionId, arrayId);
                    }
                    else if (status == -10003) // SESSION_ERROR_ONE_TIME_PASSWORD
                    {
                        // ソフトウェアトークン入力ダイアログ表示
                        OneTimePasswordInputWindow oneTimePasswordWindow = new OneTimePasswordInputWindow()
                        {
                            Owner = Window.GetWindow(this)
                        };
                        // If the dialog is cancelled, status stays -10003 and goes to
                        // OnLoginFailed as a plain failure.
                        if (oneTimePasswordWindow.ShowDialog() == true)
                        {
                            // Finishes the pending session on the same drive. A nonzero result
                            // also reaches the failure branch below.
                            status = YassfsDll.OnActivatedSessionWithOneTimePassword(drive, YassfsDll.MountType.NETWORK, false);
                            if (status == 0)
                            {
                                // ログイン成功
                                string jsessionId = "";
                                string arrayId = "";
                                YassfsDll.GetSessionInfo(out jsessionId, out arrayId);
                                OnLoggedIn(jsessionId, arrayId);
                            }
                        }
                    }
                }

                // Reached for a failing StartMount, PKI lookup, mount or one-time password step; a
                // successful login leaves status at 0.
                if (status != 0)
                {
                    // ログイン失敗
                    OnLoginFailed(status);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown rather than rethrown, and the cursor is still restored.
                messageBox.ShowError(ex);
            }
            finally
            {
                // マウスカーソルを戻す
                this.Cursor = cursorOld;
            }
        }

        /// <summary>ログイン成功</summary>
        private void OnLoggedIn(string jsessionId, string arrayId)
        {
            D.WriteLine("LoginView#OnLoggedIn(arrayId=" + arrayId + ")");

            // ログイン済み
            ViewModel.IsLoggedIn = true;
            // These values stay set until OnLoggedOut clears them.
            ArrayId = arrayId;
            JsessionId = jsessionId;

            // お知らせ表示
            ShowAnnouncementIf();

            // Preference保存
            MainWindow.SavePreference();

            // ログインフィールドの有効関係を設定
            SetEnabledLoginField();

            // ドライブをオープン
            MainWindow.OpenDrive();

            // 非表示
            MainWindow.Hide();
        }

        /// <summary>ログイン失敗</summary>
        private void OnLoginFailed(int status)
        {
            // ログイン失敗
            ViewModel.IsLoggedIn = false;

            // ログイン失敗時、自動ログインする設定のときは、ログインフィールドを表示する。
            if (ViewModel.Setting.IsAutoLogin)
            {
                // ログインフィールドを表示する
                MainWindow.ShowLoginView();
            }

            // This status is also raised by Login when a certificate account needs a remote
            // password.
            if (status == 0x457) // SESSION_ERROR_REMOTE_PASSWORD
            {
                // パスワード未入力エラー
                messageBox.ShowErrorByResource("TXT_NOT_INPUT_PASS_MSG");
                return;
            }

            // This status is raised by CallYassfsInit when the selected entry has no certificate
            // handle.
            if (status == 0x458) // SESSION_ERROR_CERT_NOT_FOUND
            {
                // 証明書、未検知エラー
                messageBox.ShowErrorByResource("TXT_CERT_NOT_FOUND_MSG");
                return;
            }

            // Any other nonzero status only reaches the debug output here. Messages for library
            // errors arrive through OnErrorHandlerYassfs.
            if (status != 0)
            {
                D.WriteLine(string.Format("LoginView#OnLoginFailed: status={0}", status));
            }
        }

        /// <summary>ログインフィールドの有効関係を設定する</summary>
        private void SetEnabledLoginField()
        {
            // Both flags are read from the ViewModel, so this must run after IsLoggedIn or
            // UseCertificate changes.
            bool isLoggedIn = ViewModel.IsLoggedIn;
            bool useCertificate = ViewModel.UseCertificate;

            // While logged in, the mode cannot be switched.
            UseCertificateCheckBox.IsEnabled = !isLoggedIn;

            // The combo box is enabled only when the user is logged out and certificate mode is
            // on.
            CertificateComboBox.IsEnabled = !isLoggedIn && useCertificate;

            // The three credential fields are enabled only when the user is logged out and not
            // using a certificate; otherwise all of them are disabled.
            CorporateIdTextBox.IsEnabled = !isLoggedIn && !useCertificate;
            UserIdTextBox.IsEnabled = !isLoggedIn && !useCertificate;
            UserPasswordBox.IsEnabled = !isLoggedIn && !useCertificate;
        }

        /// <summary>ドライブマウントを開始する</summary>
        /// <return>C#側エラー：1000以上、yassfs.dll側エラー：1000以下</return>
        private int StartMount()
        {
            // キャッシュクリア設定に従ってキャッシュを削除する
            if (ViewModel.Setting.IsAutoClearCache)
            {
                // Runs before Init, so the cache is cleared before the new session starts.
                YassfsDll.ClearCache();
            }

            // yassfs.dllのInit関数を呼び出し
            int result = CallYassfsInit();

            D.WriteLine(string.Format("LoginView#StartMount: res={0}", result));
            return result;
        }

        /// <summary>yassfs.dllのInit関数を呼び出し</summary>
        /// <return>yassfs.dllのInit関数の呼び出し結果</return>
        private int CallYassfsInit()
        {
            // Always overwritten by SetProxy below.
            int res = -1;

            // プロキシ情報
            SettingData setting = ViewModel.Setting;
            if (ViewModel.Setting.UseProxy)
            {
                // Proxy host, port, type and credentials all come from the settings.
                res = YassfsDll.SetProxy(setting.ProxyHost, setting.ProxyPort,
                    setting.ProxyTypeValue, setting.ProxyUserName, setting.ProxyPassword);
            }
            else
            {
                // Empty values with port and type 0 are passed to reset any proxy left from a
                // previous attempt.
                res = YassfsDll.SetProxy("", 0, 0, "", "");
            }

            // Each step runs only if the one before it returned 0, so the first failure code is
            // the one returned.
            if (res == 0)
            {
                // クライアント証明書設定
                if (ViewModel.UseCertificate)
                {
                    // The index is used unchecked; Login has already cleared the certificate info
                    // if it was out of range.
                    ClientCertificate cert = ViewModel.Certificates[ViewModel.CertificateIndex];
                    if (cert.Handle != IntPtr.Zero)
                    {
                        D.WriteLine(string.Format("SetCertificate(cert={0})", cert));
                        // For example, "CurrentUser\My\" plus the lower-cased thumbprint.
                        res = YassfsDll.SetSslCertificatePath(storePath + cert.Certificate.Thumbprint.ToLower());
                    }
                    else
                    {
                        // A C#-side status handled by OnLoginFailed with its own message.
                        res = 0x458; // SESSION_ERROR_CERT_NOT_FOUND
                    }
                }
                else
                {
                    // Clears a certificate path left from an earlier certificate login.
                    res = YassfsDll.ClearSslCertificatePath();
                }
            }

            if (res == 0)
            {
                // Stored in the field before being passed, so the delegate stays referenced by
                // this view.
                errorHandler = OnErrorHandlerYassfs;

                // yassfs.dllのInit関数を呼び出し
                res = YassfsDll.Init(setting.SiteUrl, Yassfs.Language, setting.IsOutputLog, errorHandler);
                // Registered after Init whatever Init returned, but only when the proxy and
                // certificate steps succeeded.
                YassfsDll.SetWarningHandler(OnWarningHandlerYassfs);
            }
            D.WriteLine(string.Format("LoginView#CallYassfsInit: status={0}", res));
            return res;
        }

        /// <summary>エラーコールバック</summary>
        /// <param name="code">エラーコード</param>
        /// <param name="messageBuffer">エラーメッセージ</param>
        public void OnErrorHandlerYassfs(System.Int32 code, string messageBuffer)
        {
            D.WriteLine(string.Format("OnErrorHandlerYassfs(code={0}, messageBuffer={1})", code, messageBuffer));

            // The first switch handles authentication and connection errors; the second one
            // silences codes that need no message.
            switch (code)
            {
                case 1: // WebDAVSession.ERR_UNAUTHRIZED
                case 3: // WebDAVSession.ERR_FORBIDDEN
                case 5000: // SESSION_ERROR_DISCONNECTED_MAIN_SESSION
                    // 認証エラー
                    // 通信エラー
                    this.Dispatcher.Invoke(
                        new System.Action(
                            delegate ()
                            {
                                // ログインフィールドを表示する
                                SetEnabledLoginField();
                                // Runs on the UI thread through Dispatcher.Invoke, which also
                                // blocks the calling thread until the fields are reset and the
                                // message box is closed.
                                MainWindow.ShowLoginView();

                                // エラーメッセージ表示
                                messageBox.ShowError(messageBuffer);
                                return; // ★★★ メソッド終了 ★★★
                            }));
                    // Stops the method so these codes do not also reach the generic message below.
                    return; // ★★★ メソッド終了 ★★★
            }

            switch (code)
            {
                case 0x32: // ErrorCode.SESSION_ERROR_INVALID_CONTENT: 0x32
                case 0x33: // ErrorCode.SESSION_ERROR_INVALID_ARG: 0x33
                case 0x34: // ErrorCode.SESSION_ERROR_DISCONNECT: 0x34
                case 0x35: // ErrorCode.SESSION_ERROR_CANCELED: 0x35
                case 0x42: // SessionThread.ERR_RETRY_OVER: 0x42
                    // These codes return without any message or UI change.
                    return; // ★★★ メソッド終了 ★★★
            }

            // 特定のエラーの場合、エラーメッセージを表示する。
            if (!((150 <= code) && (code <= 199)))
            {
                // Codes 150 to 199 are skipped by the range check above, so for example 160 shows
                // nothing while 200 shows its message.
                this.Dispatcher.Invoke(
                    new System.Action(
                        delegate ()
                        {

                            // エラーメッセージ表示
                            messageBox.ShowError(messageBuffer);
                        }));
            }
        }

        /// <summary>警告コールバック</summary>
        /// <param name="code">警告コード</param>
        /// <param name="message">警告メッセージ</param>
        /// <return>コールバック結果：処理続行するとき0を返すこと。続行しないとき0以外を返す。</return>
        public int OnWarningHandlerYassfs(int code, string message)
        {
            D.WriteLine(string.Format("LoginView#OnWarningHandlerYassfs(code={0}, message={1})", code, message));

            // These three codes use the confirm box with custom titles and buttons; all other
            // codes use the standard confirm box.
            if ((code == 1000) // CLI_WARNING_YES_OR_NO 
                    || (code == 1001) // CLI_WARNING_FILE_OR_DIR 
                    || (code == 1002)) // CLI_WARNING_COVER_OR_SKIP 
            {
                // 選択肢付き警告
                DispatcherOperation<int> op;
                // The dialog must be built on the UI thread, so it runs there through the
                // dispatcher.
                op = this.Dispatcher.InvokeAsync(
                    new Func<int>(
                        delegate ()
                        {
                            return (ButtonTextCustomizableMessageBox.ShowConfirm(message,
                                (String)(this.FindResource("TXT_CONFIRM")),
                                (String)(this.FindResource("TXT_CONTINUE")),
                                (String)(this.FindResource("TXT_CANCEL"))) == MessageBoxResult.OK) ? 0 : 1;
                        }));
                // Blocks the library's calling thread until the user answers. OK returns 0 and
                // processing continues; anything else returns 1 and it stops.
                op.Wait();
                return op.Result;
            }
            // OKで継続、Cancelで中止
            DispatcherOperation<int> op2;
            op2 = this.Dispatcher.InvokeAsync(
                new Func<int>(
                    delegate ()
                    {
                        // Same rule for other warnings: OK gives 0 and processing continues,
                        // anything else gives 1.
                        return (messageBox.ShowConfirm(message) == MessageBoxResult.OK) ? 0 : 1;
                    }));
            op2.Wait();
            return op2.Result;
        }

        /// <summary>キャンセルボタンクリック時処理</summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            D.WriteLine(string.Format("LoginView#OnClickCancelButton: IsLoggedIn={0}", ViewModel.IsLoggedIn));

            // ログイン済みのときはウィンドウを閉じずに非表示
            if (ViewModel.IsLoggedIn)
            {
                // Hides the window so the mounted session stays active; closing happens only when
                // the user is not logged in.
                MainWindow.Hide();
                return;
            }

            // ログイン前はアプリ終了
            MainWindow.Close();
        }
    }
}
