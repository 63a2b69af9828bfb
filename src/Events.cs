using PelsaNo.DataStruct;

public class QuitEvent : BaseEvent
{
    public QuitEvent() { id = EventsCode.Quit; }
}

public class TestEvent : BaseEvent
{
    public TestEvent() { id = EventsCode.TestEvent; }
}

public class PortSendEvent : BaseEvent
{
    public string DeviceName;
    public byte[] data;
    public int len;
    public PortSendEvent(string _deviceName, byte[] _data, int _len)
    {
        id = EventsCode.ReqPortSend;
        DeviceName = _deviceName;
        data = _data;
        len = _len;
    }
}

public class PortArriveEvent : BaseEvent
{
    public string DeviceName;
    public PortArriveEvent(string _deviceName) { id = EventType.PortArrive; DeviceName = _deviceName; }
}

public class PortRemoveEvent : BaseEvent
{
    public PortRemoveEvent() { id = EventType.PortRemove; }
}

public class AskLegalPortsEvent : BaseEvent
{
    public string[] ports;
    public AskLegalPortsEvent(string[] _ports) { id = EventsCode.AskLegalVirtual; ports = _ports; }
}

public class LegalPortsEvent : BaseEvent
{
    public string[] ports;
    public LegalPortsEvent(string[] _ports) { id = EventsCode.LegalPorts; ports = _ports; }
}

public class NotifyDevicePageEvent : BaseEvent
{
    public string[] ports;
    public NotifyDevicePageEvent(string[] _ports) { id = EventsCode.NotifyDevicePage; ports = _ports; }
}

public class TellCurrentDeviceEvent : BaseEvent
{
    public string CurrentDevice;
    public TellCurrentDeviceEvent(string _device) { id = EventsCode.TellCurrentDevice; CurrentDevice = _device; }
}

/// <summary>
/// 当前设备端口变化：1 接入，-1 移除
/// </summary>
public class TellPortChangedToUIEvent : BaseEvent
{
    public int flag;
    public TellPortChangedToUIEvent(int _flag) { id = EventsCode.TellPortChangedToUI; flag = _flag; }
}

public class PackageReceivedEvent : BaseEvent
{
    public string device;
    public byte[] data;
    public int len;
    public PackageReceivedEvent(string _device, byte[] _data, int _len)
    {
        id = EventsCode.PackageReceived;
        device = _device;
        data = _data;
        len = _len;
    }
}

public class DeviceUpdateReqEvent : BaseEvent
{
    public string ModuleName;
    public string bin_path;
    public byte[] deviceid;
    public robot_property_t robot;
    public byte ModuleId;
    public DeviceUpdateReqEvent(string _moduleName, string _bin_path, byte[] _deviceid, robot_property_t _robot, byte _moduleId)
    {
        id = (int)InputMessageType.IMTDeviceUpdate;
        ModuleName = _moduleName;
        bin_path = _bin_path;
        deviceid = _deviceid;
        robot = _robot;
        ModuleId = _moduleId;
    }
}

public class UpdatePackageAckEvent : BaseEvent
{
    public string deviceName;
    public byte[] package;
    public UpdatePackageAckEvent(string _deviceName, byte[] _package)
    {
        id = EventType.UpdatePackageAck;
        deviceName = _deviceName;
        package = _package;
    }
}

public class UpdateCancleEvent : BaseEvent
{
    public UpdateCancleEvent() { id = (int)InputMessageType.IMTDeviceUpdateCancle; }
}

public class MotorBaseSetAckEvent : BaseEvent
{
    public string AckType; //"base","cl","exchange"
    public byte Ack;
    public MotorBaseSetAckEvent(string _ackType, byte _ack)
    {
        id = (int)EVENT_TYPE.GM6020_CLIENT_SET_ACK;
        AckType = _ackType;
        Ack = _ack;
    }
}

public class LoginAckEvent : BaseEvent
{
    public LoginAckEvent() { id = EventsCode.LoginAck; }
}

public class BackToHomeEvent : BaseEvent
{
    public BackToHomeEvent() { id = EventsCode.BackToHome; }
}

public class BackToDevicePageEvent : BaseEvent
{
    public BackToDevicePageEvent() { id = EventsCode.BackToDevicePage; }
}

public class NavigatePageEvent : BaseEvent
{
    public int page;
    public object param;
    public NavigatePageEvent(int _page, object _param) { id = EventsCode.NavigatePage; page = _page; param = _param; }
}
