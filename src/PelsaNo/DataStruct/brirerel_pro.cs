using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    /// <summary>
    /// V1协议 版本(高6位) + 整包长度(低10位)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BRIREREL_PRO_VER_LEN_T
    {
        public UInt16 ver_len;

        public UInt16 Length
        {
            get { return Utility.GetBit16(ver_len, 0, 10); }
            set { Utility.SetBit16(ref ver_len, value, 0, 10); }
        }

        public UInt16 Version
        {
            get { return Utility.GetBit16(ver_len, 10, 6); }
            set { Utility.SetBit16(ref ver_len, value, 10, 6); }
        }
    }

    /// <summary>
    /// 模块 类型(低5位) + ID(高3位)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BRIREREL_PRO_MOUDLE_T
    {
        public byte moudle;

        public byte Moudle_Type
        {
            get { return Utility.GetBit8(moudle, 0, 5); }
            set { Utility.SetBit8(ref moudle, value, 0, 5); }
        }

        public byte Moudle_Id
        {
            get { return Utility.GetBit8(moudle, 5, 3); }
            set { Utility.SetBit8(ref moudle, value, 5, 3); }
        }
    }

    /// <summary>
    /// 命令类型 加密(低4位) + 应答类型(5-6位) + 命令/应答(第7位)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BRIREREL_PRO_CMD_TYPE_T
    {
        public byte cmd_type;

        public byte Encrypt_Type
        {
            get { return Utility.GetBit8(cmd_type, 0, 4); }
            set { Utility.SetBit8(ref cmd_type, value, 0, 4); }
        }

        public byte Cmd_Ack
        {
            get { return Utility.GetBit8(cmd_type, 5, 2); }
            set { Utility.SetBit8(ref cmd_type, value, 5, 2); }
        }

        public byte Cmd_Type
        {
            get { return Utility.GetBit8(cmd_type, 7, 1); }
            set { Utility.SetBit8(ref cmd_type, value, 7, 1); }
        }
    }

    /// <summary>
    /// 命令集 + 命令码
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BRIREREL_PRO_CMD_T
    {
        public byte Cmd_Set;
        public byte cmd_id;

        public UInt16 Cmd_Id
        {
            get { return cmd_id; }
            set { cmd_id = (byte)value; }
        }
    }
}
