using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    [Collection("program")]
    public class TelloTests
    {
        static bool WaitFor(Func<bool> cond) { return ProgramFixture.WaitFor(cond, 20000); }

        // What TelloUpdatePage does when the factory test asks for an update; "wifi" runs the Wi-Fi update.
        class TestPage : ITelloTestPage
        {
            public string Type;
            public string Port;
            public void StartUpdate(string type)
            {
                if (type == "wifi")
                    TelloUpdater.Instance.Start(Port);
                Type = type;
            }
        }

        [Fact]
        public void VersionQueryFillsTelloAndEsp32Versions()
        {
            VerionChecker checker = VerionChecker.Instance;
            using (var board = new TelloBoard("COM235") { TelloVersion = 0x01020304, Esp32Version = 0x02000001 })
            {
                checker.Start("COM235");
                Assert.True(WaitFor(() => checker.Step == CheckerStep.Finish));
                Assert.Equal("1.2.3.4", checker.TelloWifiVerion);
                Assert.Equal("2.0.0.1", checker.Esp32Version);

                // the factory test: the Tello already runs one of the versions under test, so only the ESP32 is flashed
                var page = new TestPage();
                TelloTester.Instance.Start(page, "1.0.0.0", "1.2.3.4");
                Assert.True(WaitFor(() => page.Type != null));
                Assert.Equal("esp32", page.Type);
                Assert.Equal("1.2.3.4", TelloTester.Instance.curver);
            }
            checker.Start("COM235");
            Assert.True(WaitFor(() => checker.Step == CheckerStep.Failed));
            Assert.Equal("0.0.0.0", checker.TelloWifiVerion);
            Assert.Equal("0.0.0.0", checker.Esp32Version);
        }

        // The TelloUpdating window's sequence: read the country code, update, write the country code back.
        [Fact]
        public void WifiUpdateKeepsSerialNumberAndCountryCode()
        {
            byte[] image = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            DataManager.Instance.tello_wifi_firmware = Path.GetFullPath("tt_wifi_test.bin");
            File.WriteAllBytes(DataManager.Instance.tello_wifi_firmware, image);
            byte[] sn = Encoding.ASCII.GetBytes("0TQZH77ED00001");
            try
            {
                using (var board = new TelloBoard("COM236") { SN = sn, CountryCode = 7, UpdateVersion = 0x01030002 })
                {
                    CCodeManager cc = CCodeManager.Instance;
                    cc.Start("COM236", false);
                    Assert.True(WaitFor(() => cc.Step == CheckerStep.Finish));
                    Assert.True(cc.firsttime);
                    cc.Stop();

                    var page = new TestPage { Port = "COM236" };
                    TelloTester.Instance.Start(page, "1.0.0.0", "1.3.0.2");
                    TelloUpdater updater = TelloUpdater.Instance;
                    Assert.True(WaitFor(() => page.Type == "wifi" && updater.State != TelloUpdateState.Updating));
                    Assert.Equal(TelloUpdateState.Finish, updater.State);
                    Assert.Equal(image, board.Firmware);
                    Assert.Equal(5, updater.FileIndex);
                    Assert.Equal(5, updater.FileCount);
                    Assert.False(updater.nosn);
                    Assert.Equal(sn, board.SN);
                    Assert.True(WaitFor(() => TelloTester.Instance.curver == "1.3.0.2"));
                    TelloTester.Instance.Step = TestStep.Finish;

                    // the next unit's test starts at once: its Tello runs a version under test, the last run's update must not set curver
                    var next = new TestPage();
                    TelloTester.Instance.Start(next, VerionChecker.Instance.TelloWifiVerion, "");
                    Assert.True(WaitFor(() => next.Type == "esp32"));
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal(VerionChecker.Instance.TelloWifiVerion, TelloTester.Instance.curver);

                    Assert.Equal(0, board.CountryCode);
                    cc.Start("COM236", true);
                    Assert.True(WaitFor(() => cc.Step == CheckerStep.Finish));
                    Assert.True(DataManager.Instance.upgradeok);
                    Assert.Equal(7, board.CountryCode);
                }
            }
            finally
            {
                File.Delete(DataManager.Instance.tello_wifi_firmware);
                DataManager.Instance.tello_wifi_firmware = null;
                DataManager.Instance.upgradeok = false;
            }
        }

        [Fact]
        public void WifiUpdateFailsOnWrongMd5AndSkipsMissingSerialNumber()
        {
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 13)).ToArray();
            DataManager.Instance.tello_wifi_firmware = Path.GetFullPath("tt_wifi_test.bin");
            File.WriteAllBytes(DataManager.Instance.tello_wifi_firmware, image);
            TelloUpdater updater = TelloUpdater.Instance;
            try
            {
                using (var board = new TelloBoard("COM237") { Corrupt = true })
                {
                    updater.Start("COM237");
                    Assert.True(WaitFor(() => updater.State != TelloUpdateState.Updating));
                    Assert.Equal(TelloUpdateState.Failed, updater.State);
                    Assert.Equal(TelloProtoDef.FinishUpdate, updater.CurStep);
                    Assert.True(updater.nosn);
                    Assert.Null(board.Firmware);

                    // the finish's answer comes after its resend: the first answer counts, not the one to the resend
                    board.Corrupt = false;
                    board.SlowFinish = true;
                    updater.Start("COM237");
                    Assert.True(WaitFor(() => updater.State != TelloUpdateState.Updating));
                    Assert.Equal(TelloUpdateState.Finish, updater.State);
                    Assert.Equal(image, board.Firmware);
                    Assert.Null(board.SN);
                }
            }
            finally
            {
                File.Delete(DataManager.Instance.tello_wifi_firmware);
                DataManager.Instance.tello_wifi_firmware = null;
            }
        }

        [Fact]
        public void ProcesserFlashesTheShippedImagesThroughEsptool()
        {
            string tool = Path.Combine(AppContext.BaseDirectory, "Tool");
            string flash = Path.Combine(tool, "flash_COM238.bin");
            try
            {
                // the Wi-Fi update's steps as TTelloUpdating builds them, on the images shipped beside esptool
                var processer = new Processer(tool, "esptool.exe");
                processer.Start(new[] { "--chip esp32 --port COM238 erase_flash",
                    "--chip esp32 --port COM238 write_flash -z 0xe000 boot_app0.bin",
                    "--chip esp32 --port COM238 write_flash -z 0x1000 bootloader_dio_40m.bin",
                    "--chip esp32 --port COM238 write_flash -z 0x8000  ra_upgrade.partitions.bin",
                    "--chip esp32 --port COM238 write_flash -z 0x10000 ra_upgrade.bin" });
                var seen = new System.Collections.Generic.List<float>();
                Assert.True(WaitFor(() => { seen.Add(processer.Progress); return processer.Step != ProcesserStep.Running; }));
                Assert.Equal(ProcesserStep.Finish, processer.Step);
                Assert.Contains(seen, p => p > 0 && p < 100 && p % 20 != 0); //取自 "(99 %)"，不是某一步的结束
                Assert.Equal(100, processer.Progress);
                Assert.Equal(100, DataManager.Instance.ProgressValue);
                byte[] chip = File.ReadAllBytes(flash);
                byte[] boot = File.ReadAllBytes(Path.Combine(tool, "bootloader_dio_40m.bin"));
                Assert.Equal(boot, chip.Skip(0x1000).Take(boot.Length));
                Assert.Equal(File.ReadAllBytes(Path.Combine(tool, "ra_upgrade.bin")), chip.Skip(0x10000));

                // a missing image fails that run; the runs after it do not start
                processer = new Processer(tool, "esptool.exe");
                processer.Start(new[] { "--chip esp32 --port COM238 write_flash -z 0x1000 tt_none.bin",
                    "--chip esp32 --port COM238 erase_flash" });
                Assert.True(WaitFor(() => processer.Step != ProcesserStep.Running));
                Assert.Equal(ProcesserStep.Failed, processer.Step);
                Assert.Equal(chip, File.ReadAllBytes(flash));
            }
            finally
            {
                File.Delete(flash);
            }
        }

        // A minimal update server on 127.0.0.1: the TT config and its two firmware files.
        [Fact]
        public void LoaderFetchesLatestFirmwareAndUpdaterSkipsSameVersion()
        {
            byte[] wifi = Enumerable.Range(0, 2000).Select(i => (byte)(i * 3)).ToArray();
            byte[] esp32 = Enumerable.Range(0, 1000).Select(i => (byte)(i * 5)).ToArray();
            string xml = "<product id=\"tello\" version=\"1.0.0.1\" enforce_time=\"2020-04-01\">"
                + "<module id=\"2401\" name=\"wifi\" version=\"1.2.3.4\" firmware=\"tt_wifi.bin\"/>"
                + "<module id=\"2402\" name=\"esp32\" version=\"1.0.2.0\" firmware=\"tt_arduino.bin\"/></product>";
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            http.BeginGetContext(Serve, null);
            void Serve(IAsyncResult ar)
            {
                HttpListenerContext ctx;
                try { ctx = http.EndGetContext(ar); } catch (Exception) { return; }
                http.BeginGetContext(Serve, null);
                string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] body = ctx.Request.Url.AbsolutePath == "/getfile/download" && form.Contains("product_id=tello") ? Encoding.UTF8.GetBytes(xml)
                    : form.Contains("filename=tt_wifi.bin") ? wifi : form.Contains("filename=tt_arduino.bin") ? esp32 : null;
                ctx.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            NetService net = (NetService)ServiceManager.GetService(ServiceID.NetService);
            net.AddrDestination = "http://127.0.0.1:" + port;
            TelloFirmwareLoader loader = TelloFirmwareLoader.Instance;
            try
            {
                loader.Start("");
                Assert.True(WaitFor(() => loader.Step != TelloLoderStep.Loading));
                Assert.Equal(TelloLoderStep.Finish, loader.Step);
                Assert.Equal("1.2.3.4", loader.Info._2401version);
                Assert.Equal("1.0.2.0", loader.Info._2402version);
                Assert.Equal("2020-04-01", loader.Info.updateTime);
                Assert.Equal(wifi, File.ReadAllBytes(loader.WifiFirmware));
                Assert.Equal(esp32, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Tool", "tt_arduino.bin")));

                // no local file chosen and the Tello already runs the latest: no update
                using (var board = new TelloBoard("COM239") { TelloVersion = 0x01020304, SN = new byte[14] })
                {
                    TelloUpdater updater = TelloUpdater.Instance;
                    updater.Start("COM239");
                    Assert.True(WaitFor(() => updater.State != TelloUpdateState.Updating));
                    Assert.Equal(TelloUpdateState.Finish, updater.State);
                    Assert.True(updater.FirstCheckVersion);
                    Assert.Null(board.Firmware);
                }

                http.Stop();
                loader.Start("");
                Assert.True(WaitFor(() => loader.Step != TelloLoderStep.Loading));
                Assert.Equal(TelloLoderStep.Failed, loader.Step);
            }
            finally
            {
                http.Close();
                File.Delete(loader.WifiFirmware);
                File.Delete(Path.Combine(AppContext.BaseDirectory, "Tool", "tt_arduino.bin"));
            }
        }

        [Fact]
        public void LoginRequestIsAcknowledged()
        {
            DataManager.Instance.Login = false;
            ProgramFixture.PostToService(ServiceID.LoginService, new BaseEvent { id = EventsCode.ReqLogin });
            Assert.True(ProgramFixture.WaitFor(() => DataManager.Instance.Login));
        }
    }
}
