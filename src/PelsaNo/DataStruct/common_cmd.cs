/*
 * Wire layouts and enums for module positioning and for GM6020 and 3508 motor-controller
 * exchanges. All structs use a sequential Pack=1 layout, so a marshaled size is the plain sum of
 * its field sizes, and field order is the byte order on the wire. Requests and their acks are
 * separate structs. Several set requests share a layout with their check acks, so read-back values
 * can be compared field by field.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaNo.DataStruct
{
    /// <summary>模组类型</summary>
    public enum module_subtype_t
    {
        /// <summary>
        /// The real subtypes are 0 to 3, and SUBTYPE_MAX (4) is one past the last of them;
        /// SUBTYPE_ALL (0x07) lies outside that range, so a check of value &lt; SUBTYPE_MAX would
        /// reject it.
        /// </summary>
        SUBTYPE_GAME_TAG = 0x00,
        SUBTYPE_GAME_ANCHOR = 0x01,
        SUBTYPE_PRODUCT_TAG = 0x02,
        SUBTYPE_PRODUCT_ANCHOR = 0x03,
        SUBTYPE_MAX = 0x04,
        SUBTYPE_ALL = 0x07,
    }

    /// <summary>错误信息掩码</summary>
    public enum err_mask
    {
        /// <summary>
        /// Each value is a single bit, so several can be combined and tested with a bitwise AND;
        /// for example, 0x05 means ERR_RANGING_FAIL plus ERR_COMPASS_CALIB.
        /// </summary>
        ERR_RANGING_FAIL = 0x01,
        ERR_RANGING_RISK = 0x02,
        ERR_COMPASS_CALIB = 0x04,
        ERR_SELFCHECK_FAIL = 0x08,
    }

    /// <summary>模组定位错误类型</summary>
    public enum locator_err_e
    {
        /// <summary>
        /// Members without values count up from 0 to 5; LOCATOR_ERR_COMMON is pinned at 0xFFFF, the
        /// largest UInt16, apart from that sequence.
        /// </summary>
        LOCATOR_ACK_RECEIVED,
        LOCATOR_ACK_CALIB_FAIL,
        LOCATOR_ACK_CALIB_TIMEOUT,
        LOCATOR_ACK_CALIB_SUCCESS,
        LOCATOR_ACK_ERR_MODE,
        LOCATOR_ACK_ERR_ANCH_NORESP,
        LOCATOR_ERR_COMMON = 0xFFFF,
    }

    /// <summary>模块属性信息</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct module_property_t
    {
        public byte type;//模块大类型
        public byte id;//模块ID
    }

    /// <summary>机器人属性信息</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct robot_property_t
    {
        public byte type;
        public byte id;
    }

    /// <summary>模组信息</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct module_info_t
    {
        /// <summary>
        /// Marshals to 22 bytes: x, y and yaw take 6, the six Int16 distances take 12, and err_mask
        /// and reserved take 2 each.
        /// </summary>
        public   Int16   x;
        public   Int16   y;
        public   UInt16   yaw;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Int16[] distance;
        /// <summary>
        /// Holds err_mask flag bits as a signed 16-bit value; cast it to the err_mask enum before
        /// testing flags.
        /// </summary>
        public   Int16   err_mask;
        public   Int16   reserved;            //保留字节     
    }
    /// <summary>模组信息请求</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct module_info_req_t
    {
        public byte bend;
    }

    /// <summary>设置工作模式请求</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct set_work_model_t
    {
        public byte mode;
        public byte id;
    }

    /// <summary>定位标签现实区域、坐标</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct get_anch_pos_t
    {
        /// <summary>
        /// Packing puts x at offset 1, right after the one-byte anch_id, giving 7 bytes; default
        /// alignment would move x to offset 2 and make the struct 8 bytes.
        /// </summary>
        public byte anch_id;       //基站ID
        public Int16 x;             //基站X坐标
        public Int16 y;             //基站Y坐标
        public Int16 z;             //基站Z坐标
    } 

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct set_anch_pos_t
    {
        /// <summary>
        /// Same 7-byte layout as get_anch_pos_t, so one can be converted to the other field by
        /// field.
        /// </summary>
        public byte anch_id;       //基站ID
        public Int16 x;             //基站X坐标
        public Int16 y;             //基站Y坐标
        public Int16 z;             //基站Z坐标
    }

    /// <summary>
    /// gm6020 数据交互请求
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_data_exchage_request_t
    {
        /// <summary>
        /// Marshals to 4 bytes: ID, control mode, then a signed 16-bit value.
        /// </summary>
        public byte dt_id;//电调ID
        public byte control_model;
        public Int16 gas_sig;//电流值
    }

    /// <summary>
    /// gm6020 数据交互返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_data_exchage_ack_t
    {
        public byte dt_id;//电调ID
        /// <summary>
        /// The ack is 11 bytes; the signed current, angle and speed fields can be negative.
        /// </summary>
        public UInt16 dt_valtage;//总线电压
        public Int16 dt_ecurrent;//总线电流
        public Int16 dt_rotation;//转角
        public Int16 dt_rotspeed;//转速
        public byte dt_motortemperature;//电机温度
        public byte recode;//执行结果0:成功 2:失败
    }

    /// <summary>
    /// gm6020 基本参数请求返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_basicparam_set_ack_t
    {
        public byte recode;//执行结果0:成功 2:失败
    }

    /// <summary>
    /// gm6020 电流环参数请求数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_cl_set_request_t
    {
        /// <summary>
        /// Five bytes; motor_gm6020_cl_check_ack_t has the same layout, so a written P/I/flag set
        /// can be checked against the read-back.
        /// </summary>
        public UInt16 current_p;//P增益
        public UInt16 current_i;//I值
        public byte current_flag;//控制字段
    }

    /// <summary>
    /// gm6020 电流换参数请求返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_cl_set_ack_t
    {
        public byte recode;//执行结果0:成功 2:失败
    }

    /// <summary>
    /// gm6020 电流环参数检查返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_cl_check_ack_t
    {
        public UInt16 current_p;//P增益
        public UInt16 current_i;//I值
        public byte current_flag;//控制字段
    }

    /// <summary>
    /// 3508 数据交互请求
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_data_exchage_request_t
    {
        /// <summary>
        /// Same 4-byte layout as the GM6020 request; only the third field is named model_value.
        /// </summary>
        public byte dt_id;//电调ID
        public byte control_model;
        public Int16 model_value;//电流值
    }

    /// <summary>
    /// 3508 数据交互返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_data_exchage_ack_t
    {
        /// <summary>
        /// Ten bytes, one less than the GM6020 ack, with an ESC temperature byte in place of a
        /// rotation angle.
        /// </summary>
        public byte dt_id;//电调ID 
        public UInt16 dt_valtage;//总线电压
        public Int16 dt_ecurrent;//总线电流
        public Int16 dt_rotationalspeed;//电机转速
        public byte dt_dttemperature;//电调温度
        public byte dt_motortemperature;//电机温度
        public byte recode;//执行结果0:成功 2:失败
    }

    /// <summary>
    /// 3508 参数参数请求数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_basicparam_set_request_t
    {
        /// <summary>
        /// Ten bytes: three byte fields, three UInt16 PWM values, then the setpara byte.
        /// </summary>
        public byte dt_id;//电调ID
        public byte dt_rerurndefault;//恢复出厂设置
        public byte dt_pwm_model;//PWM模式
        public UInt16 dt_pwm_speedp;//P值
        public UInt16 dt_pwm_speedi;//I值
        public UInt16 dt_pwm_usermaxspeed;//用户最大转速
        public byte setpara;//设置参数 1表示设置该字段参数 0不设置
    }

    /// <summary>
    /// 3508 参数参数请求返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_basicparam_set_ack_t
    {
        public byte recode;//执行结果0:成功 2:失败
    }

    /// <summary>
    /// 3508 参数参数检查返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_parameter_check_ack_t
    {
        public byte dt_id;//电调ID
        public byte dt_code;//编码器方向 0:正向 1:负向
        public byte dt_pwm_model;//PWM模式
        public UInt16 dt_pwm_speedp;//P值
        public UInt16 dt_pwm_speedi;//I值
        public UInt16 dt_pwm_usermaxspeed;//用户最大转速
        public byte recode;//执行结果 0:成功 1:失败
    }

    /// <summary>
    /// 3508 电管安全参数请求数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_crypticparam_set_request_t
    {
        /// <summary>
        /// Seven bytes; motor_crypticparam_check_ack_t repeats this layout, so set limits can be
        /// compared with read-back limits.
        /// </summary>
        public byte dt_id;
        public UInt16 dt_outvoltage_limit;//输出电压
        public UInt16 dt_outecurrent_limit;//输出电流
        public UInt16 dt_outrotate_limit;//输出转速
    }

    /// <summary>
    /// 3508 电管安全参数请求返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_crypticparam_set_ack_t
    {
        public byte recode;//执行结果0:成功 2:失败
    }

    /// <summary>
    /// 3508 电管安全参数检查返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_crypticparam_check_ack_t
    {
        public byte dt_id;
        public UInt16 dt_outvoltage_limit;//输出电压
        public UInt16 dt_outecurrent_limit;//输出电流
        public UInt16 dt_outrotate_limit;//输出转速
    }
}
