using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    [Collection("program")]
    public class FrameSearchTests
    {
        [Fact]
        public void SerialServiceKeepsOnlyWholeFramesWithGoodChecks()
        {
            var seqs = new List<ushort>();
            Action<PackageReceivedEvent> onPackage = e =>
            {
                CommonHeader_V3 h = (CommonHeader_V3)Utility.BytesToStruct(e.data, 0, typeof(CommonHeader_V3));
                if (e.device == "strike" && h.cmd_Id == 0x0301)
                    seqs.Add(h.seq_num);
            };
            MainThreadEventCenter.Instance.AddEvent(EventsCode.PackageReceived, onPackage);
            try
            {
                var strike = new V3Module("COM203", 2, 1);
                ProgramFixture.Plug("strike");

                byte[] good = Frame(strike, 1);
                byte[] badCrc8 = Frame(strike, 2);
                badCrc8[13] ^= 0xFF;
                byte[] badCrc16 = Frame(strike, 3);
                badCrc16[badCrc16.Length - 1] ^= 0xFF;
                byte[] split = Frame(strike, 4);

                strike.Port.Write(new byte[] { 0x00, 0x5a, 0x13, 0x77 }.Concat(good).ToArray());
                strike.Port.Write(badCrc8);
                strike.Port.Write(badCrc16);
                strike.Port.Write(split.Take(7).ToArray());
                Thread.Sleep(200);
                strike.Port.Write(split.Skip(7).ToArray());

                Assert.True(ProgramFixture.WaitFor(() => seqs.Contains(4)));
                Assert.Equal(new ushort[] { 1, 4 }, seqs);
                ProgramFixture.Unplug(strike, "strike");
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.PackageReceived, onPackage);
            }
        }

        // A frame from the module, captured instead of sent, so that the test can spoil it.
        static byte[] Frame(V3Module m, ushort seq)
        {
            byte[] payload = { 1, 2, 3, 4, 5 };
            CommonHeader_V3 hdr = new CommonHeader_V3 { hdr_flag = 0x5a, length = 5, seq_num = seq, sender = new module_property_t { type = m.Type, id = m.Id }, cmd_Id = 0x0301 };
            byte[] hb = Utility.StrcutToBytes(hdr);
            hb[13] = CRCCheck.GetCRC8(hb, 13);
            byte[] frame = hb.Concat(payload).Concat(new byte[2]).ToArray();
            ushort crc = CRCCheck.GetCRC16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }
    }
}
