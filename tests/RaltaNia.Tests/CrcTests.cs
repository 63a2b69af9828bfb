using System.Text;
using Xunit;

namespace RaltaNia.Tests
{
    public class CrcTests
    {
        static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");
        // A published Tello frame: header cc 58 00, CRC8 7c; CRC16 over the first 9 bytes 0x956c.
        static readonly byte[] TelloFrame = { 0xcc, 0x58, 0x00, 0x7c, 0x60, 0x25, 0x00, 0x00, 0x00, 0x6c, 0x95 };

        [Fact]
        public void Crc16RefereeIsMcrf4xx()
        {
            Assert.Equal(0x6F91, CRCCheck.GetCRC16(Check, Check.Length));
            Assert.Equal(0x2189, CRCCheck.GetCRC16(Check, Check.Length, 0)); // KERMIT
        }

        [Fact]
        public void Crc8PolynomialIsMaxim()
        {
            Assert.Equal(0xA1, CRCCheck.CRC8(Check, 0, Check.Length, 0));
        }

        [Fact]
        public void TelloAndV1RoutinesCheckAPublishedTelloFrame()
        {
            Assert.Equal(0x7c, CRCCheck.GetCRC8(TelloFrame, 0, 3));
            Assert.Equal(0x7c, CRCCheckV1.GetCRC8(TelloFrame, 3));
            Assert.Equal(0x7c, AIHubCRCCheck.GetCRC8(TelloFrame, 3));
            Assert.Equal(0x7c, AIHubCRCCheck.GetCRC8(new byte[] { 0, 0xcc, 0x58, 0x00 }, 1, 3));
            Assert.Equal(0x956c, CRCCheck.GetCRC16(TelloFrame, 9, 0x3692));
            Assert.Equal(0x956c, CRCCheckV1.GetCRC16(TelloFrame, 9));
            Assert.Equal(0x956c, AIHubCRCCheck.GetCRC16(TelloFrame, 9));
        }
    }
}
