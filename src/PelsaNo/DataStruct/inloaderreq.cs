/*
 * Request and response bodies for entering the loader, announcing the firmware data size and
 * sending data chunks, all packed with no padding. Every response is a single error byte.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
   public struct inloaderreq
    {
        public byte encrypt;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct inloaderrsp
    {
        public byte error;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmwaredatareq
    {
        public byte encrypt;
        public UInt32 size;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmwaredatarsp
    {
        public byte error;
    }

    /// <summary>
    /// Marshals to 263 bytes, with m_data always sent as 256 bytes, the same layout as
    /// aiedu_trans_model_req and v1_firmware_data_trans_req.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmwaredatachunkreq
    {
        public byte encrypt;
        public UInt32 pack_idx;
        public UInt16 pack_size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] m_data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct firmwaredatachunkrsp
    {
        public byte error;
    }
}
