using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MotorUtility;
using RaCtrlBox.DataModel;
using RaCtrlBox.ProtocolInterface;
using RaltaNia.Devices;
using RaltaNia.Server;
using Xunit;

namespace RaltaNia.Tests
{
    /// <summary>Referee system: modules behind the mainboard listed, updated in turn, force update, RFID cards.</summary>
    [Collection("program")]
    public class RefereeTests
    {
        static RefereeData Modules { get { return DataManager.Instance.refereeModulesData; } }

        /// <summary>A mainboard on robot (3, 1) with a strike module 1, a speed detect module 0 and an RFID module 0, plugged and current.</summary>
        static V3Module Board(string com)
        {
            var board = new V3Module(com, 1, 0) { Robot = new robot_property_t { type = 3, id = 1 } };
            board.AddModule(2, 1).AppVersion = 0x01000002;
            board.AddModule(3, 0).AppVersion = 0x01000003;
            board.AddModule(4, 0).AppVersion = 0x01000004;
            ProgramFixture.Plug("mainboard");
            ProgramFixture.PostToService(ServiceID.SerialportService, new TellCurrentDeviceEvent("mainboard"));
            return board;
        }

        [Fact]
        public void ModulesBehindTheMainboardAreListed()
        {
            var board = Board("COM100");
            board.AddModule(14, 0).AppVersion = 0x0100000E; //主控板后的UWB模块："uwb_ref"
            var items = new List<ModuleItemObjectEvent>();
            Action<ModuleItemObjectEvent> onItem = e => items.Add(e);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.TellModuleItemObj, onItem);
            try
            {
                ProgramFixture.WaitFor(() => false, 300);
                Modules.Clear();
                items.Clear();
                DeviceManager.Instance.CheckAllDeviceInfo("mainboard");
                var all = board.Modules.Prepend(board).ToList();
                Assert.True(ProgramFixture.WaitFor(() => all.All(m => Modules.FindData(m.Type, m.Id) != null)));
                foreach (V3Module m in all)
                {
                    CommonHeaderData d = Modules.FindData(m.Type, m.Id);
                    Assert.Equal(m.AppVersion, d.appVersion);
                    Assert.Equal(m.CpuId, d.deviceId);
                    Assert.Equal(3, d.robot.type);
                }
                ProgramFixture.WaitFor(() => items.Select(e => e.ModuleName).Distinct().Count() == all.Count);
                Assert.Equal(new[] { "RFID", "mainboard", "speedDetect", "strike", "uwb_ref" }, items.Select(e => e.ModuleName).Distinct().OrderBy(n => n, StringComparer.Ordinal));

                // after an update the page asks for one module again: its entry is replaced
                board.Modules[2].AppVersion = 0x01000104;
                items.Clear();
                DeviceManager.Instance.CheckRefereeModuleInfo("mainboard", new module_property_t { type = 4, id = 0 });
                Assert.True(ProgramFixture.WaitFor(() => Modules.FindData(4, 0).appVersion == 0x01000104));
                ProgramFixture.WaitFor(() => false, 300);
                Assert.Equal(0x01000104u, items.Single().ModuleItem.App_version);
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.TellModuleItemObj, onItem);
            }
            ProgramFixture.Unplug(board, "mainboard");
        }

        [Fact]
        public void FirmwaresFromTheServerUpdateTwoModulesInTurn()
        {
            byte[] strikeData = UpdateTests.Random(700), rfidData = UpdateTests.Random(500);
            byte[] strike = UpdateTests.Enc(strikeData), rfid = UpdateTests.Enc(rfidData);
            string root = Path.Combine(Path.GetTempPath(), "raltania-referee");
            Directory.CreateDirectory(Path.Combine(root, "referee"));
            File.WriteAllText(Path.Combine(root, "referee", "0.0.0.0.xml"), "<product id=\"referee\" version=\"0.0.0.0\" enforce_time=\"\">" +
                "<module id=\"0002\" name=\"strike\" version=\"1.0.0.5\" firmware=\"strike.bin.enc\"/>" +
                "<module id=\"0004\" name=\"RFID\" version=\"1.0.0.7\" firmware=\"rfid.bin.enc\"/></product>");
            File.WriteAllBytes(Path.Combine(root, "referee", "strike.bin.enc"), strike);
            File.WriteAllBytes(Path.Combine(root, "referee", "rfid.bin.enc"), rfid);
            if (Directory.Exists("firmwares"))
                Directory.Delete("firmwares", true);
            string strikePath = "firmwares/0002_1.0.0.5.bin.enc", rfidPath = "firmwares/0004_1.0.0.7.bin.enc";
            DataManager.Instance.FirmwareConfigTable = null;
            using (var server = new UpdateServer(root))
            {
                ((NetService)ServiceManager.Instance.m_svcArr[ServiceID.NetService]).AddrDestination = server.Url;
                UpdageManager.Instance.GetProductConfig("referee", "0.0.0.0");
                Assert.True(ProgramFixture.WaitFor(() => DataManager.Instance.FirmwareConfigTable != null));
                UpdageManager.Instance.GetProductFirmware();
                Assert.True(ProgramFixture.WaitFor(() => File.Exists(strikePath) && File.Exists(rfidPath)));
            }
            Assert.Equal(strike, File.ReadAllBytes(strikePath));
            Assert.Equal(rfid, File.ReadAllBytes(rfidPath));

            // as CUpdateQueue runs them: the next starts when the running one's result comes
            var board = Board("COM101");
            foreach (var (module, path, data) in new[] { (board.Modules[0], strikePath, strikeData), (board.Modules[2], rfidPath, rfidData) })
            {
                string key = DeviceKeys.GetKeyTypeName(module.Type, module.Id);
                DeviceUpdateRESEvent res = UpdateTests.Update(key, path, module.CpuId, out _, module.Id);
                Assert.Equal((byte?)0, res?.Result);
                Assert.Equal((key, module.Id), (res.ModuleName, res.ModuleId));
                Assert.Equal(data, module.Firmware);
            }
            ProgramFixture.Unplug(board, "mainboard");
        }

        [Fact]
        public void ForceUpdateOfAChosenModuleWithAChosenFirmware()
        {
            var board = Board("COM102");
            Assert.True(ProgramFixture.WaitFor(() => Modules.FindData(1, 0) != null));
            byte[] data = UpdateTests.Random(600);
            Directory.CreateDirectory("firmwares");
            File.WriteAllBytes("firmwares/0001_1.0.0.9.bin.enc", UpdateTests.Enc(data));

            // as RefereeForceUpdarePage.OnBtnForceUpdate: the module's entry gives its robot and CPU id
            CommonHeaderData d = Modules.FindData(1, 0);
            Assert.Equal((byte?)0, UpdateTests.Update(DeviceKeys.GetKeyTypeName(1, 0), "firmwares/0001_1.0.0.9.bin.enc", d.deviceId, out _, d.module.id)?.Result);
            Assert.Equal(data, board.Firmware);
            ProgramFixture.Unplug(board, "mainboard");
        }

        [Fact]
        public void RfidWriteThenReadGivesTheCardBack()
        {
            var board = Board("COM103");
            var target = new module_property_t { type = 4, id = 0 };
            var robot = new CRobot_property_t { type = 3, id = 1 };
            // 官方加血卡，红方，持续 300 s，卡 ID 2，回血速度 10，上限 500
            byte[] card = { 1 | 1 << 5, 0x2C, 0x21, 10, 0, 0xF4, 0x01, 0 };
            DeviceManager.Instance.RFID_WRITE("RFID", target, robot, card);
            Assert.True(ProgramFixture.WaitFor(() => board.Modules[2].Card.SequenceEqual(card)));

            RFIDReadInfoEvent read = null;
            Action<RFIDReadInfoEvent> onRead = e => read = e;
            MainThreadEventCenter.Instance.AddEvent(EventsCode.RfidRead, onRead);
            try
            {
                DeviceManager.Instance.RFID_Read_Req("RFID", target, robot);
                Assert.True(ProgramFixture.WaitFor(() => read != null));
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.RfidRead, onRead);
            }
            Assert.Equal(card, Utility.StrcutToBytes(read.arryinfo));
            Assert.Equal((4, 0), (read.module_propert.type, read.module_propert.id));
            ProgramFixture.Unplug(board, "mainboard");
        }
    }
}
