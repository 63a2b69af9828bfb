/*
 * Registers the AIHub command ids that AIHubSerialPort can decode, each with its payload struct,
 * and defines the packed layout of the version reply. As with AIEduProtoDef, each public field's
 * initializer adds an id-to-type pair through DefType and keeps the id as a named constant, and
 * GetType returns null for unknown ids.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Assets.Scripts.PelsaNo.V1.Proto;

public static class AIHUBProtoDef
{
    private static Dictionary<ushort, Type> dic;

    public static Type GetType(UInt16 id)
    {
        if (dic.ContainsKey(id))
        {
            return dic[id];
        }
        return null;
    }

    private static ushort DefType(UInt16 id,Type type)
    {
        if(dic == null)
        {
            dic = new Dictionary<ushort, Type>();
        }
        try
        {
            dic[id] = type;
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
        }
        return id;
    }

    public static UInt16 VersionRsp = DefType(0x00001, typeof(v1_version_rsp)); //版本信息回复
    public static UInt16 PreUpgradeRsp = DefType(0x00007, typeof(v1_upgrade_rsp)); //预升级回复
    public static UInt16 StartUpgradeRsp = DefType(0x00008, typeof(v1_firmware_data_rsp)); //开始升级回复
    public static UInt16 DataTransRsp = DefType(0x00009, typeof(v1_firmware_data_trans_rsp)); //数据传输回复
    public static UInt16 FinishUpgradeRsp = DefType(0x0000A, typeof(v1_trans_finsh_rsp));//传输完成回复
    public static UInt16 RebootRsp = DefType(0x0000B, typeof(v1_reboot_rsp));//重启回复
}

namespace Assets.Scripts.PelsaNo.V1.Proto
{
    /// <summary>
    /// Packed to 30 bytes with no padding: one byte of version fields, a 16-byte hardware array,
    /// three 32-bit values and a final byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct v1_version_rsp
    {
        public byte innerData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] hardware_ver;
        public uint load_ver;
        public uint firmware_ver;
        public uint set_supported;
        public byte goback;

        /// <summary>
        /// minor and major share innerData through ProtoManager bit helpers called with (0, 4) and
        /// (4, 4).
        /// </summary>
        public byte minor
        {
            get
            {
                return ProtoManager.GetBitValue(innerData, 0, 4);
            }
            set
            {
                ProtoManager.SetBitValue(ref innerData, value, 0, 4);
            }
        }

        public byte major
        {
            get
            {
                return ProtoManager.GetBitValue(innerData, 4, 4);
            }
            set
            {
                ProtoManager.SetBitValue(ref innerData, value, 4, 4);
            }
        }
    }
}
