/*
 * Numeric command ids and shared protocol constants. The ids group by high byte: 0x00xx for device
 * query and firmware upgrade, 0x19xx and 0x29xx for the two motor command sets, and 0x17xx for
 * UWB. They are int constants compared against the header's cmd_Id. ProtocolMicroDef holds the
 * upgrade verification types and the 256-byte firmware block size that
 * DeviceKeys.PackagePayloadLenth reuses.
 */
namespace RaCtrlBox.ProtocolInterface
{
    //点分类命令ID
    public class ProtocolCommand
    {
        public const int CMD_ID_QUERY_DEVICE_INFO = 0x0080; //查询设备类型
        public const int CMD_ID_UPGRADE_START = 0x0081;    //固件发送请求
        public const int CMD_ID_UPGRADE_DATA = 0x0082;    //固件发送数据
        public const int CMD_ID_UPGRADE_END = 0x0083;    //固件发送结束

        //电机模块通信协议命令码
        public const int CMD_ID_MOTOR_DATA_EXCHANGE = 0x1900;    // 电机模块数据交互（先指针对 C620)

        //C620
        public const int CMD_ID_MOTOR_BASIC_CHECK = 0x1901;    //电机模块基本参数查询
        public const int CMD_ID_MOTOR_BASIC_SET = 0x1902;    //电机模块基本参数配置
        public const int CMD_ID_MOTOR_ADVANCE_CHECK = 0x1903;    //电机模块特殊参数查询
        public const int CMD_ID_MOTOR_ADVANCE_SET = 0x1904;    //电机模块特殊参数配置

        //GM6020
        public const int CMD_ID_MOTOR_GM6020_DATA_EXCHANGE = 0x2900;    // 电机模块数据交互（GM6020）

        /// <summary>
        /// The 0x29xx ids mirror the 0x19xx numbering for data exchange, basic check and basic set,
        /// and GM6020ProtoAnalysis dispatches on them. Current-loop check and set use 0x05 and
        /// 0x06.
        /// </summary>
        public const int CMD_ID_MOTOR_GM6020_BASIC_CHECK = 0x2901;    //电机模块基本参数查询
        public const int CMD_ID_MOTOR_GM6020_BASIC_SET = 0x2902;    //电机模块基本参数配置

        public const int CMD_ID_MOTOR_GM6020_CL_CHECK = 0x2905;    //电机电流环环参数查询
        public const int CMD_ID_MOTOR_GM6020_CL_SET = 0x2906;    //电机电流环环参数配置


        //UWB模块命令码 M-UWB
        public const int CMD_UWB_GET_POS_YAW = 0x1701;    // 获取UWB位置、角度
        public const int CMD_UWB_IMU_CALIB = 0x1702;    // IMU标定（参考标签）
        public const int CMD_UWB_SET_ANCH_POS = 0x1703;    // 设置基站坐标
        public const int CMD_UWB_GET_ANCH_POS = 0x1704;    // 读取基站坐标
        public const int CMD_UWB_SET_WORK_MODE = 0x1705;    // 设置查询工作模式

    }


    //点分类协议实现通用定义
    public class ProtocolMicroDef
    {
        //校验类型(升级方式)
        public const int VERIFY_TYPE_MD5 = 0x00000001; //MD5
        /// <summary>
        /// Zero selects no verification, and 0x00000001 selects MD5.
        /// </summary>
        public const int VERIFY_TYPE_NONE = 0; //不校验

        //固件升级包块大小
        public const int FIRMWAR_BLOCK_SIZE = 256;
    }

  
    /// <summary>
    /// Being a class lets SendPackage take null for its robot argument, which keeps the default
    /// robot header fields.
    /// </summary>
    public class CRobot_property_t
    {
        public byte type;
        public byte id;
    }

    public class Cmodule_property
    {
        public byte type;
        public byte id;
        /// <summary>
        /// Stores the given type and id unchanged, as a reference-type counterpart of the module
        /// header field.
        /// </summary>
        public Cmodule_property(byte _type, byte _id)
        {
            type = _type;
            id = _id;
        }

    }



 

}
