/*
 * Drives firmware upgrades of a Tello WiFi module and an ESP32 control board over one serial port,
 * and shows current and latest versions for both in a two-row list. A 200 ms DispatcherTimer
 * drives the page: each tick rebuilds the port combo box or reacts to the selected port vanishing,
 * watches the flashing process, and copies version checker and firmware loader state into the
 * rows. While the port toggle is on and nothing else is using the port, the page holds the port
 * open itself through tempPort. Each upgrade or check path first releases that held port. The
 * timer reopens it only once every dialog reference is cleared and version checking has finished
 * or failed. Flashing runs esptool.exe through Processer with a list of argument strings, and the
 * version checker is restarted afterwards. When data.TT_Test is set, user prompts are skipped and
 * the result is checked against two version text boxes.
 */
using RaltaNia.BrabeNix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RaltaNia.Tello_Pages
{
    public partial class TelloUpdatePage : Page
    {
        #region Fields

        /// <summary>
        /// COM name taken from the selected combo item by Utility.GetPortCOM. It is used to match
        /// ports in the refreshed list and is passed to the upgrade dialogs, the version checker
        /// and the esptool command lines.
        /// </summary>
        string curSelectPort;
        /// <summary>
        /// Set when the ManualFreePort dialog has been shown, and cleared on the next successful
        /// open. While set, ClosePortWithPortDisConnect does not show the disconnection notice.
        /// </summary>
        bool showManualed;

        //自动升级用的各个流程
        TelloTester tester;
        TelloUpdater updater;
        TelloFirmwareLoader loader;
        VerionChecker versionChecker;
        /// <summary>
        /// Null whenever no flashing run is in progress. UpdateProcessState polls it on every tick
        /// and resets it to null once the run finishes, fails or is killed.
        /// </summary>
        Processer processer;

        LanguageManager lang;

        /// <summary>
        /// Runs on the UI thread. It keeps ticking inside the nested loops of modal ShowDialog
        /// calls, so polling continues while upgrade dialogs are open.
        /// </summary>
        DispatcherTimer updateTimer;

        /// <summary>
        /// Always holds exactly two rows: index 0 is the WiFi module and index 1 is the ESP32
        /// board. The code reads them by index.
        /// </summary>
        public ObservableCollection<TelloDeviceInfo> deviceList;

        /// <summary>
        /// The page's own hold on the port while the toggle is on and the page is idle. It must be
        /// closed before esptool, the updater dialogs or the version checker use the port. While it
        /// is non-null, OnUpdate does not create another.
        /// </summary>
        TelloSerialPort tempPort;

        DataManager data;
        /// <summary>
        /// Time of the last toggle open or close. OnUpdate re-enables the toggle once more than 100
        /// ms have passed since then.
        /// </summary>
        DateTime lastTransTime;
        /// <summary>
        /// Modeless disconnection notice. It is closed when the lost port shows up again in the
        /// list.
        /// </summary>
        SerialDisconnectWindow exceptionTip;
        RaltaNia.Tello.TelloFirmwareSelectWindow firmwareWindow;
        /// <summary>
        /// While any of stepWindow, telloUpdating or firmwareWindow is non-null, OnUpdate will not
        /// reopen tempPort. CloseWindows clears all three.
        /// </summary>
        UpdatePopWindow stepWindow;
        RaltaNia.Tello.TelloUpdating telloUpdating;
        RaltaNia.Tello.Visuals.ManualFreePort manualFreePortWindow;
        RaltaNia.Tello.Visuals.Test upgradeOK;
        #endregion

        public TelloUpdatePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because Init uses named controls such as
            // ListViewUpdateInfo, portsList and testBtn.
            Init();
        }

        /// <summary>
        /// 构造函数调用
        /// </summary>
        private void Init()
        {
            // All collaborators are shared singletons, so their state lasts beyond this page
            // instance.
            data = DataManager.Instance; 
            tester = TelloTester.Instance;
            updater = TelloUpdater.Instance;
            lang = LanguageManager.Instance;
            loader = TelloFirmwareLoader.Instance;
            versionChecker = VerionChecker.Instance;

            // Starts the firmware loader. Its Step and Info later fill the latest-version and
            // update-time columns.
            loader.Start("");

            deviceList = new ObservableCollection<TelloDeviceInfo>();

            ListViewUpdateInfo.ItemsSource = deviceList;

            string wifideviceStr = Application.Current.FindResource("Tello_WiFi").ToString();
            string esp32deviceStr = Application.Current.FindResource("Tello_ESP32").ToString();

            // The order of these two adds sets the row indexes that every other method relies on.
            deviceList.Add(new TelloDeviceInfo(wifideviceStr, "wifi"));
            deviceList.Add(new TelloDeviceInfo(esp32deviceStr, "esp32"));
            
            updateTimer = new DispatcherTimer();
            updateTimer.Interval = TimeSpan.FromMilliseconds(200);
            updateTimer.Tick += OnUpdate;
            // The first tick comes after 200 ms, so the port list is also filled once directly
            // below.
            updateTimer.Start();

            UpdatePorts();

            // The test controls stay disabled until versions are known. UpdateVerionAndButtonState
            // enables them.
            testBtn.IsEnabled = false;
            versionBox1.IsEnabled = false;
            versionBox2.IsEnabled = false;

            // The test controls are only visible when data.BTestFlag is set.
            if (!data.BTestFlag)
            {
                testBtn.Visibility = Visibility.Hidden;
                versionBox1.Visibility = Visibility.Hidden;
                versionBox2.Visibility = Visibility.Hidden;
            }

            //测试
            Shell.Log("当前工作路径1为{0}", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
            Shell.Log("当前工作路径2为{0}", Directory.GetCurrentDirectory());

        }

        /// <summary>
        /// 更新函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUpdate(object sender, EventArgs e)
        {
            // Ports are refreshed first, so a lost port is handled before process state and
            // versions are read on the same tick.
            UpdatePorts();
            UpdateProcessState();
            UpdateVerionAndButtonState();

            // Opening or closing the port disables the toggle and stamps lastTransTime. This
            // re-enables it after 100 ms to debounce repeated clicks.
            if (!portToggle.IsEnabled)
            { 
                TimeSpan diff = DateTime.Now - lastTransTime;
                if (diff.TotalMilliseconds > 100)
                {
                    portToggle.IsEnabled = true;
                };
            }


            // Reopens the held port only when the toggle is on, no upgrade dialog reference
            // remains, and version checking has settled. For example, after flashing,
            // UpdateControlBoard starts the checker, so ticks return early while it is Checking.
            // Once it reports Finish or Failed, CreateTempPort runs.
            if (tempPort == null)
            {
                if (portToggle.IsChecked.Value)
                {
                    if (telloUpdating != null || stepWindow != null || firmwareWindow != null)
                        return;
                    if (versionChecker.Step != CheckerStep.Finish &&
                        versionChecker.Step != CheckerStep.Failed)
                        return;
                    else
                    {
                        CreateTempPort();
                    }
                }
            }
        }

        /// <summary>
        /// Closes only upgradeOK. The other three are dropped as references, which is what lets
        /// OnUpdate reopen tempPort.
        /// </summary>
        void CloseWindows()
        {
            upgradeOK?.Close();
            upgradeOK = null;
            stepWindow = null;
            telloUpdating = null;
            firmwareWindow = null;
        }

        /// <summary>
        /// 刷新刷机流程状态
        /// </summary>
        void UpdateProcessState()
        {
            // Nothing to watch unless a flashing run was started by UpdateControlBoard.
            if (processer == null)
                return;

            // The progress window was closed while esptool was still running. The process is
            // killed and the user is shown the ManualFreePort dialog, or the test run is stopped
            // in test mode.
            if (stepWindow != null && stepWindow.IsClosed && processer.Step == ProcesserStep.Running)
            {
                processer.Kill();
                processer = null;

                CloseWindows();

                if (data.TT_Test)
                {
                    TestStop();
                    return;
                }

                manualFreePortWindow = new RaltaNia.Tello.Visuals.ManualFreePort(curSelectPort);
                showManualed = true;
                manualFreePortWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                manualFreePortWindow.Owner = Window.GetWindow(this);
                manualFreePortWindow.ShowDialog();

                // The toggle is switched off after the dialog returns, so the page does not go on
                // holding the port.
                portToggle.IsChecked = false;
            }
            else if (processer.Step == ProcesserStep.Finish)
            {
                processer = null;
                CloseWindows();
                
                if (data.TT_Test)
                {
                    // Both boxes are first reset to white, and then each box whose text equals
                    // tester.curver turns green. With boxes "1.0" and "2.0" and curver "2.0", only
                    // versionBox2 turns green.
                    tester.Step = TestStep.Finish;
                    versionBox1.Background = System.Windows.Media.Brushes.White;
                    versionBox2.Background = System.Windows.Media.Brushes.White;
                    if (tester.curver == versionBox1.Text)
                    {
                        versionBox1.Background = System.Windows.Media.Brushes.Green;
                    }
                    if (tester.curver == versionBox2.Text)
                    {
                        versionBox2.Background = System.Windows.Media.Brushes.Green;
                    }
                    
                }
                else
                {
                    // This success dialog is a local variable, not the upgradeOK field, so
                    // CloseWindows and CloseUpdate do not touch it.
                    RaltaNia.Tello.Visuals.UpGradeOK m = new RaltaNia.Tello.Visuals.UpGradeOK();
                    m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    m.Owner = Window.GetWindow(this);
                    m.ShowDialog();
                }
            }
            else if (processer.Step == ProcesserStep.Failed)
            {
                processer = null;

                CloseWindows();

                if (data.TT_Test)
                {
                    TestStop();
                    return;
                }

                // Shown when the process reports Failed outside test mode. In test mode TestStop
                // shows its own message instead.
                var popWindow = new UpdatePopWindowFailed(Application.Current.FindResource("Tello_UpdateFail").ToString());
                popWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                popWindow.Owner = Window.GetWindow(this);
                popWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 将获取的版本信息更新到界面中来
        /// </summary>
        void UpdateVerionAndButtonState()
        {
            //当前版本信息
            if (versionChecker.Step == CheckerStep.Checking)
            {
                // Both rows show the querying text while the checker is running.
                deviceList[0].CurrentVersion = Application.Current.FindResource("Tello_Querying").ToString();
                deviceList[1].CurrentVersion = Application.Current.FindResource("Tello_Querying").ToString();
            }
            else if (versionChecker.Step == CheckerStep.Failed)
            {
                if (versionChecker.TelloWifiVerion == "0.0.0.0")
                    deviceList[0].CurrentVersion = Application.Current.FindResource("Tello_QueryFail").ToString();
                else
                    deviceList[0].CurrentVersion = versionChecker.TelloWifiVerion;

                if (versionChecker.Esp32Version == "0.0.0.0")
                    deviceList[1].CurrentVersion = Application.Current.FindResource("Tello_QueryFail").ToString();
                else
                    deviceList[1].CurrentVersion = versionChecker.Esp32Version;
            }
            else if (versionChecker.Step == CheckerStep.Finish)
            {
                deviceList[0].CurrentVersion = versionChecker.TelloWifiVerion;
                deviceList[1].CurrentVersion = versionChecker.Esp32Version;
            }


            //最新版本信息
            if (loader.Step == TelloLoderStep.Loading)
            {
                deviceList[0].LatestVersion = Application.Current.FindResource("Tello_Querying").ToString();
                deviceList[1].LatestVersion = Application.Current.FindResource("Tello_Querying").ToString();
                deviceList[0].UpgradeTime = "";
                deviceList[1].UpgradeTime = "";
            }
            else
            {
                // Any loader step other than Loading reads loader.Info, not only Finish. Both rows
                // share the same update time.
                deviceList[0].LatestVersion = loader.Info._2401version;
                deviceList[1].LatestVersion = loader.Info._2402version;
                deviceList[0].UpgradeTime = loader.Info.updateTime;
                deviceList[1].UpgradeTime = loader.Info.updateTime;
            }
            //Image显示
            {
                // The style change and the enabling of the test controls need all three: toggle
                // on, loader finished, and checker settled. Each early return ends the whole
                // method.
                if (!portToggle.IsChecked.Value)
                    return;

                if (loader.Step != TelloLoderStep.Finish)
                    return;

                if (versionChecker.Step != CheckerStep.Finish &&
                    versionChecker.Step != CheckerStep.Failed)
                    return;

                // Each property is written only when its value differs, so repeated ticks do not
                // write the same value again.
                if (deviceList[0].StyleIndex != 1)
                    deviceList[0].StyleIndex = 1;

                if (deviceList[1].StyleIndex != 1)
                    deviceList[1].StyleIndex = 1;

                // The test controls stay disabled during a test run. OnStartTest disables them and
                // TestStop enables them again.
                if (data.TT_Test == false)
                {
                    if (!testBtn.IsEnabled)
                        testBtn.IsEnabled = true;

                    if (!versionBox1.IsEnabled)
                        versionBox1.IsEnabled = true;

                    if (!versionBox2.IsEnabled)
                        versionBox2.IsEnabled = true;
                }
            }

        }

        /// <summary>
        /// 更新串口列表的显示
        /// </summary>
        void UpdatePorts()
        {
            string[] portList = HardWareCheck.GetStringSerialPorts();

            //如果需要更新
            if (CheckIsUpdatePorts(portList))
            {
                //如果之前有，但现在为空了，那清除下拉框内容
                if (portList.Length == 0 && portsList.Items.Count > 0)
                {
                    // The list was emptied, so the selection is cleared too. The toggle check
                    // below still runs and treats the empty list as a lost port.
                    portsList.Items.Clear();
                    portsList.SelectedIndex = -1;
                }

                //发现串口丢失则停止，空引用的发生大多是手动改串口
                if (portToggle.IsChecked.Value)
                {
                    //断开的情况，需要停止
                    var isHas = false;

                    // Items are compared by their COM part, so a changed display name for the same
                    // COM port still counts as present.
                    foreach (var pName in portList)
                    {
                        if (Utility.GetPortCOM(pName) == curSelectPort)
                            isHas = true;
                        if (isHas)
                            break;
                    }

                    if (portList.Length == 0 || !isHas)
                    {
                        // Returns without rebuilding the combo box. Because this unchecks the
                        // toggle, the next tick sees the list still differing and rebuilds it in
                        // the else branch.
                        ClosePortWithPortDisConnect();
                        return;
                    }
                }
                else
                {
                    //更换了串口
                    Shell.WriteLine("更新串口数据");

                    // Rebuilt only while the toggle is off, so the selection cannot change under
                    // an open session.
                    portsList.Items.Clear();

                    //遍历端口数据，发现有之前打开过的端口
                    bool isHas = false;
                    string lastPortName = null;
                    for (int i = 0; i < portList.Length; ++i)
                    {
                        string portName = portList[i];

                        portsList.Items.Add(portName);

                        if (Utility.GetPortCOM(portName) == curSelectPort)
                        {
                            isHas = true;
                            lastPortName = portName;
                        }
                    }

                    // Defaults to the first entry, then prefers the entry whose COM part matches
                    // the previously chosen port. With items P1 and P2, where GetPortCOM(P2)
                    // equals curSelectPort, P2 ends up selected.
                    if (portsList.Items.Count >= 1)
                        portsList.SelectedIndex = 0;

                    if (isHas)
                    {
                        portsList.SelectedItem = lastPortName;
                        // The port that was lost has come back, so the disconnection notice is no
                        // longer needed.
                        exceptionTip?.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 检查是否需要更新串口列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        bool CheckIsUpdatePorts(string[] list)
        {
            // A different count means the list has changed. With equal counts the check falls back
            // to set comparison, which ignores duplicates. For example, [A,B,B] against combo
            // items [A,A,B] gives the set {A,B} on both sides, so no rebuild happens. [A,A]
            // against [A,B] leaves B in settingSet, so the list is rebuilt.
            if (list.Length != portsList.Items.Count)
                return true;

            HashSet<string> localSet = new HashSet<string>(list);
            HashSet<string> settingSet = new HashSet<string>();

            foreach (var p in portsList.Items)
            {
                // The combo box only ever gets strings from UpdatePorts, which this cast relies
                // on.
                settingSet.Add((string)p);
            }

            foreach (var str in localSet)
            {
                if (settingSet.Contains(str))
                {
                    settingSet.Remove(str);
                }
                else
                {
                    return true;
                }
            }

            if (settingSet.Count != 0)
                return true;

            return false;
        }

        /// <summary>
        /// 关闭升级组件
        /// </summary>
        public void CloseUpdate()
        {
            // The held port is released first, then the esptool process is killed and the updater
            // is closed, and only then are the open dialogs closed. The progress window is closed
            // through its own close-button handler with null arguments.
            CloseTempPort();

            processer?.Kill();
            processer = null;

            updater.Close();

            stepWindow?.OnBtnClose(null, null);
            telloUpdating?.Close();
            firmwareWindow?.Close();
            upgradeOK?.Close();
        }

        /// <summary>
        /// 串口断连导致升级界面需要关闭
        /// </summary>
        void ClosePortWithPortDisConnect()
        {
            CloseUpdate();

            // Unchecking the toggle means the next UpdatePorts tick rebuilds the list instead of
            // treating the port as lost again.
            portToggle.IsChecked = false;

            if (!showManualed)
            {
                exceptionTip = new SerialDisconnectWindow(true);
                exceptionTip.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                exceptionTip.Owner = Window.GetWindow(this);
                // The notice is modeless (Show), so the timer keeps running and UpdatePorts can
                // close it when the port returns.
                exceptionTip.ParentWindow = Application.Current.MainWindow;
                exceptionTip.Show();
            }


            if (data.TT_Test)
            {
                // A disconnect during a test run ends the test and shows the test-ended message.
                TestStop();
            }
        }

        /// <summary>
        /// 升级命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnUpdateFromService(object sender, RoutedEventArgs e)
        { 
            // The button's Tag picks the flow. "esp32" flashes the control board directly. "wifi"
            // first runs the TelloUpdating dialog and then moves on to the control board. Any
            // other Tag only releases the port.
            var button = sender as Button;
            var type = (string)button.Tag;

            //关闭占用的端口
            CloseTempPort();

            if (type == "esp32")
            {
                //升级esp32控制板
                UpdateControlBoard();
            }
            else if (type == "wifi")
            {
                //升级Wifi Tello
                telloUpdating = new RaltaNia.Tello.TelloUpdating(curSelectPort);
                // Any non-null telloUpdating reference stops OnUpdate from reopening tempPort
                // while this dialog owns the port.
                telloUpdating.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                telloUpdating.Owner = Window.GetWindow(this);

                // A true result means the WiFi step succeeded. If updater.FirstCheckVersion is
                // set, a message about the latest version is shown first. Control-board flashing
                // follows in both cases.
                if (telloUpdating.ShowDialog().Value)
                {
                    //选中的是更新固件的情况下
                    if (updater.FirstCheckVersion)
                    {
                        //最新版
                        var msgBox = new RaltaNia.Tello.Visuals.MsgBox(Application.Current.FindResource("Tello_LASTVERSION").ToString(), true);
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        msgBox.Owner = Window.GetWindow(this);
                        msgBox.ShowDialog();
                    }
                    // On this success path telloUpdating stays set. That keeps tempPort closed
                    // until UpdateProcessState clears the reference after flashing ends.
                    UpdateControlBoard();
                }
                else
                {
                    //更新失败
                    if (telloUpdating.IsProcessing)
                    {
                        //升级过程导致的关闭
                        if (data.TT_Test)
                        {
                            TestStop();
                        }
                        else
                        {
                            // The dialog closed while IsProcessing was set, so it counts as an
                            // interrupted upgrade. The ManualFreePort dialog is shown and the
                            // toggle is switched off, as when the progress window is closed
                            // mid-run.
                            manualFreePortWindow = new RaltaNia.Tello.Visuals.ManualFreePort(curSelectPort);
                            showManualed = true;
                            manualFreePortWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            manualFreePortWindow.Owner = Window.GetWindow(this);
                            manualFreePortWindow.ShowDialog();

                            portToggle.IsChecked = false;
                       }
                    }
                    else
                    {
                        //自行点击了取消
                        if (data.TT_Test)
                        {
                            TestStop();
                        }
                        else
                        {
                            // IsProcessing was not set, so the dialog was left without an upgrade
                            // in progress. The generic failure dialog is shown.
                            var popWindow = new UpdatePopWindowFailed(Application.Current.FindResource("Tello_UpdateFail").ToString());
                            popWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            popWindow.Owner = Window.GetWindow(this);
                            popWindow.ShowDialog();
                        }
                    }
                    // Only the failure paths clear the dialog references here. That lets OnUpdate
                    // reopen tempPort once version checking settles.
                    CloseWindows();                    
                }
            }
        }

        /// <summary>
        /// 开始刷写
        /// </summary>
        void UpdateControlBoard()
        {
            // The updater is closed before esptool is started for the same port.
            updater.Close();

            var args = new List<string>();
            var flag = false;

            // Test mode skips the selection dialog and always flashes firmware choice 0.
            if (data.TT_Test)
            {
                flag = true;
                data.tello_mainControl_firmware = 0;
            }
            else
            {
                firmwareWindow = new RaltaNia.Tello.TelloFirmwareSelectWindow();
                firmwareWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                firmwareWindow.Owner = Window.GetWindow(this);
                // Cancelling the selection leaves flag false, so nothing is flashed and the
                // version checker is not restarted.
                flag = firmwareWindow.ShowDialog().Value;
            }

            if (flag)
            {
                //两个固件

                //1、Arduino | （还需要更新tello源码）
                if (data.tello_mainControl_firmware == 0)
                {
                    // Choice 0 builds three esptool write_flash commands, each writing one .bin
                    // file compressed (-z) at its offset. Choice 1 erases the whole flash and then
                    // writes micropython.bin. Any other value leaves args empty.
                    args.Add($"--chip esp32 --port {curSelectPort} write_flash -z 0x10000 arduino.bin");
                    args.Add($"--chip esp32 --port {curSelectPort} write_flash -z 0x8000 arduino.partitions.bin");
                    args.Add($"--chip esp32 --port {curSelectPort} write_flash -z 0x150000 spiffs.bin");
                }
                //2、Micro Python（兼容Tello的情况，高级固件暂时不能使用Assistant刷）
                if (data.tello_mainControl_firmware == 1)
                {
                    args.Add($"--chip esp32 --port {curSelectPort} erase_flash");
                    args.Add($"--chip esp32 --port {curSelectPort} write_flash -z 0x1000 micropython.bin");
                }

                //开始升级
                processer = new Processer(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "/Tool", "esptool.exe");
                // esptool.exe is started from the Tool folder under the application base. The
                // progress value is reset to 0 before the progress window opens.
                processer.Start(args.ToArray());
                data.ProgressValue = 0;

                //升级过程窗口
                stepWindow = new UpdatePopWindow(true);
                stepWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                stepWindow.Owner = Window.GetWindow(this);
                // ShowDialog blocks this method until the window closes. The timer still ticks
                // meanwhile, so UpdateProcessState follows the process and can kill it.
                stepWindow.ShowDialog();

                // After the progress window closes, the port is released again and the checker is
                // restarted to read the versions now on the device. OnUpdate reopens tempPort once
                // the checker settles.
                CloseTempPort();
                versionChecker.Start(curSelectPort);
            }
        }

        private void OnOpenPort(object sender, RoutedEventArgs e)
        {
            // With no port selected the toggle is reverted and the event is marked handled.
            if (portsList.SelectedItem == null)
            {
                e.Handled = true;
                this.portToggle.IsChecked = false;
                return;
            }

            tempPort = new TelloSerialPort();
            // This is a trial open. If it fails, the toggle is reverted and an error box is shown.
            // If it succeeds, the port is closed at once so the version checker can use it, and
            // OnUpdate reopens tempPort after the check.
            if (tempPort.OpenPort(curSelectPort) == false)
            {
                e.Handled = true;
                this.portToggle.IsChecked = false;
                var msgBox = new RaltaNia.Tello.Visuals.MsgBox(Application.Current.FindResource("Tello_FAILOPEN").ToString(), false);
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgBox.Owner = Window.GetWindow(this);
                msgBox.ShowDialog();
            }
            else
            {
                CloseTempPort();

                versionChecker.Start(curSelectPort);

                showManualed = false;

                // The combo box is locked while the port is in use. The toggle is disabled and
                // lastTransTime is stamped for the 100 ms debounce in OnUpdate.
                this.portsList.IsEnabled = false;
                this.portToggle.IsEnabled = false;
                lastTransTime = DateTime.Now;
                this.portsList.Foreground = System.Windows.Media.Brushes.Gray;
            }
        }

        private void OnClosePort(object sender, RoutedEventArgs e)
        {
            CloseTempPort();

            this.portsList.IsEnabled = true;
            // The toggle is disabled here too, and re-enabled by OnUpdate after the same 100 ms
            // debounce.
            this.portToggle.IsEnabled = false;
            lastTransTime = DateTime.Now;
            this.portsList.Foreground = System.Windows.Media.Brushes.Black;

            // The stored app version is reset and the checker is stopped before CloseUpdate tears
            // down any running upgrade.
            data.tello_app_version = "";
            versionChecker.Stop();

            CloseUpdate();

            // StyleIndex 0 returns both rows to the style they have before a port is opened,
            // undoing UpdateVerionAndButtonState setting them to 1.
            deviceList[0].StyleIndex = 0;
            deviceList[1].StyleIndex = 0;
        }
        
        void CreateTempPort()
        {
            // Guards against opening a second handle while one is already held.
            if (tempPort != null)
                return;
            try
            {
                tempPort = new TelloSerialPort();
                // The return value is not checked. Only an exception counts as failure, and it is
                // handled as a disconnect.
                tempPort.OpenPort(curSelectPort);
                Shell.LogSuc("占领了串口");
            }
            catch (Exception e)
            {
                Shell.LogError(e.Message);
                ClosePortWithPortDisConnect();
                Shell.LogError("占领串口失败");
            }
        }

        void CloseTempPort()
        {
            // Each close blocks the UI thread for 10 ms before returning. tempPort is set to null
            // so OnUpdate may create it again.
            tempPort?.ClosePort();
            tempPort = null;
            Thread.Sleep(10);
        }

        private void OnSelectPort(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 whenever UpdatePorts clears the combo box. curSelectPort keeps
            // its previous value in that case.
            if (portsList.SelectedIndex == -1)
            {
                Shell.LogWarning("无串口");
                return;
            }
            // Only the COM part is stored, which is what port matching and the command lines use.
            curSelectPort = Utility.GetPortCOM((string)portsList.SelectedItem);
            Shell.LogSuc("选择串口：{0}", curSelectPort);
        }

        #region 界面相关

        /// <summary>
        /// 串口选择框尺寸变化同步串口打开按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnComboxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Thickness th = portToggle.Margin;
            // Keeps the toggle 20 units to the right of the combo box whenever the combo box width
            // changes.
            th.Left = portsList.ActualWidth + 20;
            portToggle.Margin = th;
        }

        /// <summary>
        /// 选择本地esp32固件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSelectLocalFirmwareClick(object sender, MouseButtonEventArgs e)
        {
            var openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.Filter = ".bin|*.bin";

            if (openDialog.ShowDialog().Value)
            {
                // The chosen .bin path is stored in data.tello_wifi_firmware. Cancelling leaves
                // the previous path unchanged.
                data.tello_wifi_firmware = openDialog.FileName;
            }
        }

        /// <summary>
        /// 选择本地esp32固件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectFirmware(object sender, RoutedEventArgs e)
        {
            var openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.Filter = ".bin|*.bin";

            if (openDialog.ShowDialog().Value)
            {
                // Same behavior as OnSelectLocalFirmwareClick, but wired to a routed event instead
                // of a mouse event.
                data.tello_wifi_firmware = openDialog.FileName;
            }
        }

        /// <summary>
        /// 启动测试流程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnStartTest(object sender, RoutedEventArgs e)
        {
            // Ignored while a test is already running.
            if (data.TT_Test)
                return;

            this.testBtn.Content = "Testing";
            data.TT_Test = true;
            this.testBtn.IsEnabled = false;

            this.versionBox1.IsEnabled = false;
            this.versionBox2.IsEnabled = false;

            // The tester gets this page and the two target versions typed in the boxes.
            // UpdateProcessState later compares tester.curver against the same boxes.
            tester.Start(this, versionBox1.Text, versionBox2.Text);
        }

        void TestStop()
        {
            // Ends a test run, marks the tester stopped, re-enables the test controls, and shows a
            // modal message.
            this.testBtn.Content = "Test";
            data.TT_Test = false;
            this.testBtn.IsEnabled = true;
            this.versionBox1.IsEnabled = true;
            this.versionBox2.IsEnabled = true;
            tester.Step = TestStep.Stop;

            //弹窗
            var msgBox = new RaltaNia.Tello.Visuals.MsgBox("测试结束，因esp32错误或手动取消了升级，再次测试需重新插拔串口。", false);
            msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgBox.Owner = Window.GetWindow(this);
            msgBox.ShowDialog();
        }

        /// <summary>
        /// 退出或者切换页面都会调用
        /// </summary>
        public void Close()
        {
            // The timer is stopped first, so no later tick can reopen the port after the page is
            // left. Then the window references are cleared and the held port is released.
            updateTimer.Stop();
            CloseWindows();
            CloseTempPort();
        }

        #endregion

    }
}
