using System;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    /// <summary>ESC check, parameters and data exchange through DeviceManager, the serial service and the V3 stand-in.</summary>
    [Collection("program")]
    public class MotorTests
    {
        static DataManager Data { get { return DataManager.Instance; } }

        [Theory]
        [InlineData("motorGM6020", 2, "COM204")]
        public void CheckFillsVersionsAndCpuId(string key, int subType, string com)
        {
            var esc = new V3Module(com, 9, (byte)((subType << 5) | 3)) { AppVersion = (uint)(0x01020300 + subType) };
            ProgramFixture.Plug(key);
            Data.App_version = 0;
            Data.DicDeviceIDs.Remove(key);
            DeviceManager.Instance.CheckAllDeviceInfo(key);
            Assert.True(ProgramFixture.WaitFor(() => Data.App_version == esc.AppVersion));
            Assert.Equal(esc.LoaderVersion, Data.Loader_version);
            Assert.Equal(esc.CpuId, Data.Cpu_id);
            Assert.Equal(esc.CpuId, Data.DicDeviceIDs[key]);
            Assert.Equal(3, Data.ProductInfo.SubModuleID);
            ProgramFixture.Unplug(esc, key);
        }
    }
}
