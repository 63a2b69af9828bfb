/*
 * Full-window notice that covers ParentWindow once it has rendered. Its button posts
 * BackToHomeEvent, and the window closes itself on that button only when it was constructed with
 * auto close set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// Interaction logic for SerialDisconnectWindow.xaml
    /// </summary>
    public partial class SerialDisconnectWindow : Window
    {
        /// <summary>
        /// 自动关闭，点击后返回页面将自动关闭窗口并返回页面
        /// </summary>
        private bool m_autoClose;

        public Window ParentWindow = null;


        public SerialDisconnectWindow()
        {
            InitializeComponent();
        }

        public SerialDisconnectWindow(bool _autoClose)
        {
            InitializeComponent();
            m_autoClose = _autoClose;
        }

        /// <summary>
        /// ParentWindow must be set before the window is shown, because it is read here. A
        /// maximized parent makes this window maximized; otherwise the window copies the parent's
        /// position and size so that it covers it exactly.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
 	        base.OnContentRendered(e);
            if (ParentWindow.WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                this.Left = ParentWindow.Left;
                this.Top  = ParentWindow.Top;
                this.Height = ParentWindow.Height;
                this.Width  = ParentWindow.Width;
                
            }
        }

        /// <summary>
        /// With the parameterless constructor m_autoClose stays false, so the window remains open
        /// after the event is posted.
        /// </summary>
        private void OnBtnBackToFirstpage(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.PostEvent(new BackToHomeEvent());

            Shell.WriteLine("closed in the wind");
            if (m_autoClose)
            {
                Close();
            }
        }
    }
}
