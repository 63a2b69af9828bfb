using System.Threading;

/// <summary>
/// 查询版本：Tello WiFi 固件版本（Tello 帧）与 esp32 控制板版本（V1 帧），未知为 "0.0.0.0"
/// </summary>
public class VerionChecker
{
    private static VerionChecker ins = null;
    private static object m_objLock = new object();
    public static VerionChecker Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if (ins == null)
                        ins = new VerionChecker();
                }
            }
            return ins;
        }
    }

    public CheckerStep Step;
    public string TelloWifiVerion = "0.0.0.0";
    public string Esp32Version = "0.0.0.0";

    private TelloSerialPort m_port;
    private int m_run;

    /// <summary>
    /// 打开串口查询版本，查询完关闭串口
    /// </summary>
    public void Start(string port)
    {
        Stop();
        TelloWifiVerion = "0.0.0.0";
        Esp32Version = "0.0.0.0";
        Step = CheckerStep.Checking;
        int run = m_run;
        TelloSerialPort serial = m_port = new TelloSerialPort();
        Thread thread = new Thread(() =>
        {
            tello_version_ack_t tello = null, esp32 = null;
            if (serial.OpenPort(port))
            {
                tello = TelloUpdater.Instance.Request(serial, TelloProtoDef.CheckVersion, null) as tello_version_ack_t;
                esp32 = TelloUpdater.Instance.Request(serial, TelloProtoDef.CheckVersion, null, true) as tello_version_ack_t;
            }
            serial.ClosePort();
            if (run != m_run)
                return;
            if (tello != null)
                TelloWifiVerion = Utility.MakeLongVersionStr(tello.app);
            if (esp32 != null)
                Esp32Version = Utility.MakeLongVersionStr(esp32.app);
            Step = tello != null && esp32 != null ? CheckerStep.Finish : CheckerStep.Failed;
        });
        thread.IsBackground = true;
        thread.Start();
    }

    public void Stop()
    {
        m_run++;
        m_port?.ClosePort();
        Step = CheckerStep.UnStart;
    }
}
