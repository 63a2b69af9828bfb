// Stand-in for the referee-system modules: the mainboard (type 1) and the modules behind it (strike 2, speed
// detect 3, RFID 4, ...), which share the mainboard's port. The mainboard answers a query addressed to it; a
// broadcast query (receiver type 0xFF) it answers for itself and each module it was given; a frame addressed
// to one of its modules (type, id; id 0xFF: every module of the type) goes to that module, which answers as
// the sender: device query, upgrade (V3Module.Upgrade.cs, its own CPU id and data), RFID. An RFID module keeps
// the card last written (0x1605, answered with SetRecode; a refused write keeps the previous card) and answers
// a read (0x1604) with it.
using System;
using System.Collections.Generic;
using PelsaNo.DataStruct;
using RaCtrlBox.ProtocolInterface;

namespace RaltaNia.Devices
{
    public partial class V3Module
    {
        /// <summary>主控板后的模块</summary>
        public readonly List<V3Module> Modules = new List<V3Module>();
        /// <summary>RFID模块上的卡：RFID_data_t 的8字节</summary>
        public byte[] Card = new byte[8];

        /// <summary>主控板后的模块，与主控板共用端口</summary>
        V3Module(V3Module board, byte type, byte id) : this(type, id)
        {
            Robot = board.Robot;
            Port = board.Port;
            RegisterUpgrade();
            RegisterReferee();
        }

        /// <summary>在主控板后接一个模块</summary>
        public V3Module AddModule(byte type, byte id)
        {
            V3Module module = new V3Module(this, type, id);
            Modules.Add(module);
            return module;
        }

        partial void RegisterReferee()
        {
            if (Type == (byte)Protocal_MoudleType_e.MOUDLE_TYPE_RFID)
            {
                Handlers[RFID_Protocal_Command.CMD_RFID_WRITE] = (h, p) => Keep(() => Card = p.AsSpan(0, Math.Min(p.Length, 8)).ToArray());
                Handlers[RFID_Protocal_Command.CMD_RFID_READ] = (h, p) => (byte[])Card.Clone();
            }
            if (Type != (byte)Protocal_MoudleType_e.MOUDLE_TYPE_MAINBOARD)
                return;
            foreach (ushort cmd in new ushort[] { ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO, ProtocolCommand.CMD_ID_UPGRADE_START,
                ProtocolCommand.CMD_ID_UPGRADE_DATA, ProtocolCommand.CMD_ID_UPGRADE_END,
                RFID_Protocal_Command.CMD_RFID_READ, RFID_Protocal_Command.CMD_RFID_WRITE })
            {
                Handlers.TryGetValue(cmd, out var own);
                Handlers[cmd] = (h, p) => Route(cmd, own, h, p);
            }
        }

        /// <summary>主控板：把帧交给接收方模块（由它应答），发给自己的返回自己的应答</summary>
        byte[] Route(ushort cmd, Func<CommonHeader_V3, byte[], byte[]> own, CommonHeader_V3 h, byte[] p)
        {
            bool all = h.receiver.type == 0xFF;
            foreach (V3Module module in Modules)
            {
                bool addressed = h.receiver.type == module.Type && (h.receiver.id == module.Id || h.receiver.id == 0xFF);
                if ((all || addressed) && module.Handlers.TryGetValue(cmd, out var handler))
                {
                    byte[] ack = handler(h, p);
                    if (ack != null)
                        module.Send(cmd, h.seq_num, ack);
                }
            }
            return (all || h.receiver.type == Type) && own != null ? own(h, p) : null;
        }
    }
}
