/// <summary>
/// 事件ID：服务事件与主线程事件
/// </summary>
public static class EventsCode
{
    //服务事件
    public const int ReqLogin = 1;
    public const int CheckPort = 2;
    public const int AskLegalVirtual = 3;
    public const int TellCurrentDevice = 4;
    public const int ReqPortSend = 5;
    public const int TestEvent = 6;
    public const int ReqDownloadConfig = 7;
    public const int ReqFirmwareDownload = 8;
    public const int ReqAppConfigDownload = 9;
    public const int DeviceUpdateReq = 10;
    public const int UpdateCancle = 11;
    public const int UpdatePackageAck = 12;
    public const int PortArrive = 13;
    public const int PortRemove = 14;
    public const int Quit = 15;

    //主线程事件
    public const int DeviceUpdateAck = 103;
    public const int DeviceUpdateRES = 104;
    public const int ReqConfigDownloaded = 111;
    public const int ReqFirmwareDownloaded = 112;
    public const int ReqAppConfigDownloaded = 113;
    public const int LoginAck = 120;
    public const int LegalPorts = 121;
    public const int NotifyDevicePage = 122;
    public const int TellPortChangedToUI = 123;
    public const int PackageReceived = 124;
    public const int BackToHome = 125;
    public const int BackToDevicePage = 126;
    public const int NavigatePage = 127;
    public const int TellModuleItemObj = 128;
    public const int MotorBaseSetAck = 133;
    public const int ExchangeDataPush = 134;
    public const int RfidRead = 514;
}

public static class EventType
{
    public const int UpdatePackageAck = EventsCode.UpdatePackageAck;
    public const int PortArrive = EventsCode.PortArrive;
    public const int PortRemove = EventsCode.PortRemove;
    public const int DeviceUpdateRESEvent = EventsCode.DeviceUpdateRES;
    public const int ConfigDownloadedEvent = EventsCode.ReqConfigDownloaded;
}

public static class MessageType
{
    public const int UpdateModule_CMD_PROGRESS_ACK = EventsCode.DeviceUpdateAck;
    public const int UpdateModule_CMD_RES = EventsCode.DeviceUpdateRES;
}

public static class MainEventType
{
    public const int DEVICE_UPDATE_ACK = EventsCode.DeviceUpdateAck;
    public const int DOWNLOAD_FIRMWARE = EventsCode.ReqFirmwareDownloaded;
    public const int DOWNLOAD_APPCONFG = EventsCode.ReqAppConfigDownloaded;
}

public enum EVENT_TYPE
{
    GM6020_CLIENT_SET_ACK = EventsCode.MotorBaseSetAck,
    DEVICE_EXCHGAE_DATA_ACK = EventsCode.ExchangeDataPush,
}

public enum InputMessageType
{
    IMTTestProtoComm = EventsCode.TestEvent,
    IMTDeviceUpdate = EventsCode.DeviceUpdateReq,
    IMTDeviceUpdateCancle = EventsCode.UpdateCancle,
}

public enum OutputMessageType
{
    OMTUpdateDeviceResult = 1, //升级失败结果码，0为成功
}

public enum OpsErrorInfos
{
    OEIOpsError = 1,
}

/// <summary>
/// ServiceManager.m_svcArr 下标，同 ServiceID
/// </summary>
public enum SerivceIndex
{
    SERIAL_PORT = ServiceID.SerialportService,
    FRIMWARMCONFIG = ServiceID.UpdateService,
    FTP = ServiceID.NetService,
}
