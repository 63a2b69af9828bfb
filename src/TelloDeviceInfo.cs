using System.ComponentModel;

/// <summary>
/// TelloUpdatePage 固件列表的一行：名称、当前版本、最新版本、发布时间、升级按钮是否可用(StyleIndex 1)
/// </summary>
public class TelloDeviceInfo : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string m_name;
    private string m_currentVersion;
    private string m_latestVersion;
    private string m_upgradeTime;
    private int m_styleIndex;

    public TelloDeviceInfo(string name, string key)
    {
        m_name = name;
        DeviceType = key;
    }

    /// <summary>升级按钮的 Tag："wifi" 或 "esp32"</summary>
    public string DeviceType { get; }

    public string FirmwaresName
    {
        get { return m_name; }
        set { m_name = value; Notify("DeviceName"); }
    }

    /// <summary>界面绑定的名称，即 FirmwaresName</summary>
    public string DeviceName { get { return m_name; } }

    public string CurrentVersion
    {
        get { return m_currentVersion; }
        set { m_currentVersion = value; Notify("CurrentVersion"); }
    }

    public string LatestVersion
    {
        get { return m_latestVersion; }
        set { m_latestVersion = value; Notify("LatestVersion"); }
    }

    public string UpgradeTime
    {
        get { return m_upgradeTime; }
        set { m_upgradeTime = value; Notify("UpgradeTime"); }
    }

    public int StyleIndex
    {
        get { return m_styleIndex; }
        set { m_styleIndex = value; Notify("StyleIndex"); }
    }

    private void Notify(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
