// Stand-in for the motor ESCs (module type 9): C620 / C610 (subtype 0 / 1, commands 0x1900-0x1904) and
// GM6020 (subtype 2, commands 0x2900-0x2906). A set is kept when SetRecode is 0 and answered with SetRecode;
// a check returns what was kept; a data exchange answers from the request (speed, current, angle follow it).
using System;
using PelsaNo.DataStruct;
using RaCtrlBox.ProtocolInterface;

namespace RaltaNia.Devices
{
    public partial class V3Module
    {
        public motor_basicparam_set_request_t MotorBasic = new motor_basicparam_set_request_t { dt_id = 1 };
        public motor_crypticparam_set_request_t MotorAdvance = new motor_crypticparam_set_request_t { dt_id = 1 };
        public motor_gm6020_basicparam_set_request_t GM6020Basic = new motor_gm6020_basicparam_set_request_t { dt_id = 1 };
        public motor_gm6020_cl_set_request_t GM6020Cl;
        /// <summary>电机状态：电流、转速、角度（GM6020 编码值 0-8191）</summary>
        public short MotorCurrent, MotorSpeed, MotorAngle;
        public ushort MotorVoltage = 2400;
        public byte MotorTemperature = 30;

        static T Req<T>(byte[] p) { return (T)Utility.BytesToStruct(p, 0, typeof(T)); }

        /// <summary>设置类命令：SetRecode 为0时保存，应答 SetRecode</summary>
        byte[] Keep(Action keep)
        {
            if (SetRecode == 0)
                keep();
            return new byte[] { SetRecode };
        }

        /// <summary>按控制模式跟随给定值：0 电流，1 转速，2 角度</summary>
        void Follow(byte model, short value)
        {
            if (model == 0)
            {
                MotorCurrent = value;
                MotorSpeed = (short)(value / 2);
            }
            else if (model == 1)
            {
                MotorSpeed = value;
                MotorCurrent = (short)(value / 2);
            }
            else
            {
                MotorSpeed = 0;
                MotorCurrent = 0;
                MotorAngle = value;
            }
            MotorAngle = (short)(((MotorAngle + MotorSpeed) % 8192 + 8192) % 8192);
        }

        partial void RegisterMotor()
        {
            if (Type != 9)
                return;
            if ((Id >> 5) == (byte)Protocol_MoudleType_e.MOTOR_GM6020)
                RegisterGM6020();
            else
                RegisterC620();
        }

        void RegisterC620()
        {
            var defaults = MotorBasic;
            Handlers[ProtocolCommand.CMD_ID_MOTOR_BASIC_SET] = (h, p) =>
            {
                var req = Req<motor_basicparam_set_request_t>(p);
                return Keep(() => MotorBasic = req.dt_rerurndefault == 1 ? defaults : req);
            };
            Handlers[ProtocolCommand.CMD_ID_MOTOR_BASIC_CHECK] = (h, p) => Utility.StrcutToBytes(new motor_parameter_check_ack_t
            {
                dt_id = MotorBasic.dt_id,
                dt_code = (byte)(MotorBasic.setpara & 1),
                dt_pwm_model = MotorBasic.dt_pwm_model,
                dt_pwm_speedp = MotorBasic.dt_pwm_speedp,
                dt_pwm_speedi = MotorBasic.dt_pwm_speedi,
                dt_pwm_usermaxspeed = MotorBasic.dt_pwm_usermaxspeed,
                recode = MotorBasic.setpara,
            });
            Handlers[ProtocolCommand.CMD_ID_MOTOR_ADVANCE_SET] = (h, p) =>
            {
                var req = Req<motor_crypticparam_set_request_t>(p);
                return Keep(() => MotorAdvance = req);
            };
            Handlers[ProtocolCommand.CMD_ID_MOTOR_ADVANCE_CHECK] = (h, p) => Utility.StrcutToBytes(new motor_crypticparam_check_ack_t
            {
                dt_id = MotorAdvance.dt_id,
                dt_outvoltage_limit = MotorAdvance.dt_outvoltage_limit,
                dt_outecurrent_limit = MotorAdvance.dt_outecurrent_limit,
                dt_outrotate_limit = MotorAdvance.dt_outrotate_limit,
            });
            Handlers[ProtocolCommand.CMD_ID_MOTOR_DATA_EXCHANGE] = (h, p) =>
            {
                var req = Req<motor_data_exchage_request_t>(p);
                Follow(req.control_model, req.model_value);
                return Utility.StrcutToBytes(new PelsaNo.DataStruct.motor_data_exchage_ack_t
                {
                    dt_id = req.dt_id,
                    dt_valtage = MotorVoltage,
                    dt_ecurrent = MotorCurrent,
                    dt_rotationalspeed = MotorSpeed,
                    dt_dttemperature = MotorTemperature,
                    dt_motortemperature = MotorTemperature,
                });
            };
        }

        void RegisterGM6020()
        {
            var defaults = GM6020Basic;
            Handlers[ProtocolCommand.CMD_ID_MOTOR_GM6020_BASIC_SET] = (h, p) =>
            {
                var req = Req<motor_gm6020_basicparam_set_request_t>(p);
                return Keep(() => GM6020Basic = req.dt_default_operation == 1 ? defaults : req);
            };
            Handlers[ProtocolCommand.CMD_ID_MOTOR_GM6020_BASIC_CHECK] = (h, p) => Utility.StrcutToBytes(new motor_gm6020_parameter_check_ack_t
            {
                dt_id = GM6020Basic.dt_id,
                dt_code = (byte)(GM6020Basic.setpara & 1),
                dt_pwm_model = GM6020Basic.dt_pwm_model,
                dt_middle_pos = GM6020Basic.dt_middle_pos,
                dt_poscrc_P = GM6020Basic.dt_poscrc_P,
                dt_poscrc_I = GM6020Basic.dt_poscrc_I,
                dt_rotcrc_P = GM6020Basic.dt_rotcrc_P,
                dt_rotcrc_I = GM6020Basic.dt_rotcrc_I,
                dt_maxrevolution = GM6020Basic.dt_rot_usermaxspeed,
                recode = GM6020Basic.setpara,
            });
            Handlers[ProtocolCommand.CMD_ID_MOTOR_GM6020_CL_SET] = (h, p) =>
            {
                var req = Req<motor_gm6020_cl_set_request_t>(p);
                return Keep(() => GM6020Cl = req);
            };
            Handlers[ProtocolCommand.CMD_ID_MOTOR_GM6020_CL_CHECK] = (h, p) => Utility.StrcutToBytes(new motor_gm6020_cl_check_ack_t
            {
                current_p = GM6020Cl.current_p,
                current_i = GM6020Cl.current_i,
                current_flag = GM6020Cl.current_flag,
            });
            Handlers[ProtocolCommand.CMD_ID_MOTOR_GM6020_DATA_EXCHANGE] = (h, p) =>
            {
                var req = Req<motor_gm6020_data_exchage_request_t>(p);
                Follow(req.control_model, req.gas_sig);
                return Utility.StrcutToBytes(new motor_gm6020_data_exchage_ack_t
                {
                    dt_id = req.dt_id,
                    dt_valtage = MotorVoltage,
                    dt_ecurrent = MotorCurrent,
                    dt_rotation = MotorAngle,
                    dt_rotspeed = MotorSpeed,
                    dt_motortemperature = MotorTemperature,
                });
            };
        }
    }
}
