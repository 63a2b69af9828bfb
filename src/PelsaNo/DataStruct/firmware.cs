/*
 * Layouts of a firmware file's header and tail, packed with no padding. The header embeds
 * module_property_t inline as 2 bytes and marshals to 34 bytes, and the tail is a single 16-byte
 * enc_md5.
 */
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    /// <summary>
    /// 文件头，考虑到兼容性，不使用模块枚举型，使用无符号整型
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmware_file_header
    {
        public module_property_t module;
        public uint firmware_version;
        public byte encrypt_type;
        public uint raw_data_length;
        public uint last_modified;
        public byte raw_check_type;

        /// <summary>
        /// Needs a 16-element array before marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] raw_checksum;

        public ushort header_crc;
    }

    /// <summary>
    /// 文件尾，固件加完整性校验
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmware_file_tail
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] enc_md5;
    }
}
