/*
 * Byte-exact message bodies for the firmware-finish, model-file and image-push exchanges,
 * marshaled with Pack=1 so fields sit back to back with no padding. Each request has a matching
 * response that is a single error byte. Every ByValArray field must be given an array of its
 * SizeConst length, because a shorter one makes Marshal throw.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    /// <summary>
    /// 3规范1.0 deviceid不需要定义
    /// </summary>

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_trans_firmware_finsh_req
    {
        public byte encrypt;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] md5;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_trans_firmware_finsh_rsp
    {
        public byte error;
    }

    /// <summary>模型文件信息请求</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_model_info_req
    {
        public byte  encrypt;
        public UInt32  size;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_model_info_rsp
    {
        public byte error;
    }

    //Send a model file transfer request
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_trans_model_req
    {
        public byte encrypt;
        public UInt32 pack_idx;
        /// <summary>
        /// Because pack_size is two bytes, m_data starts at offset 7 and the struct marshals to 263
        /// bytes (1+4+2+256); a one-byte pack_size would move m_data to offset 6 and give 262.
        /// </summary>
        public UInt16 pack_size;    //   这里和生产一致，spec文档中定义为1字节
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] m_data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_trans_model_rsp
    {
        public byte error;
    }

    /// <summary>模型文件传输结束请求</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_trans_model_finsh_req
    {
        public byte encrypt;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] md5;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_trans_model_finish_rsp
    {
        public byte error;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ack_t
    {
        public UInt16 ack;
    }

    /// <summary>图片推送数据请求</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct aiedu_image_push
    {
        public UInt16 idx;
        public byte row;
        /// <summary>
        /// Each push carries a fixed 640-byte row after idx and row, 643 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
        public byte[] m_data;
    }
}
