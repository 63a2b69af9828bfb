/*
 * Maps command ids to the reply structures that carry them, and declares the byte layouts of the
 * protocol header and of the firmware-update and device-configuration messages. TelloProtoDef
 * fills its table from static field initializers, so every id is registered the first time the
 * class is touched. GetType then turns a command id into the Type used to unpack it. Every layout
 * uses Pack = 1, so fields sit back to back with no padding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

//协议ID定义
public static class TelloProtoDef
{
    /// <summary>
    /// Has no initializer; DefType creates the dictionary on the first registration, so it exists
    /// once the static fields below have run.
    /// </summary>
    static Dictionary<ushort, Type> dic;
    /// <summary>
    /// Returns the type registered for id, or null for an unregistered id; for example,
    /// GetType(0x0070) gives tello_begin_update_ack_t.
    /// </summary>
    public static Type GetType(ushort id)
    {
        if(dic.ContainsKey(id))
        {
            return dic[id];
        }
        return null;
    }
    /// <summary>
    /// Registers type under id and returns id unchanged, so each public field below ends up equal
    /// to its own command id. Registering an id twice keeps the later type, because the indexer
    /// overwrites the entry.
    /// </summary>
    static ushort DefType(ushort id, Type type)
    {
        if(dic == null)
        {
            dic = new Dictionary<ushort, Type>();
        }
        try
        {
            dic[id] = type;
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
        }
        return id;
    }

    public static ushort BeginUpdate = DefType(0x0070, typeof(tello_begin_update_ack_t));
    public static ushort CheckState = DefType(0x0071, typeof(tello_check_ack_t));
    public static ushort FirmwareInfo = DefType(0x0072, typeof(tello_firmware_info_ack_t));
    public static ushort FirmwareData = DefType(0x0073, typeof(tello_firmware_data_ack_t));
    public static ushort FinishUpdate = DefType(0x0074, typeof(tello_finish_update_ack_t));
    public static ushort TelloReborn = DefType(0x0075, typeof(tello_rebron_ack_t));
    public static ushort CheckVersion = DefType(0x0076, typeof(tello_version_ack_t));

    public static ushort TelloReadSN = DefType(0x00ae, typeof(sn_ack));
    public static ushort TelloSetSN = DefType(0x00ad, typeof(sn_set_ack));
    public static ushort TelloReadCC = DefType(0x0015, typeof(cc_ack));
    public static ushort TelloSetCC = DefType(0x0016, typeof(cc_set_ack));
}


//协议中使用的结构体
#region tello protocol header
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_header
{
    public byte sof;                                       //数据帧起始字节                 
    public ushort ver_len;                                 //3bit:protocol version 13bit:length of data
    public byte crc;                                       //第3字节存放了SOF的8个CRC校验码
    /// <summary>
    /// Holds six flag fields that the properties below reach by (start, width) pairs: encryption
    /// type in bits 0-2, then one bit each for answer, package type, action type, receiver and
    /// sender in bits 3 to 7.
    /// </summary>
    public Byte dataflow;
    public ushort cmdid;                                   //命令码：为对应序列的命令和应答编号
    public ushort seqnum;                                  //数据包序列号
    /// <summary>
    /// Version (3 bits) and Length (13 bits) together cover all 16 bits of ver_len, so the version
    /// ranges from 0 to 7.
    /// </summary>
    public ushort Version
    {
        get
        {
            return Utility.GetBit16(ver_len, 0, 3);
        }
        set
        {
            Utility.SetBit16(ref ver_len, value, 0, 3);
        }
    }

    /// <summary>
    /// With 13 bits, the largest length it can hold is 8191.
    /// </summary>
    public ushort Length
    {
        get
        {
            return Utility.GetBit16(ver_len, 3, 13);
        }
        set
        {
            Utility.SetBit16(ref ver_len, value, 3, 13);
        }
    }

    public Byte EncryptType
    {
        get
        {
            return Utility.GetBit8(dataflow, 0, 3);
        }
        set
        {
            Utility.SetBit8(ref dataflow, value, 0, 3);
        }
    }

    /// <summary>
    /// Bits 3 to 7 are single-bit flags holding 0 or 1, which matches the 0/1 pairs in FlowId.
    /// </summary>
    public Byte Answer
    {
        get
        {
            return Utility.GetBit8(dataflow, 3, 1);
        }
        set
        {
            Utility.SetBit8(ref dataflow, value, 3, 1);
        }
    }

    public Byte PackageType
    {
        get
        {
            return Utility.GetBit8(dataflow, 4, 1);
        }
        set
        {
            Utility.SetBit8(ref dataflow, value, 4, 1);
        }
    }
    public byte ActionType
    {
        get
        {
            return Utility.GetBit8(dataflow, 5, 1);
        }
        set
        {
            Utility.SetBit8(ref dataflow, value, 5, 1);
        }
    }
    public byte Receiver
    {
        get
        {
            return Utility.GetBit8(dataflow, 6, 1);
        }
        set
        {
            Utility.SetBit8(ref dataflow, value, 6, 1);
        }
    }
    public byte Sender
    {
        get
        {
            return Utility.GetBit8(dataflow, 7, 1);
        }
        set
        {
            Utility.SetBit8(ref dataflow, value, 7, 1);
        }
    }
}

#region FirmwareOperations
//升级请求
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_begin_update_req_t
{
}
//升级请求响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_begin_update_ack_t
{
    public byte result;
}

//申请升级状态信息
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_check_req_t
{
}
//申请升级状态信息响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_check_ack_t
{
    /// <summary>
    /// Three one-byte fields, so with Pack = 1 this reply is exactly 3 bytes.
    /// </summary>
    public byte sys_state;
    public byte work_step;
    public byte work_stat;
}
//固件信息请求
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_firmware_info_req_t
{
    /// <summary>
    /// A 4-byte size followed by a 16-byte MD5 digest marshals to 20 bytes.
    /// </summary>
    public UInt32 fileSize;
    /// <summary>
    /// SizeConst fixes the array at 16 bytes, the length of an MD5 digest, in the marshalled
    /// layout.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] md5;
}
//固件信息请求响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_firmware_info_ack_t
{
    public byte result;
    public UInt16 capacity;
}

//固件数据请求响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_firmware_data_ack_t
{
    public byte result;
    /// <summary>
    /// Because of Pack = 1, this field sits at byte offset 1, and the reply totals 5 bytes.
    /// </summary>
    public UInt32 blockNumber;
}

//结束升级请求
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_finish_update_req_t
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] md5;
}
//结束升级请求响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_finish_update_ack_t
{
    public byte result;
}
//重启请求
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_rebron_req_t
{
}
//重启请求响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_rebron_ack_t
{
    public byte result;
}
//查询版本号响应
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class tello_version_ack_t
{
    public byte result;
    /// <summary>
    /// Two 32-bit fields at offsets 1 and 5 make this reply 9 bytes.
    /// </summary>
    public UInt32 loder;
    public UInt32 app;
}
#endregion
#region DevConfigureCmdSet

/// <summary>
/// Reply registered for TelloReadSN (0x00ae): one byte followed by a fixed 14-byte sn field, 15
/// bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class sn_ack
{
    public byte ack;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
    public byte[] sn;
}

/// <summary>
/// Reply registered for TelloSetSN (0x00ad), a single byte.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class sn_set_ack
{
    public byte set_ack;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class cc_ack
{
    public byte cc;
}

/// <summary>
/// Reply registered for TelloSetCC (0x0016), a single byte.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public class cc_set_ack
{
    public byte set_ack;
}
#endregion
#endregion
