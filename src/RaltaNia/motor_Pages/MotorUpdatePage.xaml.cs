/*
 * Lets the user update motor firmware from a local .bin or .enc file or from firmware fetched by
 * the update manager, and shows the current state as a single row in a list view. The constructor
 * registers handlers for the update-result and config-downloaded events, then requests the product
 * config and shows a wait cursor. When the config arrives, the first module's version is compared
 * with the app version; if they differ and no firmware bytes are cached, a download is started.
 * Each update button starts the device update and opens a modal progress window. The result event
 * then reports success or failure and rewrites the row.
 */
namespace RaltaNia.Pages
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using RaltaNia.BrabeNix;
	using System.IO;

    public partial class MotorUpdatePage : Page
    {
        /// <summary>
        /// Set from the first module's version when the config arrives, and shown after a
        /// successful update and in the service-update window; null until then.
        /// </summary>
        private String LatestAppVersion;

        #region prop
        private DataManager m_data = null;
        /// <summary>
        /// Bound as the list view's ItemsSource, so adding or removing rows updates the view.
        /// </summary>
        private ObservableCollection<ListviewDeviceInfo> m_deviceList = new ObservableCollection<ListviewDeviceInfo>();
        #endregion

        #region ctor
        public MotorUpdatePage()
        {
            m_data = DataManager.Instance;
            InitializeComponent();
            this.ListViewUpdateInfo.ItemsSource = m_deviceList;
            // Both handlers are registered before the config request below, so the reply has a
            // receiver.
            MainThreadEventCenter.Instance.AddEvent(EventType.DeviceUpdateRESEvent, new Action<DeviceUpdateRESEvent>(this.OnDeviceUpdateRESEvent));
            MainThreadEventCenter.Instance.AddEvent(EventType.ConfigDownloadedEvent, new Action<ConfigDownloadedEvent>(this.OnGetFirmwareCfg));
            UpdageManager.Instance.GetProductConfig(null, null);
            // Cleared back to an arrow in OnGetFirmwareCfg.
            this.Cursor = Cursors.Wait;


        }
        #endregion

        private void OnGetFirmwareCfg(ConfigDownloadedEvent obj)
        {
            var product = obj.ProductCfgObj;
            // Stored even when null, which marks that no config was received.
            m_data.FirmwareConfigTable = obj.ProductCfgObj;
            this.Cursor = Cursors.Arrow;

            if (product == null)
            {
                LabNet.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Converted to the long form because the check below is an exact string comparison
                // with the module version.
                string curr_version = Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion);
                // Only the first module is considered.
                LatestAppVersion = product.ListModules[0].ModuleVersion;
                if (product.ListModules[0].ModuleVersion != curr_version)
                {
                    // Style index 1 marks the row as outdated; index 0 is used for the up-to-date
                    // row.
                    m_deviceList.Add(new ListviewDeviceInfo(curr_version, product.EnforceTime, "Formal", 1));
                    // OnUpdateFromService refuses to run until these bytes exist, so the download
                    // starts here only if nothing is cached.
                    if (m_data.BytesFirmware == null)
                    {
                        UpdageManager.Instance.GetProductFirmware();
                    }
                }
                else
                {
                    m_deviceList.Add(new ListviewDeviceInfo(product.ListModules[0].ModuleVersion, product.EnforceTime, "Latest version", 0));
                }
            }
        }

        private void OnDeviceUpdateRESEvent(DeviceUpdateRESEvent obj)
        {
            if (obj.Result == 0)
            {
                UpdatePopWindowSuccess updateWindow = new UpdatePopWindowSuccess();
                // ShowDialog blocks, so the row is rewritten only after the user closes the
                // success window.
                updateWindow.ShowDialog();

                ListviewDeviceInfo one = null;
                // No row exists if the config never arrived, so one is built from the app version
                // and the current time.
                if (m_deviceList.Count < 1)
                {
                    one = new ListviewDeviceInfo(Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion), DateTime.Now.ToString(), "Latest version", 0);
                    m_deviceList.Add(one);
                }
                else
                {
                    one = m_deviceList[0];
                    // ListviewDeviceInfo raises no change notifications. Removing the row and
                    // adding it back is what makes the list view show the edited values. Any other
                    // rows are dropped.
                    m_deviceList.Clear();

                    one.All = "Latest version";
                    one.Version = LatestAppVersion;
                    one.StyleIndex = 0;
                    m_deviceList.Add(one);
                }
                DeviceManager.Instance.CheckAllDeviceInfo("motor");
            }
            else
            {
                UpdatePopWindowFailed updateWindow = new UpdatePopWindowFailed();
                updateWindow.ShowDialog();
            }
        }

        #region misc
        private void ListViewBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            m_data.ProgressValue = 0;

            // Searches the working directory and takes the first file whose name ends in .bin or
            // .enc, in the order GetFiles returns them; the suffix check is case-sensitive.
            string[] files = Directory.GetFiles(@"./");
            String file = "";
            foreach (var f in files)
            {
                if (f.EndsWith(".bin") || f.EndsWith(".enc"))
                {
                    file = f;
                    break;
                }
            }
            // An empty name means no match. The message asks the user to copy the firmware into
            // the current directory.
            if (file.Length <= 0)
            {
                MessageBox.Show("当前目录没有以.bin或.enc结尾的固件，请拷贝至当前目录");
                return;
            }

            UpdageManager.Instance.UpdateDevice("motor", file, m_data.Commom_Robot);
            UpdatePopWindow window = new UpdatePopWindow();
            // A local file has no known version, so a fixed version string is shown.
            window.Version = "0.0.0.0";
            Shell.WriteLine(Shell.LTYPE.TRACE, "open pop window");
            window.ShowDialog();
            Shell.WriteLine(Shell.LTYPE.TRACE, "ok");
        }
        private void OnUpdateFromService(object sender, RoutedEventArgs e)
        {
            // Null means the background download has not finished, and the user is told to retry
            // later.
            if (m_data.BytesFirmware != null)
            {
                Shell.WriteLine(Shell.LTYPE.PROMPT, "select update version is :{0}", LatestAppVersion);
                m_data.ProgressValue = 0;
                UpdageManager.Instance.UpdateDevice("motor", "firmware.bin.enc", m_data.Commom_Robot);
                UpdatePopWindow window = new UpdatePopWindow();
                window.Version = LatestAppVersion;
                Shell.WriteLine(Shell.LTYPE.TRACE, "open pop window");
                window.ShowDialog();
                Shell.WriteLine(Shell.LTYPE.TRACE, "ok");
            }
            else
            {
                MessageBox.Show("正在后台下载固件,请稍后重试");
            }
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {

            // Removes both handlers registered in the constructor so the page stops receiving
            // these events once unloaded.
            MainThreadEventCenter.Instance.RemoveEvent(EventType.DeviceUpdateRESEvent);
            MainThreadEventCenter.Instance.RemoveEvent(EventType.ConfigDownloadedEvent);
        }
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (m_data.BTestFlag)
            {
                BtnLocalUpdate.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the button keeps its layout space.
                BtnLocalUpdate.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #endregion
    }

    /// <summary>
    /// Row model for the list view. Its properties are plain fields without change notification, so
    /// the page re-adds a row to display edits.
    /// </summary>
    public class ListviewDeviceInfo
    {
        private String _version;
        private String _updatetime;
        private String _all;
        private Int32 _styleInex;
        public string All
        {
            set { _all = value; }
            get
            {
                return this._all;
            }
        }
        public string Updatetime
        {
            set { _updatetime = value; }
            get
            {
                return this._updatetime;
            }
        }
        public string Version
        {
            set { _version = value; }
            get
            {
                return this._version;
            }
        }

        public ListviewDeviceInfo(String version, String updatetime, String all, Int32 styleindex)
        {
            _version = version;
            _updatetime = updatetime;
            _all = all;
            _styleInex = styleindex;
        }

        public int StyleIndex
        {
            set { _styleInex = value; }
            get
            {
                return this._styleInex;
            }
        }
    }
}
