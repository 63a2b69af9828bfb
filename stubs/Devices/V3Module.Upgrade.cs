// Stand-in for a V3 module's bootloader: upgrade start (0x81, for its own CPU id), data (0x82) and end (0x83). It keeps the
// data in sequence, answers each packet's sequence, and at the end checks what it received: the MD5 of
// the image against the request's verify_data, or for an encrypted image (it cannot decrypt) that the
// packets cover exactly the length of the start request (the header's raw length).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using PelsaNo.DataStruct;
using RaCtrlBox.ProtocolInterface;

namespace RaltaNia.Devices
{
    public partial class V3Module
    {
        /// <summary>上次升级收到的固件（按序号拼接，截到升级请求的长度），结束时给出</summary>
        public byte[] Firmware;
        /// <summary>为真时模拟传输出错：收到的第一个字节被改动</summary>
        public bool CorruptTransfer;
        /// <summary>从该序号起不再应答数据包（模拟设备失联），-1 一直应答</summary>
        public long MuteFromSeq = -1;

        const int BlockSize = 256;
        uint m_upLength, m_upEncrypt;
        List<byte> m_upData;

        partial void RegisterUpgrade()
        {
            Handlers[ProtocolCommand.CMD_ID_UPGRADE_START] = (h, p) =>
            {
                var req = (upgrade_start_request_t)Utility.BytesToStruct(p, 0, typeof(upgrade_start_request_t));
                m_upLength = req.length;
                m_upEncrypt = req.encrypt_type;
                m_upData = new List<byte>();
                byte ret = (byte)(CpuId.AsSpan().SequenceEqual(req.deviceId) ? 0 : 3); //不是本机的CPU ID
                return Utility.StrcutToBytes(new upgrade_start_ack_t { ret_code = ret, deviceId = (byte[])CpuId.Clone() });
            };
            Handlers[ProtocolCommand.CMD_ID_UPGRADE_DATA] = (h, p) =>
            {
                var req = (upgrade_data_request_t)Utility.BytesToStruct(p, 0, typeof(upgrade_data_request_t));
                if (MuteFromSeq >= 0 && req.sequence >= MuteFromSeq)
                    return null;
                byte ret = 0;
                if (m_upData == null || req.sequence * BlockSize > m_upData.Count)
                    ret = 1; //未开始或序号跳跃
                else if (req.sequence * BlockSize == m_upData.Count)
                {
                    if (req.sequence == 0 && CorruptTransfer)
                        req.data[0] ^= 0xFF;
                    m_upData.AddRange(req.data);
                }
                return Utility.StrcutToBytes(new upgrade_data_ack_t { ret_code = ret, sequence = req.sequence, deviceId = (byte[])CpuId.Clone() });
            };
            Handlers[ProtocolCommand.CMD_ID_UPGRADE_END] = (h, p) =>
            {
                var req = (upgrade_end_request_t)Utility.BytesToStruct(p, 0, typeof(upgrade_end_request_t));
                byte ret = 2; //校验失败
                if (m_upData != null && m_upData.Count >= m_upLength && m_upData.Count - m_upLength < BlockSize)
                {
                    Firmware = m_upData.GetRange(0, (int)m_upLength).ToArray();
                    if (m_upEncrypt != 0 || MD5.HashData(Firmware).AsSpan().SequenceEqual(req.verify_data))
                        ret = 0;
                }
                return Utility.StrcutToBytes(new upgrade_end_ack_t { ret_code = ret, deviceId = (byte[])CpuId.Clone() });
            };
        }
    }
}
