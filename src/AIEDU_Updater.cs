/*
 * Queues decoded AIEdu events, dispatches them to handlers registered per command id, and encodes
 * outgoing frames. Serial threads call PostEvent and the owner calls Update, which drains the
 * locked queue and invokes each event's handler on the calling thread; the handler table itself is
 * used without the lock. Encode writes header, command id, payload and trailing CRC in the layout
 * SearchPackage parses.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using AI.Edu.V1.Proto;
using System.IO;

public class AIEDUEvent
{
    public AIEduHeader header;
    public UInt16 cmd;
    public object proto;
    public AIEDUEvent(UInt16 _cmd)
    {
        cmd = _cmd;
    }
}

public class AIEduUpdater
{
    private UInt16 m_seqnum;
    private Queue<AIEDUEvent> m_eventQue;
    private Dictionary<UInt16, Delegate> m_eventDic;

    /// <summary>
    /// Created lazily with double-checked locking on m_objLock, which also guards the queue.
    /// </summary>
    private static AIEduUpdater ins = null;
    public static AIEduUpdater Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if(ins==null)
                        ins = new AIEduUpdater();
                }
            }
            return ins;
        }
    }
    public bool firstRead=true;
    public byte[] tello_sn;

    private AIEduUpdater()
    {
        m_eventQue = new Queue<AIEDUEvent>();
        m_eventDic = new Dictionary<ushort, Delegate>();
    }

    /// <summary>
    /// Handlers for one id are chained with Delegate.Combine, so registering the same delegate
    /// twice makes it run twice.
    /// </summary>
    public void AddEvent(UInt16 id, Delegate del)
    {
        if (!m_eventDic.ContainsKey(id))
        {
            m_eventDic.Add(id, null);
        }
        m_eventDic[id] = Delegate.Combine(m_eventDic[id], del);
    }
    /// <summary>
    /// When the last handler is removed the key is dropped, so a key present in m_eventDic always
    /// has a non-null delegate.
    /// </summary>
    public void RemoveEvent(UInt16 id, Delegate del)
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
    public void PostEvent(AIEDUEvent ev)
    {
        lock (m_objLock)
        {
            m_eventQue.Enqueue(ev);
        }
    }
    public AIEDUEvent GetEvent()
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
    public bool PeekEvent()
    {
        if (m_eventQue.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// DynamicInvoke passes ev as the single argument, so each handler must take one parameter that
    /// accepts an AIEDUEvent; an exception from a handler leaves Update, and the rest of the queue
    /// waits for the next Update.
    /// </summary>
    public void SendEvent(AIEDUEvent ev)
    {
        UInt16 key = ev.cmd;

        if (m_eventDic.ContainsKey(key))
        {
            m_eventDic[key].DynamicInvoke(ev);
        }
    }

    public void Update()
    {
        while (true)
        {
            AIEDUEvent ev = GetEvent();
            if (ev == null)
                break;
            SendEvent(ev);
        }
    }

    public void Abort()
    {
        Clear();
        lock (m_objLock)
            m_eventQue.Clear();
    }

    private void Clear()
    {
        m_seqnum = 0;
    }

    /// <summary>
    /// Sets the start bytes and length and takes the next sequence number, which Abort resets to 0.
    /// </summary>
    public object SetHeader(UInt16 length, byte reciver, byte actionType, byte packageType, byte answerType, byte encryptType, UInt16 cmd)
    {
        AIEduHeader header = new AIEduHeader();
        header.sof1 = 0xa5;
        header.sof2 = 0xa5;
        header.data_length = length;
        header.seqnum = m_seqnum++;
        return header;
    }

    private byte[] ObjectsToBytes(params object[] args)
    {
        int len = 0;
        foreach (object obj in args)
        {
            len += Marshal.SizeOf(obj);
        }

        byte[] buffer = new byte[len];
        MemoryStream ms = new MemoryStream(buffer);

        foreach (object obj in args)
        {
            byte[] temp = Utility.StrcutToBytes(obj);
            ms.Write(temp, 0, temp.Length);
        }

        ms.Close();
        ms.Dispose();

        return buffer;
    }

    /// <summary>
    /// data_length becomes 2 plus the payload size, the header CRC is taken over its first 10
    /// bytes, and a CRC over everything written is appended. Example: an 8-byte payload gives
    /// length 22, data_length 10 and a 24-byte result. AIEduHeader is a class, so the caller's
    /// header object receives the new length and CRC.
    /// </summary>
    public byte[] Encode(object _header, object _proto, UInt16 cmdid)
    {
        int header_length = Marshal.SizeOf(typeof(AIEduHeader));

        AIEduHeader header = (AIEduHeader)_header;
        int length = header_length + 2;
        if (_proto != null)
        {
            length += _proto.GetType() == typeof(byte[]) ? ((byte[])_proto).Length : Marshal.SizeOf(_proto);
        }
        header.data_length = (ushort)(length - header_length);

        header.crc16 = AIEduCRC16.GetCRC16(ObjectsToBytes(header), 0, header_length - 2);

        byte[] headerbytes = Utility.StrcutToBytes(header);
        byte[] cmdidbytes = Utility.StrcutToBytes(cmdid);
        byte[] protobytes = Utility.StrcutToBytes(_proto);

        byte[] buffer = new byte[length + 2];
        MemoryStream ms = new MemoryStream(buffer);
        ms.Write(headerbytes, 0, headerbytes.Length);
        ms.Write(cmdidbytes, 0, 2);
        ms.Write(protobytes, 0, protobytes.Length);

        ushort tailcrc = AIEduCRC16.GetCRC16(buffer, 0, length);
        ms.Write(Utility.StrcutToBytes(tailcrc), 0, 2);

        byte[] result = ms.ToArray();
        ms.Close();
        ms.Dispose();

        return result;
    }

    private static object m_objLock = new object();
}
