/*
 * Wraps a command payload in a framed packet. The packet is a serialized T_V1_HEADER, then the
 * payload, then a CRC16. SendProtoReq turns a struct into bytes and always uses sequence number 0.
 * SendProto lays out the frame: it sets the total length in the header, protects the
 * start-of-frame bytes with a CRC8, and ends the frame with a CRC16 over the header and payload.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

/// <summary>
/// 发送数据编码
/// </summary>
public class V1Encoder
{
    public static Byte[] SendProtoReq(Byte cmd_set, UInt16 cmdid, object proto)
    {
        if (proto != null)
        {
            var messageData = ProtoManager.StructToBytes(proto);
            // A null proto sends a header-only frame with no payload.
            return SendProto(cmd_set, cmdid, 0, messageData, (ushort)messageData.Length);
        }
        else
        {
            return SendProto(cmd_set, cmdid, 0, null, 0);
        }
    }

    /// <summary>
    /// 发送数据
    /// </summary>
    public static Byte[] SendProto(Byte cmd_set, UInt16 cmdid, UInt16 seq, Byte[] data, UInt16 sendlen)
    {
        //定义数据包长度
        int heandLen = Marshal.SizeOf(typeof(T_V1_HEADER));
        // The total covers the header, the CRC16 and the payload. A null or zero-length payload
        // adds nothing.
        int total_len = heandLen + AIHubSys.AIHUB_CRC16_SIZE;
        if (data != null && sendlen > 0)
        {
            total_len += sendlen;
        }

        var retData = new Byte[total_len];
        Array.Clear(retData, 0, total_len);

        //封包
        T_V1_HEADER packageHeader = new T_V1_HEADER();
        packageHeader.sof = new T_V1_SOF_VERSION();
        packageHeader.sof.flag = 0x55;      //旧版本
        packageHeader.sof.v1 = new BRIREREL_PRO_VER_LEN_T();
        // The length field holds the whole frame size, CRC included.
        packageHeader.sof.v1.Length = (UInt16)total_len;
        packageHeader.sof.v1.Version = 1;
        packageHeader.receiver = new BRIREREL_PRO_MOUDLE_T();
        packageHeader.receiver.Moudle_Type = 0x0f;
        packageHeader.receiver.Moudle_Id = 0x01;    //hub
        packageHeader.sender = new BRIREREL_PRO_MOUDLE_T();
        packageHeader.sender.Moudle_Type = 0x01;
        packageHeader.sender.Moudle_Id = 0x00;
        packageHeader.cmd_type = new BRIREREL_PRO_CMD_TYPE_T();
        packageHeader.cmd_type.Cmd_Type = 0;
        packageHeader.cmd_type.Cmd_Ack = 0x02;
        packageHeader.cmd_type.Encrypt_Type = 0;
        packageHeader.cmd_set_id = new BRIREREL_PRO_CMD_T();
        packageHeader.cmd_set_id.Cmd_Set = cmd_set;
        packageHeader.cmd_set_id.Cmd_Id = cmdid;
        packageHeader.seqnum = seq;
        byte[] sofBytes = ProtoManager.StructToBytes(packageHeader.sof);
        // The CRC8 covers only the serialized sof part. It is set before the header is serialized,
        // so the copied header already contains it.
        packageHeader.crc8 = AIHubCRCCheck.GetCRC8(sofBytes, sofBytes.Length);
        Array.Copy(ProtoManager.StructToBytes(packageHeader), retData, heandLen);


        //发送数据
        {
            if (data != null && sendlen > 0)
            {
                Array.Copy(data, 0, retData, heandLen, sendlen);
            }
        }

        //crc16
        {
            // The CRC16 covers everything before it. For a 10-byte payload it is computed over
            // heandLen + 10 bytes and written starting at that same offset.
            var crcBytes = ProtoManager.StructToBytes(AIHubCRCCheck.GetCRC16(retData, heandLen + sendlen));
            Array.Copy(crcBytes, 0, retData, heandLen + sendlen, crcBytes.Length);
        }

        //返回内存数据
        return retData;

    } 
}
