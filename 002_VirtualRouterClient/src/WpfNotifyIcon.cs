using System;
using System.Drawing;
using System.Windows.Forms;

namespace VirtualRouterClient
{
    /// <summary>
    /// The tray icon of the window, over Windows Forms' NotifyIcon.
    /// </summary>
    public class WpfNotifyIcon : IDisposable
    {
        private readonly NotifyIcon _notifyIcon = new NotifyIcon();

        // The icon that a new one replaces is disposed: the window makes a new icon on each
        // refresh.
        public Icon Icon
        {
            get { return _notifyIcon.Icon; }
            set
            {
                Icon replaced = _notifyIcon.Icon;
                _notifyIcon.Icon = value;
                if (replaced != null && replaced != value)
                    replaced.Dispose();
            }
        }

        public string Text
        {
            get { return _notifyIcon.Text; }
            set { _notifyIcon.Text = value; }
        }

        public ContextMenuStrip ContextMenuStrip
        {
            get { return _notifyIcon.ContextMenuStrip; }
            set { _notifyIcon.ContextMenuStrip = value; }
        }

        public event EventHandler DoubleClick
        {
            add { _notifyIcon.DoubleClick += value; }
            remove { _notifyIcon.DoubleClick -= value; }
        }

        public void Show()
        {
            _notifyIcon.Visible = true;
        }

        public void Hide()
        {
            _notifyIcon.Visible = false;
        }

        public void Dispose()
        {
            _notifyIcon.Dispose();
        }
    }
}
