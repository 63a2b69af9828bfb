using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// 通用工具：结构体与字节转换，位操作，版本号，串口名
/// </summary>
public static class Utility
{
    public static object BytesToStruct(byte[] bytes, int offset, Type type)
    {
        int size = Marshal.SizeOf(type);
        if (size > bytes.Length - offset)
            return null;
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.Copy(bytes, offset, ptr, size);
            return Marshal.PtrToStructure(ptr, type);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    public static byte[] StrcutToBytes(object obj)
    {
        int size = Marshal.SizeOf(obj);
        byte[] bytes = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }

    //从低位 start 开始取 len 位
    public static uint GetBit32(uint v, int start, int len)
    {
        uint mask = len >= 32 ? 0xFFFFFFFF : (1u << len) - 1;
        return (v >> start) & mask;
    }

    public static void SetBit32(ref uint v, uint value, int start, int len)
    {
        uint mask = (len >= 32 ? 0xFFFFFFFF : (1u << len) - 1) << start;
        v = (v & ~mask) | ((value << start) & mask);
    }

    public static ushort GetBit16(ushort v, int start, int len) { return (ushort)GetBit32(v, start, len); }

    public static void SetBit16(ref ushort v, ushort value, int start, int len)
    {
        uint t = v;
        SetBit32(ref t, value, start, len);
        v = (ushort)t;
    }

    public static byte GetBit8(byte v, int start, int len) { return (byte)GetBit32(v, start, len); }

    public static void SetBit8(ref byte v, byte value, int start, int len)
    {
        uint t = v;
        SetBit32(ref t, value, start, len);
        v = (byte)t;
    }

    public static byte BitFormOneByte(byte b, int start, int len) { return GetBit8(b, start, len); }

    public static ushort BitFromUInt16(ushort v, int start, int len) { return GetBit16(v, start, len); }

    /// <summary>
    /// 0x01020304 -> "1.2.3.4"
    /// </summary>
    public static string MakeLongVersionStr(uint v)
    {
        return string.Format("{0}.{1}.{2}.{3}", (v >> 24) & 0xFF, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
    }

    /// <summary>
    /// "1.2.3.4" -> 0x01020304
    /// </summary>
    public static uint MakeLongVersionInt(string v)
    {
        uint result = 0;
        string[] parts = v.Trim().TrimStart('V', 'v').Split('.');
        for (int i = 0; i < 4; i++)
            result = (result << 8) | (i < parts.Length ? (uint.Parse(parts[i]) & 0xFF) : 0);
        return result;
    }

    public static string hex2string(byte[] data, int len)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < len && i < data.Length; i++)
            sb.Append(data[i].ToString("X2"));
        return sb.ToString();
    }

    public static string GetMd5String(string s)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(s));
        return hex2string(hash, hash.Length).ToLower();
    }

    /// <summary>
    /// "USB Serial Port (COM3)" -> "COM3"
    /// </summary>
    public static string GetPortCOM(string portDisplayName)
    {
        if (portDisplayName == null)
            return null;
        Match m = Regex.Match(portDisplayName, @"COM\d+");
        return m.Success ? m.Value : portDisplayName;
    }

    /// <summary>
    /// "COM3" -> 3
    /// </summary>
    public static int GetSerialPortNumFromCOMx(string portName)
    {
        Match m = Regex.Match(portName ?? "", @"COM(\d+)");
        return m.Success ? int.Parse(m.Groups[1].Value) : -1;
    }
}

public static class ProtoManager
{
    public static byte[] StructToBytes(object obj) { return Utility.StrcutToBytes(obj); }

    public static object BytesToStruct(byte[] bytes, int offset, Type type) { return Utility.BytesToStruct(bytes, offset, type); }

    public static byte GetBitValue(byte v, int start, int len) { return Utility.GetBit8(v, start, len); }

    public static void SetBitValue(ref byte v, byte value, int start, int len) { Utility.SetBit8(ref v, value, start, len); }
}

/// <summary>
/// 串口枚举：名称与COM号
/// </summary>
public static class HardWareCheck
{
    public static string[] GetStringSerialPorts()
    {
        return RJCP.IO.Ports.SerialPortStream.GetPortNames();
    }

    public static System.Collections.Generic.List<int> GetSerialPorts()
    {
        var list = new System.Collections.Generic.List<int>();
        foreach (string name in GetStringSerialPorts())
        {
            int num = Utility.GetSerialPortNumFromCOMx(name);
            if (num >= 0 && num <= 255 && !list.Contains(num))
                list.Add(num);
        }
        return list;
    }
}
