/*
 * Fixed-layout structs for packing and unpacking binary messages. Pack = 1 removes all padding, so
 * each struct's layout is the exact byte sequence of its fields, with multi-byte fields at
 * whatever offset the fields before them give. Headers end in a crc8 byte and tails hold a 16-bit
 * checksum.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct COUNTRY_CODE_ACK
{
    public byte result;
    public byte country_code;
}

/// <summary>
/// Same field order as T_HEADER, but its size depends on robot_property_t and module_property_t.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CommonHeader_V3
{
    public byte hdr_flag;
    public ushort length;
    public ushort seq_num;
    public robot_property_t robot;
    public module_property_t receiver;
    public module_property_t sender;
    public ushort cmd_Id;
    public byte crc8;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CommonTail
{
    public ushort checkSum;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CustomData
{
    public byte data1;
    public byte data2;
}

/// <summary>
/// There is no StructLayout attribute here, but C# structs default to sequential layout, so this is
/// three 32-bit fields in 12 bytes.
/// </summary>
public struct DEV_BROADCAST_HDR
{
    public uint dbch_size;
    public uint dbch_devicetype;
    public uint dbch_reserved;
}

public struct DEV_BROADCAST_PORT_Fixed
{
    public uint dbcp_size;
    public uint dbcp_devicetype;
    public uint dbcp_reserved;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DUSS_MB_CMD_HDVT_RACING_PUSH_CHANNEL_INFO
{
    public byte configuration_id;
}

/// <summary>
/// With Pack = 1 this is 6 bytes: configuration_id at offset 0, freq_id at 1, camp_freq at 3 and
/// freq at 4. Default packing would pad before the 16-bit fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DUSS_MB_CMD_HDVT_SET_CONFIG__INFO
{
    public byte configuration_id;
    public ushort freq_id;
    public byte camp_freq;
    public ushort freq;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DUSS_MB_CMD_HDVT_SET_CONFIG__INFO_CUSTOM_DATA
{
    public byte configuration_id;
    public ushort custom_data;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct RESTART_ACK
{
    public byte result;
}

/// <summary>
/// ByValArray with SizeConst = 5 marshals property inline as five bytes, so the unmanaged form is 1
/// + 2 + 5 = 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct RFID_data_t
{
    public byte cardtype;
    public ushort duritiontime;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public byte[] property;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SET_COUNTRY_CODE_ACK
{
    public byte result;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SET_FREEQ_ID_ACK
{
    public byte result;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SET_RC_PAIRING_ACK
{
    public byte result;
}

/// <summary>
/// With Pack = 1 this is 14 bytes: 1 flag, 2 length, 2 seq_num, 2 robot, 2 receiver, 2 sender, 2
/// cmd_Id and 1 crc8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct T_HEADER
{
    public byte flag;
    public ushort length;
    public ushort seq_num;
    public T_ROBOT robot;
    public T_MODULE receiver;
    public T_MODULE sender;
    public ushort cmd_Id;
    public byte crc8;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct T_MODULE
{
    public byte type;
    public byte id;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct T_ROBOT
{
    public byte type;
    public byte id;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct T_TAIL
{
    public ushort checkSum;
}
