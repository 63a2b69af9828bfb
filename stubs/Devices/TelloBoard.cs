// Stand-in for the RoboMaster TT board (its ESP32 running the upgrade relay) with its Tello, on a
// pseudo-terminal. Tello frames (0xCC, CRC8 init 0x77 over the first 3 bytes, CRC16 init 0x3692) reach
// the Tello: version 0x76 and the Wi-Fi firmware update 0x70-0x75. V1 frames (0x55) reach the board:
// the ESP32 version 0x76, the serial number 0xAE/0xAD and the country code 0x15/0x16. Answers come
// from what it holds. An update keeps the data block by block and checks size and MD5 at the finish;
// after the reboot the Tello runs the new image: it reports UpdateVersion, its serial number and
// country code are cleared (the program writes them back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace RaltaNia.Devices
{
    public class TelloBoard : IDisposable
    {
        public uint TelloVersion = 0x01000000;
        public uint Esp32Version = 0x01000203;
        /// <summary>Version the Tello reports once it runs an image it received</summary>
        public uint UpdateVersion = 0x01000100;
        public byte CountryCode;
        /// <summary>14 bytes; null when the Tello has none</summary>
        public byte[] SN;
        /// <summary>The Wi-Fi firmware the Tello holds after an update</summary>
        public byte[] Firmware;
        /// <summary>Spoils a byte of the first block received (a transmission fault)</summary>
        public bool Corrupt;
        /// <summary>Holds the answer to the finish (0x74) until it is sent again (a slow link), then answers both at once</summary>
        public bool SlowFinish;
        public ushort Capacity = 1024;

        public readonly PtyPort Port;
        readonly List<byte> m_cache = new List<byte>();
        bool m_upgrade, m_newImage;
        byte[] m_data, m_md5, m_held;
        readonly HashSet<uint> m_blocks = new HashSet<uint>();
        long m_received;
        DateTime m_bootUntil;

        public TelloBoard(string portName)
        {
            Port = new PtyPort(portName, OnData);
        }

        void OnData(byte[] buf, int n)
        {
            m_cache.AddRange(buf.Take(n));
            while (m_cache.Count >= 4)
            {
                byte[] d = m_cache.ToArray();
                bool tello = d[0] == 0xcc;
                if ((!tello && d[0] != 0x55) || CRCCheck.GetCRC8(d, 0, 3) != d[3])
                {
                    m_cache.RemoveAt(0);
                    continue;
                }
                int ver_len = d[1] | d[2] << 8;
                int len = tello ? ver_len >> 3 : ver_len & 0x3ff;
                int headLen = tello ? 9 : 11;
                if (len < headLen + 2)
                {
                    m_cache.RemoveAt(0);
                    continue;
                }
                if (d.Length < len)
                    return;
                m_cache.RemoveRange(0, len);
                ushort crc = CRCCheck.GetCRC16(d, len - 2, 0x3692);
                if (d[len - 2] != (byte)crc || d[len - 1] != (byte)(crc >> 8) || DateTime.Now < m_bootUntil)
                    continue;
                byte[] p = d.Skip(headLen).Take(len - headLen - 2).ToArray();
                ushort seq = BitConverter.ToUInt16(d, tello ? 7 : 6);
                if (tello)
                {
                    ushort cmd = BitConverter.ToUInt16(d, 5);
                    object ack = OnTello(cmd, p);
                    if (ack != null)
                        SendTello(cmd, seq, Utility.StrcutToBytes(ack));
                }
                else
                {
                    object ack = OnV1(d[10], p);
                    if (ack != null)
                    {
                        byte[] a = Utility.StrcutToBytes(ack);
                        Port.Write(V1Encoder.SendProto(d[9], d[10], seq, a, (ushort)a.Length));
                    }
                }
            }
        }

        object OnTello(ushort cmd, byte[] p)
        {
            switch (cmd)
            {
                case 0x76:
                    return new tello_version_ack_t { loder = 0x00010000, app = TelloVersion };
                case 0x70:
                    m_upgrade = true;
                    return new tello_begin_update_ack_t();
                case 0x71:
                    return new tello_check_ack_t { sys_state = (byte)(m_upgrade ? 1 : 0), work_step = (byte)(m_data != null ? 1 : 0) };
                case 0x72:
                    if (!m_upgrade || p.Length < 20)
                        return new tello_firmware_info_ack_t { result = 1 };
                    m_data = new byte[BitConverter.ToUInt32(p, 0)];
                    m_md5 = p.Skip(4).Take(16).ToArray();
                    m_blocks.Clear();
                    m_received = 0;
                    return new tello_firmware_info_ack_t { capacity = Capacity };
                case 0x73:
                    {
                        uint block = BitConverter.ToUInt32(p, 0);
                        long at = (long)block * Capacity;
                        int len = p.Length - 4;
                        if (m_data == null || len > Capacity || at + len > m_data.Length)
                            return new tello_firmware_data_ack_t { result = 1, blockNumber = block };
                        Array.Copy(p, 4, m_data, at, len);
                        if (Corrupt && block == 0)
                            m_data[0] ^= 0xff;
                        if (m_blocks.Add(block))
                            m_received += len;
                        return new tello_firmware_data_ack_t { blockNumber = block };
                    }
                case 0x74:
                    {
                        bool ok = m_data != null && m_received == m_data.Length && p.Take(16).SequenceEqual(m_md5)
                            && MD5.HashData(m_data).SequenceEqual(m_md5);
                        if (ok)
                            Firmware = m_data;
                        m_newImage |= ok;
                        m_upgrade = false;
                        m_data = null;
                        return new tello_finish_update_ack_t { result = (byte)(ok ? 0 : 1) };
                    }
                case 0x75:
                    m_bootUntil = DateTime.Now.AddMilliseconds(300);
                    if (m_newImage)
                    {
                        TelloVersion = UpdateVersion;
                        SN = null;
                        CountryCode = 0;
                        m_newImage = false;
                    }
                    return new tello_rebron_ack_t();
            }
            return null;
        }

        object OnV1(byte cmd, byte[] p)
        {
            switch (cmd)
            {
                case 0x76:
                    return new tello_version_ack_t { app = Esp32Version };
                case 0xae:
                    return new sn_ack { ack = (byte)(SN == null ? 1 : 0), sn = SN ?? new byte[14] };
                case 0xad:
                    SN = p.Take(14).ToArray();
                    return new sn_set_ack();
                case 0x15:
                    return new cc_ack { cc = CountryCode };
                case 0x16:
                    CountryCode = p[0];
                    return new cc_set_ack();
            }
            return null;
        }

        void SendTello(ushort cmd, ushort seq, byte[] payload)
        {
            byte[] f = new byte[9 + payload.Length + 2];
            f[0] = 0xcc;
            f[1] = (byte)(f.Length << 3);
            f[2] = (byte)(f.Length << 3 >> 8);
            f[3] = CRCCheck.GetCRC8(f, 0, 3);
            f[4] = 0x20;
            BitConverter.GetBytes(cmd).CopyTo(f, 5);
            BitConverter.GetBytes(seq).CopyTo(f, 7);
            payload.CopyTo(f, 9);
            ushort crc = CRCCheck.GetCRC16(f, f.Length - 2, 0x3692);
            f[f.Length - 2] = (byte)crc;
            f[f.Length - 1] = (byte)(crc >> 8);
            if (SlowFinish && cmd == 0x74 && m_held == null)
            {
                m_held = f;
                return;
            }
            Port.Write(m_held == null ? f : m_held.Concat(f).ToArray());
            m_held = null;
        }

        public void Unplug() { Port.Unplug(); }

        public void Dispose() { Port.Dispose(); }
    }
}
