using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RaCtrlBox.ProtocolInterface;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    /// <summary>ESC check, parameters and data exchange through DeviceManager, the serial service and the V3 stand-in.</summary>
    [Collection("program")]
    public class MotorTests
    {
        static DataManager Data { get { return DataManager.Instance; } }
        static DeviceManager Dev { get { return DeviceManager.Instance; } }

        /// <summary>Runs the set request and returns the MotorBaseSetAckEvent of that kind.</summary>
        static byte AwaitAck(string type, Action request)
        {
            var acks = new List<MotorBaseSetAckEvent>();
            Action<MotorBaseSetAckEvent> onAck = e => acks.Add(e);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.MotorBaseSetAck, onAck);
            try
            {
                request();
                Assert.True(ProgramFixture.WaitFor(() => acks.Any(a => a.AckType == type)), type + " ack missing");
                return acks.First(a => a.AckType == type).Ack;
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.MotorBaseSetAck, onAck);
            }
        }

        [Theory]
        [InlineData("motor", 0, "COM204")]
        [InlineData("motorC610", 1, "COM205")]
        [InlineData("motorGM6020", 2, "COM206")]
        public void CheckFillsVersionsAndCpuId(string key, int subType, string com)
        {
            var esc = new V3Module(com, 9, (byte)((subType << 5) | 3)) { AppVersion = (uint)(0x01020300 + subType) };
            ProgramFixture.Plug(key);
            Data.App_version = 0;
            Data.DicDeviceIDs[key] = new byte[12]; //之前插过的同类设备
            Dev.CheckAllDeviceInfo(key);
            Assert.True(ProgramFixture.WaitFor(() => Data.App_version == esc.AppVersion));
            Assert.Equal(esc.LoaderVersion, Data.Loader_version);
            Assert.Equal(esc.CpuId, Data.Cpu_id);
            Assert.Equal(esc.CpuId, Data.DicDeviceIDs[key]);
            Assert.Equal(3, Data.ProductInfo.SubModuleID);
            ProgramFixture.Unplug(esc, key);
        }

        [Fact]
        public void C620ParametersRoundTripAndExchangeFollowsRequest()
        {
            var esc = new V3Module("COM207", 9, 1);
            ProgramFixture.Plug("motor");

            //基本参数：0x2F 为 C610SetPage 的 250HZ（频率位 2），方向等位亦回读
            Assert.Equal(0, AwaitAck("base", () => Dev.SetMotorBasicInfo(2, 0, 1, 120, 30, 8000, 0x2F, "motor")));
            ProgramFixture.Await(() => Data.BasicCheckTime, () => Dev.CheckMotorBasicInfo("motor"));
            Assert.Equal(new object[] { (byte)2, (byte)1, (ushort)120, (ushort)30, (ushort)8000, (byte)0x2F },
                new object[] { Data.bsDeviceCode, Data.bsPwm_model, Data.bsPwm_SpeedP, Data.bsPwm_SpeedI, Data.bsPwm_UserMaxSpeed, Data.bsBasicRecode });
            Assert.Equal(2, Utility.BitFormOneByte(Data.bsBasicRecode, 4, 4));

            //被拒绝的设置：错误码回到界面，参数不变
            esc.SetRecode = 2;
            Assert.Equal(2, AwaitAck("base", () => Dev.SetMotorBasicInfo(3, 0, 0, 1, 1, 1, 0, "motor")));
            Assert.Equal(2, AwaitAck("advance", () => Dev.SetMotorAdvanceInfo(3, 1, 1, 1, "motor")));
            esc.SetRecode = 0;
            ProgramFixture.Await(() => Data.BasicCheckTime, () => Dev.CheckMotorBasicInfo("motor"));
            Assert.Equal(120, Data.bsPwm_SpeedP);

            //高级参数
            Assert.Equal(0, AwaitAck("advance", () => Dev.SetMotorAdvanceInfo(3, 2400, 1500, 9000, "motor")));
            ProgramFixture.Await(() => Data.AdvanceCheckTime, () => Dev.CheckMotorAdvanceInfo("motor"));
            Assert.Equal(new[] { 3, 2400, 1500, 9000 }, new int[] { Data.adDeviceId, Data.adVlimit, Data.adElimit, Data.adSlimit });

            //恢复默认
            Assert.Equal(0, AwaitAck("base", () => Dev.SetMotorBasicInfo(0, 1, 0, 0, 0, 0, 0, "motor")));
            ProgramFixture.Await(() => Data.BasicCheckTime, () => Dev.CheckMotorBasicInfo("motor"));
            Assert.Equal(new[] { 1, 0, 0 }, new int[] { Data.bsDeviceCode, Data.bsPwm_SpeedP, Data.bsBasicRecode });

            //数据交互：速度模式、电流模式
            Data.edQuepoints.Clear();
            ProgramFixture.Await(() => Data.DataExchangeTime, () => Dev.DataExchange(2, 1, 600, "motor"));
            Assert.Equal(new[] { 2, 600, 300 }, new int[] { Data.edDeviceid, Data.edSpeed, Data.edEcurrent });
            ProgramFixture.Await(() => Data.DataExchangeTime, () => Dev.DataExchange(2, 0, -400, "motor"));
            Assert.Equal(new[] { -200, -400 }, new int[] { Data.edSpeed, Data.edEcurrent });
            Assert.Equal(new[] { 600, -200 }, Data.edQuepoints.ToArray());
            ProgramFixture.Unplug(esc, "motor");
        }

        [Fact]
        public void GM6020ParametersAndPeriodicExchange()
        {
            var esc = new V3Module("COM208", 9, (2 << 5) | 1);
            ProgramFixture.Plug("motorGM6020");
            GM6020Data gm = Data.m_GM6020Data;

            var basic = new motor_gm6020_basicparam_set_request_t { dt_id = 2, dt_pwm_model = 3, dt_middle_pos = 4000, dt_poscrc_P = 11, dt_poscrc_I = 12, dt_rotcrc_P = 13, dt_rotcrc_I = 14, dt_rot_usermaxspeed = 300, setpara = 0x15 };
            Assert.Equal(0, AwaitAck("base", () => Dev.SetGM6020MotorBasicInfo("motorGM6020", basic)));
            ProgramFixture.Await(() => gm.basicCheckTStamp, () => Dev.CheckGM6020BasicInfo("motorGM6020"));
            Assert.Equal(new[] { 2, 3, 4000, 11, 12, 13, 14, 300, 0x15, 1 }, new int[] { gm.basicParams.dt_id, gm.basicParams.dt_pwm_model, gm.basicParams.dt_middle_pos,
                gm.basicParams.dt_poscrc_P, gm.basicParams.dt_poscrc_I, gm.basicParams.dt_rotcrc_P, gm.basicParams.dt_rotcrc_I, gm.basicParams.dt_maxrevolution, gm.basicParams.recode, gm.basicParams.SpeedCrcFeedback });

            var cl = new motor_gm6020_cl_set_request_t { current_p = 700, current_i = 80, current_flag = 1 };
            Assert.Equal(0, AwaitAck("cl", () => Dev.SetGM602CurrentLoopInfo("motorGM6020", cl)));
            ProgramFixture.Await(() => gm.basicCheckTStamp, () => Dev.CheckGM6020CurrentLoopInfo("motorGM6020"));
            Assert.Equal(new[] { 700, 80, 1 }, new int[] { gm.clParams.current_p, gm.clParams.current_i, gm.clParams.current_flag });

            esc.SetRecode = 3;
            Assert.Equal(3, AwaitAck("base", () => Dev.SetGM6020MotorBasicInfo("motorGM6020", new motor_gm6020_basicparam_set_request_t())));
            Assert.Equal(3, AwaitAck("cl", () => Dev.SetGM602CurrentLoopInfo("motorGM6020", new motor_gm6020_cl_set_request_t())));
            esc.SetRecode = 0;

            //周期数据交互：速度模式下角度随转速前进；暂停后不再推送；下线时给定值清零
            int pushes = 0;
            var angles = new List<int>();
            Action<ExchangeDataPushEvent> onPush = e => { pushes++; angles.Add(gm.exchangeParams.dt_rotation); };
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ExchangeDataPush, onPush);
            try
            {
                Dev.GM6020DataExchange("motorGM6020", new motor_gm6020_data_exchage_request_t { dt_id = 2, control_model = 1, gas_sig = 100 });
                Assert.True(ProgramFixture.WaitFor(() => pushes >= 3));
                Assert.Equal(new[] { 2, 100 }, new int[] { gm.exchangeParams.dt_id, gm.exchangeParams.dt_rotspeed });
                Assert.Equal(new[] { 100, 200, 300 }, angles.Take(3));

                Dev.GM6020DataExchange("motorGM6020", new motor_gm6020_data_exchage_request_t { dt_id = 2, control_model = 2, gas_sig = 5000 });
                Assert.True(ProgramFixture.WaitFor(() => gm.exchangeParams.dt_rotation == 5000 && gm.exchangeParams.dt_rotspeed == 0));
                Dev.SetExchangeDataPause();
                ProgramFixture.WaitFor(() => false, 2 * DeviceManager.ExchangePeriod);
                int paused = pushes;
                ProgramFixture.WaitFor(() => false, 3 * DeviceManager.ExchangePeriod);
                Assert.Equal(paused, pushes);

                Dev.GM6020DataExchange("motorGM6020", new motor_gm6020_data_exchage_request_t { dt_id = 2, control_model = 0, gas_sig = 2000 });
                Assert.True(ProgramFixture.WaitFor(() => gm.exchangeParams.dt_ecurrent == 2000));
                Dev.SetExchangeDataOffline();
                Assert.True(ProgramFixture.WaitFor(() => gm.exchangeParams.dt_ecurrent == 0));
                ProgramFixture.WaitFor(() => false, 2 * DeviceManager.ExchangePeriod);
                int offline = pushes;
                ProgramFixture.WaitFor(() => false, 3 * DeviceManager.ExchangePeriod);
                Assert.Equal(offline, pushes);
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.ExchangeDataPush, onPush);
            }
            ProgramFixture.Unplug(esc, "motorGM6020");
        }
    }
}
