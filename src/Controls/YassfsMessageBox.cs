/*
 * Wraps the WPF MessageBox so that each dialog is owned by one window and its text and titles can
 * be looked up by resource key on that window. Instances come only from CreateInstance; the
 * UserControl overload finds the hosting window and throws if there is none. An
 * HtmlResponseException opens a modal HtmlResponseErrorWindow, while any other exception shows its
 * Message in an error box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using bralafen.Logs;
using bralafen.Net;

namespace bralafen.Controls
{
    internal class YassfsMessageBox
    {
        // ========================================================================
        //
        // Constructor
        //
        private YassfsMessageBox()
        {
        }

        public static YassfsMessageBox CreateInstance(Window owner)
        {
            return new YassfsMessageBox
            {
                Owner = owner
            };
        }

        public static YassfsMessageBox CreateInstance(UserControl userControl)
        {
            // Window.GetWindow returns null for a control not yet placed in a window, so callers
            // must wait until the control has loaded.
            return CreateInstance(Window.GetWindow(userControl) ?? throw new Exception("UserControlからWindowが取得できなかった。"));
        }


        // ========================================================================
        //
        // Properties
        //
        private Window Owner { get; set; }

        private MessageBoxResult Show(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(Owner, message, title, button, image);
        }

        private string FindString(string key)
        {
            // FindResource searches the owner window and then application resources, and throws if
            // the key is missing; the cast fails for a resource that is not a string.
            return (string)this.Owner.FindResource(key);
        }

        // ========================================================================
        //
        // Method
        //
        private MessageBoxResult ShowOk(string message, string title)
        {
            D.WriteLine($"ShowOk(message={message}, title={title})");
            return Show(message, title, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public MessageBoxResult ShowOkByResource(string messageKey, string titleKey)
        {
            return ShowOk(FindString(messageKey), FindString(titleKey));
        }

        private MessageBoxResult ShowConfirm(string message, string title)
        {
            D.WriteLine($"YassfsMessageBox#ShowConfirm(message={message}, title={title})");
            return Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        public MessageBoxResult ShowConfirm(string message)
        {
            return ShowConfirm(message, FindString("TXT_CONFIRM"));
        }

        public MessageBoxResult ShowConfirmByResource(string key)
        {
            return ShowConfirm(FindString(key), FindString("TXT_CONFIRM"));
        }

        public MessageBoxResult ShowConfirmByResource(string messageKey, string titleKey)
        {
            return ShowConfirm(FindString(messageKey), FindString(titleKey));
        }

        public MessageBoxResult ShowError(string message, string title)
        {
            D.WriteLine($"YassfsMessageBox#ShowError(message={message}, title={title})");
            return Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public MessageBoxResult ShowError(string message)
        {
            // The title comes from the TXT_ERROR resource.
            return ShowError(message, FindString("TXT_ERROR"));
        }

        public MessageBoxResult ShowErrorByResource(string messageKey, string titleKey)
        {
            return ShowError(FindString(messageKey), FindString(titleKey));
        }

        public MessageBoxResult ShowErrorByResource(string key)
        {
            return ShowError(FindString(key));
        }

        public MessageBoxResult ShowError(Exception ex)
        {
            // The HTML window's result is not read; OK is returned once it closes.
            if (ex is HtmlResponseException htmlResponseException)
            {
                D.WriteLine(htmlResponseException.Message);
                new HtmlResponseErrorWindow(htmlResponseException)
                {
                    Owner = this.Owner
                }.ShowDialog();
                return MessageBoxResult.OK;
            }
            else
            {
                return ShowError(ex.Message);
            }
        }
    }
}
