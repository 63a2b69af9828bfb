/*
 * Packed start, data, end and device-query messages for an upgrade exchange. Each of them carries
 * a 12-byte deviceId, so every one of those arrays must be set to 12 elements before marshaling.
 * In the request/ack pairs, deviceId is the last field.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct upgrade_start_request_t
    {
        public UInt32 length;
        public UInt32 encrypt_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct upgrade_start_ack_t
    {
        public byte ret_code;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct upgrade_data_request_t
    {
        /// <summary>
        /// Marshals to 272 bytes: 4 for sequence, a fixed 256-byte data block, then the 12-byte
        /// deviceId.
        /// </summary>
        public UInt32 sequence;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct upgrade_data_ack_t
    {
        public byte ret_code;
        /// <summary>
        /// Acks are 17 bytes, and this sequence field has the same type as
        /// upgrade_data_request_t.sequence.
        /// </summary>
        public UInt32 sequence;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct upgrade_end_request_t
    {
        /// <summary>
        /// 29 bytes: the verify type, a 16-byte verify block and the deviceId.
        /// </summary>
        public byte verify_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] verify_data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct upgrade_end_ack_t
    {
        public byte ret_code;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;
    }

    //获取设备信息应答
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct query_device_info_ack_t
    {
        /// <summary>
        /// Marshals to 24 bytes, with deviceId between the versions and reserved.
        /// </summary>
        public UInt32 loader_version;
        public UInt32 app_version;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] deviceId;

        public UInt32 reserved;
    }
}
