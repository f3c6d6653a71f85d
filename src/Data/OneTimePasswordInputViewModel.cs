/*
 * Holds a six-part one-time password as six separately bindable strings backed by one list. The
 * PasswordN properties read and write list slots 0 to 5 in place and notify only their own name.
 * Password joins all slots on each read. SetPasswords pushes a whole list through those setters so
 * each changed field raises its notification, and ClearPasswords uses it to blank all six.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.Generic;

namespace bralafen.Data
{
    public class OneTimePasswordInputViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with six empty strings because every PasswordN accessor indexes a fixed slot, and
        /// a shorter list would make them throw.
        /// </summary>
        private List<string> _passwords = new() { "", "", "", "", "", "" };
        public List<string> Passwords
        {
            get => this._passwords;
            set
            {
                // Compares references, so only assigning a different list object notifies; the
                // PasswordN fields raise nothing when the list is replaced.
                if (value != this._passwords)
                {
                    this._passwords = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Passwords)));
                }
            }
        }

        /// <summary>
        /// Has no change notification of its own. For {"1","2","3","4","5","6"} it returns
        /// "123456", and empty slots simply contribute nothing.
        /// </summary>
        public string Password => string.Join("", this.Passwords);

        public string Password1
        {
            get => this.Passwords[0];
            set
            {
                if (value != this.Passwords[0])
                {
                    // Writes into the shared list in place, which is why the Passwords property
                    // itself raises no notification here.
                    this.Passwords[0] = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password1)));
                }
            }
        }

        public string Password2
        {
            get => this.Passwords[1];
            set
            {
                if (value != this.Passwords[1])
                {
                    this.Passwords[1] = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password2)));
                }
            }
        }

        public string Password3
        {
            get => this.Passwords[2];
            set
            {
                if (value != this.Passwords[2])
                {
                    this.Passwords[2] = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password3)));
                }
            }
        }

        public string Password4
        {
            get => this.Passwords[3];
            set
            {
                if (value != this.Passwords[3])
                {
                    this.Passwords[3] = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password4)));
                }
            }
        }

        public string Password5
        {
            get => this.Passwords[4];
            set
            {
                if (value != this.Passwords[4])
                {
                    this.Passwords[4] = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password5)));
                }
            }
        }

        public string Password6
        {
            get => this.Passwords[5];
            set
            {
                if (value != this.Passwords[5])
                {
                    this.Passwords[5] = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password6)));
                }
            }
        }

        /// <summary>
        /// Needs at least six entries, or indexing throws; extra entries are ignored. Only fields
        /// whose text actually changes raise PropertyChanged.
        /// </summary>
        public void SetPasswords(List<string> passwords)
        {
            this.Password1 = passwords[0];
            this.Password2 = passwords[1];
            this.Password3 = passwords[2];
            this.Password4 = passwords[3];
            this.Password5 = passwords[4];
            this.Password6 = passwords[5];
        }

        public void ClearPasswords()
        {
            this.SetPasswords(new List<string>() { "", "", "", "", "", "" });
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
