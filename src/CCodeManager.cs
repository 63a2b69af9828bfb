using System.Threading;

/// <summary>
/// 国家码：升级前读取(0x15)，升级后写回(0x16)，V1 帧；写回成功置 DataManager.upgradeok
/// </summary>
public class CCodeManager
{
    private static CCodeManager ins = null;
    private static object m_objLock = new object();
    public static CCodeManager Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if (ins == null)
                        ins = new CCodeManager();
                }
            }
            return ins;
        }
    }

    public CheckerStep Step;
    /// <summary>升级前的读取</summary>
    public bool firsttime;
    /// <summary>升级后的写回</summary>
    public bool writecc;

    private byte m_cc;
    private TelloSerialPort m_port;
    private int m_run;

    public void Start(string port, bool write)
    {
        Stop();
        firsttime = !write;
        writecc = write;
        Step = CheckerStep.Checking;
        int run = m_run;
        TelloSerialPort serial = m_port = new TelloSerialPort();
        Thread thread = new Thread(() =>
        {
            bool ok = serial.OpenPort(port);
            if (ok && !write)
            {
                cc_ack ack = TelloUpdater.Instance.Request(serial, TelloProtoDef.TelloReadCC, null, true) as cc_ack;
                ok = ack != null;
                if (ok)
                    m_cc = ack.cc;
            }
            else if (ok)
            {
                cc_set_ack ack = TelloUpdater.Instance.Request(serial, TelloProtoDef.TelloSetCC, new byte[] { m_cc }, true) as cc_set_ack;
                ok = ack != null && ack.set_ack == 0;
            }
            serial.ClosePort();
            if (run != m_run)
                return;
            if (ok && write)
                DataManager.Instance.upgradeok = true;
            Step = ok ? CheckerStep.Finish : CheckerStep.Failed;
        });
        thread.IsBackground = true;
        thread.Start();
    }

    public void Stop()
    {
        m_run++;
        m_port?.ClosePort();
    }
}
