/// <summary>
/// V3 协议常量
/// </summary>
public static class BRIRERELProtocalV3
{
    public const byte STX = ProtoAttribute.PackageHeaderFlag;
    public const int LOW_FRAME_LENGTH = 2; //CommonTail CRC16
    public const ushort CMDID_DEVICE_COMMON_CHECK = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO;
    public const ushort CMDID_DEVICE_UPDATE_REQ = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_UPGRADE_START;
    public const ushort CMDID_DEVICE_UPDATE_DATA_PAK = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_UPGRADE_DATA;
    public const ushort CMDID_DEVICE_UPDATE_DATA_ACK = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_UPGRADE_END;
}

public static class ProtoAttribute
{
    public const byte PackageHeaderFlag = 0x5a;
}

public enum CommandId : ushort
{
    CmdUpdateStart = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_UPGRADE_START,
    CmdUpdateData = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_UPGRADE_DATA,
    CmdUpdateEnd = RaCtrlBox.ProtocolInterface.ProtocolCommand.CMD_ID_UPGRADE_END,
}

public static class StreamTrans
{
    public enum TransType : byte
    {
        TTStreamTrans = 0x80, //PC发送方
    }
}

public enum GimbalWheelMotor : byte
{
    GimbalMotorMoudle = 9,
}

/// <summary>
/// 模块类型，同 Device_Type
/// </summary>
public enum Protocal_MoudleType_e : byte
{
    MOUDLE_TYPE_MAINBOARD = 1,
    MOUDLE_TYPE_STRIKE = 2,
    MOUDLE_TYPE_SPEEDDETECT = 3,
    MOUDLE_TYPE_RFID = 4,
    MOUDLE_TYPE_BLOODBAR = 5,
    MOUDLE_TYPE_CAMERA = 6,
    MOUDLE_TYPE_VIDEOTRANSFER = 7,
    MOUDLE_TYPE_WIRELESS = 8,
    MOUDLE_TYPE_MOTOR = 9,
    MOUDLE_TYPE_ROBOTCONTROL = 10,
    MOUDLE_TYPE_BLOODPOOL = 11,
    MOUDLE_TYPE_TRAP = 12,
    MOUDLE_TYPE_AirCraftTrigger = 13,
    MOUDLE_TYPE_UWB = 14,
    MODULE_TYPE_EMARKER = 16,
    MODULE_TYPE_PC = 128,
}

/// <summary>
/// 电机子类型 (id 高3位)
/// </summary>
public enum Protocol_MoudleType_e : byte
{
    MOTOR = 0,
    MOTOR_C610 = 1,
    MOTOR_GM6020 = 2,
}
