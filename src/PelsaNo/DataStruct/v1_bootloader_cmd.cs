/*
 * Packed header and body layouts for the v1 bootloader protocol. The header nests an SOF/version
 * block, followed by sender, receiver, sequence number and command fields. The bodies cover the
 * firmware size, data chunks, transfer finish, upgrade and reboot requests, each with a result
 * reply. Field order is byte order on the wire, since Pack=1 adds no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_V1_SOF_VERSION
    {
        /// <summary>
        /// The flag byte comes first, so the nested version block starts at offset 1.
        /// </summary>
        public byte flag;
        public BRIREREL_PRO_VER_LEN_T v1;
    }

    /// <summary>
    /// brirerel_pro协议头
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_V1_HEADER
    {
        public T_V1_SOF_VERSION sof;  //SOF标志
        public byte crc8;           //首部CRC8（SOF到CRC8）
        public BRIREREL_PRO_MOUDLE_T sender;       //发送方（虚拟机：AndriodMoudle）
        public BRIREREL_PRO_MOUDLE_T receiver;     //接收方（遥控器：SmartControl、FlyControl）
        public UInt16 seqnum;       //传输序列号
        public BRIREREL_PRO_CMD_TYPE_T cmd_type;   //命令类型
        public BRIREREL_PRO_CMD_T cmd_set_id;  //命令码
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_firmware_data_req
    {
        /// <summary>
        /// 13 bytes: encrypt, a 32-bit size, then 8 reserve bytes that need an 8-element array.
        /// </summary>
        public byte encrypt;
        public UInt32 firmware_size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] reserve;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_firmware_data_rsp
    {
        public byte result;
        public UInt16 firmware_size;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_firmware_data_trans_req
    {
        /// <summary>
        /// Marshals to 263 bytes, the same layout as firmwaredatachunkreq.
        /// </summary>
        public byte encrypt;
        public UInt32 pack_idx;
        public UInt16 pack_size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] m_data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_firmware_data_trans_rsp
    {
        /// <summary>
        /// Five bytes; having pack_idx alongside result lets a response be matched to its chunk.
        /// </summary>
        public byte result;
        public UInt32 pack_idx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_trans_finsh_req
    {
        public byte encrypt;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] md5;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_trans_finsh_rsp
    {
        public byte result;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_upgrade_req
    {
        public byte encrypt;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] reserve;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_upgrade_rsp
    {
        public byte result;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_reboot_req
    {
        public byte encrypt;
        public byte robot_type;
        /// <summary>
        /// delay_ms sits at offset 2, and the struct totals 14 bytes with the 8 reserve bytes.
        /// </summary>
        public UInt32 delay_ms;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] reserve;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_reboot_rsp
    {
        public byte error;
    }
}
