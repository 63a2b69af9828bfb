using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MotorUtility;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    [Collection("program")]
    public class UpdateTests
    {
        const byte GM6020Id = (2 << 5) | 1;

        /// <summary>Updates a device through UpdageManager as the pages do; returns the result event (null if none came) and the progress events.</summary>
        public static DeviceUpdateRESEvent Update(string key, string path, byte[] cpuId, out List<DeviceUpdateAckEvent> acks, byte id = 0)
        {
            var got = acks = new List<DeviceUpdateAckEvent>();
            DeviceUpdateRESEvent res = null;
            Action<DeviceUpdateAckEvent> onAck = e => got.Add(e);
            Action<DeviceUpdateRESEvent> onRes = e => res = e;
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateAck, onAck);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateRES, onRes);
            try
            {
                UpdageManager.Instance.UpdateDevice(key, path, default(robot_property_t), cpuId, id);
                ProgramFixture.WaitFor(() => res != null || got.Any(a => a.recode != 0), 15000);
                return res;
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.DeviceUpdateAck, onAck);
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.DeviceUpdateRES, onRes);
            }
        }

        public static byte[] Random(int n)
        {
            byte[] b = new byte[n];
            new Random(n).NextBytes(b);
            return b;
        }

        /// <summary>An encrypted image: firmware_file_header, the (here unencrypted-looking) data, firmware_file_tail.</summary>
        public static byte[] Enc(byte[] data)
        {
            byte[] header = Utility.StrcutToBytes(new firmware_file_header
            {
                module = new module_property_t { type = 9, id = GM6020Id },
                encrypt_type = 1,
                raw_data_length = (uint)data.Length,
                raw_checksum = MD5.HashData(data),
            });
            return header.Concat(data).Concat(MD5.HashData(data)).ToArray();
        }

        static string Write(string name, byte[] data)
        {
            string path = Path.Combine(Path.GetTempPath(), "raltania-" + name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void LocalBinAndEncUpdateAGM6020()
        {
            var gm6020 = new V3Module("COM220", 9, GM6020Id);
            ProgramFixture.Plug("motorGM6020");
            ProgramFixture.PostToService(ServiceID.SerialportService, new TellCurrentDeviceEvent("motorGM6020"));

            byte[] bin = Random(1500);
            Assert.Equal((byte?)0, Update("motorGM6020", Write("gm.bin", bin), gm6020.CpuId, out var acks)?.Result);
            Assert.Equal(new float[] { 17, 34, 51, 68, 85, 100 }, acks.Select(a => a.updateProgress));
            Assert.Equal(100, DataManager.Instance.ProgressValue);
            Assert.Equal(bin, gm6020.Firmware);

            byte[] enc = Random(700);
            Assert.Equal((byte?)0, Update("motorGM6020", Write("gm.bin.enc", Enc(enc)), gm6020.CpuId, out acks)?.Result);
            Assert.Equal(enc, gm6020.Firmware);

            // a request while an update runs is turned away, and the running one goes on to its end
            byte[] first = Random(1000);
            UpdageManager.Instance.UpdateDevice("motorGM6020", Write("gm-first.bin", first), default(robot_property_t), gm6020.CpuId);
            Assert.Equal((byte?)0, Update("motorGM6020", Write("gm.bin", bin), gm6020.CpuId, out acks)?.Result);
            Assert.Equal(first, gm6020.Firmware);
            ProgramFixture.Unplug(gm6020, "motorGM6020");
        }

        [Fact]
        public void FailedTransfersGiveNonZeroResults()
        {
            var gm6020 = new V3Module("COM221", 9, GM6020Id);
            ProgramFixture.Plug("motorGM6020");
            ProgramFixture.PostToService(ServiceID.SerialportService, new TellCurrentDeviceEvent("motorGM6020"));

            Assert.Null(Update("motorGM6020", "missing.bin", gm6020.CpuId, out var acks));
            Assert.Equal((byte)OpsErrorInfos.OEIOpsError, acks.Single().recode);

            gm6020.CorruptTransfer = true;
            Assert.Equal((byte?)2, Update("motorGM6020", Write("gm-bad.bin", Random(600)), gm6020.CpuId, out acks)?.Result);

            gm6020.CorruptTransfer = false;
            gm6020.MuteFromSeq = 1;
            Assert.Equal((byte?)OutputMessageType.OMTUpdateDeviceResult, Update("motorGM6020", Write("gm-mute.bin", Random(600)), gm6020.CpuId, out acks)?.Result);

            // after a failure the update can be tried again
            gm6020.MuteFromSeq = -1;
            Assert.Equal((byte?)0, Update("motorGM6020", Write("gm-mute.bin", Random(600)), gm6020.CpuId, out acks)?.Result);
            ProgramFixture.Unplug(gm6020, "motorGM6020");
        }

        [Fact]
        public void EmarkerUpdatesByItsOwnEncLayoutOrAsABin()
        {
            var emarker = new V3Module("COM223", 16, 1);
            ProgramFixture.Plug("emarker");
            ProgramFixture.PostToService(ServiceID.SerialportService, new TellCurrentDeviceEvent("emarker"));

            // .enc: firmware_file_header2 at 0xBE, data at 0x1E0
            byte[] data = Random(1000);
            byte[] image = new byte[0x1E0 + data.Length];
            Utility.StrcutToBytes(new firmware_file_header2 { receiver = 16, encrypt_type = 1, raw_data_length = (uint)data.Length, raw_checksum = new byte[16] }).CopyTo(image, 0xBE);
            data.CopyTo(image, 0x1E0);
            Assert.Equal((byte?)0, Update("emarker", Write("emarker.enc", image), emarker.CpuId, out _, 1)?.Result);
            Assert.Equal(data, emarker.Firmware);

            byte[] bin = Random(300);
            Assert.Equal((byte?)0, Update("emarker", Write("emarker.bin", bin), emarker.CpuId, out _, 1)?.Result);
            Assert.Equal(bin, emarker.Firmware);
            ProgramFixture.Unplug(emarker, "emarker");
        }

        [Fact]
        public void EmarkerCheckFillsVersions()
        {
            var emarker = new V3Module("COM224", 16, 1) { AppVersion = 0x01020399 };
            ProgramFixture.Plug("emarker");
            DeviceManager.Instance.CheckAllDeviceInfo("emarker");
            Assert.True(ProgramFixture.WaitFor(() => DataManager.Instance.App_version == emarker.AppVersion));
            Assert.Equal(emarker.LoaderVersion, DataManager.Instance.Loader_version);
            Assert.Equal(emarker.CpuId, DataManager.Instance.Cpu_id);
            ProgramFixture.Unplug(emarker, "emarker");
        }
    }
}
