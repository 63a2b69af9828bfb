// Stand-in for the AI hub on its USB serial port (DJI V1 0x55 frames): it takes the V1 upgrade, i.e.
// pre-upgrade (7), start with the size (8), data chunks (9), finish with MD5 (10) and reboot (11),
// keeps the bytes, checks their MD5 at the finish, and can be told to drop data replies.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using PelsaNo.DataStruct;

namespace RaltaNia.Devices
{
    public class AIHub : IDisposable
    {
        public byte[] Firmware;
        /// <summary>升级请求中的加密标志</summary>
        public byte Encrypt;
        public bool Rebooted;
        /// <summary>收到的数据包序号，重传的包会出现两次</summary>
        public readonly List<uint> Packs = new List<uint>();
        /// <summary>不回应这一序号的数据包一次</summary>
        public int DropReplyOf = -1;

        public readonly PtyPort Port;
        readonly List<byte> m_cache = new List<byte>();
        static readonly int HeaderLen = Marshal.SizeOf(typeof(T_V1_HEADER));

        public AIHub(string portName)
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
                if (data[0] != 0x55 || AIHubCRCCheck.GetCRC8(data, 3) != data[3])
                {
                    m_cache.RemoveAt(0);
                    continue;
                }
                T_V1_HEADER hdr = (T_V1_HEADER)Utility.BytesToStruct(data, 0, typeof(T_V1_HEADER));
                int total = hdr.sof.v1.Length;
                if (total < HeaderLen + 2)
                {
                    m_cache.RemoveAt(0);
                    continue;
                }
                if (data.Length < total)
                    return;
                m_cache.RemoveRange(0, total);
                ushort crc = AIHubCRCCheck.GetCRC16(data, total - 2);
                if (data[total - 2] != (byte)crc || data[total - 1] != (byte)(crc >> 8))
                    continue;
                byte[] p = new byte[total - HeaderLen - 2];
                Array.Copy(data, HeaderLen, p, 0, p.Length);
                byte[] ack = Handle(hdr.cmd_set_id.Cmd_Id, p);
                if (ack != null)
                    Send(hdr, ack);
            }
        }

        byte[] Handle(ushort cmd, byte[] p)
        {
            switch (cmd)
            {
                case 7: Encrypt = p[0]; return new byte[] { 0 };
                case 8:
                    Firmware = new byte[BitConverter.ToUInt32(p, 1)];
                    return Utility.StrcutToBytes(new v1_firmware_data_rsp { firmware_size = (ushort)Firmware.Length });
                case 9:
                    //encrypt(1) pack_idx(4, 从0开始) pack_size(2) data(256)
                    uint idx = BitConverter.ToUInt32(p, 1);
                    Packs.Add(idx);
                    Array.Copy(p, 7, Firmware, idx * 256, BitConverter.ToUInt16(p, 5));
                    if (DropReplyOf == idx)
                    {
                        DropReplyOf = -1;
                        return null;
                    }
                    return Utility.StrcutToBytes(new v1_firmware_data_trans_rsp { pack_idx = idx });
                case 10: return new byte[] { (byte)(MD5.HashData(Firmware).AsSpan().SequenceEqual(p.AsSpan(1, 16)) ? 0 : 1) };
                case 11: Rebooted = true; return new byte[] { 0 };
            }
            return null;
        }

        /// <summary>以中控为发送方回应一帧</summary>
        void Send(T_V1_HEADER req, byte[] payload)
        {
            T_V1_HEADER hdr = req;
            hdr.sof.v1.Length = (ushort)(HeaderLen + payload.Length + 2);
            hdr.sender = req.receiver;
            hdr.receiver = req.sender;
            hdr.cmd_type.Cmd_Type = 1;
            byte[] frame = new byte[hdr.sof.v1.Length];
            Utility.StrcutToBytes(hdr).CopyTo(frame, 0);
            frame[3] = AIHubCRCCheck.GetCRC8(frame, 3);
            payload.CopyTo(frame, HeaderLen);
            ushort crc = AIHubCRCCheck.GetCRC16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            Port.Write(frame);
        }

        public void Dispose() { Port.Dispose(); }
    }
}
