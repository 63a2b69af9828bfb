/*
 * Checks for application updates and hands off to an external update.exe. CheckUpdate does nothing
 * unless update.exe exists. A local update.xml that parses as current starts the updater at once.
 * Otherwise a server app config is requested, and its reply handler starts the updater when the
 * server version differs from the built-in string. In both paths, PostMessage stores two values
 * and starts a 400 ms timer that polls until the updater has a main window, then posts
 * WM_DOWNLOAD_COMPLETED with those values.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.IO;

namespace MotorUtility
{
    /// <summary>
    /// 检查APP和配置是否更新
    /// </summary>
    public class SoftUpdateManager
    {
        private static SoftUpdateManager m_instance;
        private DispatcherTimer m_timer;
        private Process m_Process;

        /// <summary>
        /// The value 1 marks the local-update path and makes the timer tick close m_Hwnd. The value
        /// 2 is used when a server version differs.
        /// </summary>
        private int m_updateSwitch;  //更新开关
        private int m_IntAppversion;   //服务器的appversion
        private Window m_Hwnd;

        //构造函数初始化
        private SoftUpdateManager()
        {
            MainThreadEventCenter.Instance.AddEvent( MainEventType.DOWNLOAD_APPCONFG, OnAppConfigDownLoadedEvent);
            // A DispatcherTimer ticks on the dispatcher of the thread that created it, so the
            // window close inside the tick runs on that thread.
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromMilliseconds(400);
            m_timer.Tick += OnPostMessage;
        }

        /// <summary>
        /// With no process, the timer stops. Otherwise ticks continue every 400 ms until the
        /// updater's MainWindowHandle becomes non-zero, and then the message is posted once.
        /// </summary>
        private void OnPostMessage(object sender, EventArgs e)
        {
            m_timer.Start();

            if (m_Process == null)
            {
                m_timer.Stop();
                return;
            }

            if (m_Process.MainWindowHandle != IntPtr.Zero)
            {
                m_timer.Stop();
                // wParam carries the switch and lParam carries the packed version. On the local
                // path the version sent is 0.
                MessageHelper.PostMessage(m_Process.MainWindowHandle, MessageHelper.WM_DOWNLOAD_COMPLETED, (IntPtr)m_updateSwitch, (IntPtr)m_IntAppversion);
                if(m_updateSwitch ==1)
                    m_Hwnd.Close();
            }
        }

        /// <summary>
        /// Creation is not synchronised, so the first access should come from a single thread.
        /// Creating the instance is what registers the app-config handler.
        /// </summary>
        public static SoftUpdateManager Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new SoftUpdateManager();
                return m_instance;
            }
        }


        //处理回调数据
        //检查下载的APPconfig版本与数据中心 是否一致，如果不一致，开启Update 更新
        private void OnAppConfigDownLoadedEvent(AppConfigDownloadedEvent obj)
        {
            string serverAppVersion = obj.ModuleVersion;

            if (serverAppVersion == null)
                return;

            // Any difference from the built-in version string starts the updater. The comparison
            // is an exact string equality, not a version ordering.
            if (serverAppVersion != "V1.0.0.33")
            {
                Shell.WriteLine(Shell.NOTE, "当前APP版本:{0},发现新版本:{1}", "V1.0.0.33", serverAppVersion);
                m_Process = Process.Start("update.exe");

                // MakeLongVersionInt packs the version string into a uint, which is then cast to
                // int to fit the message lParam.
                uint intAppVersion = Utility.MakeLongVersionInt(serverAppVersion);

                if (m_Process != null)
                    PostMessage(2, (int)intAppVersion);
            }


        }

        /// <summary>
        /// The values are stored before the timer starts, so the first tick already sends them.
        /// </summary>
        public void PostMessage(int wparam, int lparam)
        {
            m_updateSwitch = wparam;
            m_IntAppversion = lparam;
            m_timer.Start();
        }

        //如果存取的update.xml中状态为最新。返回真，
        //否则，返回假
        private bool CheckUpdateFormLoacal()
        {
            // Returns true only when update.xml exists and XmlParseLoaclUpdate returns true for
            // it.
            if (File.Exists("update.xml"))
            {
                if (XmlDeviceConfigParse.XmlParseLoaclUpdate("update.xml") == true)
                {
                    return true;
                }
            }

            return false;
        }

        //从服务器检查版本
        private void CheckVersionFormServer()
        {
            ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FTP].PostEvent(new AppConfigDownloadEvent("roboassistant", "0.0.0.0"));
            
        }

        public void CheckUpdate(Window hwnd)
        {
            m_Hwnd = hwnd;

            //如果没有本地升级文件，直接返回
            if (!File.Exists("update.exe"))
            {
                return;
            }

            if (CheckUpdateFormLoacal())
            {
                Shell.WriteLine(Shell.NOTE, "开启本地升级进程");
                m_Process = Process.Start("update.exe");
                PostMessage(1, 0);
                return;
            }

            CheckVersionFormServer();
            

        }
    }

    public class MessageHelper
    {
        /// <summary>
        /// The receiving updater window must interpret this same message number for the posted
        /// values to mean anything.
        /// </summary>
        public const int WM_DOWNLOAD_COMPLETED = 170;

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr wnd, int msg, IntPtr wP, IntPtr lP);
        /// <summary>
        /// PostMessage queues the message and returns without waiting for it to be handled, unlike
        /// SendMessage.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr wnd, int msg, IntPtr wP, IntPtr lP);
    }

}
