/*
 * Puts a tray icon with a context menu on screen and turns its clicks into events for the rest of
 * the application. The constructor builds the menu from application string resources, with each
 * entry raising the matching Request event with this manager as sender, and a left click on the
 * icon raising ClickTrayIcon. Before the menu opens, OnOpeningMenu reads the main window and its
 * MainViewModel to enable or disable entries. Dispose releases the menu and then the icon.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using bralafen.Data;

using Application = System.Windows.Application;
using Icon = System.Drawing.Icon;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;
using Window = System.Windows.Window;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using System.Windows.Input;

namespace bralafen.Forms
{
    internal class NotifyIconManager : IDisposable
    {
        public event MouseEventHandler? ClickTrayIcon;
        public event EventHandler? RequestOpenLogin;
        public event EventHandler? RequestOpenDrive;
        public event EventHandler? RequestHelp;
        public event EventHandler? RequestVersion;
        public event EventHandler? RequestLogout;
        public event EventHandler? RequestShutdown;
        /// <summary>
        /// Must be set before the context menu is first opened, because OnOpeningMenu dereferences
        /// it with the null-forgiving operator.
        /// </summary>
        public Window? MainWindow { get; set; }

        private readonly ContextMenuStrip menu;
        private readonly System.Windows.Forms.NotifyIcon notifyIcon;

        /// <summary>
        /// These accessors depend on the insertion order in the constructor: 0 is open login, 1
        /// open drive, separators at 2 and 5, 6 logout. Moving an entry changes what they return.
        /// </summary>
        private ToolStripItem? OpenLoginToolStripItem => menu?.Items[0];
        private ToolStripItem? OpenDriveToolStripItem => menu?.Items[1];
        private ToolStripItem? LogoutToolStripItem => menu?.Items[6];

        public NotifyIconManager(Application app, Stream icon)
        {
            this.menu = new ContextMenuStrip();
            // FindResource throws when a key is missing, and the cast requires each resource to be
            // a string.
            this.menu.Items.Add((string)app.FindResource("TXT_OPEN_LOGIN"), null
                , (s, a) =>
                {
                    this.RequestOpenLogin?.Invoke(this, a);
                });
            this.menu.Items.Add((string)app.FindResource("TXT_OPEN_DRIVE"), null
                , (s, a) =>
                {
                    this.RequestOpenDrive?.Invoke(this, a);
                });
            this.menu.Items.Add(new ToolStripSeparator());
            this.menu.Items.Add((string)app.FindResource("TXT_HELP"), null
                , (s, a) =>
                {
                    this.RequestHelp?.Invoke(this, a);
                });
            this.menu.Items.Add((string)app.FindResource("TXT_VERSION"), null
                , (s, a) =>
                {
                    this.RequestVersion?.Invoke(this, a);
                });
            this.menu.Items.Add(new ToolStripSeparator());
            this.menu.Items.Add((string)app.FindResource("TXT_LOGOUT"), null
                , (s, a) =>
                {
                    this.RequestLogout?.Invoke(this, a);
                });
            this.menu.Items.Add((string)app.FindResource("TXT_QUIT"), null
                , (s, a) =>
                {
                    this.RequestShutdown?.Invoke(this, a);
                });
            this.menu.Opening += this.OnOpeningMenu;

            this.notifyIcon = new NotifyIcon()
            {
                Visible = true,
                Icon = new Icon(icon),
                Text = "PrimeDrive",
                ContextMenuStrip = this.menu
            };
            // Right clicks are left to the NotifyIcon, which shows the attached ContextMenuStrip
            // itself.
            this.notifyIcon.MouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    this.ClickTrayIcon?.Invoke(this, e);
                }
            };
        }

        private void OnOpeningMenu(object sender, CancelEventArgs e)
        {
            // When the DataContext is not a MainViewModel, the items keep whatever enabled state
            // they had before.
            if (this.MainWindow!.DataContext is MainViewModel vm)
            {
                // Opening the login window is offered only while the main window is hidden; the
                // drive and logout entries need a logged-in session.
                this.OpenLoginToolStripItem!.Enabled = !this.MainWindow.IsVisible;
                this.OpenDriveToolStripItem!.Enabled = vm.IsLoggedIn;
                this.LogoutToolStripItem!.Enabled = vm.IsLoggedIn;
            }
        }

        /// <summary>
        /// The timeout is in milliseconds. The balloon title is fixed and no icon is shown.
        /// </summary>
        public void ShowTooltip(string tooltip, int timeout = 3000)
        {
            this.notifyIcon.ShowBalloonTip(timeout, "PrimeDrive", tooltip, ToolTipIcon.None);
        }

        public void Dispose()
        {
            this.menu?.Dispose();
            this.notifyIcon?.Dispose();
        }
    }
}
