/*
 * Uploads a model file and a firmware image to a device over a serial port in 256-byte packets,
 * and saves the 320x240 images the device pushes back. Two dispatcher timers run on the UI thread:
 * one checks the serial-port list every 200 ms, and the other calls the shared updater every 20
 * ms. Each transfer is a chain of request and response steps. A handler registered on the updater
 * for a response sends the next request through SendProtoReq, and the index fields carry progress
 * from one response to the next. Close must be called to stop the timers and detach every handler.
 */
using Microsoft.Win32;
using RaltaNia.Tello.Visuals;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
namespace RaltaNia.AIEdu.Visual
{
    /// <summary>
    /// 固件界面 
    /// </summary>
    public partial class AIEduLoadModelPage : Page
    {
        /// <summary>
        /// Port name derived from the selected list entry by Utility.GetPortCOM; UpdatePorts
        /// compares each listed port against it to keep, restore or drop the selection.
        /// </summary>
        string curSelectPort;

        /// <summary>
        /// Connection used by SendProtoReq. It is null before a port is opened and after
        /// CloseTempPort, and both uploads refuse to start while it is null or its port is closed.
        /// </summary>
        AIEduSerialPort tempPort;

        AIEduUpdater updater;

        DispatcherTimer updateTimer;

        /// <summary>
        /// Payload size for both transfers; a file of N bytes needs N / 256 packets, rounded up.
        /// </summary>
        const int PACKAGECHUNK = 256;

        byte[] m_file_data;
        int m_filesize;
        /// <summary>
        /// 1-based number of the last model packet sent. It is 0 before the first packet, and
        /// SendModelData increments it before slicing the data.
        /// </summary>
        int m_file_idx;
        /// <summary>
        /// Total model packet count; OnTransModelRsp sends the finish package once m_file_idx
        /// reaches it.
        /// </summary>
        int m_file_final_idx;

        
        /// <summary>
        /// Firmware file copied into a buffer rounded up to whole chunks, with the tail left zero.
        /// Every firmware packet is therefore full, and the MD5 and the reported size both cover
        /// the padding.
        /// </summary>
        byte[] m_firmware_data;
        int m_firmwaresize;
        int m_firmware_idx;
        int m_firmware_final_idx;

        //Updater界面的更新循环计时器
        DispatcherTimer updateLoopTimer;

        /// <summary>
        /// Image number taken from the row-0 packet of the frame being received.
        /// </summary>
        int bmpidx = -1;
        int bmprowidx = -1;

        Bitmap bmp;
        /// <summary>
        /// One 320x240 frame at 2 bytes per pixel: 240 rows of 640 bytes, 153600 bytes in all.
        /// </summary>
        byte[] recv_img = new byte[153600];

        public AIEduLoadModelPage()
        {
            InitializeComponent();

            m_file_idx = 0;
            updater = AIEduUpdater.Instance;
           
            //端口刷新计时器
            updateTimer = new DispatcherTimer();
            updateTimer.Interval = TimeSpan.FromMilliseconds(200);
            // The Tick subscription binds to OnUpdate(object, EventArgs). The same-named firmware
            // button handler takes RoutedEventArgs, and a plain EventArgs can't be passed to that
            // overload.
            updateTimer.Tick += OnUpdate;
            updateTimer.Start();

            //设备端数据更新
            updateLoopTimer = new DispatcherTimer();
            updateLoopTimer.Interval = TimeSpan.FromMilliseconds(20);
            updateLoopTimer.Tick += OnUpdateLoop;
            updateLoopTimer.Start();

       
            // Handlers are keyed by protocol id on the shared AIEduUpdater.Instance, so every one
            // added here must also be removed in Close.
            updater.AddEvent(AIEduProtoDef.ModelInfoRsp, OnModelInfoRsp);
            updater.AddEvent(AIEduProtoDef.TransModelRsp,OnTransModelRsp);
            updater.AddEvent(AIEduProtoDef.TransModelFinshRsp, OnTransModelFinshRsp);
            updater.AddEvent(AIEduProtoDef.FirmwareLoaderRsp, OnFirmwareLoaderRsp);
            updater.AddEvent(AIEduProtoDef.TransFirmwareRsp, OnTransFirmwareRsp);
            updater.AddEvent(AIEduProtoDef.TransFirmwareChunkRsp, OnTransFirmwareChunkRsp);
            updater.AddEvent(AIEduProtoDef.TransFirmwareFinshRsp, OnTransFirmwareFinshRsp);
            updater.AddEvent(AIEduProtoDef.ImagePush, OnImagePush);

        }

        void OnImagePush(AIEDUEvent ev)
        {
            // Each push carries one 640-byte row, placed at offset 640 * row; for example, row 10
            // fills bytes 6400 to 7039.
            aiedu_image_push req = (aiedu_image_push)ev.proto;
            Shell.Log("收到图像传输包 图像序号:{0} ,图像行序号：{1} ", req.idx,req.row);

            //第一包
            if(req.row!=0)
            {
                for(int i=0;i<640;i++)
                {
                    recv_img[640 * req.row + i] = req.m_data[i];
                }
            }
            else
            {
                // Row 0 starts a new frame: the buffer is replaced so rows of the previous frame
                // don't carry over, and the frame number is recorded.
                bmpidx = req.idx;
                recv_img= new byte[153600];

                for (int i = 0; i < 640; i++)
                {
                    recv_img[640 * req.row + i] = req.m_data[i];
                }
            }

            // Row 239 is the last of 240 rows, so the frame is complete and is written out as a
            // bitmap.
            if(req.row==239)
            {
                Shell.Log("收到图像传输包 图像序号:{0} 为最后一帧，将图片储存到本地 ", req.row);
                // The previous bitmap is disposed before it is replaced, because GDI+ bitmaps hold
                // unmanaged memory.
                bmp?.Dispose();
                bmp = new Bitmap(320, 240, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
                Rectangle rect = new Rectangle(0, 0, 320, 240);
                BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
                IntPtr ptr = bmpData.Scan0;
                // The buffer is copied in one block. A 320-pixel RGB565 row is 640 bytes, already
                // a multiple of 4, so the bitmap stride equals the row length and each row lands
                // in place.
                System.Runtime.InteropServices.Marshal.Copy(recv_img, 0, ptr, recv_img.Length);
                bmp.UnlockBits(bmpData);
    
                // Relative folder, resolved against the process working directory. If it can't be
                // created, the error is logged and the frame is not saved.
                var path = "Bmp";
                if (Directory.Exists(path) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception e)
                    {
                        Shell.LogError(e.Message);
                        return;
                    }
                }
                // The millisecond part of the name keeps frames saved within the same second from
                // overwriting each other.
                path = path + DateTime.Now.ToString("/yyyy_MM_dd_HH_mm_ss_fff") + ".bmp";
                bmp.Save(path, ImageFormat.Bmp);
            }
        }

        void OnUpdateLoop(object sender, EventArgs e)
        {
            updater.Update();
        }

        void OnTransModelFinshRsp(AIEDUEvent ev)
        {
            var req = (aiedu_trans_model_finish_rsp)ev.proto;
            Shell.Log("[0x0309] 收到传输完成确认码{0}", req.error);
            // A zero error code is the only success. Any other value ends the model transfer with
            // a log line and leaves the progress label as it was.
            if (req.error == 0)
            {
                Shell.LogSuc(" 恭喜！模型数据传输完毕");
                MsgInfo.Content = "恭喜！模型数据传输完毕";
            }
            else
            {
                Shell.Log("[0x0309]模型信息发送失败，请重新传输", req.error);
            }
        }

        void OnTransModelRsp(AIEDUEvent ev)
        {
            var req = (aiedu_trans_model_rsp)ev.proto;
            Shell.Log("[0x0307] 模型数据段发送结果{0}", req.error);
            if (req.error == 0)
            {
                Shell.Log("模型数据段返回成功，数据包序号{0}", m_file_idx);
                // This is the packet loop: after packet k of n is acknowledged, packet k+1 is
                // sent, and after packet n the finish package with the MD5 follows. A nonzero
                // error stops the loop with no resend, so the upload must be started again from
                // OnUpLoad.
                if (m_file_idx != m_file_final_idx)
                {
                    SendModelData();
                }
                else
                {
                    SendFinshPackage();
                }
            }
            else
            {
                Shell.Log("[0x0307]模型信息发送失败，请重新传输", req.error);
            }
        }
        void OnModelInfoRsp(AIEDUEvent ev)
        {
            var req = (aiedu_model_info_rsp)ev.proto;
            Shell.Log("[0x0305] 发送模型信息结果{0}", req.error);
            if (req.error == 0)
            {
                Shell.Log("模型信息返回成功，开始传输数据");
                // The device accepted the size, so the first packet goes out; m_file_idx is still
                // 0 from OnUpLoad.
                SendModelData();
            }
            else
            {
                Shell.Log("[0x0305]模型信息发送失败，请重新传输", req.error);
            }
        }

        public void SendModelData()
        {
            aiedu_trans_model_req req =new aiedu_trans_model_req();
            req.encrypt = 0;
            // The index is advanced before slicing, so packet k (1-based) carries the bytes from
            // (k-1)*256 onward.
            m_file_idx++;
            req.pack_idx = (UInt16)m_file_idx;
            if(m_file_idx < m_file_final_idx)
            {
                req.pack_size = PACKAGECHUNK;
                req.m_data = new byte[PACKAGECHUNK];
                Array.Copy(m_file_data, (m_file_idx - 1) * PACKAGECHUNK, req.m_data, 0, req.pack_size);
            }
            else
            {
                // The last packet carries only the remainder. For a 1000-byte file the final index
                // is 4: packets 1 to 3 carry 256 bytes each, and packet 4 carries 1000 - 3*256 =
                // 232. m_data is still 256 bytes, with the rest left zero.
                req.pack_size =(UInt16)(m_filesize - (m_file_idx - 1) * PACKAGECHUNK);
                req.m_data = new byte[PACKAGECHUNK];
                Array.Copy(m_file_data, (m_file_idx - 1) * PACKAGECHUNK, req.m_data, 0, req.pack_size);
            }
            SendProtoReq(AIEduProtoDef.TransModelReq, req);
            Shell.Log("[0x0306   req] 发送模型的数据包，序列号为{0}/{1}", m_file_idx, m_file_final_idx);
            // Progress is k*100/n in floating point; for example, packet 3 of 4 shows 75.00%.
            MsgInfo.Content = $"{m_file_idx}/{m_file_final_idx}  进度：{Convert.ToSingle(m_file_idx * 100) / m_file_final_idx:F2}%";
        }

        public void SendFinshPackage()
        {
            aiedu_trans_model_finsh_req req = new aiedu_trans_model_finsh_req();
            req.encrypt = 0;
            MD5 md5Hash = MD5.Create();
            // The digest covers only the raw file bytes, not the zero fill of the last packet.
            req.md5= md5Hash.ComputeHash(m_file_data);
            string md5string = "";
            // The hex string is built only for the log.
            foreach (byte b in req.md5)
            {
                md5string += b.ToString("x2");
            }
            Shell.Log($"[MD5] {md5string}");
            SendProtoReq(AIEduProtoDef.TransModelFinshReq, req);
            Shell.Log("[0x0308   req] 发送模型传输完成包");
        }

        //端口刷新
        void OnUpdate(object sender, EventArgs e)
        {
            UpdatePorts();
        }

        void OnComboxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the connect toggle 20 px to the right of the port combo box, whatever the
            // box's width.
            var margin = portToggle.Margin;
            margin.Left = portsList.ActualWidth + 20;
            portToggle.Margin = margin;
        }

        void OnClosePort(object sender, RoutedEventArgs e)
        {
            // CloseTempPort also unchecks the toggle. The list is re-enabled so another port can
            // be picked, and CloseUpdater aborts the updater.
            CloseTempPort();
            portsList.IsEnabled = true;
            portsList.Foreground = System.Windows.Media.Brushes.Black;
            CloseUpdater();

        }

        //连接按钮
        void OnOpenPort(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the toggle is reset and the event is marked handled, so no
            // port object is created.
            if (portsList.SelectedItem == null)
            {
                e.Handled = true;
                portToggle.IsChecked = false;
                return;
            }
            tempPort = new AIEduSerialPort();
            // A new port object is created on every connect. On failure, the toggle is unchecked
            // and a modal box owned by this page's window reports the error.
            if (!tempPort.OpenPort(curSelectPort))
            {
                e.Handled = true;
                portToggle.IsChecked = false;

                //弹窗提示
                var msg = new MsgBox(Application.Current.FindResource("Tello_FAILOPEN").ToString(), false);
                msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msg.Owner = Window.GetWindow(this);
                msg.ShowDialog();
            }
            else
            {
                // While connected, the list is locked so the selection can't change under the open
                // port.
                portsList.IsEnabled = false;
                portsList.Foreground = System.Windows.Media.Brushes.Gray;
            }

        }

        void OnSelectPort(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 occurs after the list has been cleared, for example when every port
            // disappears.
            if (portsList.SelectedIndex == -1)
            {
                Shell.LogWarning("无串口");
                return;
            }
            curSelectPort = Utility.GetPortCOM(portsList.SelectedItem as string);
            Shell.LogSuc("选择串口：{0}", curSelectPort);
        }

        void UpdatePorts()
        {
            // Called every 200 ms; nothing changes unless the set of ports differs from the listed
            // items.
            var list = HardWareCheck.GetStringSerialPorts();

            //串口列表有改变
            if (CheckIsUpdatePorts(list))
            {
                if (list.Length == 0 && portsList.Items.Count > 0)
                {
                    portsList.Items.Clear();
                    portsList.SelectedIndex = -1;
                }

                // While connected, the list itself is left alone and is only searched for the open
                // port. If that port is gone, for example because it was unplugged, has stays
                // false and the connection is closed.
                if (portToggle.IsChecked.Value)
                {
                    bool has = false;
                    foreach (var port in list)
                    {
                        if (Utility.GetPortCOM(port) == curSelectPort)
                        {
                            has = true;
                        }
                        if (has)
                        {
                            break;
                        }
                    }
                    if (list.Length == 0 || !has)
                    {
                        ClosePortWithPortDisConnect();
                    }
                }
                else
                {
                    Shell.WriteLine("更新串口数据");
                    // While disconnected, the list is rebuilt and the first entry is selected. The
                    // previous port is then reselected if it is still present, so a refresh
                    // doesn't change the user's choice.
                    portsList.Items.Clear();
                    bool has = false;
                    for (int i = 0; i < list.Length; i++)
                    {
                        var item = list[i];
                        portsList.Items.Add(item);
                        if (Utility.GetPortCOM(item) == curSelectPort)
                        {
                            has = true;
                        }
                    }
                    if (portsList.Items.Count >= 1)
                    {
                        portsList.SelectedIndex = 0;
                    }
                    if (has)
                    {
                        portsList.SelectedItem = Array.Find(list, p => Utility.GetPortCOM(p) == curSelectPort);
                    }
                }
            }
        }

        void ClosePortWithPortDisConnect()
        {
            CloseTempPort();
            CloseUpdater();
        }

        //关闭更新
        public void CloseUpdater()
        {
            updater.Abort();
            // After CloseTempPort has already nulled tempPort, this close does nothing.
            tempPort?.ClosePort();
        }

        /// <summary>
        /// 退出或者切换页面都会调用
        /// </summary>
        public void Close()
        {
            // The updater is a shared instance, so a handler left registered would keep calling
            // into this page after it is gone; the list below must match the constructor's.
            updateTimer.Stop();
            updateLoopTimer.Stop();
            updater.RemoveEvent(AIEduProtoDef.ModelInfoRsp, OnModelInfoRsp);
            updater.RemoveEvent(AIEduProtoDef.TransModelRsp, OnTransModelRsp);
            updater.RemoveEvent(AIEduProtoDef.TransModelFinshRsp, OnTransModelFinshRsp);
            updater.RemoveEvent(AIEduProtoDef.FirmwareLoaderRsp, OnFirmwareLoaderRsp);
            updater.RemoveEvent(AIEduProtoDef.TransFirmwareRsp, OnTransFirmwareRsp);
            updater.RemoveEvent(AIEduProtoDef.TransFirmwareChunkRsp, OnTransFirmwareChunkRsp);
            updater.RemoveEvent(AIEduProtoDef.TransFirmwareFinshRsp, OnTransFirmwareFinshRsp);
            updater.RemoveEvent(AIEduProtoDef.ImagePush, OnImagePush);
            CloseUpdater();
        }

       

        void CloseTempPort()
        {
            tempPort?.ClosePort();
            // A null port makes both upload buttons report the port as not open.
            tempPort = null;
            portToggle.IsChecked = false;
        }

        bool CheckIsUpdatePorts(string[] list)
        {
            if (list.Length != portsList.Items.Count)
            {
                return true;
            }
            else
            {
                // Compared as sets, so a change of order alone is not a change. Each incoming name
                // must be among the listed items and is removed from the copy; any leftovers mean
                // a listed port vanished. For example, listed {COM3, COM4} against incoming {COM4,
                // COM3} returns false.
                var hash = new HashSet<string>(list);
                var set = new HashSet<string>();
                foreach (string item in portsList.Items)
                {
                    set.Add(item);
                }
                foreach (string item in hash)
                {
                    if (set.Contains(item))
                    {
                        set.Remove(item);
                    }
                    else
                    {
                        return true;
                    }
                }
                if (set.Count != 0)
                {
                    return true;
                }
                return false;
            }
        }

        void OnSelectFile(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            //选择是否支持多选文件
            dlg.Multiselect = false;
            //自动在文件名中添加扩展名
            dlg.AddExtension = true;
            //如果是有效的快捷方式  则返回该快捷方式引用的路径
            dlg.DereferenceLinks = true;

            //如果用户单击了确定  则将文件的完整路径显示在文本框中
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the path is stored here; the file is read when the upload starts.
                ModelNameBox.Text = dlg.FileName;
            }
        }

        void OnUpLoad(object sender, RoutedEventArgs e)
        {
            MsgInfo.Content = string.Empty;
            if (tempPort == null)
            {
                MsgInfo.Content ="串口未打开！";
                return;
            }
            // Both the wrapper and its underlying port must exist and be open before anything is
            // sent.
            if (tempPort.m_curPort == null || !tempPort.m_curPort.IsOpen)
            {
                MsgInfo.Content = "串口未打开！";
                return;
            }
            if(File.Exists(ModelNameBox.Text))
            {
                // The whole file is read into memory, and the counters are reset so the new upload
                // starts again at packet 1.
                m_file_data= File.ReadAllBytes(ModelNameBox.Text);
                var length = m_file_data.Length;
                MD5 md5Hash = MD5.Create();
                var hash = md5Hash.ComputeHash(m_file_data);
                m_filesize = m_file_data.Length;
                m_file_idx = 0;
                // The packet count rounds up: for 1000 bytes, 1000 / 256 = 3 with a remainder of
                // 232, giving 4.
                m_file_final_idx = m_file_data.Length / PACKAGECHUNK;
                if (m_file_data.Length % PACKAGECHUNK!=0)
                {
                    m_file_final_idx+=1;
                }
                // The transfer starts by sending the size; packets follow only once OnModelInfoRsp
                // sees a zero error.
                ModelInfoReq(length);
            }
            else
            {
                MsgInfo.Content = "文件不存在！";
            }
        }

        private void ModelInfoReq(int filesize)
        {
            aiedu_model_info_req req = new aiedu_model_info_req();
            req.encrypt = 0;
            req.size =(uint)filesize;
            SendProtoReq(AIEduProtoDef.ModelInfoReq, req);
            Shell.Log("[0x0304   req] 发送模型信息");
            MsgInfo.Content = "开始发送模型信息";
        }

        private void SendProtoReq(int protoid, object proto)
        {
            // Frame layout: the header, then a 2-byte command, then the payload from byte 14, then
            // a 2-byte CRC over everything before it. The fixed offsets assume the serialized
            // header is 12 bytes.
            byte[] data = ProtoManager.StructToBytes(proto);

            AIEduHeader header = new AIEduHeader();
            header.sof1 = 0xA5;
            header.sof2 = 0xA5;
            // data_length counts the payload plus the trailing 2-byte CRC.
            header.data_length = (ushort)(data.Length + 2);
            byte[] temp = ProtoManager.StructToBytes(header);
            // The header CRC covers the first 10 bytes of the header, serialized with crc16 still
            // unset. The header is then serialized again so the CRC is included.
            header.crc16 = AIEduCRC16.GetCRC16(temp, 0, sizeof(ushort) * 5);
            temp = ProtoManager.StructToBytes(header);

            // Only the first two bytes of the serialized id are copied into the frame.
            byte[] cmd = ProtoManager.StructToBytes(protoid);

            // For example, a 10-byte payload gives data_length 12 and a 26-byte frame: the payload
            // sits at bytes 14 to 23, and the CRC over bytes 0 to 23 is written at 24 and 25.
            byte[] data_frame = new byte[sizeof(ushort) * 7 + header.data_length];
            Array.Copy(temp, 0, data_frame, 0, temp.Length);
            Array.Copy(cmd, 0, data_frame, temp.Length, 2);
            Array.Copy(data, 0, data_frame, sizeof(ushort) * 7, data.Length);
            Array.Copy(
                ProtoManager.StructToBytes(AIEduCRC16.GetCRC16(data_frame, 0, sizeof(ushort) * 6 + header.data_length)), 0,
                data_frame, sizeof(ushort) * 6 + header.data_length, 2);
            // Nothing is sent when no port object exists.
            tempPort?.SendProto(data_frame);
        }


        void OnSelectFirmFile(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            //选择是否支持多选文件
            dlg.Multiselect = false;
            //自动在文件名中添加扩展名
            dlg.AddExtension = true;
            //如果是有效的快捷方式  则返回该快捷方式引用的路径
            dlg.DereferenceLinks = true;

            //如果用户单击了确定  则将文件的完整路径显示在文本框中
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ModelNameBoxUpdate.Text = dlg.FileName;
            }
        }
        void OnUpdate(object sender, RoutedEventArgs e)
        {
            MsgInfoUpdate.Content = string.Empty;
            if (tempPort == null)
            {
                MsgInfoUpdate.Content = "串口未打开！";
                return;
            }
            if (tempPort.m_curPort == null || !tempPort.m_curPort.IsOpen)
            {
                MsgInfoUpdate.Content = "串口未打开！";
                return;
            }
            if (File.Exists(ModelNameBoxUpdate.Text))
            {
                var bw_file_data = File.ReadAllBytes(ModelNameBoxUpdate.Text);

                // For example, a 1000-byte image gives 4 chunks and a 1024-byte buffer whose last
                // 24 bytes are zero; 1024 is the size later sent by UpgradeReq.
                m_firmware_final_idx = bw_file_data.Length / PACKAGECHUNK;
                if (bw_file_data.Length % PACKAGECHUNK != 0)
                {
                    m_firmware_final_idx += 1;
                }
              
                int length = m_firmware_final_idx * PACKAGECHUNK;
                m_firmware_data= new byte[length];
                System.Array.Copy(bw_file_data, 0, m_firmware_data, 0, bw_file_data.Length);
                m_firmwaresize = m_firmware_data.Length;
                m_firmware_idx = 0;

                // Firmware order: the device is first asked to enter its loader. The size is sent
                // only after OnFirmwareLoaderRsp reports success, then the chunks, then the MD5
                // finish package.
                LoaderReq(length);
            }
            else
            {
                MsgInfoUpdate.Content = "文件不存在！";
            }
        }

        private void LoaderReq(int filesize)
        {
            inloaderreq req = new inloaderreq();
            req.encrypt = 0; 
            SendProtoReq(AIEduProtoDef.FirmwareLoaderReq, req);
            Shell.Log("[0x0402   req] 进入Loader模式");
            MsgInfoUpdate.Content = "发送进入Loader模式指令";
        }

        void OnFirmwareLoaderRsp(AIEDUEvent ev)
        {
            var req = (inloaderrsp)ev.proto;
            Shell.Log("[0x0403] 收到进入loader结果 {0}", req.error);
            if (req.error == 0)
            {
                // m_firmwaresize is the padded length, always a whole number of chunks.
                UpgradeReq(m_firmwaresize);
            }
            else
            {
                Shell.Log("[0x0403]进入Loader模式失败，请重新升级", req.error);
            }
        }

        void OnTransFirmwareRsp(AIEDUEvent ev)
        {
            var req = (firmwaredatarsp)ev.proto;
            Shell.Log("[0x0405] 发送固件信息结果{0}", req.error);
            if (req.error == 0)
            {
                Shell.Log("固件信息返回成功，开始传输数据");
                SendFirmWareData();
            }
            else
            {
                Shell.Log("[0x0405]固件信息发送失败，请重新传输", req.error);
            }
        }
        void SendFirmWareData()
        {
            firmwaredatachunkreq req = new firmwaredatachunkreq();
            req.encrypt = 0;
            m_firmware_idx++;
            req.pack_idx = (ushort)m_firmware_idx;
            // Both branches send a full 256 bytes, which the padded buffer allows: the last
            // chunk's slice ends exactly at the end of m_firmware_data.
            if (m_firmware_idx < m_firmware_final_idx)
            {
                req.pack_size = PACKAGECHUNK;
                req.m_data = new byte[PACKAGECHUNK];
                Array.Copy(m_firmware_data, (m_firmware_idx - 1) * PACKAGECHUNK, req.m_data, 0, req.pack_size);
            }
            else
            {
                req.pack_size = PACKAGECHUNK;
                req.m_data = new byte[PACKAGECHUNK];
                Array.Copy(m_firmware_data, (m_firmware_idx - 1) * PACKAGECHUNK, req.m_data, 0, req.pack_size);
            }
            SendProtoReq(AIEduProtoDef.TransFirmwareChunkReq, req);
            Shell.Log("[0x0406   req] 发送固件的数据包，序列号为{0}/{1}", m_firmware_idx, m_firmware_final_idx);
            MsgInfoUpdate.Content = $"{m_firmware_idx}/{m_firmware_final_idx}  进度：{Convert.ToSingle(m_firmware_idx * 100) / m_firmware_final_idx:F2}%";
        }
        void OnTransFirmwareChunkRsp(AIEDUEvent ev)
        {
            var req = (firmwaredatachunkrsp)ev.proto;
            Shell.Log("[0x0407] 固件数据段发送结果{0}", req.error);
            if (req.error == 0)
            {
                Shell.Log("模型数据段返回成功，数据包序号{0}", m_firmware_idx);
                // Same acknowledgement loop as the model upload: each zero-error reply sends the
                // next chunk, and after the last chunk the finish package follows. A nonzero error
                // stops the upgrade with no resend.
                if (m_firmware_idx != m_firmware_final_idx)
                {
                    SendFirmWareData();
                }
                else
                {
                    SendFirmWareFinshPackage();
                }
            }
            else
            {
                Shell.Log("[0x0407]模型信息发送失败，请重新传输", req.error);
            }
        }

        void SendFirmWareFinshPackage()
        {
            aiedu_trans_firmware_finsh_req req = new aiedu_trans_firmware_finsh_req();
            req.encrypt = 0;
            MD5 md5Hash = MD5.Create();
            // The digest covers the padded buffer, which matches the size reported in UpgradeReq.
            req.md5 = md5Hash.ComputeHash(m_firmware_data);
            string md5string = "";
            foreach (byte b in req.md5)
            {
                md5string += b.ToString("x2");
            }
            Shell.Log($"[MD5] {md5string}");
            SendProtoReq(AIEduProtoDef.TransFirmwareFinshReq, req);
            Shell.Log("[0x0408   req] 发送固件传输完成包");

        }
        void OnTransFirmwareFinshRsp(AIEDUEvent ev)
        {
            var req = (aiedu_trans_firmware_finsh_rsp)ev.proto;
            Shell.Log("[0x0409] 收到升级完成确认码{0}", req.error);
            if (req.error == 0)
            {
                Shell.LogSuc(" 恭喜！升级成功");
                MsgInfoUpdate.Content = "恭喜！升级成功";
            }
            else
            {
                Shell.Log("[0x0409]升级失败，请重新升级", req.error);
            }
        }
       private void UpgradeReq(int file_len)
       {
            firmwaredatareq req = new firmwaredatareq();
            req.encrypt = 0;
            req.size =(uint)file_len;
            SendProtoReq(AIEduProtoDef.TransFirmwareReq, req);
            Shell.Log("[0x0404   req] 发送固件信息，请求开始升级");
            MsgInfoUpdate.Content = "发送固件信息，请求开始升级";
        }
    }
}
