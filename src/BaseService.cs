using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// 事件基类，id 用于查找处理函数
/// </summary>
public class BaseEvent
{
    public int id;
}

/// <summary>
/// 服务基类：每个服务一个线程，一个事件队列
/// </summary>
public class BaseService
{
    protected string ServiceName;
    readonly ConcurrentQueue<BaseEvent> m_queue = new ConcurrentQueue<BaseEvent>();
    readonly Dictionary<int, Delegate> m_handlers = new Dictionary<int, Delegate>();
    bool m_bQuit = false;

    protected virtual void Init()
    {
    }

    protected virtual void update()
    {
    }

    protected void AddEvent(int id, Delegate handler)
    {
        m_handlers[id] = handler;
    }

    public void PostEvent<T>(T e) where T : BaseEvent
    {
        m_queue.Enqueue(e);
    }

    protected void PostServiceEvent(int serviceId, BaseEvent e)
    {
        BaseService svc = ServiceManager.GetService(serviceId);
        if (svc != null)
            svc.PostEvent(e);
    }

    /// <summary>
    /// 线程函数：处理事件，调用update，QuitEvent结束
    /// </summary>
    public void WorkProc()
    {
        Init();
        while (!m_bQuit)
        {
            while (m_queue.TryDequeue(out BaseEvent e))
            {
                if (e is QuitEvent)
                {
                    m_bQuit = true;
                    break;
                }
                if (m_handlers.TryGetValue(e.id, out Delegate handler))
                {
                    try
                    {
                        handler.DynamicInvoke(e);
                    }
                    catch (Exception ee)
                    {
                        Shell.WriteLine(Shell.ERROR, "{0} event {1} : {2}", ServiceName, e.id, (ee.InnerException ?? ee).ToString());
                    }
                }
            }
            if (m_bQuit)
                break;
            update();
            Thread.Sleep(10);
        }
    }
}

/// <summary>
/// 主线程事件中心：服务线程投递，UI线程 Dispatch
/// </summary>
public class MainThreadEventCenter
{
    static readonly MainThreadEventCenter instance = new MainThreadEventCenter();
    public static MainThreadEventCenter Instance { get { return instance; } }

    readonly ConcurrentQueue<BaseEvent> m_queue = new ConcurrentQueue<BaseEvent>();
    readonly Dictionary<int, List<Delegate>> m_handlers = new Dictionary<int, List<Delegate>>();

    public void AddEvent(int id, Delegate handler)
    {
        lock (m_handlers)
        {
            if (!m_handlers.ContainsKey(id))
                m_handlers[id] = new List<Delegate>();
            m_handlers[id].Add(handler);
        }
    }

    public void RemoveEvent(int id)
    {
        lock (m_handlers)
            m_handlers.Remove(id);
    }

    public void RemoveDelEvent(int id, Delegate handler)
    {
        lock (m_handlers)
        {
            if (m_handlers.ContainsKey(id))
                m_handlers[id].Remove(handler);
        }
    }

    public void PostEvent<T>(T e) where T : BaseEvent
    {
        m_queue.Enqueue(e);
    }

    /// <summary>第几次分发</summary>
    public int DrainCount;

    /// <summary>
    /// UI线程调用：取出分发开始时已在队列的事件并分发，分发中投递的留到下一次
    /// </summary>
    public void Dispatch()
    {
        DrainCount++;
        for (int n = m_queue.Count; n > 0 && m_queue.TryDequeue(out BaseEvent e); n--)
        {
            Delegate[] handlers;
            lock (m_handlers)
            {
                if (!m_handlers.ContainsKey(e.id))
                    continue;
                handlers = m_handlers[e.id].ToArray();
            }
            foreach (Delegate handler in handlers)
            {
                try
                {
                    handler.DynamicInvoke(e);
                }
                catch (Exception ee)
                {
                    Shell.WriteLine(Shell.ERROR, "event {0} : {1}", e.id, (ee.InnerException ?? ee).ToString());
                }
            }
        }
    }
}
