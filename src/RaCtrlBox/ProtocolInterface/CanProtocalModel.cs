/*
 * Packed, byte-aligned payload layouts for motor and UWB commands, which are converted to and from
 * frame bytes by struct marshalling. Pack = 1 removes padding, so each struct's size is the plain
 * sum of its fields and the field order is the byte order. The motor set requests add an operation
 * byte that the matching check acks lack, so a request and its ack cannot be marshalled as each
 * other.
 */
using System;
using System.Runtime.InteropServices;

namespace RaCtrlBox.ProtocolInterface
{
    //电机模块通信协议命令码
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_data_exchage_t
    {
        //永远发0+id值
        public UInt16 control_value;    //添加模式选择：bit0为1速度环，为0位置环
        /// <summary>
        /// With Pack = 1, this float starts at offset 2, directly after the 16-bit control_value,
        /// and the whole struct is 10 bytes.
        /// </summary>
        public float angular_rate;      //预期转速，单位（rad/s)
        public float angular_position;  //预期相对角度，单位(rad)，范围(0~2*pi)环绕
    };

    /// <summary>
    /// 电机数据交互返回
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_data_exchage_ack_t
    {
        /// <summary>
        /// The ack is 16 bytes in total: 2 + 4 + 4 + 2 + 2 + 1 + 1.
        /// </summary>
        public UInt16 control_value;        //返回期望控制值
        public float actual_angular_rate;   //实际转速
        public float actual_angularg_position;  //实际角度
        public UInt16 actual_velocity;      //实际速度
        public UInt16 actual_average_current;   //实转矩电流（电机转矩成正比）
        public byte actual_temperature;     //启动温度
        public byte recode;                 //不使用
    };

    //电机基本参数配置查询
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_basic_check_ack_t
    {
        //参数
        public byte dt_id;                  //电子拨码值从 1-255
        /// <summary>
        /// Layout: four single bytes, then UInt16 fields at offsets 4, 6 and 8, then four gain
        /// bytes at 10 to 13, dt_base_speed at 14 and recode at 16, for 17 bytes in all.
        /// </summary>
        public byte dt_operation_mode;      //运行模式 0：正常(默认值)。 1:调试
        public byte dt_counter_cc;          //计数轮询latch值【预留功能】
        public byte dt_counter_sensor;      //复位计数器【预留功能】
        public UInt16 dt_max_angle;         //编码器角度最大值
        public UInt16 dt_middle_angle_gear; //编码器中间角度（减速轴）
        public UInt16 dt_middle_angle_load; //编码器中间角度（负载轴）
        public byte dt_position_kp;         //位置环kp【预留功能】
        public byte dt_position_ki;         //位置环ki【预留功能】
        public byte dt_speed_kp;            //速度环kp【预留功能】
        public byte dt_speed_ki;            //速度环ki【预留功能】
        public UInt16 dt_base_speed;        //目标转速基数
        //最后一字节为回显值
        public byte recode;
    }

    //电机基本参数配置设置
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_basic_set_request_t
    {
        //参数
        public byte dt_id;                  //电子拨码值从 1-255
        /// <summary>
        /// This extra byte shifts every later field by one compared with the check ack, which makes
        /// the request 18 bytes.
        /// </summary>
        public byte dt_default_operation;   //默认操作字 0：保持 1：恢复出场值
        public byte dt_operation_mode;      //运行模式 0：正常(默认值)。 1:调试
        public byte dt_counter_cc;          //计数轮询latch值【预留功能】
        public byte dt_counter_sensor;      //复位计数器【预留功能】
        public UInt16 dt_max_angle;         //编码器角度最大值
        public UInt16 dt_middle_angle_gear; //编码器中间角度（减速轴）
        public UInt16 dt_middle_angle_load; //编码器中间角度（负载轴）
        public byte dt_position_kp;         //位置环kp【预留功能】
        public byte dt_position_ki;         //位置环ki【预留功能】
        public byte dt_speed_kp;            //速度环kp【预留功能】
        public byte dt_speed_ki;            //速度环ki【预留功能】
        public UInt16 dt_base_speed;        //目标转速基数
        //最后一字节为回显值
        public byte recode;
    }


    //电机特殊参数配置查询
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_advanced_check_ack_t
    {
        //参数
        public UInt16 dt_angle_weight;      //角度权值
        /// <summary>
        /// The floats start at offset 2 and are unaligned. dt_drag_limit_current sits at 10, the
        /// time at 11 and recode at 13, for 14 bytes in all.
        /// </summary>
        public float dt_angle_limit_begin;  //起始角度限位
        public float dt_angle_limit_end;    //终止角度限位
        public byte dt_drag_limit_current;  //20 ~155 堵转保护值
        public UInt16 dt_drag_limit_time;   //堵转保护时间
        //最后一字节为回显值
        public byte recode;
    }

    //电机特殊参数设置
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_advanced_set_request_t
    {
        //参数
        public UInt16 dt_angle_weight;      //角度权值（0为使用当前权值）
        /// <summary>
        /// Same 14-byte field layout as the advanced check ack.
        /// </summary>
        public float dt_angle_limit_begin;  //起始角度限位（-1.0为不设限位）
        public float dt_angle_limit_end;    //终止角度限位（-1.0为不设限位）
        public byte dt_drag_limit_current;     //堵转保护值 （20-155）
        public UInt16 dt_drag_limit_time;   //堵转保护时间
        //最后一字节为回显值
        public byte recode;
    }






   // UWB模块通信命令协议/

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_get_pos_yaw_ack_t
    {
        /// <summary>
        /// 13 bytes in all: three floats followed by recode at offset 12.
        /// </summary>
        public float pos_x;       // X坐标
        public float pos_y;       // Y坐标
        public float yaw;         // yaw偏航角
        public byte recode;       // 0 为查询成功，他均为返回错误码
    }

    /// <summary>
    /// This struct and the other one-field structs that follow marshal to exactly one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_imu_calib_t
    {
        public byte is_calib;         // 表示是否进行IMU标定，为0时表示进行。并且相应偏航角置零；反之，则忽略指令
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_imu_calib_ack_t
    {
        public byte recode;         // 0 为查询成功，他均为返回错误码
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_set_anch_buff_t
    {
        /// <summary>
        /// Example: anch_buff 0x05 sets bits 0 and 2, which enables stations 1 and 3 under the bit
        /// mapping described here.
        /// </summary>
        public byte anch_buff;      // 基站状态设置，bit0~bit3对应基站1~基站4是否供服务（1：供服务）；其他 bit 保留
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_set_anch_buff_ack_t
    {
        public byte recode;         // 0 为查询成功，他均为返回错误码
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_get_anch_buff_ack_t
    {
        /// <summary>
        /// Two bytes: the station bitmap, read back in the same bit layout used by
        /// uwb_set_anch_buff_t, followed by recode.
        /// </summary>
        public byte anch_buff;      // 基站状态设置，bit0~bit3对应基站1~基站4是否供服务（1：供服务）；其他 bit 保留
        public byte recode;         // 0 为查询成功，否则均为返回错误码
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct uwb_set_work_mode_ack_t
    {
        public byte recode;         // 0 为查询成功，他均为返回错误码
    }

  
   


}
