using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    /// <summary>
    /// The AI Edu jobs through AIEduSerialPort, AIEduUpdater and AIEduProtoDef. The sequence (next chunk on
    /// each reply, MD5 at the finish, rows into one picture) lives in AIEduLoadModelPage, which can't run
    /// here: the tests drive it as the page does, with Encode in place of the page's SendProtoReq.
    /// </summary>
    public class AIEduTests : IDisposable
    {
        readonly AIEduUpdater updater = AIEduUpdater.Instance;
        readonly AIEduSerialPort port = new AIEduSerialPort();
        readonly List<(ushort, Delegate)> handlers = new List<(ushort, Delegate)>();
        AIEduModule module;

        void Plug(string com)
        {
            module = new AIEduModule(com);
            Assert.True(port.OpenPort(com));
        }

        void On(ushort id, Action<AIEDUEvent> h)
        {
            updater.AddEvent(id, h);
            handlers.Add((id, h));
        }

        void Send(ushort cmd, object req)
        {
            port.SendProto(updater.Encode(updater.SetHeader(0, 0, 0, 0, 0, 0, cmd), req, cmd));
        }

        // The page's 20 ms loop: replies are handled on the caller's thread.
        bool Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            for (; DateTime.Now < end; Thread.Sleep(20))
            {
                updater.Update();
                if (done())
                    return true;
            }
            return false;
        }

        static byte[] RandomBytes(int n)
        {
            byte[] b = new byte[n];
            new Random(n).NextBytes(b);
            return b;
        }

        public void Dispose()
        {
            foreach (var (id, h) in handlers)
                updater.RemoveEvent(id, h);
            port.ClosePort();
            module?.Dispose();
            updater.Abort();
        }

        [Fact]
        public void ModelFileReachesTheModuleWhole()
        {
            byte[] model = RandomBytes(1000); // 4 chunks, the last one short
            Plug("COM245");
            int idx = 0, last = (model.Length + 255) / 256;
            byte? result = null;
            Action chunk = () =>
            {
                idx++;
                var req = new aiedu_trans_model_req { pack_idx = (uint)idx, pack_size = (ushort)Math.Min(256, model.Length - (idx - 1) * 256), m_data = new byte[256] };
                Array.Copy(model, (idx - 1) * 256, req.m_data, 0, req.pack_size);
                Send(AIEduProtoDef.TransModelReq, req);
            };
            On(AIEduProtoDef.ModelInfoRsp, e => chunk());
            On(AIEduProtoDef.TransModelRsp, e =>
            {
                if (idx != last)
                    chunk();
                else
                    Send(AIEduProtoDef.TransModelFinshReq, new aiedu_trans_model_finsh_req { md5 = MD5.HashData(model) });
            });
            On(AIEduProtoDef.TransModelFinshRsp, e => result = ((aiedu_trans_model_finish_rsp)e.proto).error);

            Send(AIEduProtoDef.ModelInfoReq, new aiedu_model_info_req { size = (uint)model.Length });
            Assert.True(Pump(() => result != null));
            Assert.Equal((byte)0, result);
            Assert.Equal(model, module.Model);
        }

        [Fact]
        public void FirmwareGoesThroughTheLoaderInWholeChunks()
        {
            byte[] fw = new byte[768]; // the page pads the file to whole chunks
            RandomBytes(700).CopyTo(fw, 0);
            Plug("COM246");
            int idx = 0;
            byte? result = null;
            Action chunk = () =>
            {
                idx++;
                var req = new firmwaredatachunkreq { pack_idx = (uint)idx, pack_size = 256, m_data = fw.Skip((idx - 1) * 256).Take(256).ToArray() };
                Send(AIEduProtoDef.TransFirmwareChunkReq, req);
            };
            On(AIEduProtoDef.FirmwareLoaderRsp, e => Send(AIEduProtoDef.TransFirmwareReq, new firmwaredatareq { size = (uint)fw.Length }));
            On(AIEduProtoDef.TransFirmwareRsp, e => chunk());
            On(AIEduProtoDef.TransFirmwareChunkRsp, e =>
            {
                if (idx != 3)
                    chunk();
                else
                    Send(AIEduProtoDef.TransFirmwareFinshReq, new aiedu_trans_firmware_finsh_req { md5 = MD5.HashData(fw) });
            });
            On(AIEduProtoDef.TransFirmwareFinshRsp, e => result = ((aiedu_trans_firmware_finsh_rsp)e.proto).error);

            Send(AIEduProtoDef.FirmwareLoaderReq, new inloaderreq());
            Assert.True(Pump(() => result != null));
            Assert.True(module.InLoader);
            Assert.Equal((byte)0, result);
            Assert.Equal(fw, module.Firmware);
        }

        [Fact]
        public void PushedRowsMakeOne320x240Picture()
        {
            byte[] image = RandomBytes(320 * 240 * 2); // RGB565
            image.AsSpan(image.Length - 640).Fill(0xA5); // the last row in one colour, 0xA5A5
            Plug("COM247");
            byte[] recv = new byte[153600];
            var rows = new List<int>();
            On(AIEduProtoDef.ImagePush, e =>
            {
                var push = (aiedu_image_push)e.proto;
                Assert.Equal(7, push.idx);
                Array.Copy(push.m_data, 0, recv, 640 * push.row, 640);
                rows.Add(push.row);
            });

            module.PushImage(7, image);
            Assert.True(Pump(() => rows.Count == 240));
            Assert.Equal(Enumerable.Range(0, 240), rows);
            Assert.Equal(image, recv);
            // each frame leaves the cache whole, its header and tail CRC with it
            Thread.Sleep(100);
            Assert.Equal(0, typeof(AIEduSerialPort).GetField("m_len", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(port));
        }

        [Fact]
        public void ParserTakesOnlyWholeFramesWithGoodCrcs()
        {
            // The AI Edu frames use CRC-16/CCITT-FALSE (published check 0x29B1), not the referee CRC16.
            Assert.Equal(0x29B1, AIEduCRC16.CRC16(Encoding.ASCII.GetBytes("123456789")));
            Plug("COM248");
            var errors = new List<byte>();
            On(AIEduProtoDef.TransModelRsp, e => errors.Add(((aiedu_trans_model_rsp)e.proto).error));
            byte[] Frame(byte error) => updater.Encode(updater.SetHeader(0, 0, 0, 0, 0, 0, 0), new aiedu_trans_model_rsp { error = error }, AIEduProtoDef.TransModelRsp);
            byte[] bad = Frame(2), badData = Frame(4);
            bad[4] ^= 0xFF;
            badData[badData.Length - 3] ^= 0xFF; // the payload, under the tail CRC

            module.Port.Write(new byte[] { 0xA5, 0x00, 0xA5 }.Concat(Frame(1)).Concat(bad).Concat(badData).Concat(Frame(3)).ToArray());
            Assert.True(Pump(() => errors.Count == 2));
            Thread.Sleep(100);
            updater.Update();
            Assert.Equal(new byte[] { 1, 3 }, errors);
        }
    }
}
