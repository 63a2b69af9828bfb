/*
 * Defines the packed 12-byte frame header: two start bytes, a 32-bit control word, payload length,
 * sequence number and header CRC; Version reads and writes part of control_word through Utility
 * helpers.
 */
using System;
using System.Runtime.InteropServices;
using AI.Edu.V1.Proto;

namespace AI.Edu.V1.Proto
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AIEduHeader
    {
        public byte sof1;
        public byte sof2;
        public uint control_word;
        public UInt16 data_length;
        public UInt16 seqnum;
        public UInt16 crc16;

        public uint Version
        {
            get
            {
                return Utility.GetBit32(control_word, 0, 4);
            }
            set
            {
                Utility.SetBit32(ref(control_word), value, 0, 4);
            }
        }
    }
}
