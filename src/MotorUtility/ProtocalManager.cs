/*
 * Builds outgoing protocol frames and hands them to the serial-port service without blocking. Each
 * frame is the packed CommonHeader_V3, then the payload, then a CRC16 in the last two bytes. The
 * header carries its own CRC8 over the header bytes before it, computed after every other header
 * field is set. SendPackage and SendPackageByPortName differ only in the optional robot override.
 * CommonCheckDevicePackage returns a payload-free device-info broadcast and leaves sending it to
 * the caller.
 */
using System;
using System.Runtime.InteropServices;
using RaCtrlBox.ProtocolInterface;

namespace MotorUtility
{
	/// <summary>
	/// 用于管理对MCU的协议包、串口数据连接的真正管理者
	/// </summary>
	class ProtocalManager
	{
		/// <summary>
		/// Lazily created singleton guarded by double-checked locking on objLock. The frame helpers
		/// are static and do not use the instance.
		/// </summary>
		static ProtocalManager instance = null;
		static readonly object objLock = new object();

		private ProtocalManager()
		{
		}

		public static ProtocalManager Instance
		{
			get
			{
				if (instance == null)
				{
					lock (objLock)
					{
						if (instance == null)
							instance = new ProtocalManager();
					}
				}
				return instance;
			}
		}

        /// <summary>
        /// data_len, not data.Length, sets the header length, but CopyTo copies the whole data
        /// array, so data_len must equal data.Length. Convert.ToUInt16 throws OverflowException
        /// when data_len is outside 0..65535.
        /// </summary>
        public static void SendPackage(string deviceName, UInt16 cmd_id, UInt16 seq, Byte[] data, int data_len, module_property_t receiver, CRobot_property_t robot = null)
        {
            // The base size is header plus tail, and the payload is added on top. For example, an
            // 8-byte payload gives a buffer of header size + tail size + 8.
            int len = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
            if (data != null && data_len > 0)
                len += data_len;

            byte[] bytes = new byte[len];

            CommonHeader_V3 hdr = new CommonHeader_V3();
            hdr.cmd_Id = cmd_id;
            hdr.hdr_flag = ProtoAttribute.PackageHeaderFlag;
            hdr.length = Convert.ToUInt16(data_len);
            hdr.receiver = receiver;
            // The defaults are robot type 0xFF with id 0. A non-null robot argument overrides both
            // fields.
            hdr.robot.type = 0xFF;
            hdr.robot.id = 0;
            if (robot != null)
            {
                hdr.robot.type = robot.type;
                hdr.robot.id = robot.id;
            }
            hdr.sender.type = (byte)StreamTrans.TransType.TTStreamTrans; //PC发送方
            hdr.sender.id = 0;      //PC发送方
            hdr.seq_num = seq;

            // The CRC8 covers every header byte except the last, which assumes crc8 is the final
            // packed header byte. It must be computed after all other fields are set, because any
            // later change to the header would invalidate it.
            hdr.crc8 = CRCCheck.GetCRC8(Utility.StrcutToBytes(hdr), Marshal.SizeOf(hdr) - 1);

            // The header is serialised again so that the copied bytes include the crc8 that was
            // just computed.
            byte[] hdrBytes = Utility.StrcutToBytes(hdr);
            hdrBytes.CopyTo(bytes, 0);

            if (data != null && data_len > 0)
                data.CopyTo(bytes, hdrBytes.Length);

            // The CRC16 covers the header and payload and is stored low byte first. For example, a
            // crc of 0x1234 writes 0x34 and then 0x12 into the last two bytes.
            ushort crc = CRCCheck.GetCRC16(bytes, len-2);
            bytes[len - 2] = (byte)(crc & 0xFF);
            bytes[len - 1] = (byte)((crc >> 8) & 0xFF);

            //非阻塞发送
            ServiceManager.Instance.m_svcArr[(int)SerivceIndex.SERIAL_PORT].PostEvent( new PortSendEvent(deviceName,  bytes, bytes.Length) );
            
        }
  
        /// <summary>
        /// Uses the same framing as SendPackage, but the robot field is always the default 0xFF/0
        /// and the target is selected by port name.
        /// </summary>
        public static void SendPackageByPortName(string PortName, UInt16 cmd_id, UInt16 seq, Byte[] data, int data_len, module_property_t receiver)
        {
            int len = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
            if (data != null && data_len > 0)
                len += data_len;

            byte[] bytes = new byte[len];

            CommonHeader_V3 hdr = new CommonHeader_V3();
            hdr.cmd_Id = cmd_id;
            hdr.hdr_flag = ProtoAttribute.PackageHeaderFlag;
            hdr.length = Convert.ToUInt16(data_len);
            hdr.receiver = receiver;
            hdr.robot.type = 0xFF;
            hdr.robot.id = 0;
            hdr.sender.type = (byte)StreamTrans.TransType.TTStreamTrans; //PC发送方
            hdr.sender.id = 0;      //PC发送方
            hdr.seq_num = seq;

            hdr.crc8 = CRCCheck.GetCRC8(Utility.StrcutToBytes(hdr), Marshal.SizeOf(hdr) - 1);

            byte[] hdrBytes = Utility.StrcutToBytes(hdr);
            hdrBytes.CopyTo(bytes, 0);

            if (data != null && data_len > 0)
                data.CopyTo(bytes, hdrBytes.Length);

            ushort crc = CRCCheck.GetCRC16(bytes, len - 2);
            bytes[len - 2] = (byte)(crc & 0xFF);
            bytes[len - 1] = (byte)((crc >> 8) & 0xFF);

            //非阻塞发送
            ServiceManager.Instance.m_svcArr[(int)SerivceIndex.SERIAL_PORT].PostEvent(new PortSendEvent(PortName, bytes, bytes.Length));

        }


        /// <summary>
        /// Builds a broadcast query: receiver and robot are all 0xFF, and length and sequence are
        /// 0. The frame is therefore only the header plus the CRC16 bytes, and no payload copy is
        /// needed.
        /// </summary>
        public static byte[] CommonCheckDevicePackage()
        {
            module_property_t receiver;
            receiver.type = 0xFF;
            receiver.id = 0xFF;

            int len = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));

            byte[] bytes = new byte[len];

            CommonHeader_V3 hdr = new CommonHeader_V3();
            hdr.cmd_Id = ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO;
            hdr.hdr_flag = ProtoAttribute.PackageHeaderFlag;
            hdr.length = 0;
            hdr.receiver = receiver;
            hdr.robot.type = 0xFF;
            hdr.robot.id = 0xFF;
            hdr.sender.type = (byte)StreamTrans.TransType.TTStreamTrans; //PC发送方
            hdr.sender.id = 0;      //PC发送方
            hdr.seq_num = 0;
           

            hdr.crc8 = CRCCheck.GetCRC8(Utility.StrcutToBytes(hdr), Marshal.SizeOf(hdr) - 1);

            byte[] hdrBytes = Utility.StrcutToBytes(hdr);
            hdrBytes.CopyTo(bytes, 0);

            ushort crc = CRCCheck.GetCRC16(bytes, len - 2);
            bytes[len - 2] = (byte)(crc & 0xFF);
            bytes[len - 1] = (byte)((crc >> 8) & 0xFF);

            return bytes;
        }


	


	}
}
