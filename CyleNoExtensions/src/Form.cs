/*
 * A hidden window, minimized with no taskbar entry, that can show a tray balloon message using an
 * icon loaded from icon.ico. The constructor builds the window layout, loads the icon and creates
 * the tray icon. ShowNotification puts the text and icon on the tray icon before showing the
 * balloon. Dispose releases the container and the loaded icon.
 */
using System.Windows.Forms;

namespace CyleNoExtensions
{
    public class Form : System.Windows.Forms.Form
    {
        NotifyIcon notification;
        System.Drawing.Icon _defaultNotifyIcon;
        private System.ComponentModel.IContainer components;

        public Form()
        {
            InitializeComponent();
            // The path is relative, so it is resolved against the process's current directory
            // rather than the executable's folder.
            _defaultNotifyIcon = new System.Drawing.Icon("icon.ico");
            components = new System.ComponentModel.Container();
            // The NotifyIcon is owned by components, so Dispose below releases it together with the
            // form; the loaded icon is disposed beside it.
            notification = new NotifyIcon(components);
        }

        public void ShowNotification(string message)
        {
            notification.BalloonTipText = message;
            notification.Icon = _defaultNotifyIcon;
            // The balloon is asked to show for 3500 ms, once the icon is in the tray.
            notification.Visible = true;
            notification.ShowBalloonTip(3500);
        }

        #region Dispose method

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                _defaultNotifyIcon.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form));
            this.SuspendLayout();
            // Form
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(120, 0);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.WindowState = FormWindowState.Minimized;
            this.ResumeLayout(false);
        }
    }
}
