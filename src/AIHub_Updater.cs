/*
 * Queues decoded AIHub events and delivers them to handlers registered by command id.
 * AIHubSerialPort posts from its serial thread under m_objLock, and Update, run by the owner,
 * drains the queue and calls each matching handler on that thread; the handler table is used
 * without the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.PelsaNo.V1.Proto;

public class AIHUBEvent
{
    public T_V1_HEADER header;
    public UInt16 cmd;
    public object proto;
    public AIHUBEvent(UInt16 _cmd)
    {
        cmd = _cmd;
    }
}

public class AIEduHubUpdater
{
    private UInt16 m_seqnum;
    private Queue<AIHUBEvent> m_eventQue;
    private Dictionary<UInt16, Delegate> m_eventDic;

    private static AIEduHubUpdater ins = null;
    /// <summary>
    /// Built lazily with double-checked locking; m_objLock also guards the queue.
    /// </summary>
    public static AIEduHubUpdater Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if(ins==null)
                        ins = new AIEduHubUpdater();
                }
            }
            return ins;
        }
    }
    public bool firstRead=true;

    private AIEduHubUpdater()
    {
        m_eventQue = new Queue<AIHUBEvent>();
        m_eventDic = new Dictionary<ushort, Delegate>();
    }

    /// <summary>
    /// Registering a delegate again chains it again, so it runs once per registration.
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
    /// The id is removed once no handler remains, so SendEvent finds only non-null entries.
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
    public void PostEvent(AIHUBEvent ev)
    {
        lock (m_objLock)
        {
            m_eventQue.Enqueue(ev);
        }
    }
    public AIHUBEvent GetEvent()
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
    /// <summary>
    /// Reads the count without the lock, so the answer can be stale by the time GetEvent runs.
    /// </summary>
    public bool PeekEvent()
    {
        if (m_eventQue.Count > 0)
        {
            return true;
        }
        return false;
    }

    public void SendEvent(AIHUBEvent ev)
    {
        UInt16 key = ev.cmd;

        if (m_eventDic.ContainsKey(key))
        {
            // The event is the one argument to DynamicInvoke; a handler that throws stops this
            // Update and leaves later events queued.
            m_eventDic[key].DynamicInvoke(ev);
        }
    }

    public void Update()
    {
        while (true)
        {
            AIHUBEvent ev = GetEvent();
            if (ev == null)
                break;
            SendEvent(ev);
        }
    }

    /// <summary>
    /// Clears pending events and resets m_seqnum; registered handlers stay.
    /// </summary>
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

    private static object m_objLock = new object();
}
