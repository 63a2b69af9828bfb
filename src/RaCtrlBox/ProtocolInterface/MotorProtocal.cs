/*
 * Packed payload layouts for the motor parameter check and set commands, plus the RFID command
 * ids. In each struct, the last byte also carries a 4-bit field starting at bit 4, read and
 * written through SpeedCrcFeedback with Utility.GetBit8 and SetBit8. That byte therefore holds two
 * values, and writes to the property touch only those 4 bits.
 */
using System;
using System.Runtime.InteropServices;

namespace RaCtrlBox.ProtocolInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_parameter_check_ack_t
    {
        //参数
        public byte dt_id;              //电子拨码值
        /// <summary>
        /// Three single bytes are followed by six UInt16 fields at offsets 3 to 14 with no padding,
        /// and recode is byte 15 of 16.
        /// </summary>
        public byte dt_code;            //电机器械零点编码值
        public byte dt_pwm_model;       //等于0为常规模式，等于1为8192模式
        public UInt16 dt_middle_pos;    //机械中位编码值
        public UInt16 dt_poscrc_P;      //位置环的P参数
        public UInt16 dt_poscrc_I;      //位置环的I参数
        public UInt16 dt_rotcrc_P;      //速度环的P参数
        public UInt16 dt_rotcrc_I;      //速度环的I参数
        public UInt16 dt_maxrevolution; //当前速度设定最大值
        //最后一字节为回显值
        public byte recode;
       
        /// <summary>
        /// The setter modifies recode through a ref to this instance's own field. Used on a struct
        /// copy, for example one returned by another property, the change reaches only that copy.
        /// </summary>
        public byte SpeedCrcFeedback
        {
            get { return  Utility.GetBit8(recode,4, 4); }
            set{
                byte beginbit = 4;
                byte length = 4;

                Utility.SetBit8(ref recode,value, beginbit, length);
            }
        }
      
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct motor_gm6020_basicparam_set_request_t
    {
        /// <summary>
        /// Same 16-byte size as the check ack, with the second byte holding the default-operation
        /// flag instead of dt_code.
        /// </summary>
        public byte dt_id;              //电子拨码值
        public byte dt_default_operation;       //0,不需要默认值;1,恢复调试前的默认值
        public byte dt_pwm_model;       //等于0为常规模式，等于1为8192模式
        public UInt16 dt_middle_pos;    //机械中位编码值
        public UInt16 dt_poscrc_P;      //位置环的P参数
        public UInt16 dt_poscrc_I;      //位置环的I参数
        public UInt16 dt_rotcrc_P;      //速度环的P参数
        public UInt16 dt_rotcrc_I;      //速度环的I参数
        public UInt16 dt_rot_usermaxspeed;   //保存到EEPROM的转速环的速度最大值
        //最后一字节为回显值
        public byte setpara;

        /// <summary>
        /// The setter and getter use the same 4-bit field at bit 4 of setpara as the check ack uses
        /// in recode.
        /// </summary>
        public byte SpeedCrcFeedback
        {
            set { 
                byte beginbit = 4;
                byte length = 4;

                Utility.SetBit8(ref setpara, value, beginbit, length);
            }
            get { return Utility.GetBit8( setpara, 4, 4); }
        }
        
    }
    

    //************RFID

    public class RFID_Protocal_Command
    {
        /// <summary>
        /// These ids belong to the 0x16xx block and are kept separate from the ProtocolCommand
        /// constants.
        /// </summary>
        public const int CMD_RFID_REQ   = 0x1606;    // 动作检测模块状态请求
        public const int CMD_RFID_WRITE = 0x1605;    //写卡
        public const int CMD_RFID_READ  = 0x1604;     //读卡

      

    }
}
