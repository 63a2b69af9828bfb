using System;
using System.Windows;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// 登录：向 LoginService 发登录请求，收到 LoginAckEvent 后关闭（DataManager.Login 由主窗口置位）
    /// </summary>
    public partial class LoginWindow : Window
    {
        private Action<LoginAckEvent> m_onAck;

        public LoginWindow()
        {
            InitializeComponent();
            m_onAck = e => Close();
            MainThreadEventCenter.Instance.AddEvent(EventsCode.LoginAck, m_onAck);
        }

        private void OnBtnLogin(object sender, RoutedEventArgs e)
        {
            btnLogin.IsEnabled = false;
            ServiceManager.GetService(ServiceID.LoginService).PostEvent(new BaseEvent { id = EventsCode.ReqLogin });
        }

        private void OnClosed(object sender, EventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.LoginAck, m_onAck);
        }
    }
}
