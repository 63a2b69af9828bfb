using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

/// <summary>
/// Tello 协议事件队列与 WiFi 固件升级
/// TelloSerialPort 收到的协议经 PostEvent 入队，分发线程按命令码调用处理函数；
/// 升级流程：读序列号 -> 查版本 -> 开始升级 -> 等待升级状态 -> 固件信息(大小+MD5) -> 逐块发送 -> 结束升级 -> 重启 -> 查新版本 -> 写回序列号
/// </summary>
public class TelloUpdater
{
    /// <summary>V1 帧（发往 esp32 控制板）的设备配置命令集：序列号、国家码、esp32 版本</summary>
    public const byte DevConfigureCmdSet = 0x00;

    private UInt16 m_seqnum;
    private Queue<TelloEvent> m_eventQue;
    private Dictionary<UInt16, Delegate> m_eventDic;

    private static TelloUpdater ins = null;
    public static TelloUpdater Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if (ins == null)
                        ins = new TelloUpdater();
                }
            }
            return ins;
        }
    }

    public TelloUpdateState State;
    /// <summary>当前步骤，为 TelloProtoDef 中的命令码</summary>
    public ushort CurStep;
    /// <summary>首次查询版本即为最新版本，未升级</summary>
    public bool FirstCheckVersion;
    /// <summary>Tello 没有序列号，升级后不写回</summary>
    public bool nosn;
    public int FileIndex;
    public int FileCount;
    /// <summary>Tello 最近一次应答的固件版本</summary>
    public string Version = "0.0.0.0";

    private SNManager m_sn = new SNManager();
    private TelloSerialPort m_port;
    private int m_run;

    private TelloUpdater()
    {
        m_eventQue = new Queue<TelloEvent>();
        m_eventDic = new Dictionary<ushort, Delegate>();
        Thread thread = new Thread(() =>
        {
            while (true)
            {
                Update();
                Thread.Sleep(5);
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    public void AddEvent(UInt16 id, Delegate del)
    {
        lock (m_objLock)
        {
            if (!m_eventDic.ContainsKey(id))
            {
                m_eventDic.Add(id, null);
            }
            m_eventDic[id] = Delegate.Combine(m_eventDic[id], del);
        }
    }
    public void RemoveEvent(UInt16 id, Delegate del)
    {
        lock (m_objLock)
        {
            if (m_eventDic.ContainsKey(id))
            {
                m_eventDic[id] = Delegate.Remove(m_eventDic[id], del);
                if (m_eventDic[id] == null)
                {
                    m_eventDic.Remove(id);
                }
            }
        }
    }
    public void PostEvent(TelloEvent ev)
    {
        lock (m_objLock)
        {
            m_eventQue.Enqueue(ev);
        }
    }
    public TelloEvent GetEvent()
    {
        lock (m_objLock)
        {
            if (m_eventQue.Count > 0)
            {
                return m_eventQue.Dequeue();
            }
        }
        return null;
    }

    public void SendEvent(TelloEvent ev)
    {
        UInt16 key = ev.isV1 ? ev.headerv1.cmd_set_id.Cmd_Id : ev.header.cmdid;
        Delegate del;
        lock (m_objLock)
        {
            m_eventDic.TryGetValue(key, out del);
        }
        del?.DynamicInvoke(ev);
    }

    public void Update()
    {
        while (true)
        {
            TelloEvent ev = GetEvent();
            if (ev == null)
                break;
            SendEvent(ev);
        }
    }

    /// <summary>
    /// 开始升级 WiFi 固件：未选本地固件时用服务器下载的最新固件
    /// </summary>
    public void Start(string port)
    {
        Close();
        State = TelloUpdateState.Updating;
        int run = m_run;
        TelloSerialPort serial = m_port = new TelloSerialPort();
        Thread thread = new Thread(() =>
        {
            bool ok = serial.OpenPort(port) && DoUpdate(serial, run);
            serial.ClosePort();
            if (run == m_run)
                State = ok ? TelloUpdateState.Finish : TelloUpdateState.Failed;
        });
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// 中止升级
    /// </summary>
    public void Abort()
    {
        m_run++;
        m_port?.ClosePort();
        lock (m_objLock)
        {
            m_eventQue.Clear();
        }
    }

    /// <summary>
    /// 关闭升级并清除状态
    /// </summary>
    public void Close()
    {
        Abort();
        State = TelloUpdateState.UnStart;
        CurStep = 0;
        FirstCheckVersion = false;
        nosn = false;
        FileIndex = 0;
        FileCount = 0;
    }

    private bool DoUpdate(TelloSerialPort port, int run)
    {
        DataManager data = DataManager.Instance;
        string file = string.IsNullOrEmpty(data.tello_wifi_firmware) ? TelloFirmwareLoader.Instance.WifiFirmware : data.tello_wifi_firmware;
        if (file == null || !File.Exists(file))
            return false;
        byte[] firmware = File.ReadAllBytes(file);
        byte[] md5 = MD5.HashData(firmware);

        //升级会清除序列号，先读出
        CurStep = TelloProtoDef.TelloReadSN;
        if (!m_sn.Read(port))
            return false;
        nosn = m_sn.sn == null;

        CurStep = TelloProtoDef.CheckVersion;
        tello_version_ack_t version = Request(port, CurStep, null) as tello_version_ack_t;
        if (version == null)
            return false;
        Version = Utility.MakeLongVersionStr(version.app);
        if (string.IsNullOrEmpty(data.tello_wifi_firmware) && Version == TelloFirmwareLoader.Instance.Info._2401version)
        {
            FirstCheckVersion = true;
            return true;
        }

        CurStep = TelloProtoDef.BeginUpdate;
        tello_begin_update_ack_t begin = Request(port, CurStep, null) as tello_begin_update_ack_t;
        if (begin == null || begin.result != 0)
            return false;

        //等待进入升级模式 sys_state == 1
        CurStep = TelloProtoDef.CheckState;
        tello_check_ack_t state = null;
        for (int i = 0; i < 20 && run == m_run; i++)
        {
            state = Request(port, CurStep, null) as tello_check_ack_t;
            if (state != null && state.sys_state == 1)
                break;
            Thread.Sleep(100);
        }
        if (state == null || state.sys_state != 1)
            return false;

        CurStep = TelloProtoDef.FirmwareInfo;
        tello_firmware_info_req_t infoReq = new tello_firmware_info_req_t();
        infoReq.fileSize = (uint)firmware.Length;
        infoReq.md5 = md5;
        tello_firmware_info_ack_t info = Request(port, CurStep, infoReq) as tello_firmware_info_ack_t;
        if (info == null || info.result != 0 || info.capacity == 0)
            return false;

        //数据块：块号(4字节) + 数据，每块不超过 capacity
        CurStep = TelloProtoDef.FirmwareData;
        FileCount = (firmware.Length + info.capacity - 1) / info.capacity;
        for (int i = 0; i < FileCount; i++)
        {
            if (run != m_run)
                return false;
            int len = Math.Min(info.capacity, firmware.Length - i * info.capacity);
            byte[] block = new byte[4 + len];
            BitConverter.GetBytes((uint)i).CopyTo(block, 0);
            Array.Copy(firmware, i * info.capacity, block, 4, len);
            tello_firmware_data_ack_t ack = Request(port, CurStep, block) as tello_firmware_data_ack_t;
            if (ack == null || ack.result != 0 || ack.blockNumber != i)
                return false;
            FileIndex = i + 1;
        }

        CurStep = TelloProtoDef.FinishUpdate;
        tello_finish_update_req_t finishReq = new tello_finish_update_req_t();
        finishReq.md5 = md5;
        tello_finish_update_ack_t finish = Request(port, CurStep, finishReq) as tello_finish_update_ack_t;
        if (finish == null || finish.result != 0)
            return false;

        CurStep = TelloProtoDef.TelloReborn;
        tello_rebron_ack_t reborn = Request(port, CurStep, null) as tello_rebron_ack_t;
        if (reborn == null || reborn.result != 0)
            return false;

        //重启后查询新版本
        CurStep = TelloProtoDef.CheckVersion;
        version = Request(port, CurStep, null, false, 40) as tello_version_ack_t;
        if (version == null)
            return false;
        Version = Utility.MakeLongVersionStr(version.app);

        if (!nosn)
        {
            CurStep = TelloProtoDef.TelloSetSN;
            if (!m_sn.Write(port))
                return false;
        }
        return true;
    }

    /// <summary>
    /// 发送请求，等待同命令码同序号的应答，超时重发；无应答返回 null
    /// v1 为真时发 V1 帧（esp32 控制板），否则发 Tello 帧
    /// </summary>
    public object Request(TelloSerialPort port, UInt16 cmdid, object proto, bool v1 = false, int tries = 5)
    {
        byte[] data = proto == null ? null : proto as byte[] ?? Utility.StrcutToBytes(proto);
        UInt16 seq;
        lock (m_objLock)
        {
            seq = m_seqnum++;
        }
        byte[] package = v1 ? V1Encoder.SendProto(DevConfigureCmdSet, cmdid, seq, data, (UInt16)(data == null ? 0 : data.Length)) : Encode(cmdid, seq, data);

        object ack = null;
        AutoResetEvent signal = new AutoResetEvent(false);
        Action<TelloEvent> handler = ev =>
        {
            if (ack == null && ev.isV1 == v1 && (v1 ? ev.headerv1.seqnum : ev.header.seqnum) == seq)
            {
                ack = ev.proto;
                signal.Set();
            }
        };
        AddEvent(cmdid, handler);
        for (int i = 0; i < tries && ack == null; i++)
        {
            port.SendProto(package);
            signal.WaitOne(500);
        }
        RemoveEvent(cmdid, handler);
        return ack;
    }

    /// <summary>
    /// Tello 请求帧：帧头(前3字节CRC8) + 数据 + CRC16(初值0x3692)，与 TelloSerialPort 的校验一致
    /// </summary>
    public byte[] Encode(UInt16 cmdid, UInt16 seq, byte[] data)
    {
        int headLen = Marshal.SizeOf(typeof(tello_header));
        int length = headLen + (data == null ? 0 : data.Length) + 2;

        tello_header header = new tello_header();
        header.sof = 0xcc;
        header.Length = (ushort)length;
        header.EncryptType = 0;
        header.Answer = 1;
        header.PackageType = 1;
        header.Receiver = 1;
        header.cmdid = cmdid;
        header.seqnum = seq;

        byte[] buffer = new byte[length];
        Utility.StrcutToBytes(header).CopyTo(buffer, 0);
        buffer[3] = CRCCheck.GetCRC8(buffer, 0, 3);
        data?.CopyTo(buffer, headLen);
        ushort crc16 = CRCCheck.GetCRC16(buffer, length - 2, CRCCheckV1.CRC16_INIT);
        buffer[length - 2] = (byte)(crc16 & 0xff);
        buffer[length - 1] = (byte)(crc16 >> 8);
        return buffer;
    }

    private static object m_objLock = new object();
}

/// <summary>
/// Tello 序列号：升级前读取(0xAE)，升级后写回(0xAD)，V1 帧
/// </summary>
public class SNManager
{
    /// <summary>读到的序列号，没有序列号时为 null</summary>
    public byte[] sn;

    public bool Read(TelloSerialPort port)
    {
        sn_ack ack = TelloUpdater.Instance.Request(port, TelloProtoDef.TelloReadSN, null, true) as sn_ack;
        if (ack == null)
            return false;
        sn = ack.ack == 0 ? ack.sn : null;
        return true;
    }

    public bool Write(TelloSerialPort port)
    {
        sn_set_ack ack = TelloUpdater.Instance.Request(port, TelloProtoDef.TelloSetSN, sn, true) as sn_set_ack;
        return ack != null && ack.set_ack == 0;
    }
}
