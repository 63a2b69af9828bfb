using System;
using System.IO;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    /// <summary>UWB positioning module through DeviceManager, the serial service and the V3 stand-in.</summary>
    [Collection("program")]
    public class UwbTests
    {
        static DataManager Data { get { return DataManager.Instance; } }
        static DeviceManager Dev { get { return DeviceManager.Instance; } }

        [Fact]
        public void AnchorsPositionCalibrationAndWorkMode()
        {
            var uwb = new V3Module("COM210", 14, (2 << 5) | 1);
            ProgramFixture.Plug("uwb");
            Assert.True(ProgramFixture.WaitFor(() => Data.UWBType == 2 && Data.UWBID == 1));

            //基站坐标：设置后读回；拒绝的设置与不存在的基站给出错误
            ProgramFixture.Await(() => Data.SetAnchAckTime, () => Dev.SetUWBAnchPos(3, 300, 400, 0));
            Assert.Equal(0, Data.SetAnchAck);
            ProgramFixture.Await(() => Data.anchTime, () => Dev.GetUWBAnchPos(3));
            Assert.Equal(new[] { 3, 300, 400, 0 }, new int[] { Data.anchId, Data.anchX, Data.anchY, Data.anchZ });
            uwb.SetRecode = 2;
            ProgramFixture.Await(() => Data.SetAnchAckTime, () => Dev.SetUWBAnchPos(3, 1, 1, 1));
            Assert.Equal(2, Data.SetAnchAck);
            uwb.SetRecode = 0;
            ProgramFixture.Await(() => Data.SetAnchAckTime, () => Dev.SetUWBAnchPos(9, 1, 1, 1));
            Assert.Equal((byte)locator_err_e.LOCATOR_ACK_ERR_ANCH_NORESP, Data.SetAnchAck);
            ProgramFixture.Await(() => Data.anchTime, () => Dev.GetUWBAnchPos(9));
            Assert.Equal(0xFF, Data.anchId);
            ProgramFixture.Await(() => Data.anchTime, () => Dev.GetUWBAnchPos(3));
            Assert.Equal(300, Data.anchX);

            //参数页打开时连续查询六个基站：每次分发只交一个回复，界面逐个读到
            var seen = new System.Collections.Generic.List<int>();
            DateTime stamp = Data.anchTime;
            for (int i = 0; i < 6; i++)
                Dev.GetUWBAnchPos((byte)i);
            System.Threading.Thread.Sleep(500);
            ProgramFixture.WaitFor(() => { if (Data.anchTime != stamp) { stamp = Data.anchTime; seen.Add(Data.anchId); } return seen.Count == 6; });
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, seen);

            //位置推送：距离由基站坐标算出；标定后偏航角清零；关闭后不再推送
            uwb.UwbX = 300;
            uwb.UwbY = 100;
            uwb.UwbYaw = 90;
            Dev.GetUWBPosYaW(1);
            Assert.True(ProgramFixture.WaitFor(() => Data.modInfoX == 300 && Data.modInfoYaw == 90));
            Assert.Equal(new short[] { 316, 316, 316, 300, 316, 316 }, Data.modInfoDist);
            Assert.Equal(100, Data.modInfoY);
            ProgramFixture.Await(() => Data.SetCalibAckTime, () => Dev.SetImuCalib());
            Assert.True(ProgramFixture.WaitFor(() => Data.SetCalibAck == (byte)locator_err_e.LOCATOR_ACK_CALIB_SUCCESS));
            Assert.True(ProgramFixture.WaitFor(() => Data.modInfoYaw == 0));
            Dev.GetUWBPosYaW(0);
            ProgramFixture.WaitFor(() => false, 1000);
            DateTime last = Data.modTime;
            ProgramFixture.WaitFor(() => false, 300);
            Assert.Equal(last, Data.modTime);

            //工作模式：改为 4 号基站；无效模式被拒
            ProgramFixture.Await(() => Data.SetWorkModeAckTime, () => Dev.SetUWBWorkMode(2, 4));
            Assert.Equal(0, Data.SetWorkModeAck);
            Assert.Equal(new[] { 3, 4 }, new int[] { Data.UWBType, Data.UWBID });
            ProgramFixture.Await(() => Data.SetWorkModeAckTime, () => Dev.SetUWBWorkMode(0, 4));
            Assert.Equal((byte)locator_err_e.LOCATOR_ACK_ERR_MODE, Data.SetWorkModeAck);
            ProgramFixture.Unplug(uwb, "uwb");
        }

        [Fact]
        public void MapSettingsSurviveSaveAndLoad()
        {
            var cfg = new LocalConfigEntity { Mappath = "maps/field.png", Realwidth = 2800, Realheight = 1500 };
            cfg.Save();
            var loaded = new LocalConfigEntity();
            loaded.Load();
            File.Delete(LocalConfigEntity.FileName);
            Assert.Equal(new object[] { "maps/field.png", 2800, 1500 }, new object[] { loaded.Mappath, loaded.Realwidth, loaded.Realheight });
        }
    }
}
