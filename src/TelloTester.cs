using System.Threading;

/// <summary>
/// 工厂测试中由测试流程发起升级的页面（TelloUpdatePage）
/// </summary>
public interface ITelloTestPage
{
    /// <summary>发起升级，type 为 "wifi"（WiFi 固件，随后刷写 esp32）或 "esp32"</summary>
    void StartUpdate(string type);
}

/// <summary>
/// TT 工厂测试：等版本查询与最新固件信息完成，Tello 已是所测版本之一时只刷写 esp32，否则先升级 WiFi 固件；
/// curver 为 Tello 升级后的版本，刷写结束时页面以之核对两个版本
/// </summary>
public class TelloTester
{
    private static TelloTester ins = null;
    private static object m_objLock = new object();
    public static TelloTester Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if (ins == null)
                        ins = new TelloTester();
                }
            }
            return ins;
        }
    }

    public TestStep Step;
    public string curver;
    private int m_run;

    public void Start(ITelloTestPage page, string version1, string version2)
    {
        Step = TestStep.Loading;
        curver = "";
        int run = ++m_run;
        Thread thread = new Thread(() =>
        {
            VerionChecker checker = VerionChecker.Instance;
            while (Step == TestStep.Loading && run == m_run && (checker.Step == CheckerStep.Checking || TelloFirmwareLoader.Instance.Step == TelloLoderStep.Loading))
                Thread.Sleep(100);
            if (Step != TestStep.Loading || run != m_run)
                return;

            Step = TestStep.Testing;
            curver = checker.TelloWifiVerion;
            if (curver == version1 || curver == version2)
            {
                page.StartUpdate("esp32");
                return;
            }
            page.StartUpdate("wifi");

            //页面结束测试(Finish/Stop)前，记录 WiFi 升级后的版本
            TelloUpdater updater = TelloUpdater.Instance;
            while (Step == TestStep.Testing && run == m_run)
            {
                if (updater.State == TelloUpdateState.Finish)
                    curver = updater.Version;
                Thread.Sleep(100);
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }
}
