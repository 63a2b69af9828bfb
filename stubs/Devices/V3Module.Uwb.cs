// Stand-in for the UWB positioning module (module type 14, commands 0x1701-0x1705). It keeps its position,
// yaw, six anchors and work mode: module info (pushed every 100 ms while asked to) answers from them, with the
// distances to the anchors; anchor get returns what was set; IMU calibration zeroes the yaw; a set answers SetRecode.
using System;
using System.IO;
using System.Threading;
using PelsaNo.DataStruct;
using RaCtrlBox.ProtocolInterface;

namespace RaltaNia.Devices
{
    public partial class V3Module
    {
        public short UwbX, UwbY;
        public ushort UwbYaw;
        public short UwbErrMask;
        public set_anch_pos_t[] Anchors = new set_anch_pos_t[6];
        public byte WorkMode;
        Timer m_posTimer;

        byte[] ModuleInfo()
        {
            short[] dist = new short[6];
            for (int i = 0; i < 6; i++)
            {
                double dx = Anchors[i].x - UwbX, dy = Anchors[i].y - UwbY, dz = Anchors[i].z;
                dist[i] = (short)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
            return Utility.StrcutToBytes(new module_info_t { x = UwbX, y = UwbY, yaw = UwbYaw, distance = dist, err_mask = UwbErrMask });
        }

        /// <summary>拔出后停止推送</summary>
        void PushModuleInfo(object seq)
        {
            if (File.Exists(Port.LinkPath))
                Send(ProtocolCommand.CMD_UWB_GET_POS_YAW, (ushort)seq, ModuleInfo());
            else
                m_posTimer.Dispose();
        }

        partial void RegisterUwb()
        {
            if (Type != 14)
                return;
            for (int i = 0; i < 6; i++)
                Anchors[i].anch_id = (byte)i;
            Handlers[ProtocolCommand.CMD_UWB_GET_POS_YAW] = (h, p) =>
            {
                m_posTimer?.Dispose();
                m_posTimer = p[0] == 0 ? null : new Timer(PushModuleInfo, h.seq_num, 100, 100);
                return ModuleInfo();
            };
            Handlers[ProtocolCommand.CMD_UWB_IMU_CALIB] = (h, p) =>
            {
                Send(h.cmd_Id, h.seq_num, new byte[] { SetRecode });
                if (SetRecode == 0 && p[0] == 0)
                {
                    UwbYaw = 0;
                    Send(h.cmd_Id, h.seq_num, new byte[] { (byte)locator_err_e.LOCATOR_ACK_CALIB_SUCCESS });
                }
                return null;
            };
            Handlers[ProtocolCommand.CMD_UWB_SET_ANCH_POS] = (h, p) =>
            {
                var req = Req<set_anch_pos_t>(p);
                if (req.anch_id >= Anchors.Length)
                    return new byte[] { (byte)locator_err_e.LOCATOR_ACK_ERR_ANCH_NORESP };
                return Keep(() => Anchors[req.anch_id] = req);
            };
            Handlers[ProtocolCommand.CMD_UWB_GET_ANCH_POS] = (h, p) =>
                Utility.StrcutToBytes(p[0] < Anchors.Length ? Anchors[p[0]] : new set_anch_pos_t { anch_id = 0xFF });
            Handlers[ProtocolCommand.CMD_UWB_SET_WORK_MODE] = (h, p) =>
            {
                var req = Req<set_work_model_t>(p);
                //模式 1 标签（子类型2），2 基站（子类型3）
                if (req.mode != 1 && req.mode != 2)
                    return new byte[] { (byte)locator_err_e.LOCATOR_ACK_ERR_MODE };
                return Keep(() =>
                {
                    WorkMode = req.mode;
                    Id = (byte)(((req.mode + 1) << 5) | (req.id & 0x1F));
                });
            };
        }
    }
}
