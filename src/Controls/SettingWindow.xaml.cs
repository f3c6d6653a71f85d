using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using bralafen.Public;
using bralafen.Data;
using bralafen.Net;

namespace bralafen.Controls
{
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Shows the confirmation and error dialogs, created with this window as owner.
        /// </summary>
        private readonly YassfsMessageBox messageBox;
        public SettingData Result { get; private set; }
        private SettingViewModel ViewModel
        {
            get => (SettingViewModel)DataContext;
            set => DataContext = value;
        }
        private List<string> DriveComboBoxItems;
        /// <summary>
        /// Corporate ID in effect when the dialog opened. A different ID must be confirmed with the
        /// auth code before saving.
        /// </summary>
        private string CurrentCorporateId { get; set; }
        /// <summary>
        /// Last domain typed for the CaldarelWork site. It is restored when that radio button is
        /// chosen again.
        /// </summary>
        private string UserSiteDomain { get; set; }
        private readonly bool UseCertificate;
        /// <summary>
        /// Domain in effect when the dialog opened. The API is pointed back at it after the online
        /// check.
        /// </summary>
        private readonly string CurrentSiteDomain;
        private readonly bool IsLoggedIn;

        public SettingWindow(SettingData data, bool useCertificate, bool isLoggedIn)
        {
            InitializeComponent();
            messageBox = YassfsMessageBox.CreateInstance(this);
            CurrentCorporateId = data.SamlCorporateId;
            CurrentSiteDomain = data.SiteDomain;
            // With the built-in site in use, the default main-site domain is the starting value
            // for when the user switches over.
            UserSiteDomain = data.UseMainSite ? data.SiteDomain :
                CaldarelSites.GetDefaultDomain(useDR: false, useCertificate, data.UseSaml);
            UseCertificate = useCertificate;
            IsLoggedIn = isLoggedIn;
            ViewModel = new SettingViewModel
            {
                UseProxy = data.UseProxy,
                ProxyTypeValue = data.ProxyTypeValue,
                ProxyHost = data.ProxyHost,
                ProxyPort = data.ProxyPort,
                ProxyUserName = data.ProxyUserName,
                ProxyPassword = data.ProxyPassword,
                ProxyExcludedHost = data.ProxyExcludedHost,
                IsAutoClearCache = data.IsAutoClearCache,
                IsSavePassword = data.IsSavePassword,
                IsAutoLogin = data.IsAutoLogin,
                Drive = data.Drive,
                IsOutputLog = data.IsOutputLog,
                UseMainSite = data.UseMainSite,
                SiteDomain = data.SiteDomain,
                UseSaml = data.UseSaml,
                SamlCorporateId = data.SamlCorporateId
            };
        }

        /// <summary>
        /// Refresh the cache usage.
        /// </summary>
        private void RefreshCacheUsage()
        {
            long cacheUsage;
            int resultCode = YassfsDll.GetCacheUsage(out cacheUsage);
            if (resultCode == 0)
            {
                ViewModel.CacheUsage = cacheUsage;
            }
        }

        /// <summary>
        /// Regenerate a SAML Auth code.
        /// </summary>
        private void RegenerateSamlAuthCode()
        {
            ViewModel.SamlAuthCode = CreateAuthCode();
            // Clears the typed code so a code entered for the previous one cannot match the new
            // one.
            ViewModel.SamlInputAuthCode = "";
        }

        /// <summary>
        /// Event that occurs after loading (OnLoaded).
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var items = new List<ComboBoxItem>();
            foreach (var type in ProxyTypeExtend.GetAll())
            {
                var item = new ComboBoxItem
                {
                    Content = type.ToName(),
                    Tag = (int)type
                };
                items.Add(item);
            }
            ProxyTypeComboBox.ItemsSource = items;

            var vm = ViewModel;
            // PasswordBox.Password cannot be bound, so it is copied in here and copied back in the
            // PasswordChanged handler.
            ProxyPasswordBox.Password = ViewModel.ProxyPassword;

            var useDrives = DriveInfo.GetDrives();
            // Letters C to Y (67 + 22 = 89), minus any already used by a mounted drive such as
            // "D:\".
            DriveComboBoxItems = Enumerable.Range('C', 23)
                .Where(c => !useDrives.Any(ud => ud.Name.StartsWith(((char)c).ToString())))
                .Select(c => $"{(char)c}:")
                .ToList();
            DriveComboBox.ItemsSource = DriveComboBoxItems;
            var currentIndex = DriveComboBoxItems.IndexOf(vm.Drive);
            // If the saved letter is now taken or missing, the first free letter is offered
            // instead.
            DriveComboBox.SelectedIndex = currentIndex == -1 ? 0 : currentIndex;

            RefreshCacheUsage();

            // Auto-login needs a saved password, so it is forced off and locked until the box is
            // checked.
            if (!vm.IsSavePassword)
            {
                vm.IsAutoLogin = false;
                IsAutoLoginCheckBox.IsEnabled = false;
            }

            if (!vm.UseMainSite)
            {
                // The built-in site keeps an empty domain while editing. The default is filled in
                // only when OK is clicked.
                vm.SiteDomain = "";
            }
            else if (!CaldarelSites.IsValid(vm.SiteDomain))
            {
                // Replaces a saved domain that fails the check with a default one.
                vm.SiteDomain = CaldarelSites.GetDefaultDomain(!vm.UseMainSite, UseCertificate, vm.UseSaml);
            }

            if (!vm.UseSaml)
            {
                vm.SamlAuthCode = "";
                vm.SamlInputAuthCode = "";
            }
            else
            {
                // Each opening with SAML on shows a new code.
                RegenerateSamlAuthCode();
            }

            // While logged in, the dialog can be viewed but settings cannot be saved and the cache
            // cannot be cleared.
            OkButton.IsEnabled = !IsLoggedIn;
            ClearCacheButton.IsEnabled = !IsLoggedIn;
        }

        /// <summary>
        /// Event that occurs before the text input (PreviewTextInput) on the proxy port text box.
        /// </summary>
        private void OnPreviewTextInputProxyPortTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the input, so only digit keystrokes reach the box.
            e.Handled = !new Regex("[0-9]").IsMatch(e.Text);
        }

        /// <summary>
        /// Event that occurs before paste (PreviewExecuted) in the proxy port text box.
        /// </summary>
        private void OnPreviewExecutedProxyPortTextBox(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text does not raise PreviewTextInput, so paste is blocked to keep non-digits
            // out.
            if (e.Command == ApplicationCommands.Paste)
            {
                // Disable CTRL+V & Context Menu.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event that occurs after the proxy password has been changed (PasswordChanged).
        /// </summary>
        private void OnPasswordChangedProxyPasswordBox(object sender, RoutedEventArgs e)
        {
            ViewModel.ProxyPassword = ProxyPasswordBox.Password;
        }

        /// <summary>
        /// Event that occurs after the clear cache button is clicked (Click).
        /// </summary>
        private void OnClickClearCacheButton(object sender, RoutedEventArgs e)
        {
            var result = messageBox.ShowConfirmByResource("TXT_CLEAR_CACHE_CONFIRM_MSG");
            if (result == MessageBoxResult.OK)
            {
                var resultCode = YassfsDll.ClearCache();
                if (resultCode == 0)
                {
                    // On success the usage is shown as zero without asking again. On failure the
                    // real usage is read back.
                    ViewModel.CacheUsage = 0;
                }
                else
                {
                    RefreshCacheUsage();
                }
            }
        }

        /// <summary>
        /// Event that occurs after the "Save the password" checkbox is checked.
        /// </summary>
        private void OnCheckedIsSavePasswordCheckBox(object sender, RoutedEventArgs e)
        {
            IsAutoLoginCheckBox.IsEnabled = true;
        }

        /// <summary>
        /// Event that occurs after the "Save the password" checkbox is unchecked.
        /// </summary>
        private void OnUncheckedIsSavePasswordCheckBox(object sender, RoutedEventArgs e)
        {
            IsAutoLoginCheckBox.IsEnabled = false;
            ViewModel.IsAutoLogin = false;
        }

        /// <summary>
        /// Event that occurs after the "Use CaldarelWork Site" checkbox is checked.
        /// </summary>
        private void OnCheckedMainSiteRadioButton(object sender, RoutedEventArgs e)
        {
            // Checked can fire before the window is fully built. Acting then would overwrite
            // UserSiteDomain.
            if (!IsInitialized) return;
            SiteDomainTextBox.IsEnabled = true;
            ViewModel.SiteDomain = UserSiteDomain;
        }

        /// <summary>
        /// Event that occurs after the "Use Built-in Site" checkbox is checked.
        /// </summary>
        private void OnCheckedSubSiteRadioButton(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized) return;
            SiteDomainTextBox.IsEnabled = false;
            // Keeps what the user typed so choosing the CaldarelWork site again brings it back.
            UserSiteDomain = ViewModel.SiteDomain;
            ViewModel.SiteDomain = "";
        }

        /// <summary>
        /// Event that occurs after the "Authenticationw with CaldarelWork SAML" checkbox is checked.
        /// </summary>
        private void OnCheckedUseSamlCheckBox(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            // If the current SAML certification information input is missing, the input fields for authentication code and saving settings will be hidden.
            // You cannot sign in to CaldarelWork while these fields are hidden.
            // Therefore, these settings cannot be changed.

            // If you turn on the hidden setting here, you will not be able to fix it because sign-in to CaldarelWork is not possible.
            // Therefore, save the setting and log in to CaldarelWork again to fix it.

            // SAML and saved settings cannot be used at the same time.
            vm.IsSavePassword = false;
            // With SAML on, password saving and auto-login are both turned off.
            vm.IsAutoLogin = false;
            IsAutoLoginCheckBox.IsEnabled = false;

            RegenerateSamlAuthCode();
        }

        /// <summary>
        /// Event that occurs after the "Authenticationw with CaldarelWork SAML" checkbox is unchecked.
        /// </summary>
        private void OnUncheckedUseSamlCheckBox(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;

            // Restore the input contents of CaldarelWork SAML authentication information to the time when SAML is enabled.
            // Because these fields are no longer displayed after saving the settings.
            ViewModel.SamlCorporateId = CurrentCorporateId;
            // Auto-login becomes available again only if the password is still being saved.
            IsAutoLoginCheckBox.IsEnabled = vm.IsSavePassword;
            vm.SamlAuthCode = "";
            vm.SamlInputAuthCode = "";
        }


        /// <summary>
        /// Event that occurs after the "Regenerate auth code" button is clicked (Click).
        /// </summary>
        private void OnClickRegenerateAuthCodeButton(object sender, RoutedEventArgs e)
        {
            RegenerateSamlAuthCode();
        }

        /// <summary>
        /// Create an auth code.
        /// </summary>
        private string CreateAuthCode()
        {
#pragma warning disable CA5394
            // ambiguous character is excluded.
            var chars = "abcdefghjkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            // 8 characters from a 55-character alphabet (23 lower, 24 upper, 8 digits). The user
            // must retype the code shown.
            var stringChars = new char[8];
            var random = new Random();
            for (var i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = chars[random.Next(chars.Length)];
            }
#pragma warning restore CA5394
            return new string(stringChars);
        }

        /// <summary>
        /// Event that occurs after the "Clear CaldarelWork SAML authentication information" button is clicked (Click).
        /// </summary>
        private void OnClickClearSamlSettingButton(object sender, RoutedEventArgs e)
        {
            // After this, any corporate ID entered counts as changed and needs the auth code.
            CurrentCorporateId = "";
            ViewModel.UseSaml = false;
            ViewModel.SamlCorporateId = "";
            ViewModel.SamlInputAuthCode = "";
        }

        /// <summary>
        /// Event that occurs after the OK button is clicked (Click).
        /// </summary>
        private async void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // Validate may wait on a network call. The dialog closes only when it returns true.
            if (!await Validate()) return;
            var vm = ViewModel;
            // For the built-in site the stored domain is computed here at save time, not taken
            // from the box.
            vm.SiteDomain = vm.UseMainSite ? vm.SiteDomain : CaldarelSites.GetDefaultDomain(!vm.UseMainSite, UseCertificate, vm.UseSaml);
            Result = new SettingData
            {
                UseProxy = vm.UseProxy,
                ProxyTypeValue = vm.ProxyTypeValue,
                ProxyHost = vm.ProxyHost,
                ProxyPort = vm.ProxyPort,
                ProxyUserName = vm.ProxyUserName,
                ProxyPassword = vm.ProxyPassword,
                ProxyExcludedHost = vm.ProxyExcludedHost,
                IsAutoClearCache = vm.IsAutoClearCache,
                IsSavePassword = vm.IsSavePassword,
                IsAutoLogin = vm.IsAutoLogin,
                Drive = DriveComboBox.SelectedItem.ToString(),
                IsOutputLog = vm.IsOutputLog,
                UseMainSite = vm.UseMainSite,
                SiteDomain = vm.SiteDomain,
                UseSaml = vm.UseSaml,
                SamlCorporateId = vm.SamlCorporateId,
            };
            DialogResult = true;
        }

        /// <summary>
        /// Check to see if the entered content is valid.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Validate()
        {
            // Proxy settings.
            var vm = ViewModel;
            if (vm.UseProxy)
            {
                if (String.IsNullOrEmpty(vm.ProxyHost))
                {
                    messageBox.ShowError($"{FindResource("TXT_ADDRESS")} {FindResource("TXT_NOT_INPUT_MSG")}");
                    ProxyHostTextBox.Focus();
                    return false;
                }
                // Reads the box text directly, so the check sees what is shown even if the bound
                // property did not take the value.
                if (String.IsNullOrEmpty(ProxyPortTextBox.Text))
                {
                    messageBox.ShowError($"{FindResource("TXT_PORT")} {FindResource("TXT_NOT_INPUT_MSG")}");
                    ProxyPortTextBox.Focus();
                    return false;
                }
                if (!ProxyTypeExtend.HasValue(vm.ProxyTypeValue))
                {
                    messageBox.ShowErrorByResource("TXT_UNSUPPORTED_PROXY");
                    ProxyTypeComboBox.Focus();
                    return false;
                }
            }

            // CaldarelWork site settings.
            if (vm.UseMainSite)
            {
                var mainDomain = vm.SiteDomain;
                // The domain must pass IsValid for the current certificate mode and must not be
                // IsActualDr.
                if (!CaldarelSites.IsValid(mainDomain, UseCertificate) || CaldarelSites.IsActualDr(mainDomain))
                {
                    messageBox.ShowErrorByResource("TXT_INVALID_URL_ERROR");
                    SiteDomainTextBox.Focus();
                    return false;
                }
            }

            // The built-in site's domain is empty while editing, so it is worked out as OK does.
            var siteDomain = vm.UseMainSite ? vm.SiteDomain : CaldarelSites.GetDefaultDomain(!vm.UseMainSite, UseCertificate, vm.UseSaml);
            var shouldResetUrl = false;
            try
            {
                // The online SAML check must reach the server being configured, so the API is
                // pointed at the edited domain first.
                if (CurrentSiteDomain != siteDomain)
                {
                    shouldResetUrl = true;
                    // Temporarily set the setting screen domain as the connection destination URL.
                    API.ResetUrl(CaldarelSites.ToUrl(siteDomain));
                }
                // Authenticationw with CaldarelWork SAML non-empty string check.
                if (vm.UseSaml)
                {
                    if (string.IsNullOrEmpty(vm.SamlCorporateId))
                    {
                        messageBox.ShowErrorByResource("TXT_SAML_EMPTY");
                        SamlCorporateIdTextBox.Focus();
                        return false;
                    }
                    // Authenticationw with CaldarelWork SAML cannot be used if you log in with a PKI certificate. 
                    if (UseCertificate)
                    {
                        messageBox.ShowErrorByResource("TXT_SAML_PKI_ENABLED_ERROR");
                        return false;
                    }
                    // Authentication code check.
                    if (vm.SamlCorporateId != CurrentCorporateId)
                    {
                        if (vm.SamlInputAuthCode != vm.SamlAuthCode)
                        {
                            var isEmpty = string.IsNullOrEmpty(vm.SamlInputAuthCode);
                            messageBox.ShowErrorByResource(isEmpty ? "TXT_SAML_EMPTY" : "TXT_SAML_INVALID");
                            SamlInputAuthCodeTextBox.Focus();
                            // A wrong code gets a new one so the same guess cannot be retried. An
                            // empty entry keeps the current code.
                            if (!isEmpty)
                            {
                                RegenerateSamlAuthCode();
                            }
                            return false;
                        }
                    }
                    // Authenticationw with CaldarelWork SAML check.
                    // Check if the SAML certification information you entered is valid.
                    try
                    {
                        // Confirms that SAML is enabled on the server for this corporate ID.
                        var result = await API.GetSAMLLoginInfo(vm.SamlCorporateId);
                        if (!result.Enabled)
                        {
                            messageBox.ShowErrorByResource("TXT_SAML_INVALID");
                            RegenerateSamlAuthCode();
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        // Regenerates first, then lets the outer handler restore the URL and
                        // report the error.
                        RegenerateSamlAuthCode();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                messageBox.ShowError(ex.GetInnermostException());
                return false;
            }
            finally
            {
                // The edits stay in the dialog; the API goes back to the domain in effect, and
                // after OK the caller points it at the saved one.
                if (shouldResetUrl)
                {
                    API.ResetUrl(CaldarelSites.ToUrl(CurrentSiteDomain));
                }
            }

            return true;
        }

        /// <summary>
        /// Event that occurs after the cancel button is clicked (Click).
        /// </summary>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
