/*
 * Drives a SAML sign-in inside an embedded WebView2 browser, then mounts a drive for the session
 * it produces. Loading the control creates the WebView2 environment. The completion handler
 * injects a page script and a host object named samlJsObject, then Reset clears cookies and
 * browsing data and opens the site's browse page for the configured corporate ID. Each completed
 * browse navigation is checked for two session cookies; once both exist, the page script is asked
 * for the user ID, which comes back through the host object's event. OnLoggedInSaml then
 * initializes the native library, mounts the drive and marks the view model logged in, while pages
 * under the site's saml/ path are polled for error text that restarts the sign-in.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using bralafen.Logs;
using bralafen.Net;
using bralafen.Properties;
using bralafen.Public;

namespace bralafen.Controls
{
    /// <summary>
    /// SamlLoginView.xaml の相互作用ロジック
    /// </summary>
    public partial class SamlLoginView : LoginViewBase
    {
        /// <summary>
        /// Created in OnLoaded from the hosting window; most error dialogs in this view go through
        /// it, so it is not set before the control has loaded.
        /// </summary>
        private YassfsMessageBox messageBox;

        /// <summary>
        /// Exposed to page script as samlJsObject; its events report logout results and the user ID
        /// requested by CallJsGetLoginUserId.
        /// </summary>
        private readonly SamlJsObject SamlJsObject;

        //
        // Member properties
        //
        private string BaseUrl { get; set; }
        /// <summary>
        /// BaseUrl and CorpId are set only after both session cookies are found, and are cleared by
        /// Reset and on logout; CallJsSamlLogout sends them to the page script.
        /// </summary>
        private string CorpId { get; set; }

        /// <summary>
        /// Set only by the SucceedGetLoginUserId event; OnLoggedInSaml mounts only when this,
        /// ArrayId and JsessionId are all non-null.
        /// </summary>
        private string SamlUserId { get; set; }
        /// <summary>
        /// Set for each navigation in OnNavigationStartingWebView: true when the target starts with
        /// SiteUrl + "v2/browse". Only such navigations are checked for session cookies.
        /// </summary>
        private bool IsLoadCaldarel { get; set; }
        /// <summary>
        /// True for targets starting with SiteUrl + "saml/"; those navigations are only polled for
        /// an error message.
        /// </summary>
        private bool IsLoadCaldarelSaml { get; set; }
        /// <summary>
        /// Set in the completion handler even when initialization failed, so OnLoaded neither
        /// starts initialization again nor shows the same error a second time.
        /// </summary>
        private bool IsInitializedCoreWebView2 { get; set; }
        /// <summary>
        /// Marks the next completed navigation as the identity provider's logout page, which is
        /// shown as it is instead of being checked for cookies.
        /// </summary>
        private bool IsLoadingLogoutPage { get; set; }
        /// <summary>
        /// FindCaldarelErrorMessage compares against this to stop polling once a newer navigation has
        /// begun.
        /// </summary>
        private ulong LatestNavigationId { get; set; }

        //
        // Constructor
        //
        public SamlLoginView()
        {
            InitializeComponent();

            // Subscribed before OnLoaded starts initialization, so the completion event cannot be
            // missed.
            this.WebView.CoreWebView2InitializationCompleted += this.OnCompletedCoreWebView2Initialization;

            // One host object per control; its handlers carry on the logout and login steps in
            // this view.
            this.SamlJsObject = new SamlJsObject();
            this.SamlJsObject.FailedLogout += OnFailedLogoutSamlJsObject;
            this.SamlJsObject.SucceedLogout += OnSucceedLogoutSamlJsObject;
            this.SamlJsObject.SucceedGetLoginUserId += OnSucceedGetLoginUserIdSamlJsObject;
        }

        // ========================================================================
        //
        // Override LoginViewBase methods
        //
        // ========================================================================
        public override string GetUserId()
        {
            // Null until the page script reports the user ID, and null again after logout or
            // Reset.
            return this.SamlUserId;
        }

        // ========================================================================
        //
        // Button events
        //
        // ========================================================================
        /// <summary>
        /// 「設定」ボタンが押された時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickSettingButton(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowSettingWindow(this.ViewModel.Setting, this.ViewModel.UseCertificate, this.ViewModel.IsLoggedIn);
            }
            catch (Exception exception)
            {
                messageBox.ShowError(exception);
            }
        }

        /// <summary>
        /// 「キャンセル」ボタンが押された時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            D.WriteLine($"SamlLoginView#OnClickCancelButton: IsLoggedIn={this.ViewModel.IsLoggedIn}");
            // When already logged in, the main window is only hidden; before login, cancelling
            // closes it.
            if (this.ViewModel.IsLoggedIn == true)
                this.MainWindow.Hide();
            else
                this.MainWindow.Close();
        }

        // ========================================================================
        //
        // Event lister methods for WebView
        //
        // ========================================================================
        private void ShowBlankView()
        {
            D.WriteLine($"SamlLoginView#ShowBlankView()");
            // BlankCanvas replaces the page while the session is being processed or after an
            // error, so the browser content is not left on screen.
            this.WebView.Visibility = Visibility.Collapsed;
            this.BlankCanvas.Visibility = Visibility.Visible;
        }

        private void ShowWebView()
        {
            D.WriteLine($"SamlLoginView#ShowWebView()");
            this.WebView.Visibility = Visibility.Visible;
            this.BlankCanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// このユーザーコントロールが読み込まれた時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Created here rather than in the constructor because the owner window can only be
            // found once the control sits in a window; CreateInstance throws otherwise.
            this.messageBox = YassfsMessageBox.CreateInstance(this);

            // Paired with the unsubscribe in OnUnloaded, so repeated load and unload cycles do not
            // stack handlers.
            this.MainWindow.LoggedOut += this.OnLoggedOut;

            if (this.IsInitializedCoreWebView2 == false)
            {
                D.WriteLine($"SamlLoginView#OnLoaded > IsInitializedCoreWebView2");
                try
                {
                    // The user data folder holds this browser's cookies and cache; Reset wipes
                    // them before each sign-in.
                    var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: IO.Paths.WebView2DataPath);
                    // When this finishes, OnCompletedCoreWebView2Initialization runs, injects the
                    // script and calls Reset.
                    await this.WebView.EnsureCoreWebView2Async(environment);
                }
                catch (Exception exception)
                {
                    // A failure that reached the completion handler has been shown there; one in
                    // creating the environment, such as a missing WebView2 runtime, is shown here.
                    if (this.IsInitializedCoreWebView2 == false)
                        messageBox.ShowError(exception);
                }
            }
        }

        /// <summary>
        /// このユーザーコントロールが破棄された時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.MainWindow.LoggedOut -= this.OnLoggedOut;
            try
            {
                // Script and host object are removed only if initialization got far enough to
                // create CoreWebView2.
                if (this.IsInitializedCoreWebView2)
                {
                    if (this.WebView.CoreWebView2 != null)
                    {
                        this.WebView.CoreWebView2.RemoveScriptToExecuteOnDocumentCreated(Properties.Resources.SamlManagerJs);
                        this.WebView.CoreWebView2.RemoveHostObjectFromScript("samlJsObject");
                    }
                }
                // Exceptions during teardown are swallowed so that unloading cannot throw.
                this.WebView.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// ログアウトされた時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoggedOut(object sender, EventArgs e)
        {
            // Clears the session values used by CallJsSamlLogout and OnLoggedInSaml, so a later
            // sign-in cannot pick them up.
            this.JsessionId = null;
            this.ArrayId = null;

            this.BaseUrl = null;
            this.CorpId = null;
            this.SamlUserId = null;
        }

        // ========================================================================
        //
        // Event lister methods for SamlJsObject
        //
        // ========================================================================
        private void OnSucceedLogoutSamlJsObject(object sender, string idpUrl)
        {
            try
            {
                D.WriteLine($"SamlLoginView#OnSucceedLogout(idpUrl={idpUrl})");
                // The login view is shown first. An empty idpUrl leaves no identity-provider page
                // to visit, so only the blank view is shown.
                this.MainWindow.ShowLoginView();
                if (string.IsNullOrEmpty(idpUrl))
                {
                    ShowBlankView();
                }
                else
                {
                    // Set before Source changes so that the matching NavigationCompleted shows the
                    // logout page instead of treating it as a login attempt.
                    IsLoadingLogoutPage = true;
                    this.WebView.Source = new Uri(idpUrl);
                }
            }
            catch (Exception exception)
            {
                messageBox.ShowError(exception);
            }
        }

        private void OnFailedLogoutSamlJsObject(object sender, EventArgs e)
        {
            messageBox.ShowErrorByResource("TXT_LOGOUT_FAIL_MSG");
        }

        private void OnSucceedGetLoginUserIdSamlJsObject(object sender, string userId)
        {
            D.WriteLine($"SamlLoginView#OnSucceedGetLoginUserIdSamlJsObject(userId={userId})");
            // OnLoggedInSaml is also called at the end of the cookie check in
            // OnNavigationCompletedWebView; whichever of the two calls runs once user ID, array ID
            // and session ID are all set does the mount.
            SamlUserId = userId;
            ShowBlankView();
            OnLoggedInSaml();
        }

        // ========================================================================
        //
        // Event lister methods for WebView
        //
        // ========================================================================
        /// <summary>
        /// CoreWebView2が初期化された時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnCompletedCoreWebView2Initialization(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            D.WriteLine($"SamlLoginView#OnCompletedCoreWebView2Initialization()");
            // Set before IsSuccess is checked, so OnLoaded's catch knows this handler has already
            // reported the failure.
            this.IsInitializedCoreWebView2 = true;

            if (e.IsSuccess == false)
            {
                D.WriteLine($"IsSuccess is false");
                messageBox.ShowError(e.InitializationException);
                return;
            }

            this.WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            // Awaited so the script is registered before Reset starts the first navigation, and
            // the first page receives it too.
            await this.WebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(Properties.Resources.SamlManagerJs);
            // Removed under the same name in OnUnloaded.
            this.WebView.CoreWebView2.AddHostObjectToScript("samlJsObject", SamlJsObject);
            Reset();
        }

        /// <summary>
        /// このデータコンテキスト変更された時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This view takes over the main window's content only when the settings select SAML.
            if (this.ViewModel?.Setting?.UseSaml == true)
            {
                this.MainWindow.ChildContent = this;
                this.MainWindow.SetMinSize(this.MinWidth, this.MinHeight);
                // Reset does nothing while CoreWebView2 is null, so on an early data context
                // change the sign-in starts from the initialization handler's own Reset.
                Reset();
            }
        }

        private async void Reset()
        {
            D.WriteLine($"SamlLoginView#Reset()");

            var vm = this.ViewModel;
            // Returns silently while the WebView is uninitialized or SAML is off; exceptions from
            // the awaited calls are caught below, because an async void method would otherwise
            // crash the dispatcher.
            if (vm != null && vm.Setting.UseSaml == true && this.WebView.CoreWebView2 != null)
            {
                D.WriteLine("Reset start");
                try
                {
                    // The server is asked whether SAML is enabled for this corporate ID before any
                    // browser state is cleared.
                    var info = await API.GetSAMLLoginInfo(vm.Setting.SamlCorporateId);
                    if (info.Enabled == true)
                    {
                        // Removing cookies and browsing data makes the identity provider ask for
                        // credentials again and keeps old session cookies from being read as a new
                        // login.
                        this.WebView.CoreWebView2.CookieManager.DeleteAllCookies();
                        await this.WebView.CoreWebView2.Profile.ClearBrowsingDataAsync();

                        ArrayId = null;
                        JsessionId = null;
                        BaseUrl = null;
                        CorpId = null;
                        SamlUserId = null;

                        // SiteUrl is concatenated as it is, so it must end with a slash; the
                        // result starts with SiteUrl + "v2/browse", which makes NavigationStarting
                        // set IsLoadCaldarel for it.
                        var siteUrl = vm.Setting.SiteUrl + $"v2/browse#{vm.Setting.SamlCorporateId}?_client=dta";
                        D.WriteLine($"URL: {siteUrl}");
                        this.WebView.Source = new Uri(siteUrl);
                        ShowWebView();
                    }
                    else
                    {
                        ShowBlankView();
                        messageBox.ShowErrorByResource("TXT_SAML_DISABLED");
                    }
                }
                catch (Exception e)
                {
                    messageBox.ShowError(e);
                }
            }
        }

        /// <summary>
        /// ナビゲーションが開始される直前に発生するイベントです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNavigationStartingWebView(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            D.WriteLine($"SamlLoginView#NavigationStarting({e.NavigationId}): {e.Uri}");
            this.LatestNavigationId = e.NavigationId;
            // A URL matching neither prefix is ignored by NavigationCompleted unless it is the
            // logout page.
            this.IsLoadCaldarel = (e.Uri != null) && e.Uri.StartsWith(this.ViewModel.Setting.SiteUrl + "v2/browse");
            this.IsLoadCaldarelSaml = (e.Uri != null) && e.Uri.StartsWith(this.ViewModel.Setting.SiteUrl + "saml/");
        }

        /// <summary>
        /// ログインページをロードして、ナビゲーションが終了すると呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnNavigationCompletedWebView(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            D.WriteLine($"SamlLoginView#NavigationCompleted({e.NavigationId}) > IsLoadingLogout={IsLoadingLogoutPage}, IsLoadCaldarel={IsLoadCaldarel}, IsLoadCaldarelSaml={IsLoadCaldarelSaml}");
            // Checked first: the logout page only needs to become visible, and the flag is cleared
            // so the next navigation is handled normally.
            if (IsLoadingLogoutPage == true)
            {
                this.IsLoadingLogoutPage = false;
                ShowWebView();
                return;
            }

            // Pages under saml/ are not checked for cookies; the only action is to look for an
            // error message and restart the sign-in if one appears.
            if (this.IsLoadCaldarelSaml == true)
            {
                var msg = await FindCaldarelErrorMessage(e.NavigationId);
                if (msg != null)
                {
                    ShowBlankView();
                    messageBox.ShowError(msg);
                    Reset();
                }
                return;
            }

            if (this.IsLoadCaldarel == false)
                return;

            // Load failures are reported only for v2/browse targets.
            if (e.IsSuccess == false)
            {
                messageBox.ShowError($"Failed to navigation. ErrorCode: {e.WebErrorStatus}");
                return;
            }

            // Cookies are matched by exact name. With corporate ID "acme", "acme#arrayBrowse"
            // gives the array ID and "acme#sessionBrowse" the session ID; a later cookie with the
            // same name overwrites an earlier one.
            var cookies = await this.WebView.CoreWebView2.CookieManager.GetCookiesAsync(this.ViewModel.Setting.SiteUrl);
            string jsessionid = null;
            string arrayid = null;
            foreach (var cookie in cookies)
            {
                if (cookie.Name == this.ViewModel.Setting.SamlCorporateId + "#arrayBrowse")
                {
                    arrayid = cookie.Value;
                }
                else if (cookie.Name == this.ViewModel.Setting.SamlCorporateId + "#sessionBrowse")
                {
                    jsessionid = cookie.Value;
                }
            }

            // Both cookies are required. If either is missing, the page is polled for an error
            // message instead.
            if (arrayid != null && jsessionid != null)
            {
                ShowBlankView();
                this.MainWindow.Hide();
                // The user ID is not taken from the script result; it comes back through the
                // SucceedGetLoginUserId event.
                await CallJsGetLoginUserId(this.ViewModel.Setting.SiteUrl, arrayid, jsessionid);

                // Stored after the script call. If the user ID has already arrived, OnLoggedInSaml
                // below mounts; otherwise the event handler's call does it later.
                BaseUrl = this.ViewModel.Setting.SiteUrl;
                ArrayId = arrayid;
                JsessionId = jsessionid;
                CorpId = this.ViewModel.Setting.SamlCorporateId;

                D.WriteLine("baseUrl: " + BaseUrl);
                D.WriteLine("arrayid: " + ArrayId);
                D.WriteLine("corpId: " + CorpId);
                OnLoggedInSaml();
            }
            else
            {
                var msg = await FindCaldarelErrorMessage(e.NavigationId);
                if (msg != null)
                {
                    ShowBlankView();
                    messageBox.ShowError(msg);
                    Reset();
                }
            }
        }

        /// <summary>
        /// Polls the page up to 10 times, 200 ms apart (about 2 seconds at most), because error
        /// text may be rendered after navigation completes. It returns the first non-empty message,
        /// or null when none appears or once a newer navigation has begun. The navigation check
        /// follows each poll, so at least one poll always runs.
        /// </summary>
        private async Task<string> FindCaldarelErrorMessage(ulong navigationId)
        {
            for (var i = 0; i < 10; i++)
            {
                var msg = await CallJsGetCaldarelErrorMessage();
                if (string.IsNullOrEmpty(msg) == false)
                    return msg;

                if (navigationId != this.LatestNavigationId)
                    break;

                await Task.Delay(200);
            }
            return null;
        }

        private void OnLoggedInSaml()
        {
            D.WriteLine($"SamlLoginView#OnLoggedInSaml()");
            // Reached from two places; it does nothing until all three session values are set.
            if (ArrayId != null && JsessionId != null && SamlUserId != null)
            {
                D.WriteLine($"ArrayId={ArrayId}, UserId={SamlUserId}");
                // The previous cursor is restored in finally, even if mounting throws.
                Cursor organCursor = this.Cursor;
                try
                {
                    this.Cursor = Cursors.Wait;
                    // Status 0 means success. A non-zero status from StartMount or MountForSession
                    // skips the remaining steps and goes to OnLoginFailed.
                    var status = StartMount();
                    if (status == 0)
                    {
                        var s = ViewModel.Setting;
                        status = YassfsDll.MountForSession(s.Drive, s.SamlCorporateId, SamlUserId, JsessionId, ArrayId, YassfsDll.MountType.NETWORK, false);
                        if (status == 0)
                            OnLoggedIn(JsessionId, ArrayId);
                    }

                    if (status != 0)
                        OnLoginFailed(status);
                }
                catch (Exception e)
                {
                    messageBox.ShowError(e);
                }
                finally
                {
                    this.Cursor = organCursor;
                }
            }
        }

        private int StartMount()
        {
            D.WriteLine($"SamlLoginView#StartMount()");
            // The optional cache clear runs before the library is initialized.
            if (this.ViewModel.Setting.IsAutoClearCache == true)
                YassfsDll.ClearCache();

            return CallYassfsInit();
        }

        private int CallYassfsInit()
        {
            // Each step runs only while status is 0: proxy, then certificate path, then Init. The
            // -1 is overwritten by SetProxy on both branches.
            int status = -1;
            var s = ViewModel.Setting;
            if (this.ViewModel.Setting.UseProxy == true)
            {
                status = YassfsDll.SetProxy(s.ProxyHost, s.ProxyPort, s.ProxyTypeValue, s.ProxyUserName, s.ProxyPassword);
            }
            else
            {
                status = YassfsDll.SetProxy("", 0, 0, "", "");
            }

            if (status == 0)
                status = YassfsDll.ClearSslCertificatePath();

            if (status == 0)
            {
                // A null SiteUrl is passed as an empty string.
                status = YassfsDll.Init(s.SiteUrl ?? "", Yassfs.Language, s.IsOutputLog, OnErrorHandlerYassfs);
                // Registered whether or not Init succeeded.
                YassfsDll.SetWarningHandler(OnWarningHandlerYassfs);
            }

            D.WriteLine($"SamlLoginView#CallYassfsInit: status={status}");
            return status;
        }

        /// <summary>
        /// エラーが発生した時に呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="code"></param>
        /// <param name="messageBuffer"></param>
        private void OnErrorHandlerYassfs(int code, string messageBuffer)
        {
            // Dialogs go through Dispatcher.Invoke, which lets this run from any thread and blocks
            // the caller until the dialog closes. Codes 1, 3 and 5000 also bring back the login
            // view.
            switch (code)
            {
                case 1:
                case 3:
                case 5000:
                    this.Dispatcher.Invoke(() =>
                    {
                        this.MainWindow.ShowLoginView();
                        messageBox.ShowError(messageBuffer);
                    });
                    return;
            }

            // Codes 50 to 53, 66 and 150 to 199 produce no dialog; every other code shows the
            // message. For example, 120 is shown and 160 is not.
            if (code != 50 && code != 51 && code != 52 && code != 53 && code != 66 && (code < 150 || 199 < code))
            {
                this.Dispatcher.Invoke(() =>
                {
                    messageBox.ShowError(messageBuffer);
                });
            }
        }

        public int OnWarningHandlerYassfs(int code, string message)
        {
            D.WriteLine($"SamlLoginView#OnWarningHandlerYassfs(code={code}, message={message})");
            // Only codes 1000 to 1002 ask the user; 0 tells the library to continue and 1 to
            // cancel. All other codes return 0 without asking.
            if (code == 1000 || code == 1001 || code == 1002)
            {
                var operation = this.Dispatcher.InvokeAsync(() =>
                {
                    if (ButtonTextCustomizableMessageBox.ShowConfirm(message, (string)this.FindResource("TXT_CONFIRM"), (string)this.FindResource("TXT_CONTINUE"), (string)this.FindResource("TXT_CANCEL"))
                        == MessageBoxResult.OK)
                        return 0;
                    else
                        return 1;
                });
                // Blocks the calling thread until the dialog closes, so Result is read only after
                // the user has answered.
                operation.Wait();
                return operation.Result;
            }

            return 0;
        }

        private void OnLoggedIn(string jsessionId, string arrayId)
        {
            D.WriteLine($"SamlLoginView#OnLoggedIn(arrayId={arrayId})");
            // Marked logged in before preferences are saved and the drive is opened; the window is
            // hidden last.
            ViewModel.IsLoggedIn = true;
            ArrayId = arrayId;
            JsessionId = jsessionId;
            ShowAnnouncementIf();
            this.MainWindow.SavePreference();
            this.MainWindow.OpenDrive();
            this.MainWindow.Hide();
        }

        private void OnLoginFailed(int status)
        {
            ViewModel.IsLoggedIn = false;

            // With auto-login the sign-in restarts at once, before the message for the status is
            // shown.
            if (ViewModel.Setting.IsAutoLogin)
            {
                this.MainWindow.ShowLoginView();
                Reset();
            }

            // 1111 and 1112 have their own messages; 0 shows nothing, and any other status is only
            // logged.
            switch (status)
            {
                case 1111:
                    messageBox.ShowErrorByResource("TXT_NOT_INPUT_PASS_MSG");
                    break;
                case 1112:
                    messageBox.ShowErrorByResource("TXT_CERT_NOT_FOUND_MSG");
                    break;
                case 0:
                    break;
                default:
                    D.WriteLine($"SamlLoginView#OnLoginFailed: status={status}");
                    break;
            }
        }

        // ========================================================================
        //
        // Internal method & Method that call javascript
        //
        // ========================================================================
        /// <summary>
        /// 値をjavascriptの文字列リテラルに変換します。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToJsString(string value)
        {
            // JSON string encoding yields a quoted, escaped JavaScript literal, so values go into
            // the script call as data; null becomes an empty string literal.
            return JsonConvert.ToString(value ?? "");
        }

        /// <summary>
        /// javascriptのlogoutを呼び出します。
        /// </summary>
        /// <returns></returns>
        public async Task CallJsSamlLogout()
        {
            // After logout or Reset these fields are null and are sent as empty strings.
            string args = ToJsString(this.BaseUrl) + ", " + ToJsString(this.ArrayId) + ", " + ToJsString(this.JsessionId) + ", " + ToJsString(this.CorpId);
            D.WriteLine($"saml logout params: baseUrl={this.BaseUrl}, arrayId={this.ArrayId}, corpId={this.CorpId}");
            await this.WebView.CoreWebView2.ExecuteScriptAsync($"logout({args})");
        }

        /// <summary>
        /// javascriptのrestApiCallを呼び出し、ユーザーIDを取得します。
        /// </summary>
        /// <returns></returns>
        public async Task CallJsGetLoginUserId(string baseUrl, string arrayId, string jsessionId)
        {
            // The app version is sent as a fourth argument after the session values.
            string args = ToJsString(baseUrl) + ", " + ToJsString(arrayId) + ", " + ToJsString(jsessionId) + ", " + ToJsString(Yassfs.Version);
            D.WriteLine($"get login user id params: baseUrl={baseUrl}, arrayId={arrayId}, version={Yassfs.Version}");
            await this.WebView.CoreWebView2.ExecuteScriptAsync($"getLoginUserId({args})");
        }

        public async Task<string> CallJsGetCaldarelErrorMessage()
        {
            D.WriteLine($"SamlLoginView#getCaldarelErrorMessage()");
            // ExecuteScriptAsync returns the result as JSON. A string comes back wrapped in
            // quotes, and null or undefined comes back as null.
            var msg = await this.WebView.CoreWebView2.ExecuteScriptAsync($"getCaldarelErrorMessage()");
            // Only the outer quotes are trimmed; escapes inside are not decoded. For example, the
            // JSON "Bad ID" in quotes gives Bad ID.
            if (msg.StartsWith("\""))
                msg = msg.Substring(1);

            if (msg.EndsWith("\""))
                msg = msg.Substring(0, msg.Length - 1);

            D.WriteLine($"SamlLoginView#getCaldarelErrorMessage: res={msg}");
            // An empty result returns "", which FindCaldarelErrorMessage treats as no message.
            return msg == "null" ? null : msg;
        }
    }
}
