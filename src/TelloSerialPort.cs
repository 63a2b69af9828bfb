/*
 * Receives bytes from a serial port at 921600 baud, collects them in a fixed 10 KB cache, and cuts
 * framed packets out of it. Each DataReceived callback appends up to 1024 bytes under a lock.
 * SearchPackage then works on the front of the cache: it resyncs to a 0xcc or 0x55 start byte,
 * checks the header CRC8 and the whole-packet CRC16, maps the command id to a struct type, and
 * posts a TelloEvent to the TelloUpdater instance. Consumed or rejected bytes are shifted out, so
 * the next frame always starts at index 0. Any failure other than a timeout closes the port.
 */
using System;
using System.Runtime.InteropServices;
using RJCP.IO.Ports;

public class TelloSerialPort
{
    #region 缓冲

    /// <summary>
    /// Valid bytes are always m_cache[0..m_len), and the frame being parsed always begins at index
    /// 0.
    /// </summary>
    private byte[] m_cache = new byte[1024 * 10];
    private int m_len;
    /// <summary>
    /// Serializes DataReceived callbacks so that cache appends, parsing and shifts never
    /// interleave.
    /// </summary>
    private object m_lockCache = new object();
    /// <summary>
    /// Resolved from TelloUpdater.Instance when the first packet is dispatched.
    /// </summary>
    private TelloUpdater m_updater = null;

    #endregion 缓冲

    RJCP.IO.Ports.SerialPortStream m_curPort = null;
    public bool PortIsOpen()
    {
        // Reports only that a port object exists; after a failed open or any close it is null.
        return (m_curPort != null);
    }

    /// <summary>
    /// 打开串口
    /// </summary>
    /// <returns></returns>
    public bool OpenPort(string portname)
    {
        // Reopening closes the previous port first, so only one port is subscribed at a time.
        if (m_curPort != null)
            ClosePort();

        try
        {
            m_curPort = new RJCP.IO.Ports.SerialPortStream(portname);
            m_curPort.BaudRate = 921600;
            m_curPort.DataBits = 8;
            m_curPort.Parity = Parity.None;
            m_curPort.StopBits = StopBits.One;
            m_curPort.ReadTimeout = 100;
            m_curPort.WriteTimeout = 100;

            // The handler is attached before Open, so the first bytes already reach
            // OnDataReceived.
            m_curPort.DataReceived += OnDataReceived;
            m_curPort.Open();

            return true;
        }
        catch (System.Exception e)
        {
            Shell.LogError(e.Message);
            // Disposes a half-configured port and leaves m_curPort null, so PortIsOpen reports
            // false.
            ClosePort();
            return false;
        }
    }

    public void SendProto(byte[] package)
    {
        try
        {
            // The package is dropped when no port is open; a write failure, including the 100 ms
            // write timeout, closes the port.
            if (m_curPort != null && m_curPort.IsOpen == true)
                m_curPort.Write(package, 0, package.Length);
        }
        catch (System.Exception e)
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
                if (m_curPort == null) return;
                if (m_curPort.IsOpen == false) return;
                byte[] buffer = new byte[1024];
                // Reads at most the free cache space, capped at 1024 bytes; with m_len 9500 the
                // read is limited to 740 bytes.
                int space = Math.Min(buffer.Length, m_cache.Length - m_len);
                if (space <= 0)
                {
                    //缓存已满且无完整包 丢弃缓存
                    m_len = 0;
                    // After the discard, a full 1024-byte read is allowed again.
                    space = buffer.Length;
                }
                int count = m_curPort.Read(buffer, 0, space);
                if (count == 0) return;
                System.Array.Copy(buffer, 0, m_cache, m_len, count);
                m_len += count;
                // Parsing runs inside the lock, so the cache holds at most a partial frame before
                // the next append.
                SearchPackage();
            }
        }
        catch (Exception error)
        {
            // Timeouts are ignored and do not close the port; the message check also catches
            // timeouts raised as other exception types.
            if (error.GetType() == typeof(TimeoutException))
                return;
            if (error.Message.EndsWith("has timed-out."))
            {
                return;
            }
            // Any other read or parse error ends the session, including the negative-length
            // exception from SearchPackage.
            Shell.LogError(error.Message);
            ClosePort();
        }
    }

    /// <summary>
    /// 关闭串口
    /// </summary>
    public void ClosePort()
    {
        try
        {
            if (m_curPort != null)
            {
                if (m_curPort.IsOpen == true)
                    m_curPort.Close();
                m_curPort.Dispose();
            }
        }
        catch (System.Exception e)
        {
            Shell.LogError(e.Message + e.StackTrace);
        }
        // Cleared even if Close or Dispose threw, so a later OpenPort starts fresh.
        m_curPort = null;
    }

    #region 接收处理

    /// <summary>
    /// 从缓存中查找协议包
    /// </summary>
    private void SearchPackage()
    {
        // The size of the marshaled 0xcc-format header sets both the minimum frame size and the
        // payload offset.
        int nHeadLen = Marshal.SizeOf(typeof(tello_header));
        while (true)
        {
            if (m_len < 0)
            {
                throw new Exception("SearchPackage index < 0");
            }

            if (m_len == 0)
            {
                return;
            }

            if (m_len < nHeadLen + 2)  //至少要包含包头带校验 和包尾crc16
            {
                return;
            }

            if (m_cache[0] != 0xcc && m_cache[0] != 0x55)
            {
                RelocateHeader();  //帧头位置不对 寻找正确帧头位置
            }
            else if (m_cache[0] == 0xcc)
            {
                tello_header header = new tello_header();
                // A bad header drops only the current start byte, because RelocateHeader searches
                // from index 1 onward.
                if (SearchHeader(ref header) == false)
                {
                    RelocateHeader();
                    continue;
                }

                // Rejects a declared length too short for the header plus CRC16, or longer than
                // the cache can hold, since such a frame would wait forever for more bytes.
                if (header.Length < nHeadLen + 2 || header.Length > m_cache.Length)
                {
                    RelocateHeader();
                    continue;
                }

                // The frame is incomplete, so parsing waits for more data and leaves the cache
                // untouched.
                if (m_len < header.Length) return;

                int packLen = header.Length - nHeadLen - 2;  //包 + 2字节crc16

                // The CRC16 covers every byte before the trailer and is stored low byte first; for
                // a 30-byte frame it spans bytes 0-27, with the low byte at 28 and the high byte
                // at 29.
                ushort crc16 = CRCCheck.GetCRC16(m_cache, header.Length - 2, CRCCheckV1.CRC16_INIT);
                if ((crc16 & 0xff) == m_cache[header.Length - 2] && ((crc16 >> 8) & 0xff) == m_cache[header.Length - 1])
                {
                    byte[] pack = new byte[packLen];
                    System.Array.Copy(m_cache, nHeadLen, pack, 0, pack.Length);

                    //根据cmdid生成协议数据  比如feedback
                    Type type = TelloProtoDef.GetType(header.cmdid);
                    // A command id with no known type is consumed without being dispatched.
                    if (type != null)
                    {
                        object proto = Utility.BytesToStruct(pack, 0, type);
                        Shell.Log("收到0x{0:x2}协议 type:{1}", header.cmdid, type);
                        TelloEvent pevent = new TelloEvent();
                        pevent.header = header;
                        pevent.proto = proto;

                        if (m_updater == null)
                            m_updater = TelloUpdater.Instance;
                        m_updater.PostEvent(pevent);  //派发数据
                    }
                }
                else
                {
                    Shell.LogError("协议0x{0:x2} crc16校验未通过", header.cmdid);
                }

                // The frame is removed whether or not its CRC matched, so it is never parsed
                // twice.
                System.Array.Copy(m_cache, header.Length, m_cache, 0, m_len - header.Length);
                m_len -= header.Length;
            }
            else if (m_cache[0] == 0x55)
            {
                T_V1_HEADER header;
                header = new T_V1_HEADER();

                if (SearchHeaderV1(ref header) == false)
                {
                    RelocateHeader();
                    continue;
                }

                // The V1 length counts the whole frame; 13 is the smallest accepted, which is the
                // 11 bytes before the payload plus the 2-byte CRC.
                if (header.sof.v1.Length < 13 || header.sof.v1.Length > m_cache.Length)
                {
                    RelocateHeader();
                    continue;
                }

                if (m_len < header.sof.v1.Length) return;

                int packLen = header.sof.v1.Length;//整包长度

                ushort crc16 = CRCCheckV1.GetCRC16(m_cache, header.sof.v1.Length - 2);
                if ((crc16 & 0xff) == m_cache[header.sof.v1.Length - 2] && ((crc16 >> 8) & 0xff) == m_cache[header.sof.v1.Length - 1])
                {
                    // The payload spans offsets 11 through Length-3; a 20-byte frame yields a
                    // 7-byte payload.
                    byte[] pack = new byte[packLen - 13];
                    System.Array.Copy(m_cache, 11, pack, 0, packLen - 13);

                    //根据cmdid生成协议数据  比如feedback

                    Type type = TelloProtoDef.GetType(header.cmd_set_id.Cmd_Id);
                    if (type != null)
                    {
                        object proto = Utility.BytesToStruct(pack, 0, type);
                        Shell.Log("收到0x{0:x2}协议 type:{1}", header.cmd_set_id.Cmd_Id, type);
                        // true marks the event so that consumers read headerv1 instead of header.
                        TelloEvent pevent = new TelloEvent(true);
                        pevent.headerv1 = header;
                        pevent.proto = proto;

                        if (m_updater == null)
                            m_updater = TelloUpdater.Instance;
                        m_updater.PostEvent(pevent);  //派发数据
                    }
                }

                else
                {
                    Shell.LogError("协议0x{0:x2} crc16校验未通过", header.cmd_set_id.Cmd_Id);
                }

                // As on the 0xcc path, the frame leaves the cache whatever the CRC result.
                System.Array.Copy(m_cache, packLen, m_cache, 0, m_len - packLen);
                m_len -= packLen;
            }
        }
    }

    /// <summary>
    /// 帧头位置不对，重新定位
    /// </summary>
    private void RelocateHeader()
    {
        //查找到下一个帧头的位置
        int index = 1;
        // Starts at 1 so the rejected start byte is always discarded; with no candidate, index
        // reaches m_len and the cache empties.
        for (; index < m_len; index++)
        {
            if (m_cache[index] == 0xcc || m_cache[index] == 0x55)
            {
                break;
            }
        }

        //将正确帧头后边的数据提前
        System.Array.Copy(m_cache, index, m_cache, 0, m_len - index);
        m_len -= index;
    }

    /// <summary>
    /// 查找头
    /// </summary>
    /// <param name="header"></param>
    /// <returns></returns>
    private bool SearchHeader(ref tello_header header)
    {
        if (m_cache[0] != 0xcc) return false;

        // The header CRC8 covers bytes 0-2 and is compared with byte 3.
        if (CRCCheck.GetCRC8(m_cache, 0, 3) == m_cache[3])
        {
            header = (tello_header)Utility.BytesToStruct(m_cache, 0, typeof(tello_header));
            return true;
        }
        else
        {
            Shell.LogError("crc8校验未通过");
        }

        return false;
    }

    /// <summary>
    /// Same check as the private overload below, but it uses CRCCheck and Utility instead of
    /// CRCCheckV1 and ProtoManager.
    /// </summary>
    public bool SearchHeader(ref T_V1_HEADER header)
    {
        if (m_cache[0] != 0x55) return false;

        if (CRCCheck.GetCRC8(m_cache, 0, 3) == m_cache[3])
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
    private bool SearchHeaderV1(ref T_V1_HEADER header)
    {
        if (m_cache[0] != 0x55) return false;

        // The V1 header CRC8 also covers the first three bytes, computed with CRCCheckV1.
        if (CRCCheckV1.GetCRC8(m_cache, 3) == m_cache[3])
        {
            header = (T_V1_HEADER)ProtoManager.BytesToStruct(m_cache, 0, typeof(T_V1_HEADER));
            return true;
        }
        else
        {
            Shell.LogError("crc8校验未通过");
        }

        return false;
    }
    #endregion 接收处理

}
