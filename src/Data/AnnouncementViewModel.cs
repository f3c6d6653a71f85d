/*
 * Holds the bindable state of an announcement: its message text, a modification string and a "do
 * not show again" check flag. Each setter stores the new value and raises PropertyChanged only
 * when the value differs, so assigning the same value twice notifies bindings once.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace bralafen.Data
{
    internal class AnnouncementViewModel : INotifyPropertyChanged
    {
        private string? _message;
        public string? Message
        {
            get => this._message;
            set
            {
                // Strings compare by value here, so assigning an equal but distinct string
                // instance raises no notification.
                if (this._message != value)
                {
                    this._message = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
                }
            }
        }
        
        private string? _modified;
        public string? Modified
        {
            get => this._modified;
            set
            {
                if (this._modified != value)
                {
                    this._modified = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Modified)));
                }
            }
        }

        private bool _isCheckedNotShowAgain;
        public bool IsCheckedNotShowAgain
        {
            get => this._isCheckedNotShowAgain;
            set
            {
                if (this._isCheckedNotShowAgain != value)
                {
                    this._isCheckedNotShowAgain = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCheckedNotShowAgain)));

                }
            }
        }

        /// <summary>
        /// Stays null while no handler is attached, and the ?.Invoke calls in the setters then do
        /// nothing.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
