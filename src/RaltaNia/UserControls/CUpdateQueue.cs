using System.Collections.Generic;
using RaltaNia.UserControls;

/// <summary>
/// 裁判系统模块升级队列：同一时间只升级一个模块（队首），它结束后开始下一个
/// </summary>
public class CUpdateQueue
{
    private List<GroupBoxControl> m_queue = new List<GroupBoxControl>();

    /// <summary>
    /// 排队等待升级，队列空闲时立即开始
    /// </summary>
    public void EnterQueue(GroupBoxControl c)
    {
        if (m_queue.Contains(c))
            return;
        m_queue.Add(c);
        c.m_LocalModuleItem.BKGroudState = (int)GroupBoxControl.GroupBoxItem.BackgroudState.PrepareUpdate;
        if (m_queue.Count == 1)
            Start();
    }

    /// <summary>
    /// 正在升级的模块结束，开始下一个
    /// </summary>
    public void Dequeue()
    {
        if (m_queue.Count == 0)
            return;
        m_queue[0].m_LocalModuleItem.BKGroudState = (int)GroupBoxControl.GroupBoxItem.BackgroudState.Nomal;
        m_queue.RemoveAt(0);
        Start();
    }

    /// <summary>
    /// 取消排队；正在升级的取消升级，并开始下一个
    /// </summary>
    public void Remove(GroupBoxControl c)
    {
        int index = m_queue.IndexOf(c);
        if (index < 0)
            return;
        c.m_LocalModuleItem.BKGroudState = (int)GroupBoxControl.GroupBoxItem.BackgroudState.Nomal;
        m_queue.RemoveAt(index);
        if (index == 0)
        {
            c.ClickCancleUpdate();
            Start();
        }
    }

    private void Start()
    {
        if (m_queue.Count == 0)
            return;
        m_queue[0].m_LocalModuleItem.BKGroudState = (int)GroupBoxControl.GroupBoxItem.BackgroudState.Updating;
        m_queue[0].ClickUpdate();
    }
}
