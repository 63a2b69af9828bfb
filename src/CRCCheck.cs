/// <summary>
/// 裁判系统串口协议校验：CRC8 (多项式0x31反射) 初值0xFF，CRC16 (多项式0x1021反射) 初值0xFFFF
/// </summary>
public static class CRCCheck
{
    public const byte CRC8_INIT = 0xFF;
    public const ushort CRC16_INIT = 0xFFFF;
    /// <summary>Tello/V1 协议的CRC8初值</summary>
    public const byte CRC8_INIT_V1 = 0x77;

    public static byte CRC8(byte[] data, int offset, int len, byte crc)
    {
        for (int i = offset; i < offset + len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++)
                crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
        }
        return crc;
    }

    public static ushort CRC16(byte[] data, int len, ushort crc)
    {
        for (int i = 0; i < len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
        }
        return crc;
    }

    public static byte GetCRC8(byte[] data, int len) { return CRC8(data, 0, len, CRC8_INIT); }

    /// <summary>Tello 帧头校验 (初值0x77)</summary>
    public static byte GetCRC8(byte[] data, int offset, int len) { return CRC8(data, offset, len, CRC8_INIT_V1); }

    public static ushort GetCRC16(byte[] data, int len) { return CRC16(data, len, CRC16_INIT); }

    public static ushort GetCRC16(byte[] data, int len, ushort init) { return CRC16(data, len, init); }
}

/// <summary>
/// DJI V1 协议校验：CRC8 初值0x77，CRC16 初值0x3692
/// </summary>
public static class CRCCheckV1
{
    public const ushort CRC16_INIT = 0x3692;

    public static byte GetCRC8(byte[] data, int len) { return CRCCheck.CRC8(data, 0, len, CRCCheck.CRC8_INIT_V1); }

    public static ushort GetCRC16(byte[] data, int len) { return CRCCheck.CRC16(data, len, CRC16_INIT); }
}

/// <summary>
/// AI 中控 V1 协议校验，同 CRCCheckV1
/// </summary>
public static class AIHubCRCCheck
{
    public static byte GetCRC8(byte[] data, int len) { return CRCCheckV1.GetCRC8(data, len); }

    public static byte GetCRC8(byte[] data, int offset, int len) { return CRCCheck.CRC8(data, offset, len, CRCCheck.CRC8_INIT_V1); }

    public static ushort GetCRC16(byte[] data, int len) { return CRCCheckV1.GetCRC16(data, len); }
}

public static class AIHubSys
{
    public const int AIHUB_CRC16_SIZE = 2;
}
