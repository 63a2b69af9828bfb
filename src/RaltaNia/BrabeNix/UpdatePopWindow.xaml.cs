/*
 * Progress pop-up that polls the shared DataManager progress. The update method is hooked to
 * ComponentDispatcher.ThreadFilterMessage, so it runs for each message the UI thread filters. It
 * copies changes into the bar and percentage text and closes itself at 100, unhooking first. In
 * Tello mode the label shows the firmware kind chosen by tello_mainControl_firmware instead of a
 * version.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UpdatePopWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePopWindow : System.Windows.Window
    {
        public bool IsClosed;
        public String Version { set { m_version = value; } }
        private string m_version;
        private DataManager m_data = DataManager.Instance;
        /// <summary>
        /// This is the last value copied from DataManager. It starts at 0, so nothing is redrawn
        /// until the shared progress moves off 0.
        /// </summary>
        private int ProgressValue;
        /// <summary>
        /// 是否是tello的版本更新
        /// </summary>
        private bool m_tello;

        public UpdatePopWindow(bool tello = false)
        {
            InitializeComponent();
            IsClosed = false;
            m_tello = tello;
            if (m_tello)
            {
                if (m_data.tello_mainControl_firmware == 0)
                {
                    textVersion.Text = " Arduino";
                }
                if (m_data.tello_mainControl_firmware == 1)
                {
                    textVersion.Text = " MicroPython";
                }
            }
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
            Shell.WriteLine(Shell.NOTE, "Init,ProgressValue:{0},m_data:{1}",ProgressValue,m_data.ProgressValue);
        }

        /// <summary>
        /// Example: with shared progress 40 and local 0, the bar becomes 40 and the text "40%". At
        /// 100 the shared value is reset to 0 before the window closes, so a later pop-up, whose
        /// local value starts at 0, does not see 100 and close at once.
        /// </summary>
        private void update(ref MSG msg, ref bool handled)
        {
            if (ProgressValue != m_data.ProgressValue)
            {
                if(m_tello == false)
                    textVersion.Text = "V" + m_version;
                ProgressValue = m_data.ProgressValue;
                UpdateProgressBar.Value = ProgressValue;
                UpdateTextBlock.Text = ProgressValue.ToString() + "%";
            }
            if(ProgressValue == 100)
            {
                Shell.WriteLine(Shell.NOTE,"close pop window,ProgressValue:{0},m_data:{1}", ProgressValue, m_data.ProgressValue);
                m_data.ProgressValue = 0;
                OnBtnClose(null,null);
            }
        }
        public void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            // Removing a freshly made delegate works because delegate equality compares target and
            // method, so the handler added in the constructor is detached before closing.
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            IsClosed = true;
        }
    }
}
