/*
 * Drives a hub firmware upgrade over a serial port, from choosing a port and an image file to
 * feeding the device's responses into the upgrade state machine. Two dispatcher timers run on the
 * UI thread: one polls the serial port list and the retransmitter every 200 ms, and the other
 * pumps the shared AIEduHubUpdater every 20 ms. The updater raises response events that this page
 * forwards to V1CommonUpgradeProgress. V1CommonUpgradeProgress sends its requests back through
 * SendProto or SendProtoWithReTran, and both write to the currently open port. Close must be
 * called when the page is left, because the updater is a shared singleton that keeps the handlers
 * registered here.
 */
using RaltaNia.BrabeNix;
using RaltaNia.Tello.Visuals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RaltaNia.AIEdu.Visual
{
    public partial class HubUpgrade : Page
    {
        /// <summary>
        /// Port name as returned by Utility.GetPortCOM for the selected list entry; it is compared
        /// against the same conversion of each detected port.
        /// </summary>
        private string curSelectPort = null;
        /// <summary>
        /// Open port wrapper; it is null whenever no port is open, and every send is skipped in
        /// that state.
        /// </summary>
        private AIHubSerialPort tempPort;
        private AIEduHubUpdater updater;
        private V1CommonUpgradeProgress upgrade_progress;

        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private System.Windows.Threading.DispatcherTimer updateLoopTimer = null;
        /// <summary>
        /// Resends the last reliable packet until a data-transfer response stops its counter.
        /// </summary>
        private ReTrans retrans = null;
        /// <summary>
        /// Counts every call to SendProtoWithReTran, first sends included, and is reset when each
        /// upload starts.
        /// </summary>
        int retransCount = 0;
        public HubUpgrade()
        {
            InitializeComponent();
            retrans = new ReTrans();
            // The retransmitter resends through SendProto rather than SendProtoWithReTran, so
            // resends neither raise retransCount nor restart the counter.
            retrans.SetIsResOpen(true);
            retrans.SetProtoSend(SendProto);

            updater = AIEduHubUpdater.Instance;
            upgrade_progress = new V1CommonUpgradeProgress();
            upgrade_progress.SetStatusLog(SetLog);
            upgrade_progress.SetProtoSend(SendProto);
            upgrade_progress.SetProtoSendWithReTran(SendProtoWithReTran);
            updateTimer = new System.Windows.Threading.DispatcherTimer();
            updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            updateTimer.Tick += OnUpdate;
            updateTimer.Start();

            updateLoopTimer = new System.Windows.Threading.DispatcherTimer();
            updateLoopTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            updateLoopTimer.Tick += OnUpdateLoop;
            updateLoopTimer.Start();

            updater.AddEvent(AIHUBProtoDef.VersionRsp, OnVersionRsp);
            updater.AddEvent(AIHUBProtoDef.PreUpgradeRsp, OnPreUpgradeRsp);
            updater.AddEvent(AIHUBProtoDef.StartUpgradeRsp, OnStartUpgradeRsp);
            updater.AddEvent(AIHUBProtoDef.DataTransRsp, OnDataTransRsp);
            updater.AddEvent(AIHUBProtoDef.FinishUpgradeRsp, OnFinishUpgradeRsp);
            // The updater is a shared instance, so these registrations outlive the page unless
            // Close removes them.
            updater.AddEvent(AIHUBProtoDef.RebootRsp, OnRebootRsp);
        }



        private void OnVersionRsp(AIHUBEvent ev)
        {
            // Each handler casts ev.proto to the response type for its event, so a payload of
            // another type throws InvalidCastException.
            upgrade_progress.OnVersionRsp((v1_version_rsp)ev.proto);
        }
        private void OnPreUpgradeRsp(AIHUBEvent ev)
        {
            upgrade_progress.OnPreUpgradeRsp((v1_upgrade_rsp)ev.proto);
        }
        private void OnStartUpgradeRsp(AIHUBEvent ev)
        {
            upgrade_progress.OnStartUpgradeRsp((v1_firmware_data_rsp)ev.proto);
        }
        private void OnDataTransRsp(AIHUBEvent ev)
        {
            // The counter is stopped before the response is handled, so the acknowledged packet is
            // not resent while the next chunk is prepared.
            retrans.StopCounter();
            upgrade_progress.OnDataTransRspWithResTran((v1_firmware_data_trans_rsp)ev.proto);

        }
        private void OnFinishUpgradeRsp(AIHUBEvent ev)
        {
            upgrade_progress.OnFinishUpgradeRsp((v1_trans_finsh_rsp)ev.proto);
            Shell.Log("重传次数是{0}", retransCount);
        }
        private void OnRebootRsp(AIHUBEvent ev)
        {
            upgrade_progress.OnRebootRsp((v1_reboot_rsp)ev.proto);
        }

        private void OnUpdateLoop(object sender, EventArgs e)
        {
            updater.Update();
        }

        private void OnUpLoad(object sender, RoutedEventArgs e)
        {
            // An upload needs both a wrapper and an underlying port that reports IsOpen; otherwise
            // it stops before the file is read.
            MsgInfo.Content = "";
            if (tempPort == null)
            {
                MsgInfo.Content = "串口未打开！";
                return;
            }
            if (tempPort.m_curPort == null || !tempPort.m_curPort.IsOpen)
            { 
                MsgInfo.Content = "串口未打开！";
                return;
            }

            if (System.IO.File.Exists( ModelNameBox.Text ))
            {
                // The whole file is read into memory. If byte 0 is 1, the file has a header: a
                // length read by BitConverter from bytes 1 to 4, 16 bytes from offset 5, and the
                // payload starting at offset 1024.
                upgrade_progress.m_file_data_aienc = System.IO.File.ReadAllBytes( ModelNameBox.Text );
                // The && binds tighter than ||, so an empty file is always rejected, but a header
                // is only checked when byte 0 is 1. For example, a 5000-byte file whose length
                // field is 3000 passes (3000 ≤ 3976), while a length field of 4000 is rejected.
                if (upgrade_progress.m_file_data_aienc.Length == 0 || upgrade_progress.m_file_data_aienc[0] == 1 && (upgrade_progress.m_file_data_aienc.Length < 1024 || System.BitConverter.ToUInt32(upgrade_progress.m_file_data_aienc, 1) > upgrade_progress.m_file_data_aienc.Length - 1024))
                {
                    MsgInfo.Content = "文件不完整！";
                    return;
                }
                // Any first byte other than 1 means the file is sent as is, header byte included.
                upgrade_progress.isEnc = upgrade_progress.m_file_data_aienc[0];
                if (upgrade_progress.isEnc ==1)
                {
                    int length = (int)System.BitConverter.ToUInt32(upgrade_progress.m_file_data_aienc, 1);
                    upgrade_progress.m_file_data = new byte[length];
                    Array.Copy(upgrade_progress.m_file_data_aienc, 1024, upgrade_progress.m_file_data, 0, length);
                    upgrade_progress.m_file_md5 = new byte[16];
                    Array.Copy(upgrade_progress.m_file_data_aienc, 5, upgrade_progress.m_file_md5, 0, 16);
                }
                else
                {
                    upgrade_progress.m_file_data = upgrade_progress.m_file_data_aienc;
                }

    			upgrade_progress.m_filesize       = upgrade_progress.m_file_data.Length;
	    		upgrade_progress.m_file_idx       = 0;
		    	// The chunk count is rounded up. With a chunk size of 256, a 1000-byte image gives
		    	// 3 full chunks and a remainder of 232, so 4 chunks.
		    	upgrade_progress.m_file_final_idx = upgrade_progress.m_file_data.Length / V1CommonUpgradeProgress.PACKAGECHUNK;
			    if (upgrade_progress.m_file_data.Length % V1CommonUpgradeProgress.PACKAGECHUNK != 0)
			    {
				    upgrade_progress.m_file_final_idx++;
                }


                retransCount = 0;
                // The state machine starts with the pre-upgrade request; the later steps are
                // driven by the responses handled above.
                upgrade_progress.PreUpgradeReq();
            }
            else
            {
                MsgInfo.Content = "文件不存在！";
            }
        }
        private void OnUpdate(object sender, EventArgs e)
        {
            // Port polling and retransmission share the 200 ms tick, so resends are checked no
            // more often than this.
            UpdatePorts();
            retrans.Update();
        }
        private void OnComboxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var margin = portToggle.Margin;
            // Keeps the toggle 20 pixels to the right of the port list whenever the list resizes.
            margin.Left = portsList.ActualWidth + 20;
            portToggle.Margin = margin;
        }
        private void OnClosePort(object sender, RoutedEventArgs e)
        {
            // CloseTempPort nulls tempPort first, so CloseUpdater only aborts the updater and does
            // not close the port a second time.
            CloseTempPort();
            portsList.IsEnabled = true;
            portsList.Foreground = Brushes.Black;
            CloseUpdater();
        }

        private void OnOpenPort(object sender, RoutedEventArgs e)
        {
            // Marking the event handled and unchecking the toggle undoes the click when there is
            // no port to open.
            if (portsList.SelectedItem == null)
            {
                e.Handled = true;
                portToggle.IsChecked = false;
                return;
            }
            tempPort = new AIHubSerialPort();
            if (!tempPort.OpenPort(curSelectPort))
            {
                e.Handled = true;
                portToggle.IsChecked = false;

                var msg = new MsgBox(Application.Current.FindResource("Tello_FAILOPEN").ToString(), false)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Window.GetWindow(this)
                };
                msg.ShowDialog();
            }
            else {
                // The list is locked while the port is open, so the selection cannot drift from
                // the open port.
                portsList.IsEnabled = false;
                portsList.Foreground = Brushes.Gray;
            }
        }
        private void OnSelectPort(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items also raises this event with index -1, which is only logged.
            if (portsList.SelectedIndex == -1)
            {
                Shell.LogWarning("无串口");
                return;
            }
            curSelectPort = Utility.GetPortCOM((string)portsList.SelectedItem);
            Shell.LogSuc("选择串口：{0}", curSelectPort);
        }
        /// <summary>
        /// 检测可用端口
        /// </summary>
        void UpdatePorts()
        {
            var strPorts = HardWareCheck.GetStringSerialPorts();
            // All list maintenance is skipped while the detected ports match the displayed ones.
            if (CheckIsUpdatePorts(strPorts))
            {
                if (strPorts.Length == 0 && portsList.Items.Count > 0)
                {
                    portsList.Items.Clear();
                    portsList.SelectedIndex = -1;

                }

                // While a port is open the list is not rebuilt; the code only checks whether the
                // open port has disappeared and closes everything if it has.
                if (portToggle.IsChecked.Value)
                {
                    bool isOk = false;
                    foreach (var port in strPorts)
                    {
                        var curPort = Utility.GetPortCOM(port);
                        if (curPort == curSelectPort)
                        {
                            isOk = true;
                        }
                        if (isOk)
                        {
                            break;
                        }
                    }
                    if (strPorts.Length == 0 || !isOk)
                    {
                        ClosePortWithPortDisConnect();
                    }
                    return;
                }

                Shell.WriteLine("更新串口数据");
                // Rebuilding the list while no port is open selects the first entry by default and
                // then reselects the previously chosen port if it is still present.
                portsList.Items.Clear();
                bool hasSelectedPort = false;
                for (int i = 0; i < strPorts.Length; i++)
                {
                    var port = strPorts[i];

                    portsList.Items.Add(port);

                    var curPort = Utility.GetPortCOM(port);

                    if (curPort == curSelectPort)
                    {
                        hasSelectedPort = true;
                    }
                }

                if (portsList.Items.Count >= 1)
                    portsList.SelectedIndex = 0;
                if (hasSelectedPort)
                {
                    portsList.SelectedItem = Array.Find(strPorts, p => Utility.GetPortCOM(p) == curSelectPort);

                }
            }

        }
        private void ClosePortWithPortDisConnect()
        {

            CloseTempPort();

            CloseUpdater();

        }
        /// <summary>
        /// Called both when the user closes the port and when the port vanishes; aborting the
        /// updater ends any upgrade in progress before the port goes away.
        /// </summary>
        public void CloseUpdater()
        {
            updater.Abort();
            tempPort?.ClosePort();
        }
        /// <summary>
        /// 退出或者切换页面都会调用
        /// </summary>
        public void Close()
        {
            // Stopping the timers ends polling and updater pumping before the handlers are
            // detached from the shared updater.
            updateTimer.Stop();
            updateLoopTimer.Stop();
            updater.RemoveEvent(AIHUBProtoDef.VersionRsp, OnVersionRsp);
            updater.RemoveEvent(AIHUBProtoDef.PreUpgradeRsp, OnPreUpgradeRsp);
            updater.RemoveEvent(AIHUBProtoDef.StartUpgradeRsp, OnStartUpgradeRsp);
            updater.RemoveEvent(AIHUBProtoDef.DataTransRsp, OnDataTransRsp);
            updater.RemoveEvent(AIHUBProtoDef.FinishUpgradeRsp, OnFinishUpgradeRsp);
            updater.RemoveEvent(AIHUBProtoDef.RebootRsp, OnRebootRsp);
            CloseUpdater();
        }
        private void CloseTempPort()
        {
            // Unchecking the toggle keeps the button state consistent when the port is closed by
            // disconnection rather than by the user.
            tempPort?.ClosePort();
            tempPort = null;
            portToggle.IsChecked = false;
        }

        bool CheckIsUpdatePorts(string[] list)
        {
            // Returns true when the two lists differ as sets. For example, detected {COM3, COM4}
            // against listed {COM3, COM5} fails on COM4; any listed name left unmatched after the
            // loop also counts as a change.
            if (list.Length != portsList.Items.Count)
            {
                return true;
            }
            HashSet<string> strPortSet = new HashSet<string>(list);
            HashSet<string> itemSet = new HashSet<string>();
            foreach (string item in portsList.Items)
            {
                itemSet.Add(item);
            }
            foreach (var portName in strPortSet)
            {
                if (itemSet.Contains(portName))
                {
                    itemSet.Remove(portName);
                    continue;
                }
                else
                {
                    return true;
                }
            }
            if (itemSet.Count != 0)
            {
                return true;
            }
            return false;
        }
        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.AddExtension = true;
            ofd.DereferenceLinks = true;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ModelNameBox.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Does nothing when no port is open.
        /// </summary>
        public void SendProto(byte[] package)
        {
            tempPort?.SendProto(package);
        }
        public void SendProtoWithReTran(byte[] package)
        {
            // Records the packet and restarts the counter after sending, so the retransmitter
            // resends it until OnDataTransRsp stops the counter.
            retransCount++;
            tempPort?.SendProto(package);
            retrans.SetData(package);
            retrans.StartCounter();
        }

        public void SetLog(string log)
        {
            // Receives status text from the upgrade state machine.
            MsgInfo.Content = log;
        }

    }
}
