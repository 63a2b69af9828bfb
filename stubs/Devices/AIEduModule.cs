// Stand-in for the AI Edu camera module on its USB serial port (0xA5 0xA5 frames): it takes a model
// (0x0304 info, 0x0306 chunks, 0x0308 finish with MD5) and a firmware (0x0402 loader, 0x0404 info,
// 0x0406 chunks, 0x0408 finish with MD5) chunk by chunk, checks the MD5 at the finish, and pushes
// images row by row (0x0201).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using AI.Edu.V1.Proto;
using PelsaNo.DataStruct;

namespace RaltaNia.Devices
{
    public class AIEduModule : IDisposable
    {
        public byte[] Model;
        public byte[] Firmware;
        public bool InLoader;

        public readonly PtyPort Port;
        readonly List<byte> m_cache = new List<byte>();
        static readonly int HeaderLen = Marshal.SizeOf(typeof(AIEduHeader));
        ushort m_seq;

        public AIEduModule(string portName)
        {
            Port = new PtyPort(portName, OnData);
        }

        void OnData(byte[] buf, int n)
        {
            for (int i = 0; i < n; i++)
                m_cache.Add(buf[i]);
            while (m_cache.Count >= HeaderLen + 2)
            {
                byte[] data = m_cache.ToArray();
                ushort hcrc = AIEduCRC16.GetCRC16(data, 0, HeaderLen - 2);
                if (data[0] != 0xA5 || data[1] != 0xA5 || data[HeaderLen - 2] != (byte)hcrc || data[HeaderLen - 1] != (byte)(hcrc >> 8))
                {
                    m_cache.RemoveAt(0);
                    continue;
                }
                int dataLen = BitConverter.ToUInt16(data, 6);
                int total = HeaderLen + dataLen + 2;
                if (data.Length < total)
                    return;
                m_cache.RemoveRange(0, total);
                ushort crc = AIEduCRC16.GetCRC16(data, 0, total - 2);
                if (dataLen < 2 || data[total - 2] != (byte)crc || data[total - 1] != (byte)(crc >> 8))
                    continue;
                byte[] payload = new byte[dataLen - 2];
                Array.Copy(data, HeaderLen + 2, payload, 0, payload.Length);
                Handle(BitConverter.ToUInt16(data, HeaderLen), payload);
            }
        }

        void Handle(ushort cmd, byte[] p)
        {
            switch (cmd)
            {
                case 0x0304: Model = new byte[BitConverter.ToUInt32(p, 1)]; break;
                case 0x0402: InLoader = true; break;
                case 0x0404: Firmware = new byte[BitConverter.ToUInt32(p, 1)]; break;
                case 0x0306:
                case 0x0406:
                    //encrypt(1) pack_idx(4, 从1开始) pack_size(2) data(256)
                    byte[] target = cmd == 0x0306 ? Model : Firmware;
                    int at = ((int)BitConverter.ToUInt32(p, 1) - 1) * 256;
                    Array.Copy(p, 7, target, at, Math.Min(BitConverter.ToUInt16(p, 5), target.Length - at));
                    break;
                case 0x0308:
                case 0x0408:
                    byte[] md5 = MD5.HashData(cmd == 0x0308 ? Model : Firmware);
                    Send((ushort)(cmd + 1), new byte[] { (byte)(md5.AsSpan().SequenceEqual(p.AsSpan(1, 16)) ? 0 : 1) });
                    return;
                default:
                    return;
            }
            Send((ushort)(cmd + 1), new byte[] { 0 });
        }

        /// <summary>推送一幅 320x240 RGB565 图像：每行一帧 (idx, row, 640 字节)</summary>
        public void PushImage(ushort idx, byte[] rgb565)
        {
            for (int row = 0; row < 240; row++)
            {
                byte[] p = new byte[643];
                BitConverter.GetBytes(idx).CopyTo(p, 0);
                p[2] = (byte)row;
                Array.Copy(rgb565, row * 640, p, 3, 640);
                Send(0x0201, p);
            }
        }

        public void Send(ushort cmd, byte[] payload)
        {
            byte[] frame = new byte[HeaderLen + 2 + payload.Length + 2];
            frame[0] = frame[1] = 0xA5;
            BitConverter.GetBytes((ushort)(payload.Length + 2)).CopyTo(frame, 6);
            BitConverter.GetBytes(m_seq++).CopyTo(frame, 8);
            BitConverter.GetBytes(AIEduCRC16.GetCRC16(frame, 0, HeaderLen - 2)).CopyTo(frame, HeaderLen - 2);
            BitConverter.GetBytes(cmd).CopyTo(frame, HeaderLen);
            payload.CopyTo(frame, HeaderLen + 2);
            BitConverter.GetBytes(AIEduCRC16.GetCRC16(frame, 0, frame.Length - 2)).CopyTo(frame, frame.Length - 2);
            Port.Write(frame);
        }

        public void Dispose() { Port.Dispose(); }
    }
}
