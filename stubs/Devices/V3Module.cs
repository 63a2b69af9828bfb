// Stand-in for a V3 (0x5A frame) module: motor ESC, UWB, referee module or emarker. It answers the
// device query from its own type, id, versions and CPU id; each device kind adds its commands in
// its own partial file by filling Handlers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PelsaNo.DataStruct;
using RaCtrlBox.ProtocolInterface;

namespace RaltaNia.Devices
{
    public partial class V3Module : IDisposable
    {
        public byte Type;
        public byte Id;
        public uint LoaderVersion = 0x01000000;
        public uint AppVersion = 0x01020304;
        public byte[] CpuId = new byte[12];
        public robot_property_t Robot;
        /// <summary>设置类命令应答的执行结果，0 成功</summary>
        public byte SetRecode;

        public readonly PtyPort Port;
        /// <summary>命令码 -> (请求头, 负载) 返回应答负载，null 不应答</summary>
        protected readonly Dictionary<ushort, Func<CommonHeader_V3, byte[], byte[]>> Handlers = new Dictionary<ushort, Func<CommonHeader_V3, byte[], byte[]>>();
        readonly List<byte> m_cache = new List<byte>();
        static readonly int HeaderLen = Marshal.SizeOf(typeof(CommonHeader_V3));

        partial void RegisterMotor();
        partial void RegisterUpgrade();
        partial void RegisterUwb();
        partial void RegisterReferee();

        /// <summary>类型、ID、CPU ID 与设备查询应答：独立模块与主控板后的模块相同</summary>
        V3Module(byte type, byte id)
        {
            Type = type;
            Id = id;
            new Random(type * 256 + id).NextBytes(CpuId);
            Handlers[ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO] = (h, p) => Utility.StrcutToBytes(new query_device_info_ack_t
            {
                loader_version = LoaderVersion,
                app_version = AppVersion,
                deviceId = (byte[])CpuId.Clone(),
            });
        }

        public V3Module(string portName, byte type, byte id) : this(type, id)
        {
            RegisterMotor();
            RegisterUpgrade();
            RegisterUwb();
            RegisterReferee();
            Port = new PtyPort(portName, OnData);
        }

        void OnData(byte[] buf, int n)
        {
            for (int i = 0; i < n; i++)
                m_cache.Add(buf[i]);
            while (m_cache.Count >= HeaderLen + 2)
            {
                byte[] data = m_cache.ToArray();
                if (data[0] != 0x5a || CRCCheck.GetCRC8(data, HeaderLen - 1) != data[HeaderLen - 1])
                {
                    m_cache.RemoveAt(0);
                    continue;
                }
                CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(data, 0, typeof(CommonHeader_V3));
                int total = HeaderLen + hdr.length + 2;
                if (data.Length < total)
                    return;
                m_cache.RemoveRange(0, total);
                ushort crc = CRCCheck.GetCRC16(data, total - 2);
                if (data[total - 2] != (byte)crc || data[total - 1] != (byte)(crc >> 8))
                    continue;
                byte[] payload = new byte[hdr.length];
                Array.Copy(data, HeaderLen, payload, 0, hdr.length);
                if (Handlers.TryGetValue(hdr.cmd_Id, out var handler))
                {
                    byte[] ack = handler(hdr, payload);
                    if (ack != null)
                        Send(hdr.cmd_Id, hdr.seq_num, ack);
                }
            }
        }

        /// <summary>以本模块为发送方发出一帧</summary>
        public void Send(ushort cmdId, ushort seq, byte[] payload)
        {
            CommonHeader_V3 hdr = new CommonHeader_V3
            {
                hdr_flag = 0x5a,
                length = (ushort)payload.Length,
                seq_num = seq,
                robot = Robot,
                receiver = new module_property_t { type = 0x80, id = 0 },
                sender = new module_property_t { type = Type, id = Id },
                cmd_Id = cmdId,
            };
            byte[] hb = Utility.StrcutToBytes(hdr);
            hb[HeaderLen - 1] = CRCCheck.GetCRC8(hb, HeaderLen - 1);
            byte[] frame = new byte[HeaderLen + payload.Length + 2];
            hb.CopyTo(frame, 0);
            payload.CopyTo(frame, HeaderLen);
            ushort crc = CRCCheck.GetCRC16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            Port.Write(frame);
        }

        public void Unplug() { Port.Unplug(); }

        public void Dispose() { Port.Dispose(); }
    }
}
