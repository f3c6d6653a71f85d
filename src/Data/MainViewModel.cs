/*
 * Holds login-screen state for data binding: login flag, corporate and user IDs, password,
 * certificate list and selection, and the current SettingData. Each notifying property stores the
 * value and raises PropertyChanged with its own name only when the value differs. CertIssuer and
 * CertSerialNumber are plain auto-properties that raise nothing, and CertIssuerCN is recomputed
 * from CertIssuer on every read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace bralafen.Data
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private bool _isLoggedIn;
        private string _corporateId;
        private string _userId;
        /// <summary>
        /// Starts as an empty string rather than null, so a binding sees "" before the first
        /// assignment.
        /// </summary>
        private string _password = "";
        private bool _useCertificate;
        /// <summary>
        /// Starts as an empty list, so Certificates is non-null until something assigns null.
        /// </summary>
        private List<ClientCertificate> _certificates = new List<ClientCertificate>();
        /// <summary>
        /// Defaults to 0, and nothing here checks it against the size of Certificates, so an empty
        /// list with index 0 is a possible state.
        /// </summary>
        private int _certificateIndex;

        private SettingData _setting = new SettingData();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                // The inequality guard keeps two-way bindings from re-raising events for a value
                // they just wrote; the same guard is repeated in every notifying setter.
                if (_isLoggedIn != value)
                {
                    _isLoggedIn = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoggedIn)));
                }
            }
        }

        /// <summary>
        /// 企業ID
        /// </summary>
        public string CorporateId
        {
            get => _corporateId;
            set
            {
                if (_corporateId != value)
                {
                    _corporateId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorporateId)));
                }
            }
        }

        /// <summary>
        /// 利用者ID
        /// </summary>
        public string UserId
        {
            get => _userId;
            set
            {
                if (_userId != value)
                {
                    _userId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserId)));
                }
            }
        }

        /// <summary>
        /// パスワード
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
                }
            }
        }

        /// <summary>
        /// 証明書利用フラグ
        /// </summary>
        public bool UseCertificate
        {
            get => _useCertificate;
            set
            {
                if (_useCertificate != value)
                {
                    _useCertificate = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseCertificate)));
                }
            }
        }

        /// <summary>
        /// クライアント証明書のリスト
        /// </summary>
        public List<ClientCertificate> Certificates
        {
            get => _certificates;
            set
            {
                // Compares list references: assigning a new list raises PropertyChanged, but
                // adding to or removing from the current list raises nothing, since List<T> has no
                // change notification.
                if (_certificates != value)
                {
                    _certificates = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Certificates)));
                }
            }
        }

        /// <summary>
        /// 選択中のクライアント証明書
        /// </summary>
        public int CertificateIndex
        {
            get => _certificateIndex;
            set
            {
                if (_certificateIndex != value)
                {
                    _certificateIndex = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CertificateIndex)));
                }
            }
        }

        public SettingData Setting
        {
            get => _setting;
            set
            {
                // Also a reference comparison, and SettingData raises no events, so editing the
                // current instance's properties is not announced; assigning a different instance,
                // such as one from Clone, is.
                if (_setting != value)
                {
                    _setting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Setting)));
                }
            }
        }

        /// <summary>
        /// クライアント証明書の発行者 - PKI中のみ
        /// </summary>
        public string CertIssuer { get; set; }
        /// <summary>
        /// クライアント証明書の発行者CN - PKI中のみ
        /// </summary>
        public string CertIssuerCN => CertIssuer?.CN();
        /// <summary>
        /// クライアント証明書のシリアル番号 - PKI中のみ
        /// </summary>
        public string CertSerialNumber { get; set; }
    }
}
