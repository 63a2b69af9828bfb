/*
 * Holds the identity and firmware versions that a module reported, and compares device id byte
 * arrays by content.
 */
using System;

namespace MotorUtility
{
    /// <summary>
    /// 1.用于存储模块信息
    /// </summary>
    public class ModuleItem
    {
        public byte ModuleType;
        public byte ModuleId;

        public UInt32 Loader_version;
        public UInt32 App_version;
        public byte[] DeviceId;
        public uint Reserved;
        public robot_property_t Robot;


        /// <summary>
        /// DeviceId keeps the caller's array reference rather than a copy, so later writes to that
        /// array show through here. The reserved value defaults to 0 when it is omitted.
        /// </summary>
        public ModuleItem(   byte type, byte id, UInt32 loadversion,
            UInt32 appversion, byte[] devicedid, robot_property_t robot, UInt32 reserved=0)
        {
            ModuleType = type;
            ModuleId = id;
            Loader_version = loadversion;
            App_version = appversion;
            DeviceId = devicedid;
            Robot = robot;
            Reserved = reserved;
        }

        //判断ID是否一致
        public static bool IsDeviceIdEqual(byte[] t1, byte[] t2)
        {
            // Null on either side counts as unequal, even when both are null. Arrays of different
            // length are never equal, and otherwise the first differing byte returns false.
            if (t1 == null || t2 ==null)
                return false;

            if (t1.Length != t2.Length)
                return false;

            for (int i = 0; i < t1.Length; i++)
            {
                if (t1[i] != t2[i])
                    return false;
            }
            return true;
        }
    }
}
