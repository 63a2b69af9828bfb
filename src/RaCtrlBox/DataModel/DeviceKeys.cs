/*
 * Maps protocol module type bytes to the string keys used in configuration files, and back.
 * GetKeyTypeName handles the two types whose key depends on the id byte, UWB and motor, by reading
 * the 3-bit field at bit 5 of the id. Every other type is looked up in Dic_DeviceTypeToString.
 * Dic_DeviceKeyToType is the reverse map, where several keys share one type, so going from key to
 * type and back can lose the subtype.
 */
using System;
using System.Collections.Generic;

namespace RaCtrlBox.DataModel
{
    /// <summary>
    ///用于映射 protocal中的枚举到实际配置文件中的内容
    /// </summary>
    public class DeviceKeys
    {
        public const string MOTOR = "motor";
        public const string MOTOR_C610 = "motorC610";
        public const string MOTOR_GM6020 = "motorGM6020";
        public const string UWB = "uwb";
        public const string UWB_REF = "uwb_ref";
        public const string MAINBOARD = "mainboard";
        public const string STRIKE = "strike";
        public const string BLOODBAR = "bloodbar";
        public const string SPEEDDETECT = "speedDetect";
        public const string RFID = "RFID";
        public const string CAMERA = "camera";
        public const string VIDEOTRANSFER = "videotransfer";
        public const string WIRELESS = "wireless";
        public const string ROBOTCONTROL = "robotcontrol";
             public const string BLOODPOOL = "bloodpool";
        public const string TRAP = "trap";
        public const string AIRCRAFTTRIGGER = "aircrafttrigger";
        public const string PC = "pc";
        public const string EMARKER = "emarker"; //电子标签
        /// <summary>
        /// Upgrade payload block size, defined from FIRMWAR_BLOCK_SIZE so that both values stay
        /// equal.
        /// </summary>
        public const int PackagePayloadLenth = ProtocolMicroDef.FIRMWAR_BLOCK_SIZE; //升级数据包大小

        //当输入type，id 输出 deviceKey
        //例如 输入 9，id=0  --> "motor"
        public static String GetKeyTypeName(byte type, byte id)
        {
            // Unknown types and unknown motor subtypes log an error and return this initial empty
            // string instead of throwing, so callers must check the result.
            String result = "";
            if (type == (byte)Protocal_MoudleType_e.MOUDLE_TYPE_UWB)
            {
                // For UWB, a zero subtype field selects the reference key, and any other value
                // selects the plain UWB key.
                if (Utility.BitFormOneByte(id, 5, 3) == 0)
                    result = UWB_REF;
                else
                    result = UWB;
            }
            else if(type ==(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MOTOR)
            {
                // The subtype is compared against Protocol_MoudleType_e values, not against the
                // module type enum used in the outer test.
                byte subType = Utility.BitFormOneByte(id, 5, 3);

                if (subType == (byte)Protocol_MoudleType_e.MOTOR)
                    result = MOTOR;
                else if (subType == (byte)Protocol_MoudleType_e.MOTOR_C610)
                {
                    result = MOTOR_C610;
                }
                else if (subType == (byte)Protocol_MoudleType_e.MOTOR_GM6020)
                {
                    result = MOTOR_GM6020;
                }

                else
                    Shell.WriteLine(Shell.ERROR, "设备主键获取失败!Type = {0}, subType = {1}", type, subType);

            }
            else if(Dic_DeviceTypeToString.ContainsKey(type))
            {
                result = Dic_DeviceTypeToString[type];
            }
            else
            {
                Shell.WriteLine(Shell.ERROR, "类型主键 {0}未知", type);
            }
            return result;
        }

        /// <summary>
        /// The motor and UWB entries are never reached through GetKeyTypeName, which handles those
        /// types before this lookup. A duplicate key in this initialiser would throw when the class
        /// is first used.
        /// </summary>
        public static Dictionary<byte, string> Dic_DeviceTypeToString = new Dictionary<byte, string>()
        {
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MAINBOARD,MAINBOARD},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_STRIKE,STRIKE},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_SPEEDDETECT,SPEEDDETECT},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_RFID,RFID},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_BLOODBAR,BLOODBAR},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_CAMERA,CAMERA},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_VIDEOTRANSFER,VIDEOTRANSFER},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_WIRELESS,WIRELESS},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MOTOR,MOTOR},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_ROBOTCONTROL,ROBOTCONTROL},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_BLOODPOOL,BLOODPOOL},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_TRAP,TRAP},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_AirCraftTrigger,AIRCRAFTTRIGGER},
            {(byte)Protocal_MoudleType_e.MOUDLE_TYPE_UWB,UWB},
             {(byte)Protocal_MoudleType_e.MODULE_TYPE_PC,PC},
            {(byte)Protocal_MoudleType_e.MODULE_TYPE_EMARKER,EMARKER}
        };

        /// <summary>
        /// The three motor keys all map to the motor type, and both UWB keys map to the UWB type.
        /// The returned byte alone therefore cannot say which subtype key it came from.
        /// </summary>
        public static Dictionary<String, byte> Dic_DeviceKeyToType = new Dictionary<String, byte>()
        {
            {MAINBOARD,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MAINBOARD},
            {STRIKE,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_STRIKE},
            {SPEEDDETECT,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_SPEEDDETECT},
            {RFID,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_RFID},
            {BLOODBAR,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_BLOODBAR},
            {CAMERA,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_CAMERA},
            {VIDEOTRANSFER,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_VIDEOTRANSFER},
            {WIRELESS,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_WIRELESS},
            {MOTOR,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MOTOR},
             {MOTOR_C610,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MOTOR},
             {MOTOR_GM6020,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_MOTOR},
             {ROBOTCONTROL,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_ROBOTCONTROL},
            {BLOODPOOL,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_BLOODPOOL},
            {TRAP,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_TRAP},
            {AIRCRAFTTRIGGER,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_AirCraftTrigger},
            {UWB,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_UWB},
            {UWB_REF,(byte)Protocal_MoudleType_e.MOUDLE_TYPE_UWB},
            {PC,(byte)Protocal_MoudleType_e.MODULE_TYPE_PC},
            {EMARKER,(byte)Protocal_MoudleType_e.MODULE_TYPE_EMARKER}
            
        };
         
}
}
