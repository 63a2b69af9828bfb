/*
 * Hosts a frame that switches between the AI model loading page and the hub upgrade page. Before
 * each switch, or on leaving, ClosePage calls Close on the current page so that its timers stop
 * and its handlers leave the shared updater. The back button also stops VerionChecker and posts
 * BackToHomeEvent to the main-thread event centre.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RaltaNia;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Windows.Markup;
using System.Runtime.InteropServices.ComTypes;
using RaltaNia.AIEdu.Visual;

namespace RaltaNia.BrabeNix
{
    public partial class AIEduControl : UserControl
    {
        #region 数据定义
        private bool loaded = false;
        private bool mouseOut = false;

        private int pageIndex;
        #endregion
        public AIEduControl()
        {
            InitializeComponent();
            LoadFrame();
        }

        #region 事件
        /// <summary>
        /// Stops the version checker and closes the hosted page before the event asks the host to
        /// return home.
        /// </summary>
        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            VerionChecker.Instance.Stop();

            ClosePage();

            MainThreadEventCenter.Instance.PostEvent(new BackToHomeEvent());
        }

        //退出当前页面：AI 或 Hub
        private void ClosePage()
        {
            (frame.Content as AIEduLoadModelPage)?.Close();
            (frame.Content as HubUpgrade)?.Close();
        }

        /// <summary>
        /// The constructor shows the AI model page first; a navigation failure is only logged.
        /// </summary>
        private void LoadFrame()
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/AIEdu/Visual/AIEduLoadModelPage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }
        private void OnAIUpgrade(object sender, RoutedEventArgs e)
        {
            // Closing first keeps a HubUpgrade page from polling ports after it leaves the frame.
            ClosePage();
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/AIEdu/Visual/AIEduLoadModelPage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }
        private void OnHubUpgrade(object sender, RoutedEventArgs e)
        {
            // Each visit navigates to a new HubUpgrade page, which registers its own timers and
            // handlers in its constructor.
            ClosePage();
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/AIEdu/Visual/HubUpgrade.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }
        #endregion
    }
}
