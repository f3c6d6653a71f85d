/*
 * Shows an announcement in a dialog with its last-modified time and a "do not show again" checkbox
 * held in an AnnouncementViewModel. Pressing OK copies the checkbox into ShouldMark and closes
 * with DialogResult true; if the dialog closes any other way, ShouldMark stays false.
 */
using System;
using System.Windows;
using bralafen.Data;
using bralafen.Logs;

namespace bralafen.Controls
{
    public partial class AnnouncementWindow : Window
    {
        /// <summary>
        /// "次回以降表示しない" をチェックした場合にtrue
        /// IsCheckedNotShowAgainをチェックして呼び出し側で制御を行う
        /// </summary>
        public bool ShouldMark { get; private set; }

        public AnnouncementWindow(String message, DateTime modified)
        {
            D.WriteLine($"AnnouncementWindow(message, modified={modified})");

            InitializeComponent();
            // FindResource throws if the label key is missing; the date follows the label as
            // year/month/day and 24-hour hours:minutes.
            DataContext = new AnnouncementViewModel()
            {
                Message = message,
                Modified = $"{FindResource("TXT_MODIFIED_DATE")} {modified:yyyy/MM/dd HH:mm}",
                IsCheckedNotShowAgain = false
            };
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            D.WriteLine($"AnnouncementWindow#OnClickOkButton() > Mark={(DataContext as AnnouncementViewModel).IsCheckedNotShowAgain}");
            ShouldMark = (DataContext as AnnouncementViewModel).IsCheckedNotShowAgain;
            DialogResult = true;
        }
    }
}
