/*
 * Receives and sends framed packets over two serial links. Each port class copies bytes from the
 * DataReceived event into a 20000-byte cache under a lock. SearchPackage then aligns the cache to
 * a start marker, checks the header CRC, waits for the whole frame and checks the frame CRC. A
 * good payload is marshalled into the struct registered for its command id and posted to the
 * matching updater singleton, whose Update dispatches it on the caller's thread. Consumed or
 * rejected bytes are shifted out so a candidate frame always starts at index 0, and ReTrans
 * resends stored bytes from repeated Update calls.
 */
using System;
using System.Runtime.InteropServices;
using AI.Edu.V1.Proto;
using Assets.Scripts.PelsaNo.V1.Proto;
using RJCP.IO.Ports;

public class AIEduSerialPort
{
    /// <summary>
    /// Number of valid bytes at the front of m_cache.
    /// </summary>
    private int m_len;
    /// <summary>
    /// Reassembly buffer; its size also caps the largest frame SearchPackage will accept.
    /// </summary>
    private byte[] m_cache = new byte[20000];
    /// <summary>
    /// Serialises OnDataReceived calls so the cache and m_len are changed by one reader at a time.
    /// </summary>
    private object m_lockCache = new object();

    private AIEduUpdater m_updater;

    public SerialPortStream m_curPort = null;

    /// <summary>
    /// True whenever a port object is held; ClosePort, which runs after any failed open, failed
    /// write or non-timeout read error, is what clears it.
    /// </summary>
    public bool PortIsOpen()
    {
        return m_curPort != null;
    }

    /// <summary>
    /// Opens the named port at 1,500,000 baud, 8 data bits, no parity and one stop bit, with 100 ms
    /// timeouts and RTS/DTR off. Any port already held is closed first, and on failure the error is
    /// logged, the partial port disposed and false returned.
    /// </summary>
    public bool OpenPort(string portname)
    {
        if (m_curPort != null)
        {
            ClosePort();
        }
        try
        {
            m_curPort = new SerialPortStream(portname);
            m_curPort.BaudRate = 1500000;
            m_curPort.DataBits = 8;
            m_curPort.Parity = Parity.None;
            m_curPort.StopBits = StopBits.One;
            m_curPort.ReadTimeout = 100;
            m_curPort.WriteTimeout = 100;
            m_curPort.DataReceived += OnDataReceived;
            m_curPort.RtsEnable = false;
            m_curPort.DtrEnable = false;
            m_curPort.Open();
            return true;
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
            ClosePort();
            return false;
        }
    }

    /// <summary>
    /// Writes an already encoded frame; does nothing when no port is open, and any write exception
    /// closes the port.
    /// </summary>
    public void SendProto(byte[] package)
    {
        try
        {
            if(m_curPort!=null && m_curPort.IsOpen)
                m_curPort.Write(package, 0, package.Length);
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
            ClosePort();
        }
    }

    /// <summary>
    /// One read of up to 10000 bytes is appended to the cache in pieces no larger than its free
    /// space, and SearchPackage runs after each piece to drain complete frames and free room. When
    /// the cache is full, SearchPackage cannot be waiting for more bytes, because declared frame
    /// sizes above the cache size are rejected, so it frees space and this loop advances.
    /// </summary>
    void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        try
        {
            lock (m_lockCache)
            {
                if (m_curPort == null)
                    return;
                if (!m_curPort.IsOpen)
                    return;
                byte[] buf = new byte[10000];
                int readed = m_curPort.Read(buf, 0, 10000);
                if (readed == 0)
                {
                    return;
                }
                int offset = 0;
                while (offset < readed)
                {
                    int count = Math.Min(readed - offset, m_cache.Length - m_len);
                    Array.Copy(buf, offset, m_cache, m_len, count);
                    m_len += count;
                    offset += count;
                    SearchPackage();
                }
            }
        }
        catch (Exception e1)
        {
            // Read timeouts are expected with the 100 ms ReadTimeout and are dropped without
            // closing the port; they are recognised by exception type or by message text, and any
            // other error closes the port.
            if (e1.GetType() == typeof(TimeoutException))
                return;
            if (e1.Message.EndsWith("has timed-out."))
                return;
            Shell.LogError(e1.Message);
            ClosePort();
        }
    }

    /// <summary>
    /// Closes and disposes the held port, logging rather than rethrowing failures; m_curPort is
    /// cleared even when Close or Dispose throws, so OpenPort always starts from no port.
    /// </summary>
    public void ClosePort()
    {
        try
        {
            if (m_curPort != null)
            {
                if (m_curPort.IsOpen)
                    m_curPort.Close();
                m_curPort.Dispose();
            }
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message + e.StackTrace);
        }

        m_curPort = null;
    }

    /// <summary>
    /// Loops until the cache holds too few bytes or only part of a frame. A frame is the 12-byte
    /// AIEduHeader, then data_length bytes (a 2-byte little-endian command id followed by the
    /// payload), then a 2-byte CRC over everything before it. Example: data_length 10 gives a
    /// 24-byte frame with the command id at bytes 12-13, the payload at 14-21 and the CRC at 22-23.
    /// </summary>
    void SearchPackage()
    {
        int DATAHEADER_LEN = Marshal.SizeOf(typeof(AIEduHeader));

        while (true)
        {
            // A negative length is raised to OnDataReceived, which logs it and closes the port.
            if (m_len < 0)
                throw new Exception("SearchPackage index < 0");
            if (m_len == 0)
                return;
            // With the 12-byte header this needs 14 bytes, enough for the header and the command
            // id.
            if (m_len < DATAHEADER_LEN + 2)//小于最小长度才返回,等下一个包
            {
                return;
            }
            // Without the two 0xA5 start bytes at the front, bytes are skipped to the next
            // possible marker and the loop retries.
            if (m_cache[0] != 0xA5 || m_cache[1] != 0xA5)
            {
                RelocateHeader();
            }
            else
            {
                AIEduHeader header=new AIEduHeader();
                // A header whose CRC fails is treated as a false marker: RelocateHeader drops at
                // least the first byte and scanning resumes.
                if (!SearchHeader(ref header))
                {
                    RelocateHeader();
                    continue;
                }
                int onepackagesize = header.data_length;
                // data_length must cover the 2-byte command id, and the whole frame must fit in
                // m_cache; otherwise the header is skipped like a bad marker.
                if (onepackagesize < 2 || onepackagesize + DATAHEADER_LEN + 2 > m_cache.Length)
                {
                    RelocateHeader();
                    continue;
                }
                // Returning keeps the partial frame at index 0 so the next read completes it.
                if (m_len < header.data_length+ DATAHEADER_LEN + 2)//取出此次的剩余长度,不包括sof和crc16
                {
                    return;
                }
                // The frame CRC covers header and data, the first data_length + 12 bytes, and is
                // compared with the UInt16 that BitConverter reads right after them.
                ushort calcrc = AIEduCRC16.GetCRC16(m_cache, 0, header.data_length+ DATAHEADER_LEN);
                byte[] cmdBytes = new byte[2];
                byte[] _protobyte = new byte[onepackagesize-2];

                Array.Copy(m_cache, DATAHEADER_LEN, cmdBytes, 0, 2);
                Array.Copy(m_cache, DATAHEADER_LEN+2, _protobyte, 0, _protobyte.Length);

                // Example: bytes 0x04 0x03 give command id 0x0304.
                UInt16 proto_cmd = (UInt16)(cmdBytes[1] * 256 + cmdBytes[0]);
                // Null when no payload type is registered for the id; such frames are consumed
                // without an event.
                Type type=AIEduProtoDef.GetType(proto_cmd);
                if (calcrc != BitConverter.ToUInt16(m_cache, header.data_length + DATAHEADER_LEN))
                {
                    Shell.LogError("协议0x{0:x2} crc16校验未通过", proto_cmd);
                }
                else if (type!=null)
                {
                    // The payload is marshalled into a new instance of the registered type, and
                    // the event carries it with the parsed header to the updater queue.
                    object proto = Utility.BytesToStruct(_protobyte, 0, type);
                    Shell.Log("收到0x{0:x2}协议 type:{1}", proto_cmd, type);
                    AIEDUEvent ev = new AIEDUEvent(proto_cmd);
                    ev.header = header;
                    ev.proto = proto;
                    // The updater singleton is fetched on first use and then reused.
                    if (m_updater == null)
                    {
                        m_updater = AIEduUpdater.Instance;
                    }
                    m_updater.PostEvent(ev);
                }

                // The frame is consumed whether its CRC passed or not, and any following bytes
                // move to index 0 for the next loop pass.
                Array.Copy(m_cache, onepackagesize + DATAHEADER_LEN + 2, m_cache, 0, m_len - onepackagesize - DATAHEADER_LEN - 2);
                m_len -= onepackagesize + DATAHEADER_LEN + 2;
            }
        }
    }

    /// <summary>
    /// 重定位包头部
    /// </summary>
    void RelocateHeader()
    {
        // Starting at index 1, so the front byte is always dropped, finds the next 0xA5 followed
        // by 0xA5, or a 0xA5 in the last position that may begin a marker still arriving, and
        // discards everything before it. Example: A5 00 A5 A5 drops two bytes; with no candidate
        // the cache is emptied.
        int i = 1;
        for (; i < m_len; i++)
        {
            if (m_cache[i] == 0xA5 && (i + 1 >= m_len || m_cache[i + 1] == 0xA5))
                break;
        }
        Array.Copy(m_cache, i, m_cache, 0, m_len - i);
        m_len -= i;
    }

    /// <summary>
    /// Requires the start bytes and that the CRC of header bytes 0-9 matches byte 10 (low) and byte
    /// 11 (high), where crc16 sits; only then is the header marshalled from the cache into header.
    /// The caller ensures the whole header is buffered.
    /// </summary>
    public bool SearchHeader(ref AIEduHeader header)
    {
        if (m_cache[0] != 0xA5 || m_cache[1] != 0xA5)
            return false;
        UInt16 crc16 = AIEduCRC16.GetCRC16(m_cache, 0, 10);
        if ((crc16 & 0xff) == m_cache[10] && ((crc16 >> 8) & 0xff) == m_cache[11])
        {
            header = (AIEduHeader)Utility.BytesToStruct(m_cache, 0, typeof(AIEduHeader));
            return true;
        }
        else
        {
            Shell.LogError("包头crc16校验未通过");
        }
        return false;
    }
}

/// <summary>
/// Same reading scheme as AIEduSerialPort, but frames start with a single 0x55, use T_V1_HEADER
/// whose length field counts the whole frame, and go to AIEduHubUpdater.
/// </summary>
public class AIHubSerialPort
{
    private int m_len;
    private byte[] m_cache = new byte[20000];
    private object m_lockCache = new object();

    private AIEduHubUpdater m_updater;

    public SerialPortStream m_curPort = null;

    public bool PortIsOpen()
    {
        return m_curPort != null;
    }

    public bool OpenPort(string portname)
    {
        if (m_curPort != null)
        {
            ClosePort();
        }
        try
        {
            m_curPort = new SerialPortStream(portname);
            m_curPort.BaudRate = 1500000;
            m_curPort.DataBits = 8;
            m_curPort.Parity = Parity.None;
            m_curPort.StopBits = StopBits.One;
            m_curPort.ReadTimeout = 100;
            m_curPort.WriteTimeout = 100;
            m_curPort.DataReceived += OnDataReceived;
            m_curPort.RtsEnable = false;
            m_curPort.DtrEnable = false;
            m_curPort.Open();
            return true;
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
            ClosePort();
            return false;
        }
    }

    public void SendProto(byte[] package)
    {
        try
        {
            if (m_curPort != null && m_curPort.IsOpen)
                m_curPort.Write(package, 0, package.Length);
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
            ClosePort();
        }
    }

    void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        try
        {
            lock (m_lockCache)
            {
                if (m_curPort == null)
                    return;
                if (!m_curPort.IsOpen)
                    return;
                byte[] buf = new byte[10000];
                int readed = m_curPort.Read(buf, 0, 10000);
                if (readed == 0)
                {
                    return;
                }
                int offset = 0;
                while (offset < readed)
                {
                    int count = Math.Min(readed - offset, m_cache.Length - m_len);
                    Array.Copy(buf, offset, m_cache, m_len, count);
                    m_len += count;
                    offset += count;
                    SearchPackage();
                }
            }
        }
        catch (Exception e1)
        {
            if (e1.GetType() == typeof(TimeoutException))
                return;
            if (e1.Message.EndsWith("has timed-out."))
                return;
            Shell.LogError(e1.Message);
            ClosePort();
        }
    }

    public void ClosePort()
    {
        try
        {
            if (m_curPort != null)
            {
                if (m_curPort.IsOpen)
                    m_curPort.Close();
                m_curPort.Dispose();
            }
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message + e.StackTrace);
        }

        m_curPort = null;
    }

    void SearchPackage()
    {
        int DATAHEADER_LEN = Marshal.SizeOf(typeof(T_V1_HEADER));

        while (true)
        {
            if (m_len < 0)
                throw new Exception("SearchPackage index < 0");
            if (m_len == 0)
                return;
            if (m_len < DATAHEADER_LEN + 2)//小于最小长度才返回,等下一个包
            {
                return;
            }
            if (m_cache[0] != 0x55)
            {
                RelocateHeader();
            }
            else
            {
                T_V1_HEADER header = new T_V1_HEADER();
                // The header is accepted only when its CRC8 check passes; otherwise the 0x55 is
                // treated as stray data.
                if (!SearchHeader(ref header))
                {
                    RelocateHeader();
                    continue;
                }
                // Here the length field is the total frame size: 11 bytes before the payload plus
                // a 2-byte CRC at the end, so 13 is the smallest frame, and anything larger than
                // the cache is rejected as a false header.
                int onepackagesize = header.sof.v1.Length;
                if (onepackagesize < 13 || onepackagesize > m_cache.Length)
                {
                    RelocateHeader();
                    continue;
                }
                if (m_len < header.sof.v1.Length)//取出此次的剩余长度,不包括sof和crc16
                {
                    return;
                }
                // The CRC16 covers every byte but the last two and is compared low byte first.
                // Example: a 20-byte frame has a 7-byte payload at bytes 11-17 and its CRC at
                // 18-19.
                ushort calcrc = AIHubCRCCheck.GetCRC16(m_cache, header.sof.v1.Length-2);
                if ((calcrc & 0xff) == m_cache[header.sof.v1.Length - 2] && ((calcrc >> 8) & 0xff) == m_cache[header.sof.v1.Length - 1])
                {
                    byte[] _protobyte = new byte[onepackagesize-13];
                    Array.Copy(m_cache, 11, _protobyte, 0, onepackagesize-13);
                    // Events are keyed by header.cmd_set_id.Cmd_Id; frames with no registered type
                    // are consumed without an event.
                    Type type = AIHUBProtoDef.GetType(header.cmd_set_id.Cmd_Id);
                    if (type != null)
                    {
                        object proto = Utility.BytesToStruct(_protobyte, 0, type);
                        Shell.Log("收到0x{0:x2}协议 type:{1}", header.cmd_set_id.Cmd_Id, type);
                        AIHUBEvent ev = new AIHUBEvent(header.cmd_set_id.Cmd_Id);
                        ev.header = header;
                        ev.proto = proto;
                        if (m_updater == null)
                        {
                            m_updater = AIEduHubUpdater.Instance;
                        }
                        m_updater.PostEvent(ev);
                    }
                }
                else
                {
                    Shell.LogError("协议0x{0:x2} crc16校验未通过", header.cmd_set_id.Cmd_Id);
                }
                // The frame is consumed even on CRC failure; remaining bytes move to index 0.
                Array.Copy(m_cache, onepackagesize, m_cache, 0, m_len - onepackagesize);
                m_len -= onepackagesize;
            }
        }
    }

    /// <summary>
    /// 重定位包头部
    /// </summary>
    void RelocateHeader()
    {
        // Drops bytes up to the next 0x55 after index 0, or everything if none is found.
        int i = 1;
        for (; i < m_len; i++)
        {
            if (m_cache[i] == 0x55)
                break;
        }
        Array.Copy(m_cache, i, m_cache, 0, m_len - i);
        m_len -= i;
    }

    /// <summary>
    /// AIHubCRCCheck.GetCRC8(m_cache, 0, 3) must equal byte 3 before T_V1_HEADER is marshalled from
    /// the cache.
    /// </summary>
    public bool SearchHeader(ref T_V1_HEADER header)
    {
        if (m_cache[0] != 0x55)
            return false;
        if (AIHubCRCCheck.GetCRC8(m_cache, 0, 3) == m_cache[3])
        {
            header = (T_V1_HEADER)Utility.BytesToStruct(m_cache, 0, typeof(T_V1_HEADER));
            return true;
        }
        else
        {
            Shell.LogError("crc8校验未通过");
        }
        return false;
    }
}

/// <summary>
/// StartCounter arms it, each Update adds 0.2 to timer, and when timer passes 1.2 the stored data
/// is sent again through the delegate from SetProtoSend. res_count starts at 1, so the first expiry
/// makes it 2 and resends, and the second makes it 3, resends and stops: two resends per
/// StartCounter unless StopCounter runs first.
/// </summary>
public class ReTrans
{
    private byte[] data;
    private float timer;// 计时器
    private bool isResOpen;
    private bool isStartCount;//倒计时开始
    private Action<byte[]> SendProto;
    private const int RESCOUNTNUM = 3;//重传次数
    private int res_count;

    public void Update()
    {
        if (isStartCount)
        {
            timer += 0.2f;
            if (timer >1.2f)
            {
                res_count++;
                SendRetranData();
                if (res_count == RESCOUNTNUM)
                {
                    StopCounter();
                }
                else
                {
                    timer = 0.0f;
                }
            }
        }
    }

    /// <summary>
    /// Moves the countdown; e.g. a value of 1.2 or more makes the next Update resend.
    /// </summary>
    public void SetTimer(float _timer)
    {
        timer = _timer;
    }

    public void StartCounter()
    {
        res_count = 1;
        timer = 0.0f;
        isStartCount = true;
    }

    public void StopCounter()
    {
        res_count = 1;
        timer = 0.0f;
        isStartCount = false;
    }

    /// <summary>
    /// Sends only when data has been set, and needs SetProtoSend to have supplied the delegate
    /// first.
    /// </summary>
    public void SendRetranData()
    {
        if (data != null)
        {
            SendProto(data);
            Shell.LogWarning("1s未响应，*****************发起重传************");
        }
    }

    public void SetIsResOpen(bool _isResOpen)
    {
        isResOpen = _isResOpen;
    }

    public bool GetIsResOpen()
    {
        return isResOpen;
    }

    /// <summary>
    /// The array is held by reference, so later changes the caller makes to it are what gets
    /// resent.
    /// </summary>
    public void SetData(byte[] _data)
    {
        data = _data;
    }

    public void SetProtoSend(Action<byte[]> sendProto)
    {
        SendProto = sendProto;
    }
}
