using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    /// <summary>
    /// The AI hub upgrade through V1CommonUpgradeProgress, V1Encoder, AIHubSerialPort, AIEduHubUpdater and
    /// ReTrans, wired and timed as the HubUpgrade page wires them (the page itself can't run here).
    /// </summary>
    public class HubTests : IDisposable
    {
        const string Succeeded = "恭喜！升级成功,设备会自动重启";
        readonly AIEduHubUpdater updater = AIEduHubUpdater.Instance;
        readonly AIHubSerialPort port = new AIHubSerialPort();
        readonly V1CommonUpgradeProgress progress = new V1CommonUpgradeProgress();
        readonly ReTrans retrans = new ReTrans();
        readonly List<(ushort, Delegate)> handlers = new List<(ushort, Delegate)>();
        string status = "";
        AIHub hub;

        public HubTests()
        {
            retrans.SetIsResOpen(true);
            retrans.SetProtoSend(port.SendProto);
            progress.SetStatusLog(s => status = s);
            progress.SetProtoSend(port.SendProto);
            progress.SetProtoSendWithReTran(p =>
            {
                port.SendProto(p);
                retrans.SetData(p);
                retrans.StartCounter();
            });
            On(AIHUBProtoDef.PreUpgradeRsp, e => progress.OnPreUpgradeRsp((v1_upgrade_rsp)e.proto));
            On(AIHUBProtoDef.StartUpgradeRsp, e => progress.OnStartUpgradeRsp((v1_firmware_data_rsp)e.proto));
            On(AIHUBProtoDef.DataTransRsp, e =>
            {
                retrans.StopCounter();
                progress.OnDataTransRspWithResTran((v1_firmware_data_trans_rsp)e.proto);
            });
            On(AIHUBProtoDef.FinishUpgradeRsp, e => progress.OnFinishUpgradeRsp((v1_trans_finsh_rsp)e.proto));
            On(AIHUBProtoDef.RebootRsp, e => progress.OnRebootRsp((v1_reboot_rsp)e.proto));
        }

        void On(ushort id, Action<AIHUBEvent> h)
        {
            updater.AddEvent(id, h);
            handlers.Add((id, h));
        }

        // As the page's OnUpLoad: an encrypted file has 1 first, its length at 1, its MD5 at 5, its data at 1024.
        void Upgrade(AIHub device, byte[] file)
        {
            hub = device;
            Assert.True(port.OpenPort(hub.Port.PortName));
            progress.m_file_data_aienc = file;
            progress.isEnc = file[0];
            if (progress.isEnc == 1)
            {
                progress.m_file_data = file.Skip(1024).Take((int)BitConverter.ToUInt32(file, 1)).ToArray();
                progress.m_file_md5 = file.Skip(5).Take(16).ToArray();
            }
            else
                progress.m_file_data = file;
            progress.m_filesize = progress.m_file_data.Length;
            progress.m_file_idx = 0;
            progress.m_file_final_idx = (progress.m_file_data.Length + 255) / 256;
            progress.PreUpgradeReq();

            // The page's timers: replies every 20 ms, the retransmission clock every 200 ms.
            DateTime end = DateTime.Now.AddSeconds(15), tick = DateTime.Now;
            while (!status.Contains("升级") && DateTime.Now < end)
            {
                updater.Update();
                if ((DateTime.Now - tick).TotalMilliseconds >= 200)
                {
                    tick = DateTime.Now;
                    retrans.Update();
                }
                Thread.Sleep(20);
            }
            Thread.Sleep(200);
        }

        static byte[] RandomBytes(int n)
        {
            byte[] b = new byte[n];
            new Random(n).NextBytes(b);
            b[0] = 0; // a plain file
            return b;
        }

        public void Dispose()
        {
            foreach (var (id, h) in handlers)
                updater.RemoveEvent(id, h);
            port.ClosePort();
            hub?.Dispose();
            updater.Abort();
        }

        [Fact]
        public void PlainFileUpgradeSucceedsAndRebootsTheHub()
        {
            byte[] file = RandomBytes(1000);
            Upgrade(new AIHub("COM250"), file);
            Assert.Equal(Succeeded, status);
            Assert.Equal(0, hub.Encrypt);
            Assert.Equal(file, hub.Firmware);
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, hub.Packs);
            Assert.True(hub.Rebooted);
        }

        [Fact]
        public void LostDataReplyIsSentAgainByReTrans()
        {
            byte[] file = RandomBytes(1000);
            Upgrade(new AIHub("COM251") { DropReplyOf = 1 }, file);
            Assert.Equal(new uint[] { 0, 1, 1, 2, 3 }, hub.Packs);
            Assert.Equal(Succeeded, status);
            Assert.Equal(file, hub.Firmware);
        }

        [Theory]
        [InlineData(true, Succeeded)]
        [InlineData(false, "[V1 RSP]请求结束升级失败，请重新升级")]
        public void EncryptedFileSendsItsDataWithTheMd5OfItsHeader(bool md5Right, string expected)
        {
            byte[] data = RandomBytes(600);
            byte[] file = new byte[1024 + data.Length];
            file[0] = 1;
            BitConverter.GetBytes((uint)data.Length).CopyTo(file, 1);
            MD5.HashData(md5Right ? data : file).CopyTo(file, 5);
            data.CopyTo(file, 1024);

            Upgrade(new AIHub("COM252"), file);
            Assert.Equal(expected, status);
            Assert.Equal(1, hub.Encrypt);
            Assert.Equal(data, hub.Firmware);
            Assert.Equal(md5Right, hub.Rebooted);
        }
    }
}
