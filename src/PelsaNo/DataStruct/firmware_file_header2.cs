/*
 * An alternate packed firmware-file header that opens with a receiver byte and a protocol version
 * in place of module_property_t; it marshals to 41 bytes, so it cannot be read with
 * firmware_file_header's 34-byte layout.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    ///没有考虑验收规范中关于水波纹等保留字的使用
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmware_file_header2
    {
        public byte receiver;
        public UInt32 protocol_version; //协议版本
        public UInt32 firmware_version;
        public byte   encrypt_type;
        public UInt32 raw_data_length;
        public UInt32 c;
        public UInt32 last_modified;
        public byte raw_check_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] raw_checksum;

        public UInt16 header_crc;
    }
}
