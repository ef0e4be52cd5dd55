// Stand-in for the Windows CE only assembly Microsoft.WindowsCE.Forms, which cannot be had on a
// desktop. It holds only the members the project calls: MessageWindow, Message and InputPanel.
using System;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// A window message as MessageWindow.WndProc receives it.
    /// </summary>
    public struct Message
    {
        private IntPtr m_hwnd;
        private int m_msg;
        private IntPtr m_wparam;
        private IntPtr m_lparam;

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message m = new Message();
            m.m_hwnd = hWnd;
            m.m_msg = msg;
            m.m_wparam = wparam;
            m.m_lparam = lparam;
            return m;
        }

        public IntPtr HWnd { get { return m_hwnd; } set { m_hwnd = value; } }
        public int Msg { get { return m_msg; } set { m_msg = value; } }
        public IntPtr WParam { get { return m_wparam; } set { m_wparam = value; } }
        public IntPtr LParam { get { return m_lparam; } set { m_lparam = value; } }
    }

    /// <summary>
    /// An invisible window that hands every message sent to its Hwnd to WndProc. On the desktop it
    /// is a System.Windows.Forms.NativeWindow.
    /// </summary>
    public class MessageWindow : IDisposable
    {
        private Receiver m_receiver;

        public MessageWindow()
        {
            m_receiver = new Receiver(this);
            m_receiver.CreateHandle(new System.Windows.Forms.CreateParams());
        }

        public IntPtr Hwnd
        {
            get { return m_receiver.Handle; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        public void Dispose()
        {
            m_receiver.DestroyHandle();
        }

        private class Receiver : System.Windows.Forms.NativeWindow
        {
            private MessageWindow m_owner;

            internal Receiver(MessageWindow owner)
            {
                m_owner = owner;
            }

            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                Message msg = Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam);
                m_owner.WndProc(ref msg);
                base.WndProc(ref m);
            }
        }
    }

    /// <summary>
    /// The soft input panel (on-screen keyboard). A desktop has none, so only the flag is kept.
    /// </summary>
    public class InputPanel
    {
        private bool m_enabled = false;

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
    }
}
