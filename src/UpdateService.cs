/*
 * Runs firmware updates for named modules over the serial-port service in three stages: a start
 * request, numbered data packets, then an end request carrying an MD5 digest. An update event
 * loads the file into an UpdateEntity keyed by module name and marks the module busy. ACK events
 * then drive each next send, while update() polls two timers: one resends the start request every
 * 200 ms, the other resends the current data or end packet every 500 ms. Only one transfer is
 * tracked at a time, because the current module, stage, counter and clock are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


public class UpdateService : BaseService
{
    //升级状态
    public enum UpdateState
    {
        /// <summary>
        /// BState holds one of these values; onDeviceUpdateAck drops any ACK whose command does not
        /// match the current stage.
        /// </summary>
        SendUpdateReq = 1,  //升级请求
        SendUpdateData = 2, //升级数据
        SendUpdateEnd = 3   //升级终止
    }
    /// <summary>
    /// Enables the start-request resend; it is cleared by an accepted start ACK, after 21
    /// unanswered timer sends, or on cancel.
    /// </summary>
    bool m_bTimerOpen = false;
    /// <summary>
    /// Enables the data/end resend; DeviceUpdateData and DeviceUpdateEnd set it, and a matching
    /// ACK, 16 silent ticks or a cancel clear it.
    /// </summary>
    bool m_bRetryTimer = false;
    /// <summary>
    /// Clock shared by both timers; each send of a data or end packet resets it, so its first
    /// resend comes a full 500 ms later.
    /// </summary>
    DateTime m_retryLastTime = DateTime.Now;
    /// <summary>
    /// The module the timers and resends act on; PreDeviceUpdate overwrites it, so starting another
    /// module retargets the timers.
    /// </summary>
    string m_curDeviceName;
    /// <summary>
    /// Counts attempts by whichever timer is active; it is reset when a stage is accepted, so each
    /// stage gets its own budget.
    /// </summary>
    int m_ReqCount = 0;

    /// <summary>
    /// Set by a cancel and cleared by the next update request; while it is set, every ACK is
    /// dropped.
    /// </summary>
    bool bCancelUpdate;
    byte BState;
    
    /// <summary>
    /// Per-module transfer data: payload bytes, digest, next sequence number and addressing.
    /// </summary>
    Dictionary<string, UpdateEntity> m_dic = new Dictionary<string, UpdateEntity>();
    /// <summary>
    /// Per-module busy flag: 1 while an update runs, 0 once it has ended, timed out or been
    /// cancelled.
    /// </summary>
    Dictionary<string, byte> m_dicState = new Dictionary<string, byte>();

    public UpdateService()
    { }
    /// <summary>
    /// Each service update polls both timers; a resend fires on the first poll after its interval
    /// has passed, not exactly on it.
    /// </summary>
    protected override void update()
    {
        base.update();

        StartUpdateTimer();
        DataRetryTimer();
    }

    //开启定时器
    void StartUpdateTimer()
    {
        if (m_bTimerOpen == false)
            return;

        if ((DateTime.Now - m_retryLastTime).TotalMilliseconds > 200)
        {
            m_retryLastTime = DateTime.Now;
            Timer_Tick();
        }
    }

    //数据重传定时器
    void DataRetryTimer()
    {
        if (m_bRetryTimer == false)
            return;
        // Each tick past 500 ms counts one attempt: attempts 1 to 15 resend, and the 16th gives
        // up, at least 8 s after the last send.
        if ((DateTime.Now - m_retryLastTime).TotalMilliseconds > 500)
        {
            m_retryLastTime = DateTime.Now;
            m_ReqCount ++;
            // Giving up marks the module idle so a new update can start, and reports
            // OMTUpdateDeviceResult together with the module's receiver id.
            if (m_ReqCount > 15)
            {
                m_bRetryTimer = false;
                m_ReqCount = 0;
                m_dicState[m_curDeviceName] = 0;

                MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent((int)OutputMessageType.OMTUpdateDeviceResult, 
                    m_curDeviceName, m_dic[m_curDeviceName].receiverid));
                return;
            }
           
            OnTimerDataResend();
            Shell.WriteLine(Shell.NOTE, "发生重传[{0}]!", m_ReqCount);
        }
    }

    //定时器重传数据
    void OnTimerDataResend()
    {
        // Resends the same packet, because update.seq advances only on a good data ACK; in the
        // request stage nothing is sent here, since StartUpdateTimer covers that stage.
        if (BState == (byte)UpdateState.SendUpdateData)
        {
            DeviceUpdateData(m_curDeviceName);
        }
        else if (BState == (byte)UpdateState.SendUpdateEnd)
        {
            DeviceUpdateEnd(m_curDeviceName);
        }
    }
    //定时器
    void Timer_Tick()
    {
            // Sends first and counts after, so with m_ReqCount starting at 0 the request goes out
            // 21 times, about 4.2 s, before the count passes 20.
            DeviceUpdateReq(m_curDeviceName);
            m_ReqCount++;
            if (m_ReqCount > 20)
            {
                m_bTimerOpen = false;
                m_ReqCount = 0;

                m_dicState[m_curDeviceName] = 0;

                // For "uwb" an unanswered request still moves on to the data stage at the current
                // seq, even though the module has just been marked idle.
                if (m_curDeviceName == "uwb")//立即发送数据包
                {
                    m_bTimerOpen = false;
                    m_ReqCount = 0;

                    DeviceUpdateData("uwb");
                }
                else                
                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent((int)OutputMessageType.OMTUpdateDeviceResult, m_curDeviceName, m_dic[m_curDeviceName].receiverid));
            }
        
    }

    protected override void Init()
    {
        base.Init();
        AddEvent((int)InputMessageType.IMTDeviceUpdate, new Action<DeviceUpdateReqEvent>(OnDeviceUpdate));
        AddEvent(EventType.UpdatePackageAck, new Action<UpdatePackageAckEvent>(onDeviceUpdateAck));
        AddEvent(EventType.PortArrive, new Action<PortArriveEvent>(OnPortArrive));
        AddEvent(EventType.PortRemove, new Action<PortRemoveEvent>(OnPortRemove));
        AddEvent((int)InputMessageType.IMTDeviceUpdateCancle, new Action<UpdateCancleEvent>(OnUpdateCancleEvent));
        AddEvent((int)InputMessageType.IMTTestProtoComm, new Action<TestEvent>(OnTest));
    }

    void OnTest(TestEvent obj)
    {
        Shell.WriteLine(Shell.NOTE, "test in updateService");
    }

    /// <summary>
    /// Besides stopping both timers, this leaves m_dic and BState as they are; the flag makes
    /// onDeviceUpdateAck ignore ACKs until the next update request.
    /// </summary>
    void OnUpdateCancleEvent(UpdateCancleEvent obj)
    {
        bCancelUpdate = true;
        m_bTimerOpen = m_bRetryTimer = false; //取消后不再重发
        if (m_curDeviceName != null)
            m_dicState[m_curDeviceName] = 0;
    }

    /// <summary>
    /// Only a module already marked 1 is refused; m_ReqCount is reset before loading so counts from
    /// an earlier run cannot cut the new one short.
    /// </summary>
    void OnDeviceUpdate(DeviceUpdateReqEvent obj)
    {
        if (m_dicState.ContainsKey(obj.ModuleName) && m_dicState[obj.ModuleName] == 1)
        {
            Shell.WriteLine(Shell.ERROR, "升级正在进行中，请等待");
            return;
        }

        bCancelUpdate = false;
        m_ReqCount = 0;
        PreDeviceUpdate(obj);//准备进行设备升级

    }

    void OnPortRemove(PortRemoveEvent obj)
    {
        Shell.WriteLine(Shell.INFO, "remove test");
    }

    /// <summary>
    /// When a module that is mid-update (state 1) reappears, its transfer restarts from packet 0
    /// with the start request resent by the timer; idle or unknown modules are ignored.
    /// </summary>
    void OnPortArrive(PortArriveEvent obj)
    {
        Shell.WriteLine(Shell.INFO, "arrive test");
        string Name = obj.DeviceName; //设备名字
        if (m_dicState.ContainsKey(Name))
        {
            if (m_dicState[Name] == 0)//非升级状态
                return;
            {
                m_dic[Name].seq = 0;
            }

            m_bTimerOpen = true;
        }
       
    }
    #region 升级

    /// <summary>
    /// Picks the loader: "emarker" with a .enc file uses fixed offsets, other .enc files use
    /// firmware_file_header plus a tail, and anything else is sent raw. Each path replaces the
    /// module's UpdateEntity, marks it busy and opens the request timer. A missing file or any
    /// exception posts a DeviceUpdateAckEvent with progress 0 and OEIOpsError instead.
    /// </summary>
    void PreDeviceUpdate(DeviceUpdateReqEvent ev)
    {
        string strDevName = ev.ModuleName;
        m_curDeviceName = strDevName;
        if (strDevName == "emarker" && ev.bin_path.EndsWith(".enc") == true)//玛卡巴卡的内部升级
        {
            PreDeviceUpdate_Emarker(ev);
            return;
        }
        //Find Update File;
        if (File.Exists(ev.bin_path) == false)
        {
            MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(ev.ModuleName, 0, (byte)OpsErrorInfos.OEIOpsError, 0));
            
            return;
        }

        if (ev.bin_path.EndsWith(".enc") == true)
        {
            try
            {
                byte[] dataBytes = File.ReadAllBytes(ev.bin_path);
                firmware_file_header filehader = (firmware_file_header)Utility.BytesToStruct(dataBytes, 0, typeof(firmware_file_header));

                Shell.WriteLine(Shell.DEBUG, "version:{0}", filehader.firmware_version);
                UInt32 realDataLength = filehader.raw_data_length;

                // The payload is everything between header and tail; for example, a 1000-byte file
                // with a 64-byte header and a 32-byte tail yields 904 bytes. A file shorter than
                // header plus tail makes this negative, the allocation throws, and the catch
                // reports it.
                int remainPackageLength = dataBytes.Length - Marshal.SizeOf(typeof(firmware_file_header)) - Marshal.SizeOf(typeof(firmware_file_tail));
                byte[] binaryFileData = new byte[remainPackageLength];
                Array.Copy(dataBytes, Marshal.SizeOf(typeof(firmware_file_header)), binaryFileData, 0, remainPackageLength);
                UpdateEntity update = new UpdateEntity(null, 0, 0, 0, null, null, 0);
                update.cache = binaryFileData;
                update.encypt = filehader.encrypt_type;
                // data_size comes from the header's raw length, not from the payload size, while
                // packets are cut from the whole payload.
                update.data_size = realDataLength;
                update.seq = 0;
                update.deviceid = ev.deviceid;
                update.md5 = filehader.raw_checksum;

                update.robot = ev.robot;
                update.receiverid = ev.ModuleId;
                if (m_dic.ContainsKey(strDevName))
                {
                    m_dic[strDevName] = update;
                }
                else
                {
                    m_dic.Add(strDevName, update);
                }
                if (m_dicState.ContainsKey(strDevName))
                {
                    m_dicState[strDevName] = 1;
                }
                else
                {
                    m_dicState.Add(strDevName, 1);
                }
                // Only the timer is opened here, so the first start request goes out on a later
                // poll rather than immediately as in the raw branch.
                m_bTimerOpen = true;
            }
            catch (Exception e)
            {
                Shell.WriteLine(Shell.ERROR, e.Message);
                MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(ev.ModuleName, 0, (byte)OpsErrorInfos.OEIOpsError, 0));
            }
        }
        else
        {
            try
            {

                byte[] dataBytes = File.ReadAllBytes(ev.bin_path);//读取落实数据;
                UpdateEntity update = new UpdateEntity(null, 0, 0, 0, null, null, 0);
                update.cache = dataBytes;
                update.encypt = 0;
                // A raw file is sent as it is: unencrypted, with its full length as data_size and
                // an MD5 computed locally over the same bytes.
                update.data_size = (uint)dataBytes.Length;
                update.seq = 0;
                update.deviceid = ev.deviceid;
                update.robot = ev.robot;
                update.receiverid = ev.ModuleId;

                using MD5 md5 = MD5.Create();//实例化一个md5对像
                update.md5 = md5.ComputeHash(dataBytes);

                if (m_dic.ContainsKey(strDevName))
                {
                    m_dic[strDevName] = update;
                }
                else
                {
                    m_dic.Add(strDevName, update);
                }
                if (m_dicState.ContainsKey(strDevName))
                {
                    m_dicState[strDevName] = 1;
                }
                else
                {
                    m_dicState.Add(strDevName, 1);
                }

                m_bTimerOpen = true;
                // Sends the first request now; the timer repeats it until the start ACK arrives.
                DeviceUpdateReq(m_curDeviceName);
            }
            catch (Exception e)
            {
                Shell.WriteLine(Shell.ERROR, e.Message);
                MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(ev.ModuleName, 0, (byte)OpsErrorInfos.OEIOpsError, 0));
            }
        }
    }

    //玛卡巴卡内部升级
    void PreDeviceUpdate_Emarker(DeviceUpdateReqEvent ev)
    {
        string strDevName = ev.ModuleName;
        m_curDeviceName = strDevName;
        //Find Update File;
        if (File.Exists(ev.bin_path) == false)
        {
            MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(ev.ModuleName, 0, (byte)OpsErrorInfos.OEIOpsError, 0));

            return;
        }

        try
        {
            byte[] dataBytes = File.ReadAllBytes(ev.bin_path);

            // The header is read at one fixed offset and the payload copied from another; if fewer
            // than raw_data_length bytes follow 0x1E0, Array.Copy throws and the catch reports it.
            firmware_file_header2 header2 = (firmware_file_header2)Utility.BytesToStruct(dataBytes, 0x00BE, typeof(firmware_file_header2));

            Shell.WriteLine(Shell.DEBUG, "version:{0}", header2.firmware_version);
            UInt32 realDataLength = header2.raw_data_length;


            byte[] binaryFileData = new byte[realDataLength];
            Array.Copy(dataBytes, 0x1E0, binaryFileData, 0, realDataLength);

            UpdateEntity update = new UpdateEntity(null, 0, 0, 0, null, null, 0);
            update.cache = binaryFileData;
            update.encypt = header2.encrypt_type;
            update.data_size = realDataLength;
            update.seq = 0;
            update.deviceid = ev.deviceid;
            update.md5 = header2.raw_checksum;

            update.robot = ev.robot;
            update.receiverid = ev.ModuleId;
            if (m_dic.ContainsKey(strDevName))
            {
                m_dic[strDevName] = update;
            }
            else
            {
                m_dic.Add(strDevName, update);
            }
            if (m_dicState.ContainsKey(strDevName))
            {
                m_dicState[strDevName] = 1;
            }
            else
            {
                m_dicState.Add(strDevName, 1);
            }
            m_bTimerOpen = true;
        }
        catch (Exception e)
        {
            Shell.WriteLine(Shell.ERROR, e.Message);
            MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(ev.ModuleName, 0, (byte)OpsErrorInfos.OEIOpsError, 0));
        }
    }

    /// <summary>
    /// Parses one ACK package and advances whichever stage it answers. The package must hold a full
    /// CommonHeader_V3 plus the payload length that header declares; anything shorter is logged and
    /// dropped.
    /// </summary>
    protected void onDeviceUpdateAck(UpdatePackageAckEvent obj)
    {
        if (bCancelUpdate == true)
            return;
        byte[] btPackage = obj.package;
        string DeviceName = obj.deviceName;

        Shell.WriteLine(Shell.NOTE, "hello 收到ACK!");

        if (DeviceName != null)
        {
            int headerSize = Marshal.SizeOf(typeof(CommonHeader_V3));
            if (btPackage == null || btPackage.Length < headerSize)
            {
                Shell.WriteLine(Shell.ERROR, "升级应答包长度不正确");
                return;
            }
            CommonHeader_V3 header = (CommonHeader_V3)Utility.BytesToStruct(btPackage, 0, typeof(CommonHeader_V3));
            if (header.length > btPackage.Length - headerSize)
            {
                Shell.WriteLine(Shell.ERROR, "升级应答包长度不正确");
                return;
            }

            byte[] data = new byte[header.length];
            Array.Copy(btPackage, headerSize, data, 0, header.length);

            // A good start ACK is accepted only in the request stage; it closes the request timer
            // and sends the first data packet. A non-zero ret_code only logs, and the timer keeps
            // resending the request.
            if (header.cmd_Id == (ushort)CommandId.CmdUpdateStart)
            {
                upgrade_start_ack_t ack = (upgrade_start_ack_t)Utility.BytesToStruct(data, 0, typeof(upgrade_start_ack_t));
                if (ack.ret_code == 0)
                {
                    if (BState != (byte)UpdateState.SendUpdateReq)
                    {
                        return;
                    }
                    m_bTimerOpen = false;
                    m_ReqCount = 0;

                    DeviceUpdateData(DeviceName);

                    Shell.WriteLine(Shell.NOTE, string.Format("升级请求回复正常,{0}", DeviceName));
                }
                else
                {
                    Shell.WriteLine(Shell.ERROR, "UpdateStartAckError: {0}", ack.ret_code);
                }
            }
            if (header.cmd_Id == (ushort)CommandId.CmdUpdateData)
            {
                // A one-byte data ACK from "wireless" is ignored without parsing.
                if (DeviceName == "wireless" && header.length == 1)
                    return;
                upgrade_data_ack_t ack = (upgrade_data_ack_t)Utility.BytesToStruct(data, 0, typeof(upgrade_data_ack_t));
                // An ACK for any other sequence number is dropped, so the packet in flight stays
                // the one that gets resent.
                if (m_dic[DeviceName].seq != ack.sequence)
                {
                    return;
                }
                if (BState != (byte)UpdateState.SendUpdateData)//ACK和状态不匹配丢弃包
                {
                    return;
                }
                // Reopened by the DeviceUpdateData or DeviceUpdateEnd call below; for a non-zero
                // ret_code neither runs, so nothing further is resent.
                m_bRetryTimer = false;
                m_ReqCount = 0;

                Shell.WriteLine(Shell.DEBUG, "cpu_id = {0}; seq = {1};ret_code: 0x{2:X}", Utility.hex2string(ack.deviceId, 4),
                    ack.sequence, ack.ret_code);

                if (ack.ret_code == 0)//数据包ACK正确
                {
                    UpdateEntity update = m_dic[DeviceName];
                    update.seq++; //增加包

                    // Done once all payload bytes are covered: with a 1050-byte cache and a
                    // 100-byte payload length, seq 11 gives 1100 >= 1050, so the end request goes
                    // out and 100 is reported.
                    if (update.seq * DeviceKeys.PackagePayloadLenth >= update.cache.Length)
                    {
                        DeviceUpdateEnd(DeviceName);
                        MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(DeviceName, 100, ack.ret_code, header.sender.id));
                    }
                    else
                    {
                        DeviceUpdateData(DeviceName);//发送升级数据包

                        // Rounded down; with the same sizes, seq 5 gives floor(500 / 10.5) = 47.
                        int pregress = (int)Math.Floor(update.seq * 100 / (update.cache.Length / (double)DeviceKeys.PackagePayloadLenth));//更新百分比
                        MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(DeviceName, pregress, ack.ret_code, header.sender.id));
                    }
                }
                else
                    Shell.WriteLine(Shell.ERROR, "UpdateDataAckError: {0}", ack.ret_code);

            }
            // Accepted only in the end stage; it marks the module idle and reports ret_code as the
            // final result, where 0 means success.
            if (header.cmd_Id == (ushort)CommandId.CmdUpdateEnd)
            {
                if (BState != (byte)UpdateState.SendUpdateEnd)
                {
                    return;
                }
                m_bRetryTimer = false;
                m_ReqCount = 0;

                upgrade_end_ack_t ack = (upgrade_end_ack_t)Utility.BytesToStruct(data, 0, typeof(upgrade_end_ack_t));
                if (m_dicState.ContainsKey(DeviceName))
                {
                    m_dicState[DeviceName] = 0;
                }
                else
                {
                    m_dicState.Add(DeviceName, 0);
                }
                if (ack.ret_code == 0)
                {
                    Shell.WriteLine(Shell.INFO, "升级success");
                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(0, DeviceName, header.sender.id));
                }
                else
                {
                    Shell.WriteLine(Shell.ERROR, "UpdateEndAckError: {0}", ack.ret_code);

                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(ack.ret_code, DeviceName, header.sender.id));
                }
            }
        }
    }
    #region 组装各种数据包

    /**************
     * @brief 组包发升级请求:升级请求，数据传输，升级终止这三个阶段中第一个
     * 
     * @param devicename:升级模块
     * @date:1/30/2018
     * @version:1.0
     * 
     * ***********/
    void DeviceUpdateReq(string devicename)
    {
        // The stage is set first; if the key lookup below fails, the method returns without
        // sending but the stage stays changed.
        BState = (byte)UpdateState.SendUpdateReq;

        upgrade_start_request_t upgradeStartRequest = default(upgrade_start_request_t);
        upgradeStartRequest.encrypt_type = m_dic[devicename].encypt;
        upgradeStartRequest.length = m_dic[devicename].data_size;
        upgradeStartRequest.deviceId = m_dic[devicename].deviceid;

        module_property_t receiver = default(module_property_t);
        // "motor" is always addressed with a fixed type and id 1 instead of its stored receiver
        // id; any other name must be in Dic_DeviceKeyToType, or no packet is sent.
        if (devicename == "motor")//特殊处理，电机ID为1对上层不可见;
        {
            receiver.type = (byte)GimbalWheelMotor.GimbalMotorMoudle;
            receiver.id = 1;
        }
        else
        {
            if (DeviceKeys.Dic_DeviceKeyToType.ContainsKey(devicename) == true)
            {
                receiver.type = DeviceKeys.Dic_DeviceKeyToType[devicename];
                receiver.id = m_dic[devicename].receiverid;
            }
            else
            {
                Shell.WriteLine(Shell.ERROR, "升级类型字典不正确没有key");
                return;
            }
        }

        byte[] bReq = Utility.StrcutToBytes(upgradeStartRequest);

        SendPackage(devicename, (ushort)CommandId.CmdUpdateStart, 0, bReq, bReq.Length, receiver);
        Shell.WriteLine(Shell.INFO, "升级请求已经发送");
    }

    /**************
     * @brief 组包发升级数据:升级请求，数据传输，升级终止这三个阶段中第二个
     * 
     * @param devicename:升级模块
     * @date:1/30/2018
     * @version:1.0
     * 
     * ***********/
    void DeviceUpdateData(string devicename)
    {
        // Opens the retry timer and restarts its clock; m_ReqCount is left to the callers, which
        // reset it on each accepted ACK.
        m_bRetryTimer = true;
        m_retryLastTime = DateTime.Now;
        BState = (byte)UpdateState.SendUpdateData;
        
        upgrade_data_request_t upgradeDataRequest = default(upgrade_data_request_t);
        // The payload is always one full PackagePayloadLenth block; the last packet copies only
        // the remaining bytes and leaves the rest zero, so a 1050-byte cache at seq 10 with
        // 100-byte blocks copies 50 bytes.
        upgradeDataRequest.data = new byte[DeviceKeys.PackagePayloadLenth];
        UpdateEntity update = m_dic[devicename];
        // onDeviceUpdateAck compares the sequence echoed in the data ACK against update.seq.
        upgradeDataRequest.sequence = update.seq;
        upgradeDataRequest.deviceId = update.deviceid;

        uint remainlenth = (uint)update.cache.Length - update.seq * DeviceKeys.PackagePayloadLenth;
        if (remainlenth <= DeviceKeys.PackagePayloadLenth)
        {
            Array.Copy(update.cache, DeviceKeys.PackagePayloadLenth * update.seq, upgradeDataRequest.data, 0, remainlenth);
        }
        else
        {
            Array.Copy(update.cache, DeviceKeys.PackagePayloadLenth * update.seq, upgradeDataRequest.data, 0, DeviceKeys.PackagePayloadLenth);
        }

        module_property_t receiver = default(module_property_t);

        if (devicename == "motor")//特殊处理，电机ID为1对上层不可见;
        {
            receiver.type = (byte)GimbalWheelMotor.GimbalMotorMoudle;
            receiver.id = 1;
        }
        else
        {
            if (DeviceKeys.Dic_DeviceKeyToType.ContainsKey(devicename) == true)
            {
                receiver.type = DeviceKeys.Dic_DeviceKeyToType[devicename];
                receiver.id = m_dic[devicename].receiverid;
            }
            else
            {
                Shell.WriteLine(Shell.ERROR, "升级类型字典不正确没有key");
                return;
            }
        }

        byte[] bReq = Utility.StrcutToBytes(upgradeDataRequest);

        SendPackage(devicename, (ushort)CommandId.CmdUpdateData, 0, bReq, bReq.Length, receiver);
    }

    /**************
    * @brief 组包发升级结束:升级请求，数据传输，升级终止这三个阶段中第三个
    * 
    * @param devicename:升级模块
    * @date:1/30/2018
    * @version:1.0
    * 
    * ***********/
    void DeviceUpdateEnd(string devicename)
    {
        Shell.WriteLine(Shell.INFO, "升级终止请求正在发送");
        // Same retry setup as for data packets: an unanswered end request is resent up to 15
        // times.
        m_bRetryTimer = true;
        m_retryLastTime = DateTime.Now;
        BState = (byte)UpdateState.SendUpdateEnd;
        
        upgrade_end_request_t upgradeEndRequest = default(upgrade_end_request_t);
        UpdateEntity update = m_dic[devicename];
        upgradeEndRequest.deviceId = update.deviceid;
        upgradeEndRequest.verify_type = ProtocolMicroDef.VERIFY_TYPE_MD5;
        // For raw files this digest was computed locally; for .enc files it was taken from the
        // file header.
        upgradeEndRequest.verify_data = update.md5;

        module_property_t receiver = default(module_property_t);


        if (devicename == "motor")//特殊处理，电机ID为1对上层不可见;
        {
            receiver.type = (byte)GimbalWheelMotor.GimbalMotorMoudle;
            receiver.id = 1;
        }
        else
        {
            if (DeviceKeys.Dic_DeviceKeyToType.ContainsKey(devicename) == true)
            {
                receiver.type = DeviceKeys.Dic_DeviceKeyToType[devicename];
                receiver.id = m_dic[devicename].receiverid;
            }
            else
            {
                Shell.WriteLine(Shell.ERROR, "升级类型字典不正确没有key");
                return;
            }
        }


        byte[] bReq = Utility.StrcutToBytes(upgradeEndRequest);

        SendPackage(devicename, (ushort)CommandId.CmdUpdateEnd, 0, bReq, bReq.Length, receiver);
    }

    /**************
    * @brief 封装包发送事件
    * 
    * @param deviceName：接收设备名("uwb")
    * @param cmd_id:命令码
    * @param seq  :序列码:打包默认为0
    * @param data  :数据内容
    * @param data_len:数据内容长度
    * @param receiver:设备目标对象
    * @date:1/30/2018
    * @version:1.0
    * 
    * ***********/
    void SendPackage(string deviceName, ushort cmd_id, ushort seq, byte[] data, int data_len, module_property_t receiver)
    {

        // With no data the package is only header plus tail.
        int len = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
        
        if (data != null && data_len > 0)
        {
            len += data_len;
        }

        byte[] btPackage = new byte[len];

        CommonHeader_V3 commonHeader = default(CommonHeader_V3);
        commonHeader.cmd_Id = cmd_id;
        commonHeader.hdr_flag = ProtoAttribute.PackageHeaderFlag;
        // Convert.ToUInt16 throws for a payload above 65535 bytes.
        commonHeader.length = Convert.ToUInt16(data_len);
        commonHeader.receiver = receiver;
        // deviceName must already be in m_dic, otherwise this lookup throws.
        commonHeader.robot = m_dic[deviceName].robot;
        commonHeader.sender.type = (byte)StreamTrans.TransType.TTStreamTrans;
        commonHeader.sender.id = 0;
        commonHeader.seq_num = seq;
        // crc8 covers every header byte except the last, so it must be computed after all other
        // header fields are set; the header is then serialized again to include it.
        commonHeader.crc8 = CRCCheck.GetCRC8(Utility.StrcutToBytes(commonHeader), Marshal.SizeOf(commonHeader) - 1);
        byte[] header_a = Utility.StrcutToBytes(commonHeader);
        header_a.CopyTo(btPackage, 0);
        if (data != null && data_len > 0)
        {
            data.CopyTo(btPackage, header_a.Length);
        }

        // CRC16 covers the whole package except its final two bytes and is stored low byte first,
        // so 0x1234 becomes 0x34 followed by 0x12.
        ushort crc16 = CRCCheck.GetCRC16(btPackage, len - 2);
        btPackage[len - 2] = (byte)(crc16 & 0xff);
        btPackage[len - 1] = (byte)((crc16 >> 8) & 0xff);
    
        // Hands the finished bytes to the serial-port service, addressed by module name.
        PostServiceEvent(ServiceID.SerialportService, new PortSendEvent(deviceName, btPackage, btPackage.Length));
    }
    
    #endregion
    #endregion
}
