using System;
using System.IO;
using System.Threading;

/// <summary>
/// 从升级服务器获取 TT 的最新固件：配置表中模块 2401（Tello WiFi）与 2402（esp32 控制板）的版本、发布时间，
/// 固件下载到 Tool 目录（esptool 刷写目录），WiFi 固件供 TelloUpdater 升级
/// </summary>
public class TelloFirmwareLoader
{
    public const string ProductID = "tello";

    private static TelloFirmwareLoader ins = null;
    private static object m_objLock = new object();
    public static TelloFirmwareLoader Instance
    {
        get
        {
            if (ins == null)
            {
                lock (m_objLock)
                {
                    if (ins == null)
                        ins = new TelloFirmwareLoader();
                }
            }
            return ins;
        }
    }

    public TelloLoderStep Step;
    public TelloFirmwareInfo Info = new TelloFirmwareInfo();
    /// <summary>下载的 Tello WiFi 固件路径</summary>
    public string WifiFirmware;

    /// <summary>
    /// 获取产品版本 version 的配置表（空为服务器当前版本）
    /// </summary>
    public void Start(string version)
    {
        Step = TelloLoderStep.Loading;
        Thread thread = new Thread(() =>
        {
            bool ok = false;
            try
            {
                ok = Load(version);
            }
            catch (Exception e)
            {
                Shell.LogError(e.Message);
            }
            Step = ok ? TelloLoderStep.Finish : TelloLoderStep.Failed;
        });
        thread.IsBackground = true;
        thread.Start();
    }

    private bool Load(string version)
    {
        NetService net = (NetService)ServiceManager.GetService(ServiceID.NetService);
        ProductAndFirmwareInfo cfg = XmlDeviceConfigParse.XmlParseForBrirerelDeviceCfg(net.GetConfigXmlString(version, ProductID));
        if (cfg == null)
            return false;

        TelloFirmwareInfo info = new TelloFirmwareInfo();
        info.updateTime = cfg.EnforceTime;
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tool");
        foreach (ModuleInfo module in cfg.ListModules)
        {
            if (module.ModuleID != "2401" && module.ModuleID != "2402")
                continue;
            byte[] bytes = net.GetFirmwareBytes(cfg.ProductVersion, cfg.ProductID, module.ModuleVersion, module.ModuleID, module.ModuleFirmwName);
            if (bytes == null)
                return false;
            string file = Path.Combine(dir, module.ModuleFirmwName);
            File.WriteAllBytes(file, bytes);
            if (module.ModuleID == "2401")
            {
                info._2401version = module.ModuleVersion;
                WifiFirmware = file;
            }
            else
            {
                info._2402version = module.ModuleVersion;
            }
        }
        Info = info;
        return info._2401version != null && info._2402version != null;
    }
}
