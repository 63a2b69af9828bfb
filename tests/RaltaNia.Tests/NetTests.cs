using System;
using System.Collections.Generic;
using System.IO;
using MotorUtility;
using RaltaNia.Devices;
using RaltaNia.Server;
using Xunit;

namespace RaltaNia.Tests
{
    [Collection("program")]
    public class NetTests
    {
        static NetService Net { get { return (NetService)ServiceManager.Instance.m_svcArr[ServiceID.NetService]; } }

        /// <summary>A server folder with the GM6020 config 0.0.0.0 naming gm6020.bin.enc, and that firmware.</summary>
        static UpdateServer Serve(byte[] firmware)
        {
            string root = Path.Combine(Path.GetTempPath(), "raltania-server");
            Directory.CreateDirectory(Path.Combine(root, "motorGM6020"));
            File.WriteAllText(Path.Combine(root, "motorGM6020", "0.0.0.0.xml"),
                "<product id=\"motorGM6020\" version=\"0.0.0.0\" enforce_time=\"2024-05-01\">" +
                "<module id=\"1\" name=\"motorGM6020\" version=\"1.2.3.6\" firmware=\"gm6020.bin.enc\"/></product>");
            File.WriteAllBytes(Path.Combine(root, "motorGM6020", "gm6020.bin.enc"), firmware);
            File.WriteAllBytes(Path.Combine(root, "motorGM6020", "short.bin.enc"), new byte[40]);
            var server = new UpdateServer(root);
            Net.AddrDestination = server.Url;
            return server;
        }

        [Fact]
        public void ConfigThenFirmwareFromTheServerThenUpdate()
        {
            byte[] data = UpdateTests.Random(900);
            byte[] enc = UpdateTests.Enc(data);
            DataManager m = DataManager.Instance;
            m.FirmwareConfigTable = null;
            m.BytesFirmware = new byte[10]; //上一产品的固件
            using (Serve(enc))
            {
                UpdageManager.Instance.GetProductConfig("motorGM6020", "0.0.0.0");
                Assert.True(ProgramFixture.WaitFor(() => m.FirmwareConfigTable != null));
                Assert.Null(m.BytesFirmware);
                Assert.Equal("2024-05-01", m.FirmwareConfigTable.EnforceTime);
                Assert.Equal("1.2.3.6", m.FirmwareConfigTable.ListModules[0].ModuleVersion);

                UpdageManager.Instance.GetProductFirmware();
                Assert.True(ProgramFixture.WaitFor(() => m.BytesFirmware != null));
                Assert.Equal(enc, m.BytesFirmware);
                Assert.Equal(enc, File.ReadAllBytes("firmware.bin.enc"));
            }

            var gm6020 = new V3Module("COM222", 9, (2 << 5) | 1);
            ProgramFixture.Plug("motorGM6020");
            ProgramFixture.PostToService(ServiceID.SerialportService, new TellCurrentDeviceEvent("motorGM6020"));
            Assert.Equal((byte?)0, UpdateTests.Update("motorGM6020", "firmware.bin.enc", null, out _)?.Result);
            Assert.Equal(data, gm6020.Firmware);
            ProgramFixture.Unplug(gm6020, "motorGM6020");
        }

        [Fact]
        public void MissingConfigOrFirmwareGivesTheFailureEvents()
        {
            var configs = new List<ConfigDownloadedEvent>();
            var firmwares = new List<FirmwareDownloadedEvent>();
            Action<ConfigDownloadedEvent> onConfig = e => configs.Add(e);
            Action<FirmwareDownloadedEvent> onFirmware = e => firmwares.Add(e);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqConfigDownloaded, onConfig);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqFirmwareDownloaded, onFirmware);
            try
            {
                UpdateServer server = Serve(new byte[100]);
                UpdageManager.Instance.GetProductConfig("motorGM6020", "9.9.9.9");
                DataManager.Instance.FirmwareConfigTable = new ProductAndFirmwareInfo { ProductID = "motorGM6020", ProductVersion = "0.0.0.0" };
                DataManager.Instance.FirmwareConfigTable.ListModules.Add(new ModuleInfo { ModuleID = "1", ModuleVersion = "1", ModuleFirmwName = "none.bin.enc" });
                DataManager.Instance.FirmwareConfigTable.ListModules.Add(new ModuleInfo { ModuleID = "1", ModuleVersion = "1", ModuleFirmwName = "short.bin.enc" });
                UpdageManager.Instance.GetProductFirmware();
                Assert.True(ProgramFixture.WaitFor(() => configs.Count == 1 && firmwares.Count == 2));
                server.Dispose();
                UpdageManager.Instance.GetProductConfig("motorGM6020", "0.0.0.0");
                Assert.True(ProgramFixture.WaitFor(() => configs.Count == 2));

                Assert.All(configs, e => Assert.Null(e.ProductCfgObj));
                Assert.All(firmwares, e => Assert.Null(e.FirmwareCache));
                Assert.Null(DataManager.Instance.FirmwareConfigTable);
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.ReqConfigDownloaded, onConfig);
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.ReqFirmwareDownloaded, onFirmware);
            }
        }

        // The app self-update check (SoftUpdateManager) asks NetService for the app config and compares its version.
        [Fact]
        public void AppConfigFromTheServerGivesTheLatestAppVersion()
        {
            string version = null;
            Action<AppConfigDownloadedEvent> onApp = e => version = e.ModuleVersion;
            MainThreadEventCenter.Instance.AddEvent(MainEventType.DOWNLOAD_APPCONFG, onApp);
            try
            {
                using (Serve(new byte[100]))
                {
                    string dir = Path.Combine(Path.GetTempPath(), "raltania-server", "roboassistant");
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, "0.0.0.0.xml"), "<app version=\"V1.0.0.41\"/>");
                    ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FTP].PostEvent(new AppConfigDownloadEvent("roboassistant", "0.0.0.0"));
                    Assert.True(ProgramFixture.WaitFor(() => version != null));
                    Assert.Equal(0x01000029u, Utility.MakeLongVersionInt(version));
                }
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(MainEventType.DOWNLOAD_APPCONFG, onApp);
            }
        }
    }
}
