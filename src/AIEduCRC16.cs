/*
 * Computes the 16-bit CRC used by the AIEdu framing: seeded with 0xFFFF and updated byte by byte
 * with shifts and XORs, the table-free form of the CCITT polynomial 0x1021. Encode and
 * SearchPackage both use GetCRC16 over a byte range.
 */
using System;
using AI.Edu.V1.Proto;

public class AIEduCRC16
{
    public static UInt16 CRC16(byte[] pdata)
    {
        UInt16 CRC = 0xffff;
        for (var j = 0; j < pdata.Length; j++)
        {
            var value = pdata[j];
            CRC = (UInt16)((CRC >> 8) | (CRC << 8));
            CRC ^= value;
            CRC ^= (UInt16)((byte)CRC >> 4);
            CRC ^= (UInt16)(CRC << 12);
            CRC ^= (UInt16)((CRC & 0x00ff) << 5);
        }
        return CRC;
    }

    /// <summary>
    /// Covers indices startindex up to startindex + len - 1; len 0 returns 0xFFFF.
    /// </summary>
    internal static UInt16 GetCRC16(byte[] m_cache, int startindex, int len)
    {
        UInt16 wCRC = 0xffff;
        for (int dataindex = startindex; dataindex < startindex + len; dataindex++)
        {
            var value = m_cache[dataindex];
            wCRC = (UInt16)((wCRC >> 8) | (wCRC << 8));
            wCRC ^= value;
            wCRC ^= (UInt16)((byte)wCRC >> 4);
            wCRC ^= (UInt16)(wCRC << 12);
            wCRC ^= (UInt16)((wCRC & 0x00ff) << 5);
        }
        return wCRC;
    }
}
